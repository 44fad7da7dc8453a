using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Controls;

namespace SelviTix.Studio.ViewModels.Journal
{
    /// <summary>
    /// Ready-made texts for the journal of a module (0 for the general entry); choosing one adds it
    /// to the journal being edited. The texts are kept per module in JournalSnippets.json of the
    /// data path.
    /// </summary>
    public class JournalSnippetsViewModel : BaseViewModel
    {
        private readonly JournalEditorViewModel m_editor;

        public JournalSnippetsViewModel(JournalEditorViewModel editor, ModuleId moduleId)
        {
            m_editor = editor;
            ModuleId = moduleId;
            var all = new Dictionary<ModuleId, List<string>>();
            var path = SuiteProps.Configuration?.DataPath;
            if (path != null && File.Exists(Path.Combine(path, FileName)))
                JsonTools.Load(all, Path.Combine(path, FileName));
            Snippets = all.TryGetValue(moduleId, out var snippets) ? snippets : new List<string>();
            InsertCommand = new GenericCommand<string>(Insert);
        }

        public const string FileName = "JournalSnippets.json";

        public ModuleId ModuleId { get; }

        public IList<string> Snippets { get; }

        public ICommand InsertCommand { get; }

        private void Insert(string text)
        {
            var journal = m_editor.CurrentJournal;
            if (journal == null || journal.IsReadOnly || string.IsNullOrEmpty(text))
                return;
            journal.AddText(text);
        }
    }
}
