/*
 * Drives the journal editor window by tracking the client journal being edited, the module filter
 * it is viewed under, and whether that journal can be saved. Activate loads the database manager's
 * current journal and the default module, then subscribes to manager changes; Deactivate clears
 * the journal, unsubscribes and queues a backup. Module choice flows both ways: a
 * ModuleSelectionViewModel turning selected calls SelectModule, which deselects the others,
 * filters the journal and rebuilds the snippets view model. Save state is recomputed whenever the
 * journal, the filter or the journal's HasNewData and IsModified flags change.
 */
using Common.Config.Suite;
using Common.Data.Common;
using Common.Data.Helpers;
using Common.Interfaces.Data;
using SelviTix.Studio.ViewModels.Journal;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Interfaces;
using Seldavex.MvvmTools.Services;
using SelviTix.Studio.Views;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Seldavex.MvvmTools.Converters;
using CollectionExtensions = Seldavex.MvvmTools.Collections.CollectionExtensions;

#nullable enable

namespace SelviTix.Studio.ViewModels
{
  public class JournalEditorViewModel : BaseViewModel, IWindowViewModel, IJournalEditor
  {
    private IJournal? m_currentJournal;
    private IModuleController? m_moduleController;
    private JournalSnippetsViewModel? m_journalSnippetsViewModel;
    /// <summary>
    /// Cached module list, null until AvailableModules is first read and reset to null when the
    /// shown-modules setting changes.
    /// </summary>
    private IList<ModuleSelectionViewModel>? m_availableModules;
    private IObservableCollection<ModuleId>? m_shownModules;
    /// <summary>
    /// When true the journal is unfiltered, and editing and saving are disabled.
    /// </summary>
    private bool m_showAll;
    private readonly AdvancedSettings m_advSettings;

    /// <summary>
    /// Primary constructor.
    /// </summary>
    public JournalEditorViewModel()
    {
      SaveCommand = new ManualCommand(Save, () => CanSave);
      ModuleCheckCommand = new GenericCommand<ModuleSelectionViewModel>(o => SelectModule(o));
      m_advSettings = SuiteProps.GetSetting<SuiteSettings>().AdvancedSettings;
    }

    /// <summary>
    /// Current database.
    /// </summary>
    private IDatabase? Database => DatabaseManager.Database;

    /// <summary>
    /// Gets currently selected client.
    /// </summary>
    private IClient? SelectedClient => Database?.SelectedClient;

    /// <summary>
    /// Gets list of client's journals.
    /// </summary>
    public IObservableCollection<IJournal>? Journals => DatabaseManager.ClientJournals;

    /// <summary>
    /// Get/set current journal.
    /// </summary>
    public IJournal? CurrentJournal
    {
      get => m_currentJournal;
      set
      {
        if (m_currentJournal == value)
          return;

        // Ends editing on the outgoing journal and drops its handler, so a replaced journal no
        // longer drives the save state.
        if (m_currentJournal != null)
        {
          m_currentJournal.PropertyChanged -= OnJournalPropertyChanged;
          m_currentJournal.EndEdit();
        }

        m_currentJournal = value;

        if (m_currentJournal != null)
        {
          m_currentJournal.PropertyChanged += OnJournalPropertyChanged;
          // In show-all mode the journal gets a null module and is not filtered; otherwise the
          // currently checked module is applied.
          m_currentJournal.SelectModule(m_showAll ? null : CurrentModuleId);
        }

        OnPropertyChanged("CurrentJournal");

        // Rebuilds the snippets and refreshes the save and read-only flags for the new journal.
        UpdateJournal();
      }
    }

    /// <summary>
    /// The first checked module, or null when none is checked or the list has not been built yet.
    /// </summary>
    private ModuleSelectionViewModel? CurrentModule => m_availableModules?.FirstOrDefault(m => m.IsSelected);

    /// <summary>
    /// 0 is the General entry, so having no selection falls back to it.
    /// </summary>
    private ModuleId CurrentModuleId => CurrentModule?.ModuleId ?? 0;

    public void Activate()
    {
      OnPropertyChanged("Journals");

      // The default is the module controller's selected module mapped through TranslateModuleId,
      // and setting IsSelected on it runs SelectModule; while m_availableModules is still null,
      // nothing is selected here.
      ModuleSelectionViewModel? defaultModule = m_availableModules?.FirstOrDefault(m => m.ModuleId == GetDefaultModuleId());
      if (defaultModule != null)
        defaultModule.IsSelected = true;

      // Assigning runs the setter's full refresh; when the journal is unchanged, UpdateJournal is
      // called directly so the view still refreshes.
      if (CurrentJournal != DatabaseManager.Journal)
        CurrentJournal = DatabaseManager.Journal;
      else
        UpdateJournal();

      // Removing before adding keeps a single subscription when Activate runs more than once.
      DatabaseManager.DatabaseManagerPropertyChanged -= OnDatabaseManagerPropertyChanged;
      DatabaseManager.DatabaseManagerPropertyChanged += OnDatabaseManagerPropertyChanged;
    }

