using System.Windows.Input;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Sets the mouse cursor for the whole program (e.g. a pen while a curve is edited); null
    /// gives every element its own cursor back.
    /// </summary>
    public class MouseCursorHelper
    {
        public static MouseCursorHelper Instance { get; } = new MouseCursorHelper();

        public Cursor Cursor
        {
            get => Mouse.OverrideCursor;
            set => Mouse.OverrideCursor = value;
        }
    }
}
