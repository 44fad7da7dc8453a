/*
 * Journal content kept as text bytes, with a creation date and an optional group date. Text can be
 * set or appended and a module selected. Per-module items can be fetched, editing ended, and the
 * content copied into another journal.
 */
using Seldavex.MvvmTools.Interfaces;
using Common.Interfaces.Enums;
using System;
using System.Collections.Generic;

namespace Common.Interfaces.Data
{
    public interface IJournalData : IObservableData, Seldavex.MvvmTools.Interfaces.IBindableRichTextBoxViewModel
    {
        DateTime CreateDate { get; set; }
        byte[] TextData { get; set; }

        /// <summary> This date can be null when serialized. </summary>
        DateTime? Group { get; set; }

        void SetText(string text);
        void AddText(string text);
        void SelectModule(ModuleId? moduleId);
        IDictionary<ModuleId, IJournalItem> GetItems();
        void EndEdit();
        void CopyTo(IJournalData journal);
    }
}
