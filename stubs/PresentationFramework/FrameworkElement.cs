// Stand-in for WPF's FrameworkElement under Mono, for the unit tests only: view models keep their
// view in a field of this type, so the view model types load only when it exists. Empty; no WPF
// element is ever made from it.
namespace System.Windows
{
    public class FrameworkElement
    {
    }
}
