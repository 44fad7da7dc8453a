/*
 * Drives one test module's screen. It holds the module's tests and setups, keeps filtered lists of
 * the ones marked shown, and tracks the selected test and setup so that the current view, tool
 * areas and per-test actions follow the selection. It mirrors the controller's session collection
 * into per-ear slots for this module's save target, and listens to database, earside, access and
 * session events to refresh save commands, device details and the LED. Activate and Deactivate
 * bracket the module's live period: they pick a default test, switch keyboard preview mode and the
 * thread execution state, and send telemetry. Keyboard commands go first to setup handling, then
 * to the selected test, then to module-wide shortcuts.
 */
using Common.Config.Suite;
using Common.Config.TestSettings.Common;
using Common.Data.Common;
using Common.Icons;
using Common.Interfaces.Access;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Interfaces;
using Seldavex.MvvmTools.Services;
using Help;
using Modules.BaseModule.ViewModels.Common;
using Modules.BaseModule.ViewModels.Setup;
using Modules.BaseModule.Views;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace Modules.BaseModule.ViewModels
{
    /// <summary>
    /// Base for module view models; the virtual members and empty hooks such as OnTestSelected,
    /// OnAccessLevelChanged and TelemetryMetrics are the points where a derived module changes
    /// behaviour.
    /// </summary>
    public class BaseModuleViewModel : BaseViewModel, IModuleViewModel
    {
        #region Members

        /// <summary>
        /// Supplies the controller and ModuleId, and is given this view model's keyboard handler at
        /// the end of the constructor.
        /// </summary>
        protected readonly IModule m_module;
        protected readonly IModuleController m_moduleController;

        /// <summary>
        /// Full test list. VisibleTests filters it by IsShown, and the element observer refreshes
        /// that filter whenever a test's IsShown changes.
        /// </summary>
        private readonly IObservableCollection<ITest> m_tests = new AsyncObservableCollection<ITest>();
        /// <summary>
        /// Filled lazily by CreateSetups the first time setup is opened; the visible and observed
        /// views both screen out null entries.
        /// </summary>
        private readonly IObservableCollection<ISetup> m_setups = new ObservableCollection<ISetup>();

        /// <summary>
        /// Filtered views are not live; they are recomputed only when Update is called from the
        /// IsShown handlers.
        /// </summary>
        private readonly FilteredObservableCollection<ITest> m_visibleTests;
        private readonly FilteredObservableCollection<ISetup> m_visibleSetups;

        private ITest m_selectedTest;
        private ISetup m_selectedSetup;
        private ShownTestSettings m_shownTestSettings;
        private UIElement m_currentView;
        private bool m_isShowingSetup;

        /// <summary>
        /// Backs Session and the LeftSession, RightSession and BothSession properties, which index
        /// it with (int)Earside, so those three enum values must fall in 0..2.
        /// </summary>
        private readonly ISession[] m_session = new ISession[3];
        /// <summary>
        /// This module's sessions from the controller, matched by DataSaveIn; kept in step by
        /// OnCurrentSessionsCollectionChanged and rebuilt as a new list on Reset.
        /// </summary>
        private List<ISession> m_sessions;

        /// <summary>
        /// Filled once in the constructor. m_actions and m_extraActions also receive the selected
        /// test's own actions, which are swapped in and out by the SelectedTest setter.
        /// </summary>
        private readonly IObservableCollection<IAction> m_commonActions = new ObservableCollection<IAction>();
        protected readonly IObservableCollection<IAction> m_actions = new ObservableCollection<IAction>();
        protected readonly IObservableCollection<IAction> m_extraActions = new ObservableCollection<IAction>();

        /// <summary>
        /// Guards Activate and Deactivate against repeats, decides whether a newly selected test is
        /// activated at once, and gates LED updates.
        /// </summary>
        private bool m_isActive;
        /// <summary>
        /// Created on first read of KeyboardHandler.
        /// </summary>
        protected BaseModuleKeyboardHandler m_keyboardHandler;

        /// <summary>
        /// Held so that Dispose can release them.
        /// </summary>
        private CollectionElementPropertyObserver<ITest> m_testCollectionObserver;
        private CollectionElementPropertyObserver<ISetup> m_setupCollectionObserver;

        /// <summary>
        /// Fallbacks shown by Tools and ToolControls when there is no selected test or the test
        /// supplies none.
        /// </summary>
        protected UIElement m_tools;
        protected UIElement m_toolControls;
        protected IAccessManager m_accessManager;

        #endregion

        /// <summary>
        /// Order matters: the commands and actions are built first, then the event subscriptions,
        /// then the existing sessions are captured, and only after that are missing sessions
        /// created.
        /// </summary>
        public BaseModuleViewModel(IModule module)
        {
            m_module = module;
            m_moduleController = m_module.ModuleController;

            BackCommand = new ManualCommand(Back);
            SelectTestCommand = new GenericManualCommand<ITest>(SelectTest);
            UnlockSettingsCommand = new ManualCommand(UnlockSettings);
            ShowHelpCommand = new Command(ShowHelp);
            ShownTestsSetupCommand = new Command(ShownTestsSetup);

            // With data save support, save-and-exit and save are common actions and the file
            // actions go to the extra menu. Without it, the file actions are common and
            // SaveCommand stays null, which is why every use of SaveCommand is null-conditional.
            if (DatabaseManager.SupportDataSave)
            {
                SaveCommand = new ManualCommand(Save, CanSave);
                m_commonActions.Add(new BaseAction(Resources.Save_Session_And_Exit, new ManualCommand(SaveAndExit), new SaveExitIcon()));
                m_commonActions.Add(new BaseAction(Resources.Save_Session, SaveCommand, new SaveIcon()));
            }
            else
            {
                // SaveToFileCommand is assigned inside the argument list; exactly one of the two
                // branches sets it.
                m_commonActions.Add(new BaseAction(Resources.Save_Current_Session_To_File, SaveToFileCommand = new ManualCommand(SaveToFile, CanSaveToFile), new SaveToFileIcon()));
                m_commonActions.Add(new BaseAction(Resources.Open_Session_From_File, new ManualCommand(OpenFromFile), new FolderOpenIcon()));
            }

            m_commonActions.Add(new BaseAction(Resources.Print, new GenericManualCommand<bool>(Print), new PrintIcon()));

            if (DatabaseManager.IsJournalSupported)
            {
                m_commonActions.Add(new BaseAction(Resources.Show_journal, new ManualCommand(ShowJournal), new JournalIcon()));
            }

            m_commonActions.Add(new BaseAction(Resources.Show_settings, new ManualCommand(ToggleShowSetup), new SettingsIcon()));
            // The help icon comes from the application's "HelpIcon" style resource; FindResource
            // throws if that key is not defined.
            m_commonActions.Add(new BaseAction(Resources.Show_help, new ManualCommand(ShowHelp), new ContentControl() { Style = (Style)Application.Current.FindResource("HelpIcon") }));
            
            // The clear action is bound to CanClearData and ShowClearData on this object, so
            // CanClearData must be announced by hand wherever its inputs change.
            m_extraActions.Add(new BaseAction(Resources.Clear_data_for_current_test, new ManualCommand(ClearTestData),
                new GarbageCanIcon(), new Binding { Source = this, Path = new PropertyPath("CanClearData") }, new Binding { Source = this, Path = new PropertyPath("ShowClearData") }));

            if (DatabaseManager.SupportDataSave)
            {
                m_extraActions.Add(new BaseAction(Resources.Save_Current_Session_To_File, SaveToFileCommand = new ManualCommand(SaveToFile, CanSaveToFile), new SaveToFileIcon()));
                m_extraActions.Add(new BaseAction(Resources.Open_Session_From_File, new ManualCommand(OpenFromFile), new FolderOpenIcon()));
            }

            DatabaseManager.DatabaseManagerPropertyChanged += OnDatabaseManagerPropertyChanged;
            ModuleController.Sessions.CollectionChanged += OnCurrentSessionsCollectionChanged;
            EarsideController.PropertyChanged += OnEarsideControllerPropertyChanged;

            // Sessions are matched by the module's DataSaveIn id, so modules that share a save
            // target share sessions.
            m_sessions = ModuleController.Sessions.Where(n => n.ModuleId == m_module.ModuleId.DataSaveIn()).ToList();
            foreach (var session in m_sessions)
            {
                // m_session has three slots indexed by the Earside value, one each for left, right
                // and both; a second session for the same ear overwrites the earlier one in the
                // array but both stay in m_sessions.
                SetSession(session.Earside, session);
                session.PropertyChanged += OnCurrentSessionPropertyChanged;
            }
            // Runs after the Sessions subscription, so each session it adds reaches m_sessions and
            // the ear slots through OnCurrentSessionsCollectionChanged.
            CreateSessions();

            // Built only now, after the sessions, from the test list that already exists.
            m_visibleTests = new FilteredObservableCollection<ITest>(m_tests, test => test.IsShown);
            m_testCollectionObserver = new CollectionElementPropertyObserver<ITest>(m_tests, OnTestsCollectionPropertyChanged);
            m_visibleSetups = new FilteredObservableCollection<ISetup>(m_setups, setup => setup?.IsShown ?? false);
            // Observes only the non-null setups, so OnSetupPropertyChanged is not wired to null
            // entries.
            m_setupCollectionObserver = new CollectionElementPropertyObserver<ISetup>(new FilteredObservableCollection<ISetup>(m_setups, setup => setup != null), OnSetupPropertyChanged);

            #region Access

            // Goes through the property setter so that CanEditAccessLevels is announced, and the
            // handler is attached only after the field has been set.
            AccessManager = SeldavexServiceProvider.Resolve<IAccessManager>();
            m_accessManager.PropertyChanged += OnAccessManagerPropertyChanged;

            #endregion

            // Reading KeyboardHandler creates the handler bound to CommandExecuter.
            m_module.KeyboardHandler = KeyboardHandler;
        }

        #region Properties

        public IModule Module => m_module;

        public ModuleId ModuleId => m_module.ModuleId;

        /// <summary>
        /// Always true in the base class; the setter ignores the value.
        /// </summary>
        public virtual bool ShowClearData
        {
            get => true;
            set { }
        }

        /// <summary>
        /// When clearing all is allowed or forced, the result is true if any test has data to
        /// clear, even when the selected one has none. Otherwise only the selected test counts, and
        /// with no selection the result is false.
        /// </summary>
        public virtual bool CanClearData
        {
            get
            {
                if (AllowClearAllData || AlwaysClearAllData)
                {
                    return m_tests.Any(t => t.CanClearData);
                }
                return m_selectedTest?.CanClearData ?? false;
            }
        }

        protected virtual bool AllowClearAllData => false;

        protected virtual bool AlwaysClearAllData => false;

        /// <summary>
        /// Only tests whose module stores into the same DataSaveIn target as this module are
        /// cleared by ClearModuleData.
        /// </summary>
        protected virtual bool CanClearTestData(ITest test) => test.TestId.ToModuleId().DataSaveIn() == ModuleId.DataSaveIn();

        /// <summary>
        /// Asks for confirmation and clears the selected test. It clears the whole module's data
        /// when that is forced, or when the dialog returned ClearAll; otherwise it only collects
        /// garbage.
        /// </summary>
        protected virtual void ClearTestData()
        {
            if (CanClearData)
            {
                var buttonType = SuiteProps.Dialog.ShowDialog(new ClearTestDataDialogViewModel(AllowClearAllData));

                if (buttonType.IsOK())
                {
                    m_selectedTest?.ClearData();
                    // ClearAll is checked only inside the IsOK branch, so a clear-all answer takes
                    // effect only when IsOK accepts it.
                    if (AlwaysClearAllData || buttonType == ButtonType.ClearAll)
                    {
                        ClearModuleData();
                    }
                    else
                    {
                        GC.Collect();
                    }
                }

                // Raised whether or not the dialog was accepted, so the clear action's binding is
                // refreshed.
                OnPropertyChanged(nameof(CanClearData));
            }
        }

        /// <summary>
        /// Skips the selected test because ClearTestData has already cleared it, then clears every
        /// matching session without saving, then refreshes the tests and collects garbage.
        /// </summary>
        protected virtual void ClearModuleData()
        {
            foreach (var test in m_tests)
            {
                if (test != m_selectedTest && CanClearTestData(test))
                {
                    test.ClearData();
                }
            }
            // The sessions are looked up through the controller's selected module, not through this
            // view model's ModuleId, and every match is cleared.
            var moduleId = m_moduleController.SelectedModule.ModuleId.DataSaveIn();
            // Iterates a copy, so the loop is unaffected if the collection changes while sessions
            // are cleared.
            foreach (var session in m_moduleController.Sessions.Where(s => s.ModuleId == moduleId).ToList())
            {
                session.Clear(false);
            }
            // The selected test rebuilds its data set before all tests are told that the data
            // changed.
            m_selectedTest?.UpdateDataSet();
            OnDataUpdated();
            GC.Collect();
        }

        /// <summary>
        /// Loads the sessions picked by GetSessionBasedOnTestsShown. With no IFileExportImport
        /// service the null-conditional call yields null and nothing happens; tests are refreshed
        /// only when Load reports true, and any exception is shown as a message.
        /// </summary>
        protected virtual void OpenFromFile()
        {
            try
            {
                if (SuiteProps.Resolve<IFileExportImport>()?.Load(GetSessionBasedOnTestsShown()) == true)
                {
                    OnDataUpdated();
                }
            }
            catch (Exception e)
            {
                SuiteProps.ErrorMessageBox(e.Message);
            }
        }

        protected virtual void SaveToFile()
        {
            try
            {
                // Unlike loading, saving leaves the tests untouched; failures only show a message.
                SuiteProps.Resolve<IFileExportImport>()?.Save(GetSessionBasedOnTestsShown());
            }
            catch (Exception e)
            {
                SuiteProps.ErrorMessageBox(e.Message);
            }
        }
        
        public virtual IList<ISession> Sessions => m_sessions;

        public virtual ISession[] Session => m_session;

        /// <summary>
        /// Any earside other than Left, Right or Both is ignored.
        /// </summary>
        protected void SetSession(Earside earside, ISession session)
        {
            switch (earside)
            {
                case Earside.Left:
                    LeftSession = session;
                    break;

                case Earside.Right:
                    RightSession = session;
                    break;

                case Earside.Both:
                    BothSession = session;
                    break;
            }
        }

        /// <summary>
        /// Called after data is cleared, loaded from file or the client changes; each test
        /// refreshes itself.
        /// </summary>
        protected virtual void OnDataUpdated()
        {
            foreach (var test in m_tests)
            {
                test.OnDataUpdated();
            }
        }

        /// <summary>
        /// Opens a session for each side this module stores into (one for both ears where the module
        /// keeps them together), made by the store where none is open yet; saving gives it the client.
        /// </summary>
        private void CreateSessions()
        {
            var moduleId = m_module.ModuleId.DataSaveIn();
            // Without a database no sessions are created; the next SelectedClient change tries
            // again.
            if (m_moduleController.Database == null)
                return;
            // A module with one session per earside gets a single Both session; any other gets a
            // Left and a Right session.
            var earsides = moduleId.IsSingleSessionPerEarside() ? new[] { Earside.Both } : new[] { Earside.Left, Earside.Right };
            // Sides that already have a session for this module id are skipped, so repeated calls
            // on client changes add only what is missing.
            foreach (var earside in earsides.Where(e => !ModuleController.Sessions.Any(s => s.ModuleId == moduleId && s.Earside == e)))
                ModuleController.Sessions.Add(m_moduleController.Database.CreateSession(moduleId, earside));
        }

        /// <summary>
        /// Default reaction to a new client: every test refreshes its data.
        /// </summary>
        protected virtual void OnClientChanged()
        {
            OnDataUpdated();
        }

        public virtual ISession LeftSession
        {
            get => m_session[(int)Earside.Left];
            // SetProperty takes the array element by ref, so the slot is updated and the change is
            // announced in one step.
            set => SetProperty(value, ref m_session[(int)Earside.Left]);
        }

        public virtual ISession RightSession
        {
            get => m_session[(int)Earside.Right];
            set => SetProperty(value, ref m_session[(int)Earside.Right]);

        }

        public virtual ISession BothSession
        {
            get => m_session[(int)Earside.Both];
            set => SetProperty(value, ref m_session[(int)Earside.Both]);

        }

        /// <summary>
        /// With a shown-test list, sessions of every module that a listed test saves in are
        /// returned, each module once; without one, only the sessions this module saves in.
        /// </summary>
        protected List<ISession> GetSessionBasedOnTestsShown()
        {
            if (ShownTestSettings?.TestsToShow != null)
            {
                List<ModuleId> modules = new List<ModuleId>();
                foreach (var test in ShownTestSettings.TestsToShow)
                {
                    modules.Add(test.ToModuleId().DataSaveIn());
                }

                // Collapses modules that share a save target, so each target's sessions appear
                // once.
                var distinctModuleId = modules.Distinct();

                List<ISession> sessions = ModuleController.Sessions.Where(x => distinctModuleId.Contains(x.ModuleId)).ToList();

                return sessions;
            }
            return ModuleController.Sessions.Where(x => x.ModuleId == m_module.ModuleId.DataSaveIn()).ToList();
        }

        #endregion

        #region Functionality

        /// <summary>
        /// The application is closed only when SaveSessions reports success.
        /// </summary>
        private void SaveAndExit()
        {
            if (ModuleController.SaveSessions(false))
                ModuleController.CloseApplication();
        }

        /// <summary>
        /// Attached only to the current selected test, so a change in its CanClearData refreshes
        /// the clear action.
        /// </summary>
        private void OnSelectedTestPropertChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ITest.CanClearData))
            {
                OnPropertyChanged(nameof(CanClearData));
            }
        }

        #endregion

        #region Access

        private void OnAccessManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IAccessManager.CurrentAccessLevel))
            {
                OnAccessLevelChanged(AccessManager.CurrentAccessLevel);
                // CanEditAccessLevels depends on the current level, so it is announced here as
                // well as in the AccessManager setter.
                OnPropertyChanged(nameof(CanEditAccessLevels));
            }
        }

        protected virtual void OnAccessLevelChanged(AccessLevel accessLevel)
        {
        }

        #endregion

        /// <summary>
        /// Keeps a visible setup selected when the selected one is hidden. The index taken before
        /// Update puts the selection on the setup that now holds that position: with [A,B,C] and B
        /// hidden, C is selected; with C hidden, the index 2 is clamped to 1 and B is selected. A
        /// selection that was not visible gives -1 from IndexOf and is left as it was.
        /// </summary>
        private void OnSetupPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ISetup.IsShown))
            {
                int index = m_visibleSetups.IndexOf(m_selectedSetup);
                m_visibleSetups.Update();
                if (!m_visibleSetups.Contains(m_selectedSetup))
                {
                    if (index >= m_visibleSetups.Count)
                    {
                        index = m_visibleSetups.Count - 1;
                    }

                    // With no visible setups the index is -1 and the selection is left as it was.
                    if (index >= 0)
                    {
                        SelectedSetup = m_visibleSetups[index];
                    }
                }
            }
        }

        /// <summary>
        /// False while no access manager is set.
        /// </summary>
        public bool CanEditAccessLevels => AccessManager?.CurrentAccessLevel.CanChangeAccess() ?? false;

        /// <summary>
        /// Cycles the access level: without Ctrl it steps up and wraps past HighestAccessLevel to
        /// User; with Ctrl held it steps down and wraps below User to HighestAccessLevel.
        /// TryToSetAccessLevel decides whether the change is accepted.
        /// </summary>
        private static void UnlockSettings()
        {
            var accessManager = SeldavexServiceProvider.Resolve<IAccessManager>();
            AccessLevel accessLevel;
            if (KeyboardHelper.IsCtrlDown)
            {
                accessLevel = accessManager.CurrentAccessLevel - 1;
                if (accessLevel < AccessLevel.User)
                {
                    accessLevel = accessManager.HighestAccessLevel;
                }
            }
            else
            {
                accessLevel = accessManager.CurrentAccessLevel + 1;
                if (accessLevel > accessManager.HighestAccessLevel)
                {
                    accessLevel = AccessLevel.User;
                }
            }
            accessManager.TryToSetAccessLevel(accessLevel);
        }

        /// <summary>
        /// In setup mode the selected setup's help is shown, otherwise the selected test's help, or
        /// null when no test is selected.
        /// </summary>
        protected virtual string HelpFile => IsShowingSetup ? m_selectedSetup.HelpFile : m_selectedTest?.HelpFile;

        public virtual void ShowHelp() => ShowHelp(HelpFile);

        protected void ShowHelp(string helpFile) => HelpManager.ShowHelp(helpFile);

        private void Save()
        {
            ModuleController.SaveSessions(false);
        }

        private bool CanSave()
        {
            return DatabaseManager.CanSave;
        }
        
        protected virtual bool CanSaveToFile()
        {
            return DatabaseManager.HasData;
        }

        protected virtual void Print(bool direct)
        {
            ModuleController.Print(direct);
        }

        /// <summary>
        /// Toggles the controller's journal editor on and off.
        /// </summary>
        private void ShowJournal()
        {
            ModuleController.IsShowingJournalEditor = !ModuleController.IsShowingJournalEditor;
        }

        private void ToggleShowSetup()
        {
            ShowSetup(!IsShowingSetup);
        }

        /// <summary>
        /// Keyboard overrider state saved when setup opens and restored when it closes; it is null
        /// whenever no restore is pending.
        /// </summary>
        private object m_kbdOverriderState;

        /// <summary>
        /// Opening builds the setups, saves the overrider state and routes Escape, Back and Help to
        /// this view model before choosing which setup to select. Closing saves the settings and
        /// restores the overrider.
        /// </summary>
        protected virtual void ShowSetup(bool show, ISetup selectedSetup = null)
        {
            SuiteProps.StartWaitCursor();
            if (show)
            {
                CreateSetups();
                var kbdOverrider = ModuleController.KeyboardOverrider;
                m_kbdOverriderState = kbdOverrider.SaveState();
                kbdOverrider.PreviewMode = false;
                kbdOverrider.Disable = false;
                // Returning true marks the command as handled; every other command returns false.
                kbdOverrider.OverrideCommand = (cmd) =>
                {

                    switch (cmd)
                    {
                        case Commands.Escape:
                        case Commands.SetupBackButton:
                            Back();
                            return true;
                        case Commands.Help:
                            ShowHelp();
                            return true;

                        default:
                            return false;
                    }
                };

                // Selection order: an explicitly requested setup, then the setup of the selected
                // test if that test is shown, then the first setup whose tab count is not zero. A
                // null SetupTabs also qualifies, because null != 0 is true.
                if (selectedSetup != null)
                {
                    SelectedSetup = selectedSetup;
                }
                else if (m_selectedTest != null && m_selectedTest.IsShown && m_selectedTest.Setup != null)
                {
                    SelectedSetup = m_selectedTest.Setup;
                }
                else
                {
                    SelectedSetup = m_setups.FirstOrDefault(x => x.SetupTabs?.Count != 0);
                }

                // Set after the selection; the setter passes the new state to the selected test.
                IsShowingSetup = true;
                return;
            }
            // The close path also runs when setup was not open, and it saves the settings each
            // time.
            IsShowingSetup = false;
            ModuleController.SettingsManager.Save();
            if (m_kbdOverriderState != null)
            {
                ModuleController.KeyboardOverrider.RestoreState(m_kbdOverriderState);
                m_kbdOverriderState = null;
            }
        }

        private void SelectTest(ITest test)
        {
            SelectedTest = test;
        }

        /// <summary>
        /// Back closes setup first; only outside setup does it go to the controller.
        /// </summary>
        private void Back()
        {
            if (IsShowingSetup)
            {
                ShowSetup(false);
            }
            else
            {
                ModuleController.Back();
            }
        }

        private void OnTestsCollectionPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // A change to any test's visibility refreshes both filtered lists.
            if (args.PropertyName == nameof(ITest.IsShown))
            {
                VisibleTests.Update();
                m_visibleSetups.Update();
            }
        }

        private void OnDatabaseManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // A new client gets its own sessions created, and then OnClientChanged refreshes
                // the tests.
                case nameof(DatabaseManager.SelectedClient):
                    CreateSessions();
                    OnClientChanged();
                    break;

                case nameof(DatabaseManager.HasData):
                case nameof(DatabaseManager.HasNewData):
                    // Both commands depend on data state, so their can-execute state is
                    // re-queried.
                    SaveToFileCommand?.Update();
                    SaveCommand?.Update();
                    break;
            }
        }

        /// <summary>
        /// Tracks only sessions of this module's save target. Each action jumps to the Move case so
        /// that the save commands are refreshed once; an unknown action throws.
        /// </summary>
        private void OnCurrentSessionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var session in args.NewItems.Cast<ISession>().Where(n => n.ModuleId == m_module.ModuleId.DataSaveIn()))
                    {
                        session.PropertyChanged += OnCurrentSessionPropertyChanged;
                        m_sessions.Add(session);
                        SetSession(session.Earside, session);
                    }
                    goto case NotifyCollectionChangedAction.Move;

                case NotifyCollectionChangedAction.Remove:
                    foreach (var session in args.OldItems.Cast<ISession>().Where(n => n.ModuleId == m_module.ModuleId.DataSaveIn()))
                    {
                        // Only sessions already tracked are unsubscribed and have their ear slot
                        // cleared.
                        if (m_sessions.Contains(session))
                        {
                            session.PropertyChanged -= OnCurrentSessionPropertyChanged;
                            m_sessions.Remove(session);
                            SetSession(session.Earside, null);
                        }
                    }
                    goto case NotifyCollectionChangedAction.Move;

                case NotifyCollectionChangedAction.Replace:
                    foreach (var session in args.OldItems.Cast<ISession>().Where(n => n.ModuleId == m_module.ModuleId.DataSaveIn()))
                    {
                        if (m_sessions.Contains(session))
                        {
                            session.PropertyChanged -= OnCurrentSessionPropertyChanged;
                            m_sessions.Remove(session);
                            SetSession(session.Earside, null);
                        }
                    }
                    foreach (var session in args.NewItems.Cast<ISession>().Where(n => n.ModuleId == m_module.ModuleId.DataSaveIn()))
                    {
                        session.PropertyChanged += OnCurrentSessionPropertyChanged;
                        m_sessions.Add(session);
                        SetSession(session.Earside, session);
                    }
                    goto case NotifyCollectionChangedAction.Move;

                // Unsubscribes from all tracked sessions, then rebuilds the list from the
                // controller and resubscribes.
                case NotifyCollectionChangedAction.Reset:
                    foreach (var session in m_sessions)
                    {
                        session.PropertyChanged -= OnCurrentSessionPropertyChanged;
                    }
                    m_sessions = ModuleController.Sessions.Where(n => n.ModuleId == m_module.ModuleId.DataSaveIn()).ToList();
                    foreach (var session in m_sessions)
                    {
                        session.PropertyChanged += OnCurrentSessionPropertyChanged;
                        SetSession(session.Earside, session);
                    }
                    goto case NotifyCollectionChangedAction.Move;

                case NotifyCollectionChangedAction.Move:
                    SaveCommand?.Update();
                    SaveToFileCommand?.Update();
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// On a HasNewData change the save commands are refreshed. When a session gains new data
        /// and its ModuleId equals the module's HardwareNeeded id, it is stamped with the current
        /// hardware's name and serial.
        /// </summary>
        private void OnCurrentSessionPropertyChanged(object sender, PropertyChangedEventArgs agrs)
        {
            switch (agrs.PropertyName)
            {
                case nameof(ISession.HasNewData):
                    SaveCommand?.Update();
                    SaveToFileCommand?.Update();

                    if (sender is ISession nSession)
                    {
                        if (nSession.HasNewData && nSession.ModuleId == m_module.ModuleId.HardwareNeeded())
                        {
                            if (Hardware != null)
                            {
                                nSession.DeviceName = Hardware.Name;
                                // The serial is null when there is no device or it has no
                                // IProductInfo interface.
                                nSession.DeviceSerial = Hardware.Device?.GetInterface<IProductInfo>()?.Serial;
                            }
                        }
                    }
                    break;
            }
        }

        private void OnEarsideControllerPropertyChanged(object sender, PropertyChangedEventArgs agrs)
        {
            switch (agrs.PropertyName)
            {
                // Announces Earside for bindings and recolours the LED to the new side.
                case nameof(IEarsideController.Earside):
                    OnPropertyChanged(nameof(Earside));
                    UpdateLed();
                    break;
            }
        }

        /// <summary>
        /// Mirrors edits of the shown-test list onto the tests, reading only the first added or
        /// removed id; an added test is shown only if its feature is allowed, and other actions are
        /// ignored.
        /// </summary>
        protected virtual void OnTestsToShowCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    var testId = (TestId)args.NewItems[0];
                    var test = m_tests.FirstOrDefault(n => n.TestId == testId);
                    if (test != null)
                    {
                        test.IsShown = test.IsFeatureAllowed;
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    var testId2 = (TestId)args.OldItems[0];
                    var test2 = m_tests.FirstOrDefault(n => n.TestId == testId2);
                    if (test2 != null)
                    {
                        test2.IsShown = false;
                    }
                    break;
            }
        }

        #region Module

        public IObservableCollection<ITest> Tests => m_tests;

        /// <summary>
        /// Swaps the selection: it detaches and deactivates the old test and removes its actions,
        /// then mirrors the choice to the controller's selected module. The new test is activated
        /// only while the module is active, and its view and actions are installed. A null value
        /// leaves CurrentView unchanged.
        /// </summary>
        public virtual ITest SelectedTest
        {
            get => m_selectedTest;
            set
            {
                // Setting the same instance again does nothing, so the test is not deactivated and
                // reactivated.
                if (value == m_selectedTest) return;

                SuiteProps.StartWaitCursor();

                // Captured before the swap so that Tools and ToolControls are announced only when
                // their value actually changes.
                var tools = Tools;
                var toolControls = ToolControls;
                var oldTest = m_selectedTest;

                if (m_selectedTest != null)
                {
                    m_selectedTest.PropertyChanged -= OnSelectedTestPropertChanged;
                    m_selectedTest.Deactivate();
                    foreach (var action in m_selectedTest.Actions)
                    {
                        m_actions.Remove(action);
                    }

                    foreach (var action in m_selectedTest.ExtraActions)
                    {
                        m_extraActions.Remove(action);
                    }
                }

                m_selectedTest = value;
                ModuleController.SelectedModule.SelectedTest = m_selectedTest;

                if (m_selectedTest != null)
                {
                    if (m_isActive)
                    {
                        m_selectedTest.Activate();
                    }
                    CurrentView = m_selectedTest.View;

                    foreach (var action in m_selectedTest.Actions)
                    {
                        m_actions.Add(action);
                    }

                    foreach (var action in m_selectedTest.ExtraActions)
                    {
                        m_extraActions.Add(action);
                    }

                    m_selectedTest.PropertyChanged += OnSelectedTestPropertChanged;
                }

                if (tools != Tools)
                {
                    OnPropertyChanged(nameof(Tools));
                }

                if (toolControls != ToolControls)
                {
                    OnPropertyChanged(nameof(ToolControls));
                }

                OnPropertyChanged(nameof(SelectedTest));
                OnPropertyChanged(nameof(CanClearData));

                // Hook for derived modules, called after all notifications with the previous and
                // new selection.
                OnTestSelected(oldTest, m_selectedTest);
            }
        }

        protected virtual void OnTestSelected(ITest oldTest, ITest newTest)
        {
        }

        public UIElement CurrentView
        {
            get => m_currentView;
            set => SetProperty(value, ref m_currentView);
        }

        #endregion

        #region Setup

        /// <summary>
        /// Builds the list only while it is empty, so later calls reuse it: the general setup
        /// first, when there is one, then each test's setup once in test order.
        /// </summary>
        private void CreateSetups()
        {
            if (m_setups.Count == 0)
            {
                var generalSetup = GenerateGeneralSetup();
                if(generalSetup != null)
                    m_setups.Add(generalSetup);

                foreach (var test in Tests)
                {
                    if (test.Setup != null && !m_setups.Any(x => x == test.Setup))
                    {
                        m_setups.Add(test.Setup);
                    }
                }
            }
        }

        /// <summary>
        /// Opens setup at the first tab that contains the given settings, selecting that tab and
        /// its setup; returns false when no tab contains them.
        /// </summary>
        public bool ShowSetup(ISettings settings)
        {
            SuiteProps.StartWaitCursor();

            CreateSetups();

            foreach (var setup in m_setups)
            {
                if (setup == null)
                    continue;
                
                var tab = setup.SetupTabs?.FirstOrDefault(x => x.Contains(settings));
                if (tab != null)
                {
                    setup.SelectedSetupTab = tab;
                    ShowSetup(true, setup);
                    return true;
                }
            }

            return false;
        }

        public virtual bool IsShowingSetup
        {
            get => m_isShowingSetup;
            set
            {
                // OnSetup is called on the selected test only when the value actually changes.
                if (SetProperty(value, ref m_isShowingSetup))
                {
                    m_selectedTest?.OnSetup(m_isShowingSetup);
                }
            }
        }

        public IObservableCollection<IAction> Actions => m_actions;

        public IObservableCollection<IAction> ExtraActions => m_extraActions;

        /// <summary>
        /// The selected test's tools win; m_tools is used when there is no test or it returns null.
        /// </summary>
        public UIElement Tools => m_selectedTest?.Tools ?? m_tools;

        public UIElement ToolControls => m_selectedTest?.ToolControls ?? m_toolControls;

        public IObservableCollection<ISetup> Setups => m_setups;

        public FilteredObservableCollection<ITest> VisibleTests => m_visibleTests;

        public ISetup SelectedSetup
        {
            get => m_selectedSetup;
            set => SetProperty(value, ref m_selectedSetup);
        }

        /// <summary>
        /// Moves the TestsToShow subscription from the old settings to the new ones and recomputes
        /// every test's IsShown: with settings a test is shown only if its feature is allowed and
        /// its id is listed; without settings, every allowed test is shown.
        /// </summary>
        protected ShownTestSettings ShownTestSettings
        {
            get => m_shownTestSettings;
            set
            {
                if (m_shownTestSettings != null)
                {
                    m_shownTestSettings.TestsToShow.CollectionChanged -= OnTestsToShowCollectionChanged;
                }

                m_shownTestSettings = value;

                if (m_shownTestSettings != null)
                {
                    m_shownTestSettings.TestsToShow.CollectionChanged += OnTestsToShowCollectionChanged;

                    foreach (var test in Tests)
                    {
                        test.IsShown = test.IsFeatureAllowed && m_shownTestSettings.TestsToShow.Contains(test.TestId);
                    }
                }
                else
                {
                    foreach (var test in Tests)
                    {
                        test.IsShown = test.IsFeatureAllowed;
                    }
                }
            }
        }
        public bool HaveShownTestsSetup => m_shownTestSettings != null;
        /// <summary>
        /// Opens setup at the tab that holds the shown-test settings; does nothing when there are
        /// none.
        /// </summary>
        private void ShownTestsSetup()
        {
            if (HaveShownTestsSetup)
            {
                ShowSetup(m_shownTestSettings);
            }
        }

        public FilteredObservableCollection<ISetup> VisibleSetups => m_visibleSetups;

        #endregion

        #region Mvvm

        public IModuleController ModuleController => m_moduleController;

        public ITelemetryControl TelemetryControl => m_moduleController?.TelemetryControl;

        public virtual IEarsideController EarsideController => m_moduleController.EarsideController;

        public virtual Earside Earside
        {
            get => EarsideController.Earside;
            set => EarsideController.Earside = value;
        }

        public IAccessManager AccessManager
        {
            get => m_accessManager;
            private set
            {
                if (SetProperty(value, ref m_accessManager))
                {
                    OnPropertyChanged(nameof(CanEditAccessLevels));
                }
            }
        }

        public IObservableCollection<IAction> CommonActions => m_commonActions;

        /// <summary>
        /// Looked up from the controller by the module's HardwareNeeded id on each read; the setter
        /// discards the value.
        /// </summary>
        public virtual IHardware Hardware
        {
            get => ModuleController.GetHardware(m_module.ModuleId.HardwareNeeded());
            protected set { }
        }

        public bool IsActive => m_isActive;

        /// <summary>
        /// Under the lock, a repeated call while active returns at once. It then refreshes the
        /// shown tests, picks a test if none is selected, activates it and shows its view, enables
        /// keyboard preview, announces CanClearData, updates the LED, keeps the system awake and
        /// starts telemetry.
        /// </summary>
        public virtual void Activate()
        {
            lock (this)
            {
                if (m_isActive)
                {
                    return;
                }

                m_isActive = true;

                if (m_shownTestSettings != null)
                {
                    // Deferred query: each Contains in the loop below runs it again over Tests.
                    var tests = Tests.Where(t => t.IsFeatureAllowed).Select(t => t.TestId);

                    // Reports this module's allowed tests to the shown-test settings before
                    // visibility is computed from them.
                    m_shownTestSettings.UpdateKnownTests(ModuleId, tests);

                    foreach (var test in Tests)
                    {
                        test.IsShown = tests.Contains(test.TestId) && m_shownTestSettings.TestsToShow.Contains(test.TestId);
                    }
                }

                if (m_selectedTest == null)
                {
                  
                    if (ModuleController.SelectedModule.Parameters != null)
                    {
                        // Every TestId parameter other than None is applied in turn, so the
                        // last one that names a test here wins; one that matches no test sets the
                        // selection back to null.
                        foreach (var param in ModuleController.SelectedModule.Parameters)
                        {
                            if (param is TestId)
                            {
                                var defaultTestId = (TestId)param;
                                if (defaultTestId != TestId.None)
                                {
                                    SelectedTest = m_tests.FirstOrDefault(t => t.TestId == defaultTestId);
                                }
                            }
                        }
                    }

                    // Falls back to the settings' default test when no parameter produced a
                    // selection.
                    if (SelectedTest == null)
                    {
                        if (m_shownTestSettings?.DefaultTest != null)
                        {
                            SelectedTest = m_tests.FirstOrDefault(t => t.TestId == m_shownTestSettings.DefaultTest);
                        }
                    }

                    // Last resort is the first shown test; with none shown the selection stays
                    // null.
                    if (SelectedTest == null)
                    {
                        SelectedTest = m_tests.FirstOrDefault(t => t.IsShown);
                    }
                }

                if (m_selectedTest != null)
                {
                    // A test selected while m_isActive was already true has been activated by the
                    // setter, so only one selected before this call still needs activating.
                    if (!m_selectedTest.IsActive)
                    {
                        m_selectedTest.Activate();
                    }

                    CurrentView = m_selectedTest.View;
                }

                // Preview mode stays on while the module is active; Deactivate turns it off and
                // setup mode turns it off for its duration.
                SeldavexServiceProvider.Resolve<IKeyboardOverrider>().PreviewMode = true;

                OnPropertyChanged(nameof(CanClearData));

                UpdateLed();

                // Marks the system as required continuously so it does not sleep while the module
                // runs; Deactivate clears that by passing ES_CONTINUOUS alone.
                NativeWindowsHelper.SetThreadExecutionState(NativeWindowsHelper.EXECUTION_STATE.ES_SYSTEM_REQUIRED
                                                          | NativeWindowsHelper.EXECUTION_STATE.ES_CONTINUOUS);
                SendTelemetry(true);
            }
        }

        /// <summary>
        /// Undoes Activate under the same lock. The selected test is kept so reactivation resumes
        /// it, and the LED goes back to green.
        /// </summary>
        public virtual void Deactivate()
        {
            lock (this)
            {
                if (!m_isActive)
                {
                    return;
                }

                m_selectedTest?.Deactivate();

                CurrentView = null;
                Hardware?.Device?.SetLed(LedColors.Green);

                SeldavexServiceProvider.Resolve<IKeyboardOverrider>().PreviewMode = false;
                m_isActive = false;

                NativeWindowsHelper.SetThreadExecutionState(NativeWindowsHelper.EXECUTION_STATE.ES_CONTINUOUS);

                SendTelemetry(false);
            }
        }

        /// <summary>
        /// Does nothing without telemetry. Activation starts a "ModuleRun" event keyed by the
        /// module id; deactivation ends it with metrics, or cancels it when TelemetryMetrics is
        /// null, as it is in the base class.
        /// </summary>
        protected virtual void SendTelemetry(bool onActivate)
        {
            if (TelemetryControl == null)
            {
                return;
            }

            if (onActivate)
            {
                TelemetryControl.EventStart("ModuleRun", ModuleId.ToString());
            }
            else
            {
                var metrics = TelemetryMetrics;
                if (metrics != null)
                {
                    TelemetryControl.EventEnd("ModuleRun", ModuleId.ToString(), metrics, TimeSpan.FromSeconds(30));
                }
                else
                {
                    TelemetryControl.EventCancel("ModuleRun", ModuleId.ToString());
                }
            }
        }

        protected virtual IList<(string, object)> TelemetryMetrics => null;

        /// <summary>
        /// Acts only while active and when the hardware setting asks for the earside on the LED:
        /// left blue, right red, both green, and white for any other value.
        /// </summary>
        private void UpdateLed()
        {
            if (m_isActive)
            {
                if (!ModuleController.SettingsManager.GetSetting<HardwareSettings>().ShowEarsideOnLed)
                    return;

                var hardware = Hardware?.Device;
                if (hardware != null)
                {
                    switch (Earside)
                    {
                        case Earside.Left:
                            hardware.SetLed(LedColors.Blue);
                            break;

                        case Earside.Right:
                            hardware.SetLed(LedColors.Red);
                            break;

                        case Earside.Both:
                            hardware.SetLed(LedColors.Green);
                            break;

                        default:
                            hardware.SetLed(LedColors.White);
                            break;
                    }

                }
            }
        }

        public ManualCommand BackCommand { get; }
        public GenericManualCommand<ITest> SelectTestCommand { get; }
        public ICommand ShowHelpCommand { get; }

        public ICommand UnlockSettingsCommand { get; }
        /// <summary>
        /// Null when data saving is not supported; it is created only in that constructor branch.
        /// </summary>
        private ManualCommand SaveCommand { get; }
        private ManualCommand SaveToFileCommand { get; }

        public ICommand ShownTestsSetupCommand { get; }

        public IKeyboardHandler KeyboardHandler => m_keyboardHandler ?? (m_keyboardHandler = new BaseModuleKeyboardHandler(this, CommandExecuter));

        /// <summary>
        /// Returns true when a command was handled. In setup mode only Escape, the setup back
        /// button and Help are handled. Otherwise the selected test gets first refusal, then the
        /// module shortcuts apply.
        /// </summary>
        protected virtual bool CommandExecuter(Commands command)
        {
            if (IsShowingSetup)
            {
                switch (command)
                {
                    case Commands.Escape:
                    case Commands.SetupBackButton:
                        ShowSetup(false);
                        return true;

                    case Commands.Help:
                        ShowHelp();
                        return true;

                    default: return false;
                }
            }

            if (m_selectedTest?.CommandExecuter(command) == true)
            {
                return true;
            }

            switch (command)
            {
                case Commands.Nr0:
                case Commands.Nr1:
                case Commands.Nr2:
                case Commands.Nr3:
                case Commands.Nr4:
                case Commands.Nr5:
                case Commands.Nr6:
                case Commands.Nr7:
                case Commands.Nr8:
                case Commands.Nr9:
                    // Assumes Nr0 to Nr9 are consecutive: Nr3 gives index 3 and selects the fourth
                    // visible test, and an index past the list is ignored. These keys still return
                    // false after selecting.
                    var index = (int)command - (int)Commands.Nr0;
                    if (index < VisibleTests.Count)
                    {
                        SelectedTest = VisibleTests[index];
                    }
                    break;

                case Commands.Clear:
                    // Clears at once, without the confirmation dialog used by ClearTestData, and
                    // reports the key as handled even when nothing was cleared.
                    if (SelectedTest?.CanClearData == true)
                    {
                        SelectedTest.ClearData();
                    }
                    return true;

                case Commands.Help:
                    ShowHelp();
                    return true;

                case Commands.Escape:
                    Back();
                    return true;

                case Commands.MenuLeft:
                    // The new side reaches the LED through OnEarsideControllerPropertyChanged once
                    // the controller announces the change.
                    Earside = Earside.Left;
                    return true;

                case Commands.MenuRight:
                    Earside = Earside.Right;
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the current shown-test settings; an override may return null, which CreateSetups
        /// skips.
        /// </summary>
        protected virtual ISetup GenerateGeneralSetup()
        {
            return new GeneralModuleSetup(m_shownTestSettings, this);
        }

        protected override FrameworkElement GenerateView() => new BaseModuleView(this);

        /// <summary>
        /// Only valid while View is a BaseModuleView; the cast throws otherwise.
        /// </summary>
        public UIElement ExtraActionsButton => ((BaseModuleView)View).MoreButton;

        #endregion

        /// <summary>
        /// Releases both element observers and nulls the fields, so a second call does nothing.
        /// </summary>
        public virtual void Dispose()
        {
            if (m_testCollectionObserver != null)
            {
                m_testCollectionObserver.Dispose();
                m_testCollectionObserver = null;
            }
            if (m_setupCollectionObserver != null)
            {
                m_setupCollectionObserver.Dispose();
                m_setupCollectionObserver = null;
            }
        }
    }
}
