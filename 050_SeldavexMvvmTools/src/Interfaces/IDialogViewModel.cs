using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Seldavex.MvvmTools.Interfaces
{
    /// <summary>
    /// A view model shown as a dialog. Setting IsShown to false closes its window; Result holds the
    /// button it ended with.
    /// </summary>
    public interface IDialogViewModel : IViewModel, INotifyPropertyChanged
    {
        string Title { get; set; }
        UIElement Icon { get; set; }
        ICommand HelpCommand { get; }
        /// <summary>
        /// The view model (or view) whose window owns the dialog; null means the current root.
        /// </summary>
        object OwnerViewModel { get; }
        ButtonType Result { get; }
        bool IsShown { get; set; }
        bool CanClose { get; }
        bool HandleKeyDown(Key key, bool repeat);
        bool HandleKeyUp(Key key);
    }
}
