/*
 * A journal print element that renders journal entries into a FlowDocument, filtered by the
 * modules ticked in its settings. Load builds the module list from the shown-modules setting, or
 * from every ModuleId when that setting is absent, with each id mapped through TranslateModuleId.
 * It then applies default selections when none are ticked and calls LoadText. LoadText runs again
 * when the client, the plain-text flag or a module tick changes. The list is rebuilt, keeping the
 * current ticks, when the settings collection changes. JSON holds SelectedModules, IsPlainText and
 * JournalHeader, and assigning SelectedModules rebuilds AvailableModules with those ids ticked.
 */
using Common.Config;
using Common.Config.Suite;
using Common.Data.Common;
using Common.Data.Helpers;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.Print.Data.Enums;
using Common.Print.Model;
using Common.Print.Views.Standard;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Documents;



namespace Common.Print.ViewModels.Standard
{
    [JsonObject(MemberSerialization.OptIn)]
    public class PrintJournalElementViewModel : PrintElementViewModel
    {
        private FlowDocument m_flowDocument;

        private IList<ModuleSelectionViewModel> m_availableModules;
        /// <summary>
        /// Either the settings collection, watched through a weak handler, or a locally built
        /// fallback; InitShownModules fills it once.
        /// </summary>
        private IObservableCollection<ModuleId> m_shownModules;

        private   bool m_isPlainText;


        public PrintJournalElementViewModel()
        {
            Name = Localization.Properties.Resources.Journal;
            GroupId = "General";
            HasFontSize = true;
        }

        public override double? DefaultWidth
        {
            get
            {
                return 745;
            }
        }

        public override double? DefaultHeight
        {
            get
            {
                return 190;
            }
        }

        public override bool Load(bool printing)
        {
            base.Load(printing);

            Content = new PrintJournalElementView();
            // Deserializing SelectedModules may already have built the list, so it is built here
            // only when it is still null.
            if (m_availableModules == null)
                UpdateAvailableModules();

            if (!printing)
                SettingsView = new PrintJournalSettingsView(this);

            // Needs the list built above; defaults are applied only when no module is ticked.
            if (!m_availableModules.Any(m => m.IsSelected))
                SelectDefaultModules();

            LoadText();

            return true;
        }

        private void SelectDefaultModules()
        {
            var defaultGroupIds = GroupIds();
            if (defaultGroupIds != null && defaultGroupIds.Any())
            {
                // Ticks only the default group ids that are module ids, are translated, and are
                // also in the shown set; every other entry is unticked.
                var selectedModuleIds = m_shownModules
                    .Intersect(defaultGroupIds.Where(m => m.IsModuleId()).Select(m => TranslateModuleId(m.ToModuleId())))
                    .Distinct();
                foreach (var module in m_availableModules)
                    module.IsSelected = selectedModuleIds.Contains(module.ModuleId);
            }
            // UpdateAvailableModules always adds a None entry, so this lookup finds one and the
            // General row ends up ticked.
            m_availableModules.FirstOrDefault(m => m.ModuleId == ModuleId.None).IsSelected = true;
        }

        /// <summary>
        /// Maps an id to the module its data is saved in, and maps ids that cannot print to None,
        /// so several ids can collapse to one value; callers therefore apply Distinct.
        /// </summary>
        private ModuleId TranslateModuleId(ModuleId moduleId)
        {
            moduleId = moduleId.DataSaveIn();
            if (!moduleId.CanPrint())
                moduleId = ModuleId.None;
            return moduleId;
        }

        private void InitShownModules()
        {
            if (m_shownModules != null)
                return;
            m_shownModules = SeldavexServiceProvider.Resolve<ISettingsManager>().GetSetting<ShownModuleSettings>()?.ModuleIds;
            if (m_shownModules != null)
                m_shownModules.AddWeakCollectionChangeHandler(OnShownModulesCollectionChanged);
            else
            {
                // Fallback when no setting exists: every ModuleId value, translated and
                // deduplicated, with no change handler attached.
                m_shownModules = Enum.GetValues(typeof(ModuleId)).Cast<ModuleId>().Select(m => TranslateModuleId(m)).Distinct().ToObservableCollection();
            }
        }

        [JsonProperty]
        public IList<ModuleId> SelectedModules
        {
            get => m_availableModules?.Where(m => m.IsSelected).Select(m => m.ModuleId).ToList();
            set => UpdateAvailableModules(value);
        }

        private void UpdateAvailableModules(IList<ModuleId> selectedModuleIds = null)
        {
            m_availableModules = null;
            InitShownModules();

            m_availableModules = new List<ModuleSelectionViewModel>();
            var showedModules = m_shownModules.Select(m => TranslateModuleId(m)).Distinct();
            // Union keeps saved selections visible even when they are no longer shown. Example:
            // shown {A, B} and selected {C} give the rows A, B and C, ordered by enum value, with
            // only C ticked, plus None when it is absent.
            if (selectedModuleIds != null)
                showedModules = showedModules.Union(selectedModuleIds);
            foreach (var id in showedModules.OrderBy(m => m))
                m_availableModules.Add(new ModuleSelectionViewModel(this, id, selectedModuleIds?.Contains(id) ?? false));
            if (!m_availableModules.Any(m => m.ModuleId == ModuleId.None))
                m_availableModules.Insert(0, new ModuleSelectionViewModel(this, ModuleId.None, false));
            OnPropertyChanged(nameof(AvailableModules));
        }

        public IList<ModuleSelectionViewModel> AvailableModules
        {
            get => m_availableModules;
        }

