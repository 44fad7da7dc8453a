using System;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Interfaces;

namespace Seldavex.MvvmTools.Controls
{
    /// <summary>
    /// Dialog owner made of the program's factories for its message box, input box and dialog
    /// window; the window's data context is a plain DialogViewModel.
    /// </summary>
    public class BaseDialogOwner : IDialogOwner
    {
        private readonly Func<IMessageBoxViewModel> m_createMessageBox;
        private readonly Func<IInputBoxViewModel> m_createInputBox;
        private readonly Func<BaseStyledWindow> m_createWindow;

        public BaseDialogOwner(Func<IMessageBoxViewModel> createMessageBox, Func<IInputBoxViewModel> createInputBox, Func<BaseStyledWindow> createWindow)
        {
            m_createMessageBox = createMessageBox;
            m_createInputBox = createInputBox;
            m_createWindow = createWindow;
        }

        public virtual DialogViewModel CreateDialogViewModel() => new DialogViewModel();

        public IMessageBoxViewModel CreateMessageBoxViewModel() => m_createMessageBox?.Invoke();

        public IInputBoxViewModel CreateInputBoxViewModel() => m_createInputBox?.Invoke();

        public BaseStyledWindow CreateDialogWindow() => m_createWindow?.Invoke();
    }
}
