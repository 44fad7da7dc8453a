// Stand-in for WPF's Binding and PropertyPath under Mono, for the unit tests only (see Application.cs):
// module actions follow a property that a binding names, so they load only when these exist. The
// binding holds its source and path; nothing binds through it.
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
}

namespace System.Windows.Data
{
    public class Binding
    {
        public object Source { get; set; }

        public PropertyPath Path { get; set; }
    }
}
