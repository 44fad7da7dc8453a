/*
 * Keeps journal text as RTF, stored either as one raw byte cache (TextData) or as per-module items
 * in a SortedDictionary. The cache is parsed lazily, on first need, and then dropped. A lazily
 * created FlowDocument shows either the selected module's item or, when no module is selected, a
 * document merged from all items. SelectModule first writes the edited document back into the
 * current item (StoreItem) and then reloads the document for the new module. While it reloads,
 * m_ignoreChanges keeps IsModified and HasNewData from being raised. The whole object is written
 * to and read from streams as JSON, with the text carried in TextData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Documents;
using Common.Data.Helpers;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Data.Common
{
    public class JournalData : ObservableData, IJournalData
    {
        # region Inner classes

        public class JournalItem : IJournalItem
        {
            #region implementing IJournalItem
            public ModuleId ModuleId { get; set; }
            public string RtfString { get; set; }

            public bool IsModified { get; set; }

            /// <summary>
            /// An item counts as having data only if its RTF, turned into plain text, holds
            /// something other than whitespace.
            /// </summary>
            public bool HasData => !string.IsNullOrWhiteSpace(RtfHelper.RtfToPlain(RtfString));

            #endregion
        }
        #endregion

        #region members
        /// <summary>
        /// Raw RTF bytes from the TextData setter; set back to null once ParseByteCache has turned
        /// them into m_items.
        /// </summary>
        private byte[] m_byteCache;
        protected System.DateTime m_createDate = System.DateTime.Now;
        protected FlowDocument m_flowDocument;
        /// <summary>
        /// Null means the overall view, where the document shows all items merged and edits are not
        /// tracked.
        /// </summary>
        private ModuleId? m_moduleId;
        /// <summary>
        /// True only while SelectModule reloads the document, so the load itself is not taken as a
        /// user edit.
        /// </summary>
        private bool m_ignoreChanges;
        protected SortedDictionary<ModuleId, IJournalItem> m_items;
        #endregion

        #region constructors

        public JournalData()
        {
        }

        /// <summary>
        /// CopyTo carries only CreateDate and TextData, so the new journal starts with an unparsed
        /// cache and no document.
        /// </summary>
        public JournalData(IJournalData journal)
        {
            // clone journal into new object
            journal.CopyTo(this);
        }

        #endregion

        #region public methods

        /// <summary>Returns all items
        /// </summary>
        /// <returns>Dictionary with <see cref="ModuleId"/> and associated <see cref="JournalData"/> - may be empty (if there are no data).</returns>
        public IDictionary<ModuleId, IJournalItem> GetItems()
        {
            // parse byte cache if necessary
            if (m_items == null)
            {
                ParseByteCache();
            }
            // If there was no cache, or parsing failed, an empty dictionary is created and kept,
            // so items added by callers end up in this journal.
            return m_items ?? (m_items = new SortedDictionary<ModuleId, IJournalItem>());
        }

        /// <inheritdoc />
        [JsonIgnore]
        [CloneIgnore]
        public FlowDocument Document
        {
            get
            {
                if (m_flowDocument == null)
                {
                    // The document is created on first access and filled at once for the current
                    // module selection.
                    m_flowDocument = new FlowDocument();
                    UpdateModuleText();
                }
                return m_flowDocument;
            }
        }

        /// <inheritdoc />
        public DateTime CreateDate
        {
            get { return m_createDate; }
            set
            {
                if (value == m_createDate)
                {
                    return;
                }
                // A value with Unspecified kind is relabelled as Local without shifting its clock
                // time; Utc and Local values are kept as given.
                m_createDate = value.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(value, DateTimeKind.Local) : value;
                OnPropertyChanged(nameof(CreateDate));
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public virtual DateTime? Group { get; set; }


        /// <summary>
        /// Tries to get <see cref="IJournalItem"/> witch specified <paramref name="moduleId"/>.
        /// if not specified, current <see cref="ModuleId"/> is used.
        /// </summary>
        /// <param name="moduleId">Module Id to get. If not specified, current ModuleId will be used.</param>
        /// <returns>The <see cref="IJournalItem"/> if found or null.</returns>
        private IJournalItem TryGetItem(ModuleId? moduleId = null)
        {
            // With no argument and no module selected, the lookup falls back to the default
            // ModuleId value.
            return m_items != null && m_items.TryGetValue(moduleId ?? m_moduleId.GetValueOrDefault(), out IJournalItem journalData) 
                ? journalData : null;
        }

        public void SelectModule(ModuleId? moduleId)
        {
            // Selecting the module that is already selected does nothing, so nothing is stored and
            // the document is not reloaded.
            if (moduleId == m_moduleId)
            {
                return;
            }
            // store current text
            StoreItem();
            // select data for new module
            m_ignoreChanges = true;
            // The module changes only after StoreItem, so the edited text is saved under the old
            // module, not the new one.
            m_moduleId = moduleId;
            UpdateModuleText();
            m_ignoreChanges = false;
        }

        /// <summary>
        /// Writes the document's RTF into the selected module's item; it does nothing if nothing is
        /// modified or no module is selected.
        /// </summary>
        internal void StoreItem()
        {
            // if not modified, skip
            if (!IsModified)
            {
                return;
            }
            // get current item...
            ModuleId? moduleId = m_moduleId;
            if (moduleId == null)
            {
                return;
            }
            var journalData = TryGetItem();
            // ...or create new one
            if (journalData == null)
            {
                // A missing item is created already marked modified, so the block below writes the
                // RTF into it.
                journalData = new JournalItem()
                {
                    ModuleId = moduleId.GetValueOrDefault(),
                    IsModified = true
                };
                if (m_items == null)
                {
                    m_items = new SortedDictionary<ModuleId, IJournalItem>();
                }
                m_items[journalData.ModuleId] = journalData;
            }
            // store RTF
            if (journalData != null && journalData.IsModified)
            {
                journalData.RtfString = RtfHelper.GetRtf(m_flowDocument);
                // Only the item's flag is cleared here; the journal-level IsModified keeps its
                // value.
                journalData.IsModified = false;
            }
        }

        private void UpdateModuleText()
        {
            if (m_flowDocument == null)
            {
                return;
            }
            m_flowDocument.Blocks.Clear();
            // If the cache is still unparsed, ParseByteCache fills m_items and calls this method
            // again; by then the cache is null, so the inner call goes straight to rendering.
            ParseByteCache();  // cache may not be parsed at this time
            // FlowDocument should already be empty
            if (m_moduleId == null)
            {
                // show overall data from cache
                RtfHelper.SetBytes(RtfHelper.GetBytes(MakeDocument()), m_flowDocument);
                return;
            }
            // get data for selected module
            RtfHelper.SetBytes(RtfHelper.ToBytes(TryGetItem()?.RtfString), m_flowDocument);
        }

        /// <inheritdoc />
        public void CopyTo(IJournalData journal)
        {
            // A null target is ignored.
            if (journal == null)
            {
                return;
            }
            // set properties
            journal.CreateDate = CreateDate;
            // Reading TextData here rebuilds the bytes from the items if the cache was already
            // parsed.
            journal.TextData = TextData;
        }

        [JsonIgnore]
        [CloneIgnore]
        public Action TextChanged
        {
            get
            {
                // Each read returns a new delegate; it marks the journal changed only when a
                // module is selected and no reload is running.
                return () =>
                {
                    if (m_ignoreChanges || m_moduleId == null)
                    {
                        return;
                    }
                    // The chain sets HasNewData first and then IsModified, both to true.
                    IsModified = HasNewData = true;
                    OnPropertyChanged(nameof(HasData));
                };
            }
        }

        [JsonIgnore]
        [CloneIgnore]
        public override Boolean HasData
        {
            get
            {
                // unparsed cache or any item with text
                if ((m_byteCache != null && m_byteCache.Length > 0) || (m_items != null && m_items.Values?.Any(i=>i.HasData) == true))
                {
                    return true;
                }
                // check data is relevant
                var flowDocument = m_flowDocument;
                if (flowDocument?.Blocks == null || flowDocument.Blocks.Count == 0)
                {
                    return false;
                }
                // check whether the content is empty (not just whitespace)
                var contentStart = Document.ContentStart.GetNextInsertionPosition(LogicalDirection.Forward);
                var contentEnd = Document.ContentEnd.GetNextInsertionPosition(LogicalDirection.Backward);
                return contentStart.CompareTo(contentEnd) != 0;
            }
        }

        private FlowDocument MakeDocument()
        {
            ParseByteCache();
            // With a module selected, pending edits are stored first so the merge includes them;
            // in the overall view StoreItem returns at once.
            StoreItem();
            if (m_items == null || !m_items.Any())
            {
                return null;     // no items to pass data from
            }
            // create new document
            var document = new FlowDocument();
            foreach (var item in m_items.Values)
            {
                // Items are added in ModuleId order, because SortedDictionary enumerates them
                // sorted by key.
                JournalHelper.AddJournalItemToDocument(item, document);
            }
            // Items may add no blocks; then null is returned, just as for no items.
            if (document.Blocks.Count == 0)
            {
                return null;
            }
            // set current properties
            RtfHelper.CopyDocumentProperties(m_flowDocument, document);
            return document;
        }

        /// <summary>Parses journal data from cache (if present).
        /// </summary>
        private void ParseByteCache()
        {
            try
            {
                // no data
                if (m_byteCache == null)
                {
                    return;
                }
                // parse cache
                var cache = m_byteCache;
                // The field is cleared before parsing, so the nested UpdateModuleText call and
                // later calls do not parse again; if parsing throws, the cache stays cleared and
                // is not tried again.
                m_byteCache = null; // don't parse more than once
                // The bytes are turned into a string and sanitized for XML, then JournalHelper
                // splits the result into per-module items.
                string rtfString = XmlHelper.SanitizeXmlString(RtfHelper.ToString(cache));
                m_items = JournalHelper.JournalItemsFromRtf(rtfString);

                // update text
                UpdateModuleText();
            }
            catch (Exception e)
            {
                // Exceptions are logged and swallowed, so callers go on with whatever m_items
                // holds.
                ErrorLogger.Log("NoahJournal", e);
            }
        }

        [CustomClone]
        public byte[] TextData
        {
            // Returns the raw cache while it is unparsed; otherwise it rebuilds the bytes from the
            // merged document of all items.
            get { return m_byteCache ?? RtfHelper.GetBytes(MakeDocument()); }
            set
            {
                m_byteCache = value;
                // New bytes replace all items; they are parsed later, or at once when a document
                // is shown.
                m_items = null;
                if (m_flowDocument == null)
                {
                    return;
                }
                // update FlowDocument only for "master" journal
                if (value != null)
                {
                    ParseByteCache();
                }
                else
                {
                    // Setting null empties the shown document; GetItems will then hand out a new
                    // empty dictionary.
                    m_flowDocument.Blocks.Clear();
                }
            }
        }

        /// <inheritdoc />
        public virtual void SetText(string text)
        {
            // The document is created through the Document property if needed, then cleared
            // before AddText adds the new text.
            Document.Blocks.Clear();
            // SetText("x") leaves the document holding a single paragraph "x".
            AddText(text);
        }

        /// <inheritdoc />
        public virtual void AddText(string text)
        {
            // Null text is ignored; the IsModified flag only takes effect when a module is
            // selected.
            if (text != null)
            {
                // plain text is added to flow document as individual paragraphs
                Document.Blocks.Add(new Paragraph(new Run(text)));
                IsModified = true;
            }
        }

        /// <summary>
        /// Writes any pending edit of the selected module into its item; in the overall view there
        /// is nothing to store.
        /// </summary>
        public void EndEdit()
        {
            if (m_moduleId != null)
            {
                // store modified items
                StoreItem();
            }
        }
        #endregion

        #region not implementing/overriding

        /// <inheritdoc />
        [JsonIgnore]
        [CloneIgnore]
        public override bool HasNewData
        {
            get { return base.HasNewData; }
            set
            {
                // Writes are dropped during a reload and in the overall view, the same rule
                // TextChanged follows.
                if (!m_ignoreChanges && m_moduleId != null)
                {
                    base.HasNewData = value;
                }
            }
        }

        /// <inheritdoc />
        [JsonIgnore]
        [CloneIgnore]
        public override Boolean IsModified
        {
            get { return base.IsModified; }
            set
            {
                if (m_ignoreChanges || m_moduleId == null)
                {
                    return;
                }
                base.IsModified = value;
                // modify current item, too
                var item = TryGetItem();
                if (item != null)
                {
                    // The flag is copied to the current item, so StoreItem writes its RTF the next
                    // time it runs.
                    item.IsModified = value;
                }
            }
        }

        ///<inheritdoc />
        /// <remarks>Also clones RTF.</remarks>
        public override object Clone()
        {
            var clone = (JournalData) base.Clone();
            // The clone gets its own array copy of the bytes as an unparsed cache, not a reference
            // to these bytes.
            clone.TextData = TextData?.ToArray();
            return clone;
        }
        #endregion

        #region backup
        /// <summary>
        /// Serializes this object as JSON into the stream; members marked JsonIgnore are left out.
        /// Errors are logged and the method returns false.
        /// </summary>
        public bool SaveBackup(Stream stream, bool leaveOpen = false)
        {
            try
            {
                // Disposing the writer also closes the caller's stream, unless it is to stay open.
                using (var writer = new StreamWriter(stream, System.Text.Encoding.UTF8, 1024 * 4, leaveOpen))
                {
                    var serializer = JsonTools.DefaultSerializer();
                    serializer.Serialize(writer, this);
                    writer.Flush();
                }
                return true;
            }
            catch (Exception e)
            {
                ErrorLogger.Log("JournalBackup", e.ToString());
            }
            return false;
        }

        public bool LoadBackup(Stream stream)
        {
            try
            {
                using (var reader = new StreamReader(stream, System.Text.Encoding.UTF8))
                {
                    var serializer = JsonTools.DefaultSerializer();
                    // Populate fills this existing instance rather than creating a new one;
                    // disposing the reader also closes the stream.
                    serializer.Populate(reader, this);
                    // finish initialization
                    OnPropertyChanged(nameof(HasData));
                    OnPropertyChanged(nameof(HasNewData));

                    // Clears the modified flag after loading; the setter ignores this when no
                    // module is selected.
                    IsModified = false;
                    return true;
                }
            }
            catch (Exception e)
            {
                ErrorLogger.Log("JournalBackup", e);
            }
            return false;
        }
        #endregion
    }
}
