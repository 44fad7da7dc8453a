using System.Windows.Input;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Interfaces;

namespace Seldavex.MvvmTools.Controls
{
    /// <summary>
    /// Data context of a dialog window: hosts the dialog view model shown in it and hands the
    /// window's keys and close requests on to that dialog.
    /// </summary>
    public class DialogViewModel : PropertyChangeHelper
    {
        private IDialogViewModel m_dialog;

        /// <summary>
        /// The dialog shown in the window.
        /// </summary>
        public IDialogViewModel Dialog
        {
            get => m_dialog;
            private set => SetProperty(value, ref m_dialog);
        }

        /// <summary>
        /// Places the dialog in the window and marks it shown; false when there is no dialog.
        /// </summary>
        public bool Show(IDialogViewModel dialog)
        {
            if (dialog == null)
            {
                return false;
            }
            Dialog = dialog;
            dialog.IsShown = true;
            return true;
        }

        /// <summary>
        /// The window may close unless its dialog refuses.
        /// </summary>
        public bool CanClose => m_dialog?.CanClose ?? true;

        public bool HandleKeyDown(Key key, bool repeat)
        {
            return m_dialog != null && m_dialog.HandleKeyDown(key, repeat);
        }

        public bool HandleKeyUp(Key key)
        {
            return m_dialog != null && m_dialog.HandleKeyUp(key);
        }
    }
}
