using System;
using System.Windows;
using System.Windows.Input;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Seldavex.MvvmTools.Interfaces
{
    /// <summary>
    /// A button shown at the bottom of a dialog; pressing it ends the dialog with its ButtonType.
    /// </summary>
    public class DialogButton : PropertyChangeHelper
    {
        private readonly Func<bool> m_isEnabled;
        private readonly string m_text;
        private bool m_enabled = true;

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

        /// <summary>
        /// A button with its own <paramref name="text"/> in place of the button type's text.
        /// </summary>
        public DialogButton(ButtonType buttonType, string text)
            : this(buttonType)
        {
            m_text = text;
        }

        /// <summary>
        /// A button that runs <paramref name="command"/> instead of closing the dialog; it is
        /// enabled while the command can run with the parameter given to Update.
        /// </summary>
        public DialogButton(ButtonType buttonType, ICommand command)
            : this(buttonType)
        {
            Command = command;
        }

        public ButtonType ButtonType { get; }

        /// <summary>The shown text: the given one, else the localized button type.</summary>
        public string Text => m_text ?? ButtonType.Convert();

        /// <summary>A small button (e.g. the list helpers beside the main buttons).</summary>
        public bool Small { get; set; }

        public ICommand Command { get; }

        public object CommandParameter { get; private set; }

        /// <summary>Where the button stands in the button row.</summary>
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Right;

        /// <summary>How the dialog draws the button: icon beside the text, border, size, padding, keyboard focus.</summary>
        public object Icon { get; set; }

        public Thickness BorderThickness { get; set; } = new Thickness(1);

        public double MinWidth { get; set; }

        public Thickness Padding { get; set; }

        public bool Focusable { get; set; } = true;

        /// <summary>
        /// Set directly only for a button without a condition or command.
        /// </summary>
        public bool IsEnabled
        {
            get => m_isEnabled?.Invoke() ?? Command?.CanExecute(CommandParameter) ?? m_enabled;
            set
            {
                m_enabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Raises IsEnabled anew.</summary>
        public void Update() => OnPropertyChanged(nameof(IsEnabled));

        /// <summary>Keeps the parameter for the button's command and raises IsEnabled anew.</summary>
        public void Update(object commandParameter)
        {
            CommandParameter = commandParameter;
            Update();
        }
    }
}
