// Test stand-in (see UIElement.cs): the keyboard state that code reads before choosing a path. In the
// tests no key is held down.
namespace System.Windows.Input
{
    public static class Keyboard
    {
        public static ModifierKeys Modifiers => ModifierKeys.None;

        public static bool IsKeyDown(Key key) => false;
    }
}
