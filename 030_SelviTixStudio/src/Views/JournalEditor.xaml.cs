/*
 * Journal editing window that keeps a RichTextBox in step with the CurrentJournal of a
 * JournalEditorViewModel. It follows that view model's PropertyChanged and swaps in the journal's
 * FlowDocument whenever the DataContext or CurrentJournal changes. User edits are reported back
 * through the journal's TextChanged callback, and a flag set during each swap keeps document
 * replacement from counting as an edit. The window also handles Ctrl+Z undo and Ctrl+Shift+Z redo,
 * zoom commands and opening the snippets window.
 */
using System;
using SelviTix.Studio.ViewModels;
using System.Windows;
using System.Windows.Input;
using Common.SybeVel;
using Common.SybeVel.Controls;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace SelviTix.Studio.Views
{
    /// <summary>
    /// Interaction logic for JournalEditor.xaml
    /// </summary>
    public partial class JournalEditor : StyledWindow
    {
        public JournalEditor()
        {
            // The RichTextBox is handed to whichever view model is the DataContext at load time; a
            // later DataContext change does not pass it on.
            Loaded += (s, e) =>
            {
                if (s is FrameworkElement control)
                    if (control.DataContext is JournalEditorViewModel vm)
                        vm.RichTextBox = RichTextBox;
            };
            
            // The editor shows the document of the journal being edited.
            DataContextChanged += (s, e) =>
            {
                // Unsubscribing from the old view model stops its CurrentJournal changes from
                // redrawing this editor.
                if (e.OldValue is JournalEditorViewModel oldViewModel)
                    oldViewModel.PropertyChanged -= OnViewModelPropertyChanged;
                if (e.NewValue is JournalEditorViewModel newViewModel)
                    newViewModel.PropertyChanged += OnViewModelPropertyChanged;
                ShowDocument();
            };

            // These get-only properties raise no change notification, so they are assigned before
            // InitializeComponent creates the XAML that uses them.
            ZoomInCommand = new Command(() => ChangeZoom(1));
            ZoomOutCommand = new Command(() => ChangeZoom(-1));
            
            InitializeComponent();
        }

        internal void OnClosed(object sender, EventArgs e)
        {
            if (DataContext is JournalEditorViewModel viewModel)
            {
                viewModel.CurrentJournal = null;
            }
        }

        internal void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Only Ctrl+Z with neither Alt nor the Windows key held counts, and Shift turns undo
            // into redo. Marking the event handled keeps later handlers in the route from acting
            // on the same keys.
            if (e.Key == Key.Z && ((Keyboard.Modifiers & (ModifierKeys.Alt | ModifierKeys.Windows)) == 0) &&
                (Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                    RichTextBox.Redo();
                else
                    RichTextBox.Undo();

                e.Handled = true;
            }

        }

        private JournalEditorViewModel JournalEditorViewModel => DataContext as JournalEditorViewModel;

        private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(JournalEditorViewModel.CurrentJournal))
                ShowDocument();
        }

        private bool m_isShowingDocument;

        private void ShowDocument()
        {
            // Setting Document can raise TextChanged, and the flag lets OnTextChanged ignore that.
            m_isShowingDocument = true;
            // With no view model, no journal, or a journal that is not JournalData, a fresh empty
            // FlowDocument is shown.
            RichTextBox.Document = (JournalEditorViewModel?.CurrentJournal as Common.Data.Common.JournalData)?.Document ?? new System.Windows.Documents.FlowDocument();
            m_isShowingDocument = false;
        }

        /// <summary>Each edit is reported to the journal, which then keeps the new text.</summary>
        private void OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (!m_isShowingDocument)
                JournalEditorViewModel?.CurrentJournal?.TextChanged?.Invoke();
        }

        private void OnSnippetsClick(object sender, RoutedEventArgs e)
        {
            // A new snippets window opens on each click, with the editor view model's
            // JournalSnippetsViewModel as its DataContext.
            var journalSnippets = new JournalSnippets(JournalEditorViewModel?.JournalSnippetsViewModel);
            journalSnippets.Show();
        }


        public ICommand ZoomInCommand {get;}
        public ICommand ZoomOutCommand {get;}

        /// <summary>
        /// Holding Ctrl resets the zoom to 1; otherwise each step adds or subtracts 0.1. The result
        /// is kept only when it lies strictly between 0.5 and 3: zooming in from 2.95 gives 3.05,
        /// so the zoom stays at 2.95.
        /// </summary>
        private void ChangeZoom(int dir)
        {
            var desiredZoom = JournalEditorViewModel.JournalZoom;
            if (KeyboardHelper.IsCtrlDown)
                desiredZoom = 1;
            else
                desiredZoom += dir * .1;

            if (desiredZoom > .5 && desiredZoom < 3)
                JournalEditorViewModel.JournalZoom = desiredZoom;
        }
    }
}
