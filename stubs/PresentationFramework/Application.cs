// Stand-in for WPF's PresentationFramework under Mono, for the unit tests only: Mono has no WPF, so
// code that asks for the running application (e.g. a resource lookup) cannot load there. Only the
// members reached are declared: outside a WPF program there is no application (unless a test makes
// one) and no resource; the resource assembly is the one a test sets.
namespace System.Windows
{
    public class Application : Threading.DispatcherObject
    {
        /// <summary>As in WPF, the application made is the current one.</summary>
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public object TryFindResource(object resourceKey) => null;

        public void Shutdown(int exitCode)
        {
        }

        public object FindResource(object resourceKey) => null;

        /// <summary>The assembly whose folder the program's files lie in: as in WPF, the entry assembly unless set.</summary>
        public static Reflection.Assembly ResourceAssembly
        {
            get => s_resourceAssembly ?? (s_resourceAssembly = Reflection.Assembly.GetEntryAssembly());
            set => s_resourceAssembly = value;
        }

        private static Reflection.Assembly s_resourceAssembly;

        /// <summary>Outside a WPF program there is no XAML to load into a view: it stays as its code made it.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
        }
    }
}
