// Stand-in for WPF's PresentationFramework under Mono, for the unit tests only: Mono has no WPF, so
// code that asks for the running application (e.g. a resource lookup) cannot load there. Only the
// members reached are declared: the application of the tests holds no resource and, made on a
// thread of its own that runs no dispatcher, has no dispatcher (code then takes its own thread's, as
// outside a WPF program); the resource assembly is the one a test sets.
namespace System.Windows
{
    public class Application : System.Windows.Threading.DispatcherObject
    {
        public static Application Current => s_current ?? (s_current = Create());

        private static Application s_current;

        private static Application Create()
        {
            Application application = null;
            var thread = new System.Threading.Thread(() => application = new Application());
            thread.Start();
            thread.Join();
            return application;
        }

        public object TryFindResource(object resourceKey) => null;

        public object FindResource(object resourceKey) => null;

        public void Shutdown(int exitCode)
        {
        }

        /// <summary>The assembly whose folder the program's files lie in: as in WPF, the entry assembly unless set.</summary>
        public static Reflection.Assembly ResourceAssembly
        {
            get => s_resourceAssembly ?? (s_resourceAssembly = Reflection.Assembly.GetEntryAssembly());
            set => s_resourceAssembly = value;
        }

        private static Reflection.Assembly s_resourceAssembly;

        /// <summary>
        /// Outside a WPF program no XAML is read into a view: each element its XAML names (a field
        /// of a WPF element type still empty) is a plain new element, for the view's code to fill.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            foreach (var field in component.GetType().GetFields(Reflection.BindingFlags.Instance | Reflection.BindingFlags.NonPublic | Reflection.BindingFlags.DeclaredOnly))
            {
                if (field.FieldType.Assembly == typeof(Application).Assembly && field.GetValue(component) == null && field.FieldType.GetConstructor(Type.EmptyTypes) != null)
                    field.SetValue(component, Activator.CreateInstance(field.FieldType));
            }
        }
    }
}
