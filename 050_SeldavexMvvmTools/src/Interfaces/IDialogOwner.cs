using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Seldavex.MvvmTools.Interfaces
{
    /// <summary>
    /// Creates what the dialog helper shows: the view model hosting a dialog in its window, the
    /// message box and input box view models, and the dialog window.
    /// </summary>
    public interface IDialogOwner
    {
        DialogViewModel CreateDialogViewModel();
        IMessageBoxViewModel CreateMessageBoxViewModel();
        IInputBoxViewModel CreateInputBoxViewModel();
        BaseStyledWindow CreateDialogWindow();
    }
}
