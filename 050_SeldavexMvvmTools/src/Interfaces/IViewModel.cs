using System.Windows;

namespace Seldavex.MvvmTools.Interfaces
{
    /// <summary>
    /// A view model that owns its view.
    /// </summary>
    public interface IViewModel
    {
        FrameworkElement View { get; }
    }
}
