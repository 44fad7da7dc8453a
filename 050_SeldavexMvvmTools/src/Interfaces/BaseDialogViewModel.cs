using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Seldavex.MvvmTools.Interfaces
{
    /// <summary>
    /// Base of the dialog view models. A pressed button calls Close with its ButtonType, which
    /// stores it as Result and closes the dialog (IsShown = false). Showing the dialog calls
    /// Activate, closing it Deactivate. The view comes from GenerateView.
    /// </summary>
    public class BaseDialogViewModel : PropertyChangeHelper, IDialogViewModel
    {
        protected string m_title;
        protected UIElement m_icon;
        private ICommand m_helpCommand;
        protected IList<DialogButton> m_buttons = new List<DialogButton>();
        protected HorizontalAlignment m_buttonAlignment = HorizontalAlignment.Right;
        private bool m_isShown;
        private bool m_disableSystemClose;
        private FrameworkElement m_view;

        protected BaseDialogViewModel()
        {
            ButtonCommand = new Command(p => Pressed((DialogButton)p));
        }

        /// <summary>
        /// A dialog that shows a given view of a given view model.
        /// </summary>
        public BaseDialogViewModel(object viewModel, FrameworkElement view) : this()
        {
            view.DataContext = viewModel;
            m_view = view;
        }

        public string Title { get => m_title; set => SetProperty(value, ref m_title); }
        public UIElement Icon { get => m_icon; set => SetProperty(value, ref m_icon); }
        public ICommand HelpCommand { get => m_helpCommand; set => SetProperty(value, ref m_helpCommand); }
        public object OwnerViewModel { get; set; }
        public ButtonType Result { get; protected set; }

        /// <summary>
        /// The buttons of the dialog; the view binds each one to ButtonCommand with the button as
        /// parameter.
        /// </summary>
        public IList<DialogButton> Buttons { get => m_buttons; set => SetProperty(value, ref m_buttons); }
        public ICommand ButtonCommand { get; }

        /// <summary>Where the button row stands in the dialog.</summary>
        public HorizontalAlignment ButtonAlignment => m_buttonAlignment;

        /// <summary>Tells the view that the button list was changed in place.</summary>
        protected void ButtonsUpdated() => OnPropertyChanged(nameof(Buttons));

        /// <summary>
        /// Asked with the button type before the dialog closes (None for the window's close
        /// button); null lets every close through.
        /// </summary>
        public Func<ButtonType, bool> CanClose { get; set; }
        bool IDialogViewModel.CanClose => CanClose?.Invoke(ButtonType.None) ?? true;

        /// <summary>
        /// While true, the window's close button and the Escape key do not close the dialog.
        /// </summary>
        public bool DisableSystemClose { get => m_disableSystemClose; set => SetProperty(value, ref m_disableSystemClose); }

        public FrameworkElement View => m_view ??= GenerateView();

        protected virtual FrameworkElement GenerateView() => null;

        public virtual bool IsShown
        {
            get => m_isShown;
            set
            {
                if (SetProperty(value, ref m_isShown))
                {
                    if (value)
                    {
                        OnInitDialog();
                        Activate();
                    }
                    else
                        Deactivate();
                }
            }
        }

        /// <summary>Prepares the dialog each time it is shown; false when it could not.</summary>
        protected virtual bool OnInitDialog() => true;

        protected virtual void Activate()
        {
        }

        protected virtual void Deactivate()
        {
        }

        /// <summary>
        /// Asks the buttons anew whether they are enabled.
        /// </summary>
        public virtual void Update()
        {
            if (m_buttons == null)
                return;
            foreach (var button in m_buttons)
                button.Update();
        }

        /// <summary>
        /// An enabled button runs its command, or else closes the dialog with its type.
        /// </summary>
        public virtual void Pressed(DialogButton button)
        {
            if (!button.IsEnabled)
                return;
            if (button.Command != null)
                ExecuteCommand(button.Command, button.CommandParameter);
            else
                Close(button.ButtonType);
        }

        /// <summary>
        /// Runs the command of a button that has one, instead of closing the dialog.
        /// </summary>
        protected virtual void ExecuteCommand(ICommand command, object parameter)
        {
            if (command.CanExecute(parameter))
                command.Execute(parameter);
        }

        /// <summary>
        /// Ends the dialog with the button type, unless CanClose refuses it.
        /// </summary>
        public virtual void Close(ButtonType buttonType)
        {
            if (CanClose != null && !CanClose(buttonType))
                return;
            if (buttonType == ButtonType.OK && !OnOK())
                return;
            Result = TranslateButtonType(buttonType);
            IsShown = false;
        }

        /// <summary>
        /// Runs when the dialog is closed with OK; false keeps it open.
        /// </summary>
        protected virtual bool OnOK() => true;

        /// <summary>
        /// The result a dialog reports for the button it was closed with; the button itself by default.
        /// </summary>
        protected virtual ButtonType TranslateButtonType(ButtonType buttonType) => buttonType;

        /// <summary>
        /// Escape cancels the dialog unless DisableSystemClose is set.
        /// </summary>
        public virtual bool HandleKeyDown(Key key, bool repeat)
        {
            if (key != Key.Escape || DisableSystemClose)
                return false;
            Close(ButtonType.Cancel);
            return true;
        }

        public virtual bool HandleKeyUp(Key key) => false;
    }
}