    public void Deactivate()
    {
      // Going through the CurrentJournal setter ends the journal's edit and detaches its handler.
      CurrentJournal = null;
      DatabaseManager.DatabaseManagerPropertyChanged -= OnDatabaseManagerPropertyChanged;

      var backupHelper = SuiteProps.Resolve<BackupHelper>();
      if (backupHelper == null)
        return;

      // The backup is queued on the dispatcher instead of run inline, so Deactivate returns first.
      Application.Current.Dispatcher.BeginInvoke((Action)(() => backupHelper.Backup()));
    }

    /// <summary>
    /// Translates using this module type to the one used in our various other modules (BI)
    /// </summary>
    private ModuleId TranslateModuleId(ModuleId moduleId)
    {
      // Maps a module to the one its data is saved in, and a target that cannot print collapses to
      // 0, the General entry; two modules saving into the same printable module therefore share
      // one entry.
      moduleId = moduleId.DataSaveIn();
      if (!moduleId.CanPrint())
        moduleId = 0;

      return moduleId;
    }

    /// <summary>
    /// Gets list of available modules. Cached.
    /// </summary>
    public IList<ModuleSelectionViewModel> AvailableModules
    {
      get
      {
        // The shown-modules setting is read and subscribed to once, and later reads reuse it even
        // after the cache is cleared.
        if (m_shownModules == null)
        {
          var shownModulesSettings = SuiteProps.GetSetting<ShownModuleSettings>();
          m_shownModules = shownModulesSettings?.ModuleIds;
          if (m_shownModules != null)
            m_shownModules.CollectionChanged += OnShownModulesCollectionChanged;
        }

        if (m_availableModules != null)
          return m_availableModules;

        if (m_shownModules != null)
        {
          m_availableModules = new List<ModuleSelectionViewModel>();
          // Translated, de-duplicated and sorted, so ids that map to the same target, or to 0,
          // produce one entry.
          foreach (ModuleId moduleId in m_shownModules.Select(m => TranslateModuleId(m)).Distinct().OrderBy(m => m))
            m_availableModules.Add(new ModuleSelectionViewModel(this, moduleId));
        }
        else
        {
          // Without a shown-modules setting, every enum value is mapped through DataSaveIn,
          // de-duplicated and kept only if printable.
          m_availableModules = Enum.GetValues(typeof(ModuleId)).Cast<ModuleId>().Select(m => m.DataSaveIn()).Distinct().
            Where(m => m.CanPrint()).Select(m => new ModuleSelectionViewModel(this, m)).ToList();
        }

        // The General entry (0) is always present, and it is inserted first when it has to be
        // added.
        if (!m_availableModules.Any(m => m.ModuleId == 0))
          m_availableModules.Insert(0, new ModuleSelectionViewModel(this, 0));

        return m_availableModules;
      }
    }

    internal void SelectModule(ModuleSelectionViewModel? module)
    {
      // Null means no filter: the journal shows all modules, while the selection and snippets are
      // left as they are.
      if (module == null)
      {
        CurrentJournal?.SelectModule(null);
        return;
      }

      // Mark other modules as unselected
      m_availableModules?.ForEach(m => m.IsSelected = ReferenceEquals(m, module));

      CurrentJournal?.SelectModule(module.ModuleId);
      // The snippets use the translated id while the journal receives the id as given.
      JournalSnippetsViewModel = new JournalSnippetsViewModel(this, TranslateModuleId(module.ModuleId));
    }

    /// <summary>
    /// Show-all mode is read-only even for a writable journal.
    /// </summary>
    public bool IsReadOnly => CurrentJournal == null || CurrentJournal.IsReadOnly || m_showAll;
    
    private ModuleId GetDefaultModuleId()
    {
      // The module controller is resolved on first use and cached for later calls.
      m_moduleController ??= SeldavexServiceProvider.ResolveOrDefault<IModuleController>();
      return TranslateModuleId(m_moduleController.SelectedModule?.ModuleId ?? 0);
    }

    private void UpdateJournal()
    {
      // Uses the checked module's id as is, without passing it through TranslateModuleId.
      ModuleId moduleId = CurrentModuleId;
      JournalSnippetsViewModel = new JournalSnippetsViewModel(this, moduleId);

      // A module that becomes newly selected here calls SelectModule, which filters the journal
      // and rebuilds the snippets again.
      m_availableModules?.ForEach(m => m.IsSelected = m.ModuleId == moduleId);

      OnPropertyChanged("IsSaveVisible");
      OnPropertyChanged("CanSave");
      SaveCommand.Update();
      OnPropertyChanged("IsReadOnly");
    }

