using System;
using System.Windows;
using Seldavex.MvvmTools.Interfaces;

namespace Seldavex.MvvmTools.Controls
{
    /// <summary>
    /// A message box shown as a dialog: a text and the buttons given by the dialog helper. The
    /// pressed button is read back as a MessageBoxResult.
    /// </summary>
    public abstract class BaseMessageBoxViewModel : BaseDialogViewModel, IMessageBoxViewModel
    {
        private string m_text;

        public string Text { get => m_text; set => SetProperty(value, ref m_text); }

        /// <summary>The services the box may use; set by the program when the box is created.</summary>
        public Func<Type, object> ServiceFactory { get; set; }

        public MessageBoxResult MessageBoxResult
        {
            get
            {
                switch (Result)
                {
                    case ButtonType.OK:
                    case ButtonType.OK_Go:
                        return MessageBoxResult.OK;
                    case ButtonType.Yes:
                        return MessageBoxResult.Yes;
                    case ButtonType.No:
                        return MessageBoxResult.No;
                    case ButtonType.None:
                        return MessageBoxResult.None;
                    default:
                        return MessageBoxResult.Cancel;
                }
            }
        }
    }
}
