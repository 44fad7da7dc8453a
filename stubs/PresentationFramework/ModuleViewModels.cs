// Stand-in for the WPF names that a module's view models reach while they are built and run (see
// Application.cs): the types they keep or make (converters, bindings, brushes, controls) load only when
// these exist. Only the members reached are declared; nothing is drawn or bound.
using System.Globalization;

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}

namespace System.Windows.Data
{
    /// <summary>A binding the view models read their source and property name from.</summary>
    public class Binding
    {
        public Binding()
        {
        }

        public Binding(string path)
        {
            Path = new PropertyPath(path);
        }

        public object Source { get; set; }

        public PropertyPath Path { get; set; }
    }
}

namespace System.Windows
{
    public sealed class PropertyPath
    {
        public PropertyPath(string path, params object[] pathParameters)
        {
            Path = path;
        }

        public string Path { get; set; }
    }

    public class Style
    {
    }
}

namespace System.Windows.Controls
{
    public class ContentControl : Control
    {
        public object Content { get; set; }
    }
}