    private void OnDatabaseManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      switch (args.PropertyName)
      {
        // Both cases refresh the snippets and save state for the existing CurrentJournal; the
        // journal itself is not replaced here.
        case "SelectedClient":
        case "Journal":
          UpdateJournal();
          break;
        case "ClientJournals":
          OnPropertyChanged("Journals");
          break;
      }
    }

    private void OnShownModulesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // Dropping the cache makes the next AvailableModules read rebuild the list from the changed
      // setting.
      m_availableModules = null;
      OnPropertyChanged("AvailableModules");
    }

    public bool ShowAll
    {
      get => m_showAll;
      set
      {
        // SetProperty returns false when the value is unchanged, so nothing below reruns.
        if (!SetProperty(value, ref m_showAll, "ShowAll"))
          return;

        // If all journals then show all modules
        if (m_showAll)
          SelectModule(null);
        else
        {
          // When leaving show-all, the checked module is applied again, falling back to the
          // General entry when none is checked.
          ModuleSelectionViewModel defaultModule = m_availableModules.FirstOrDefault(m => m.ModuleId == 0);
          SelectModule(m_availableModules?.FirstOrDefault(m => m.IsSelected) ?? defaultModule);
        }

        OnPropertyChanged("IsSaveVisible");
        OnPropertyChanged("CanSave");
        SaveCommand.Update();
        OnPropertyChanged("IsReadOnly");
      }
    }

    /// <summary>
    /// Hidden when there is no client journal list, no journal, or show-all mode is on.
    /// </summary>
    public bool IsSaveVisible => DatabaseManager.ClientJournals != null && CurrentJournal != null && !m_showAll;

    /// <summary>
    /// Saving also needs unsaved data on the journal.
    /// </summary>
    public bool CanSave => IsSaveVisible && CurrentJournal.HasNewData && !m_showAll;

    private void Save()
    {
      IClient? selectedClient = Database?.SelectedClient;
      // Without a selected client, the user is warned and nothing is saved.
      if (selectedClient == null)
      {
        SuiteProps.WarningMessageBox(Resources.NoClientSelected, Resources.SelectClient_DialogText);
        return;
      }

      // Assign selected client only if there is no client set for journal entry
      if (m_currentJournal.Client == null)
        m_currentJournal.Client = SelectedClient;

      // Save journal
      try
      {
        // A failed save is logged and shown to the user but not rethrown, and the command state is
        // refreshed either way.
        m_currentJournal.Save();
      }
      catch (Exception e)
      {
        ErrorLogger.Log("JournalSave", e);
        SuiteProps.ErrorMessageBox(e.Message);
      }

      SaveCommand.Update();
    }

    private void OnJournalPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      switch (args.PropertyName)
      {
        // Either flag can change whether saving is possible.
        case "HasNewData":
        case "IsModified":
          SaveCommand.Update();
          OnPropertyChanged("CanSave");
          break;
      }
    }

    public double JournalZoom
    {
      get => m_advSettings.JournalZoom;
      // The value lives in the shared advanced settings, not in a field of this class.
      set => SetProperty(value, JournalZoom, () => m_advSettings.JournalZoom = value, "JournalZoom");
    }

    internal RichTextBox? RichTextBox { get; set; }

    public Type WindowsType => typeof(JournalEditor);

    public ICommand ModuleCheckCommand { get; }

    public ManualCommand SaveCommand { get; }

    public JournalSnippetsViewModel? JournalSnippetsViewModel
    {
      get => m_journalSnippetsViewModel;
      set => SetProperty(value, ref m_journalSnippetsViewModel, "JournalSnippetsViewModel");
    }
  }

  public class ModuleSelectionViewModel : PropertyChangeHelper
  {
    private readonly JournalEditorViewModel m_editor;
    private bool m_isSelected;

    public ModuleSelectionViewModel(JournalEditorViewModel editor, ModuleId moduleId)
    {
      m_editor = editor;
      ModuleId = moduleId;
      // Entry 0 shows the localized General label, and every other entry uses the enum's localized
      // short name.
      ShortName = moduleId == 0 ? Resources.General : (string)EnumLocalizationConverter.Convert(moduleId, "short");
    }

    public string ShortName { get; }

    public ModuleId ModuleId { get; }

    public bool IsSelected
    {
      get => m_isSelected;
      set
      {
        // SelectModule runs only when the value changes to true; deselection and repeated sets do
        // nothing more.
        if (!SetProperty(value, ref m_isSelected, "IsSelected") || !m_isSelected)
          return;

        m_editor.SelectModule(this);
      }
    }
  }

  internal class SpeechMaterialConverterViewModel : BaseDialogViewModel
  {
    public SpeechMaterialConverterViewModel()
    {
    }

    protected override FrameworkElement GenerateView() => null;
  }
}
