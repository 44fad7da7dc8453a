using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Seldavex.MvvmTools.Interfaces;

namespace Seldavex.MvvmTools.Controls
{
    /// <summary>
    /// A dialog that asks for one text with OK and Cancel; OK is refused while the validator
    /// rejects the text.
    /// </summary>
    public class BaseInputBoxViewModel : BaseDialogViewModel, IInputBoxViewModel
    {
        private string m_text;
        private string m_textTitle;

        public BaseInputBoxViewModel()
        {
            m_buttons.Add(new DialogButton(ButtonType.OK, () => Validator?.Invoke(Text) ?? true));
            m_buttons.Add(new DialogButton(ButtonType.Cancel));
        }

        public string Text
        {
            get => m_text;
            set
            {
                if (SetProperty(value, ref m_text))
                    Update();
            }
        }

        public string TextTitle { get => m_textTitle; set => SetProperty(value, ref m_textTitle); }

        public Func<string, bool> Validator { get; set; }

        /// <summary>The services the box may use; set by the program when the box is created.</summary>
        public Func<Type, object> ServiceFactory { get; set; }

        public override void Close(ButtonType buttonType)
        {
            if (buttonType.IsOK() && Validator != null && !Validator(Text))
                return;
            base.Close(buttonType);
        }

        /// <summary>The title of the text above a text box bound to Text.</summary>
        protected override FrameworkElement GenerateView()
        {
            var title = new TextBlock { Margin = new Thickness(0, 0, 0, 4) };
            title.SetBinding(TextBlock.TextProperty, new Binding(nameof(TextTitle)));
            var textBox = new TextBox { MinWidth = 250 };
            textBox.SetBinding(TextBox.TextProperty, new Binding(nameof(Text)) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            var panel = new StackPanel { Margin = new Thickness(8), DataContext = this };
            panel.Children.Add(title);
            panel.Children.Add(textBox);
            return panel;
        }
    }
}
