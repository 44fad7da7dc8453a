// Test stand-in (see UIElement.cs): the cursors that code names (the RECD test's pen while its curve is
// edited); no cursor is shown in the tests.
namespace System.Windows.Input
{
    public sealed class Cursor
    {
    }

    public static class Cursors
    {
        public static Cursor Pen => null;
    }
}
