using System.Collections.Generic;
using System.Windows;

namespace Seldavex.MvvmTools.Interfaces
{
    /// <summary>
    /// A dialog with a text and buttons; MessageBoxResult is the pressed button as a MessageBoxResult.
    /// </summary>
    public interface IMessageBoxViewModel : IDialogViewModel
    {
        string Text { get; set; }
        IList<DialogButton> Buttons { get; set; }
        MessageBoxResult MessageBoxResult { get; }
    }
}
