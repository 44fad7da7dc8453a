// Stand-in for WPF's PresentationFramework under Mono, for the unit tests only: Mono has no WPF, so
// code that asks for the running application (e.g. a resource lookup) cannot load there. Only the
// members reached are declared: outside a WPF program there is no application and no resource.
namespace System.Windows
{
    public class Application
    {
        public static Application Current => null;

        public object TryFindResource(object resourceKey) => null;
    }
}
