// Stand-in for WPF's UserControl under Mono, for the unit tests only (see Application.cs): a view
// made by a view model loads only when its base type exists. No XAML is loaded into it (see
// Application.LoadComponent); it only holds the data context its code sets.
namespace System.Windows.Controls
{
    public class UserControl : Control
    {
    }
}
