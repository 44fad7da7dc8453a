using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Common.Print.ViewModels.Standard;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Interfaces;

namespace Common.Print.Views.Standard
{
    /// <summary>
    /// Edits the text element: the editor works on a copy of its document, and each edit is written
    /// back to the element as its text.
    /// </summary>
    public partial class TextElementSettingsView : UserControl
    {
        public TextElementSettingsView(PrintTextElementViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            Loaded += (s, e) => Editor.TextChangedCommand = new Command(() =>
            {
                var range = new TextRange(Editor.Document.ContentStart, Editor.Document.ContentEnd);
                using (var stream = new MemoryStream())
                {
                    range.Save(stream, DataFormats.Rtf);
                    viewModel.Text = Encoding.Default.GetString(stream.ToArray());
                }
                ((IBindableRichTextBoxViewModel)viewModel).TextChanged();
            });
        }
    }
}
