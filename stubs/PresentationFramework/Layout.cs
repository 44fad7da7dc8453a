// Stand-in for WPF's layout names under Mono, for the unit tests only (see Application.cs): print
// templates and elements keep their margins, orientation and alignment in these types and their views
// in a Control, so they load only when the names exist. Only the members reached are declared.
namespace System.Windows
{
    public struct Thickness
    {
        public Thickness(double uniformLength) : this()
        {
            Left = Top = Right = Bottom = uniformLength;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right,
        Stretch
    }
}

namespace System.Windows.Controls
{
    public enum Orientation
    {
        Horizontal,
        Vertical
    }

    public class Control : FrameworkElement
    {
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }
}
