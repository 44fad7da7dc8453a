using System;
using System.Windows;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Seldavex.MvvmTools.Interfaces
{
    /// <summary>
    /// A button shown at the bottom of a dialog; pressing it ends the dialog with its ButtonType.
    /// </summary>
    public class DialogButton : PropertyChangeHelper
    {
        private readonly Func<bool> m_isEnabled;

        public DialogButton(ButtonType buttonType)
        {
            ButtonType = buttonType;
        }

        /// <summary>
        /// The button is enabled while <paramref name="isEnabled"/> returns true; the dialog's
        /// Update asks again.
        /// </summary>
        public DialogButton(ButtonType buttonType, Func<bool> isEnabled)
            : this(buttonType)
        {
            m_isEnabled = isEnabled;
        }

        public ButtonType ButtonType { get; }

        /// <summary>Where the button stands in the button row.</summary>
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Right;

        public bool IsEnabled => m_isEnabled?.Invoke() ?? true;

        /// <summary>Raises IsEnabled anew.</summary>
        public void Update() => OnPropertyChanged(nameof(IsEnabled));
    }
}
