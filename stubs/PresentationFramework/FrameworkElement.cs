// Stand-in for WPF's FrameworkElement under Mono, for the unit tests only: view models keep their
// view in a field of this type, so the view model types load only when it exists. It holds only the
// data context a view's code sets and, as in WPF, the dispatcher of the thread it was made on; nothing
// is drawn.
namespace System.Windows
{
    public class FrameworkElement : System.Windows.Threading.DispatcherObject
    {
        public object DataContext { get; set; }

        public Style Style { get; set; }

        public Thickness Margin { get; set; }
    }
}
