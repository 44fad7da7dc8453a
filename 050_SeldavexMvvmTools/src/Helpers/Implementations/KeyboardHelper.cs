using System.Windows.Input;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Reads the current keyboard state.
    /// </summary>
    public static class KeyboardHelper
    {
        public static bool IsCtrlShiftDown
        {
            // True whenever both Ctrl and Shift are held, even with other modifiers down too.
            get { return (Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == (ModifierKeys.Control | ModifierKeys.Shift); }
        }

        /// <summary>Ctrl, Shift and Tab held together.</summary>
        public static bool IsCtrlShiftTabDown => IsCtrlShiftDown && Keyboard.IsKeyDown(Key.Tab);

        public static bool IsCtrlAltDown => (Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Alt)) == (ModifierKeys.Control | ModifierKeys.Alt);

        /// <summary>
        /// Also true when other modifiers are held along with Ctrl.
        /// </summary>
        public static bool IsCtrlDown => (Keyboard.Modifiers & ModifierKeys.Control) != 0;

        public static bool IsShiftDown => (Keyboard.Modifiers & ModifierKeys.Shift) != 0;

        public static bool IsAltDown => (Keyboard.Modifiers & ModifierKeys.Alt) != 0;

        /// <summary>
        /// True whenever both Alt and Shift are held, even with Ctrl down too.
        /// </summary>
        public static bool IsAltShiftDown => (Keyboard.Modifiers & (ModifierKeys.Alt | ModifierKeys.Shift)) == (ModifierKeys.Alt | ModifierKeys.Shift);

        public static bool IsKeyDown(Key key)
        {
            return Keyboard.IsKeyDown(key);
        }
    }
}