        public override IClient Client
        {
            get => base.Client;
            set
            {
                if (base.Client == value)
                    return;
                base.Client = value;
                LoadText();
            }
        }

        public FlowDocument Document
        {
            // Created lazily; LoadText reuses this instance and only clears its blocks.
            get { return m_flowDocument ?? (m_flowDocument = new FlowDocument()); }
        }

        [JsonProperty]
        public bool IsPlainText
        {
            get { return m_isPlainText; }
            set
            {
                if (SetProperty(value, ref m_isPlainText))
                    LoadText();
            }
        }


        /// <summary>
        /// Reads and writes PrintHeaderSettings directly, so the label is not part of this
        /// element's JSON.
        /// </summary>
        public string JournalLabel
        {
            get { return PrintHeaderSettings.JournalLabel; }
            set
            {
                if (PrintHeaderSettings.JournalLabel == value)
                    return;
                PrintHeaderSettings.JournalLabel = value;
                OnPropertyChanged(nameof(JournalLabel));
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string JournalHeader
        {
            get => m_headerText;
            set
            {
                SetProperty(value, ref m_headerText);
            }
        }

        public double JournalZoom
        {
            get
            {
                // Example: FontSize 18 gives a zoom of 1.5, and no font size gives 1.0.
                if (!FontSize.HasValue)
                    return 1.0;
                return FontSize.Value / 12.0; // Normal font size is 12
            }
        }

        private   string m_headerText;

        private void LoadText()
        {
            // Prefers the editor's current journal, then the database journal. If neither has
            // data, it takes the first stored journal, created on or before the launch session
            // date when a session exists, that holds an item for a selected module.
            var journal = SuiteProps.Resolve<IJournalEditor>()?.CurrentJournal ?? DatabaseManager.Journal;
            if (journal == null || !journal.HasData)
            {
                journal = DatabaseManager.AllJournals?
                    .Where(j => DatabaseManager.LaunchSession == null || j.CreateDate.Date <= DatabaseManager.LaunchSession.CreationDate.Date)
                    .FirstOrDefault(j => j.GetItems()?.Keys?.Any(m => SelectedModules?.Contains(m) == true) == true);
            }
            // Cleared before the null check, so a missing journal leaves an empty document rather
            // than stale content.
            Document.Blocks.Clear();
            if (journal == null)
                return;
            journal.EndEdit();

            // Before the module list exists, all items pass; after that, only items whose module
            // row is ticked.
            var items = journal.GetItems().Values.Where(i => m_availableModules == null || m_availableModules.Any(m => m.ModuleId == i.ModuleId && m.IsSelected)).ToList();
            foreach (var item in items)
                item.AddJournalItemAsPlainText(Document, items.Count < 2);

            // Plain-text mode strips all formatting from the generated content and sets the line
            // height to 1.
            if (IsPlainText)
            {
                var textRange = new TextRange(m_flowDocument.ContentStart, m_flowDocument.ContentEnd);
                textRange.ClearAllProperties();
                textRange.ApplyPropertyValue(Block.LineHeightProperty, "1");
            }
        }

        private void OnShownModulesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Carries the current ticks into the rebuilt list, so a change to the setting does not
            // drop the user's selection.
            UpdateAvailableModules(SelectedModules.ToList());
        }

        public override double? FontSize
        {
            get => base.FontSize;
            set
            {
                // JournalZoom is derived from FontSize, so its change is raised alongside.
                if (SetProperty(value, FontSize, () => base.FontSize = value))
                    OnPropertyChanged(nameof(JournalZoom));
            }
        }

        public override object Clone()
        {
            // The copy gets only these base properties; its module selection, IsPlainText and
            // JournalHeader start from their defaults.
            var copy = new PrintJournalElementViewModel
            {
                Content = Content,
                HasUnsavedData = HasUnsavedData,
                Sessions = Sessions,
                Client = Client,
                User = User,
                MinWidth = MinWidth,
                MinHeight = MinHeight,
                SettingsView = SettingsView,
                View = View,
                GroupId = GroupId,
                Name = Name,
            };
            return copy;
        }

        public override void Dispose()
        {
            base.Dispose();
            m_shownModules?.RemoveWeakCollectionChangeHandler(OnShownModulesCollectionChanged);
        }


        /// <summary>
        /// One checkbox row per module; ShortName is the short localized enum name, or the General
        /// resource for None.
        /// </summary>
        public class ModuleSelectionViewModel : PropertyChangeHelper
        {
            private readonly PrintJournalElementViewModel m_editor;

            public ModuleSelectionViewModel(PrintJournalElementViewModel editor, ModuleId moduleId, bool isSelected = false)
            {
                m_editor = editor;
                ModuleId = moduleId;
                ShortName = moduleId != ModuleId.None ? EnumLocalizationConverter.Convert(moduleId, "short") : Localization.Properties.Resources.General;
                // Set on the field rather than the property, so building the list neither reloads
                // text nor applies the at-least-one rule.
                m_isSelected = isSelected;
            }

               private bool m_isSelected;
            public bool IsSelected
            {
                get => m_isSelected;
                set
                {
                    if (SetProperty(value, ref m_isSelected))
                    {
                        // At least one row must stay ticked. Unticking the last one re-ticks the
                        // first row, whose own setter then reloads the text, so this call returns
                        // without loading.
                        if (!m_editor.AvailableModules.Any(m => m.IsSelected))
                        {
                            m_editor.AvailableModules.First().IsSelected = true;
                            return;
                        }

                        m_editor.LoadText();
                    }
                }
            }

            public ModuleId ModuleId
            {
                get;
            }

            public string ShortName
            {
                get;
            }
        }
    }
}
