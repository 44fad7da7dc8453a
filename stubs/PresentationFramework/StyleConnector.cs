// Stand-in for WPF's IStyleConnector under Mono, for the unit tests only (see Application.cs): a view
// whose XAML hooks events inside its templates implements it, so the view loads only when it exists.
// Nothing calls it here: no XAML is loaded (see Application.LoadComponent).
namespace System.Windows.Markup
{
    public interface IStyleConnector
    {
        void Connect(int connectionId, object target);
    }
}
