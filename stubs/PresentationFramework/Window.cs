// Stand-in for WPF's Window and TextBox under Mono, for the unit tests only (see Application.cs): a class
// that builds a log window (LogWindow) loads only when these names exist. No window is ever shown.
namespace System.Windows
{
    public class Window : FrameworkElement
    {
        public void Show()
        {
        }
    }
}

namespace System.Windows.Controls
{
    public class TextBox : FrameworkElement
    {
    }
}
