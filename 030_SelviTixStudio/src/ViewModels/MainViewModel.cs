using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Common.Config.Suite;
using Common.Config.TestSettings;
using Common.Data.Common;
using Common.Data.Helpers;
using Common.Interfaces.Access;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.Print.ViewModels;
using Common.SettingsUi;
using Common.SuiteTools;
using Help;
using HearingBI;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Interfaces;
using Seldavex.MvvmTools.Services;
using SelviTix.Studio.Plugins;
using SelviTix.Studio.Services;
using Modules.BaseModule.ViewModels.Common;
using SelviTix.Studio.ViewModels.Setup;
using SelviTix.Studio.Views;

namespace SelviTix.Studio.ViewModels
{
    /// <summary>
    /// The program's main window and what it hands to the modules (IModuleController): the
    /// database, the logged-in user, the selected client, the test modules found beside the
    /// program, the journal, the setup pages and the program's services.
    /// </summary>
    public class MainViewModel : BaseViewModel, IModuleController, INotifyHardwareChanged
    {
        private readonly ConfigurationNS.Configuration m_configuration;
        private readonly AccessManager m_accessManager;
        private readonly Hardware.HardwareManager.HardwareManager m_hardwareManager;
        private readonly KeyboardOverrider m_keyboardOverrider = new KeyboardOverrider();
        private readonly EarsideController m_earsideController = new EarsideController();
        private readonly IObservableCollection<IModule> m_modules = new ObservableCollection<IModule>();
        private readonly JournalEditorViewModel m_journalEditor;
        private readonly SessionFile m_sessionFile = new SessionFile();
        private IModule m_selectedModule;
        private IModule m_previousModule;
        private string m_moduleTitle;
        private BaseSetupViewModel m_setup;
        private bool m_isSetupShown;
        private bool m_isShowingJournalEditor;
        private UpdateManager m_updateManager;
        private bool m_isClosing;
        /// <summary>The stand-alone IMC server (-IMCLOCAL), kept for the program's lifetime.</summary>
        private object m_imcServer;

        public MainViewModel(ConfigurationNS.Configuration configuration, DatabaseType databaseType)
        {
            m_configuration = configuration;

            SuiteProps.Register<IModuleController>(this);
            SuiteProps.Register<INotifyHardwareChanged>(this);
            SuiteProps.Register<IKeyboardOverrider>(m_keyboardOverrider);
            SuiteProps.Register<IKeyboardModifierSource>(new KeyboardModifierSource());
            SuiteProps.Register<KeyMapSettings>(new KeyMapSettings());
            m_hardwareManager = new Hardware.HardwareManager.HardwareManager(configuration);
            m_hardwareManager.WatchDeviceChanges();
            SuiteProps.Register<IHardwareManager>(m_hardwareManager);
            SplMeterManagerResolver.Resolve();
            // The audiometry core is one for the program: Noah's data and IMC read its transducers before any module opens.
            Cores.Core.Aud.AudCore.Register();
            m_accessManager = new AccessManager(configuration);
            SuiteProps.Register<IAccessManager>(m_accessManager);
            m_accessManager.PropertyChanged += OnAccessManagerPropertyChanged;
            // The help window stays on top as the logged-in user's general settings say.
            SettingsManager.GetSetting<GeneralSettings>().PropertyChanged += (s, e) => HelpManager.TopmostWindow = ((GeneralSettings)s).HelpTopmost;

            SelectModuleCommand = new Command(p => SelectModule(p as IModule, null));
            SelectClientCommand = new Command(() => ShowClientSelector());
            ShowSetupCommand = new Command(() => IsSetupShown = !IsSetupShown);
            ShowJournalCommand = new Command(() => IsShowingJournalEditor = !IsShowingJournalEditor);
            SaveCommand = new Command(() => SaveSessions(false));
            SwitchUserCommand = new Command(() => DialogHelper.ShowDialog(new UserLoginViewModel(LoginViewMode.SwitchUser, m_accessManager)));
            // The shown module shows its own help: its test's or setup page's.
            HelpCommand = new Command(() =>
            {
                if (!m_isSetupShown && (SelectedModule as Modules.BaseModule.Module)?.ViewModel is { } module)
                    module.ShowHelp();
                else
                    ShowHelp(m_isSetupShown ? Setup.HelpFile : SelectedModule?.ModuleId.ToString() ?? "Studio");
            });
            UpdateCommand = new Command(() => m_updateManager?.StartUpdate());
            ExportSettingsCommand = new Command(() => DialogHelper.ShowDialog(new SaveLoadSettingsDialogViewModel(true)));
            ImportSettingsCommand = new Command(() => DialogHelper.ShowDialog(new SaveLoadSettingsDialogViewModel(false)));

            // The dialog helper makes the main window (this view model's view) its root.
            DialogHelper = new DialogHelper(this, new DialogOwner());
            SuiteProps.Register<IDialogHelper>(DialogHelper);

            Database = ConnectDatabase(databaseType);
            if (Database == null)
                return;

            m_journalEditor = new JournalEditorViewModel();
            SuiteProps.Register<IJournalEditor>(m_journalEditor);
            SuiteProps.Register<IFileExportImport>(m_sessionFile);
            SuiteProps.Register<BackupHelper>(new BackupHelper(DatabaseManager.Sessions, configuration.ProgramKey, configuration.DataPath, true));
            DatabaseManager.DatabaseManagerPropertyChanged += OnDatabaseManagerPropertyChanged;

            foreach (var module in PluginLoader.LoadModules(this, configuration.InstallPath).Where(m => !configuration.ExcludedModules.Contains(m.ModuleId)))
                m_modules.Add(module);

            m_updateManager = new UpdateManager(configuration, true);
            m_updateManager.PropertyChanged += (s, e) => OnPropertyChanged(nameof(UpdateText));
            if (SuiteProps.GetSetting<SuiteSettings>()?.DatabaseSettings?.HearingBISettings?.SyncActive == true)
                ActivateHearingBI(true);
            if (SuiteProps.Resolve<ISingleAplicationArgumentProvider>() is ISingleAplicationArgumentProvider instance)
                instance.ArgumentsReceived += args => Dispatcher.BeginInvoke(new Action(() => OnArgumentsReceived(args)));
        }

        /// <summary>
        /// A second start hands on its arguments: the window comes up and the module (and test)
        /// they name is opened, as at the first start.
        /// </summary>
        private void OnArgumentsReceived(string[] args)
        {
            ShowUI();
            var start = StartModule.FromArguments(args);
            if (start.ModuleId != ModuleId.None)
                SelectModule(m_modules.FirstOrDefault(m => m.ModuleId == start.ModuleId), start.Parameters);
        }

        #region Start

        /// <summary>
        /// The store of the launch (Noah or OtoAccess), else one SQL server (SQL Express, or
        /// PostgreSQL where only its settings name a server) when installed, else the local SQLite
        /// file. Null when none connects.
        /// </summary>
        private IDatabase ConnectDatabase(DatabaseType databaseType)
        {
            IDatabase database = null;
            var databaseSettings = SuiteProps.GetSetting<SuiteSettings>()?.DatabaseSettings;
            try
            {
                switch (databaseType)
                {
                    case DatabaseType.Noah:
                        database = NoahControl.NoahHelper?.CreateDatabase();
                        if (database != null && database.Connect() != ConnectionResult.Success)
                            database = null;
                        break;
                    case DatabaseType.OtoAccess:
                        database = OtoAccessControl.ConnectToOtoAccess(databaseSettings);
                        // A stored session's report is its module's sessions in the program's session file, as HearingBI's.
                        if (database != null)
                            OtoAccessControl.OtoAccessHelper.CreateReport = (moduleId, sessions) => SessionFile.ToText((sessions ?? DatabaseManager.Sessions).Where(s => s.ModuleId == moduleId).ToList());
                        break;
                    default:
                        // One server back end a process: their EF6 configurations exclude each other.
                        // PostgreSQL is taken where only its settings name a server.
                        bool postgreSQLNamed = !string.IsNullOrWhiteSpace(databaseSettings?.PostgreSQLSettings?.ConnectAddress) &&
                                               string.IsNullOrWhiteSpace(databaseSettings.SqlConnectAddress);
                        if (!postgreSQLNamed && SQLExpressControl.IsServiceAvailable(m_configuration))
                            database = ConnectServer(DatabaseType.SQLExpress, SQLExpressControl.ValidateConnection, SQLExpressControl.IsCatalogMissing, SQLExpressControl.InitializeDatabase, SQLExpressControl.Connect);
                        else if (PostgreSQLControl.IsServiceAvailable(m_configuration))
                            database = ConnectServer(DatabaseType.PostgreSQL, PostgreSQLControl.ValidateConnection, PostgreSQLControl.IsCatalogMissing, PostgreSQLControl.InitializeDatabaseAsync, PostgreSQLControl.Connect);
                        if (database == null)
                            database = ConnectSQLite();
                        break;
                }
            }
            catch (Exception e)
            {
                ErrorLogger.Log("Database", e);
                database = null;
            }

            if (database == null)
            {
                // The main window is not shown yet, so the plain system message box is used.
                SuiteProps.WinMessageBox(string.Format(SuiteProps.ResourceString("Database_CannotConnect"), Seldavex.MvvmTools.Converters.EnumLocalizationConverter.Convert(databaseType)), null, MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }

            if (database is ILocalDatabase localDatabase)
                localDatabase.SelectClientAction = ShowClientSelector;
            // Another client is taken only once the unsaved data is saved or let go, as on closing.
            database.CanSwitchClientFunc += AskToSave;
            DatabaseManager.Database = database;
            return database;
        }

        /// <summary>
        /// A SQL server store: when the connection check finds the catalog missing (a fresh server)
        /// it is created first. Null, after telling the user, when the server can't be used.
        /// </summary>
        private static IDatabase ConnectServer(DatabaseType databaseType, Func<System.Threading.Tasks.Task<Exception>> validate, Func<Exception, bool> isCatalogMissing, Action initializeDatabase, Func<IDatabase> connect)
        {
            var error = System.Threading.Tasks.Task.Run(validate).GetAwaiter().GetResult();
            IDatabase database = null;
            try
            {
                if (error == null || isCatalogMissing(error))
                {
                    if (error != null)
                        initializeDatabase();
                    database = connect();
                }
            }
            catch (Exception)
            {
                // logged by the control
            }
            // The main window is not shown yet, so the plain system message box is used.
            if (database == null)
                SuiteProps.WinMessageBox(string.Format(SuiteProps.ResourceString("Database_ServerNotUsed"), Seldavex.MvvmTools.Converters.EnumLocalizationConverter.Convert(databaseType)), null, MessageBoxButton.OK, MessageBoxImage.Warning);
            return database;
        }

        /// <summary>The local store (016, Common.Data.Common.dll) in the data folder, loaded by name.</summary>
        private IDatabase ConnectSQLite()
        {
            Directory.CreateDirectory(m_configuration.DataPath);
            var type = Assembly.Load("Common.Data.Common").GetType("Common.Data.SQLite.SQLiteDatabase", true);
            var database = (IDatabase)Activator.CreateInstance(type, Path.Combine(m_configuration.DataPath, m_configuration.ProgramKey + ".db"));
            return database.Connect() == ConnectionResult.Success ? database : null;
        }

        /// <summary>
        /// Logs a user in, then asks for the client when none is chosen. Ends the program when no
        /// one logs in.
        /// </summary>
        public void Activate()
        {
            if (!Login())
            {
                CloseApplication();
                return;
            }
            m_earsideController.MakeDefaultEarside();

            if (Database.SelectedClient == null && !m_configuration.IsUiHidden)
                ShowClientSelector();

            foreach (var module in m_modules)
                module.Preload();
            OnPropertyChanged(nameof(ShownModules));

            // Noah's IMC link (a fitting program driving the REM measurements) is served once the
            // modules are there; with -IMCLOCAL the server stands alone for a local fitting program.
            if (NoahControl.IsUsingImc)
                NoahControl.StartImc(this);
            else if (App.IsLocalImc)
                m_imcServer = NoahControl.RegisterImcCreator().CreateStandaloneImcServerWrapper(this);

            // -autoload: the sessions of the file are opened, made for the modules that have none open.
            if (App.AutoLoadPath != null)
            {
                try
                {
                    SessionFile.Load(App.AutoLoadPath, DatabaseManager.Sessions, (moduleId, earside) =>
                    {
                        var session = Database.CreateSession(moduleId, earside);
                        DatabaseManager.SetSession(session);
                        return session;
                    });
                }
                catch (Exception e)
                {
                    ErrorLogger.Log("AutoLoad", e);
                }
            }
        }

        /// <summary>
        /// The Noah user when Noah started the program (made with the Noah access levels the
        /// first time), else the last user (auto login), else the login dialog.
        /// </summary>
        private bool Login()
        {
            if (m_configuration.IsLaunchedByNoah && NoahControl.NoahHelper?.GetUserGUID() is Guid noahGuid)
            {
                if (m_accessManager.ChangeUser(noahGuid))
                    return true;
                var settings = m_accessManager.AccessSettings;
                var user = m_accessManager.CreateUser(NoahControl.NoahHelper.GetUserName(), noahGuid, string.Empty, settings.HighestNoahAccessLevel, settings.DefaultNoahAccessLevel, false);
                user.IsNoahUser = true;
                m_accessManager.ModifyUser(user);
                return m_accessManager.ChangeUser(noahGuid);
            }

            if (m_accessManager.LoginLastUser())
                return true;
            if (m_configuration.IsUiHidden)
                return false;

            var login = new UserLoginViewModel(LoginViewMode.Login, m_accessManager);
            DialogHelper.ShowDialog(login);
            return login.IsLoggedIn;
        }

        /// <summary>Shows the client selector; true when a client was chosen.</summary>
        public bool ShowClientSelector()
        {
            var selector = new ClientSelectorViewModel(Database, this) { IsActive = true };
            try
            {
                DialogHelper.ShowWindow(selector, (Rect?)null, true);
                return selector.WasClientSelected;
            }
            finally
            {
                selector.Dispose();
            }
        }

        private void OnAccessManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName != nameof(IAccessManager.CurrentUser))
                return;
            // The user's own settings are loaded for the new user.
            SettingsManager.Load(m_accessManager.CurrentUser);
            OnPropertyChanged(nameof(UserName));
        }

        private void OnDatabaseManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(DatabaseManager.SelectedClient))
                OnPropertyChanged(nameof(ClientName));
        }

        #endregion

        #region Properties of the main window

        public IConfiguration Configuration => m_configuration;

        public IDatabase Database { get; }

        public IAccessManager AccessManager => m_accessManager;

        /// <summary>Every module found beside the program.</summary>
        public IObservableCollection<IModule> Modules => m_modules;

        public string Title => m_configuration.ProgramTitle + " " + m_configuration.VersionText;

        public string ClientName => Database?.SelectedClient?.GetFullName();

        public string UserName => m_accessManager.CurrentUser?.Name;

        public string UpdateText => m_updateManager?.IsUpdateAvailable == true ? m_updateManager.VersionText : null;

        /// <summary>What the main window shows: the setup, else the selected module.</summary>
        public object Content => m_isSetupShown ? Setup.View : SelectedModule?.View;

        public ICommand SelectModuleCommand { get; }
        public ICommand SelectClientCommand { get; }
        public ICommand ShowSetupCommand { get; }
        public ICommand ShowJournalCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand SwitchUserCommand { get; }
        public ICommand HelpCommand { get; }
        public ICommand UpdateCommand { get; }
        public ICommand ExportSettingsCommand { get; }
        public ICommand ImportSettingsCommand { get; }

        /// <summary>The program's own setup pages: users, general settings, the HearingBI database and About.</summary>
        public BaseSetupViewModel Setup
        {
            get
            {
                if (m_setup == null)
                {
                    m_setup = new BaseSetupViewModel(m_configuration.ProgramName, "Studio");
                    m_setup.SetupTabs.Add(new UserSetupViewModel(this));
                    m_setup.SetupTabs.Add(new ViewSetupViewModel(SuiteProps.GetSetting<GeneralSettings>()));
                    var databaseSettings = SuiteProps.GetSetting<SuiteSettings>()?.DatabaseSettings;
                    if (databaseSettings?.HearingBISettings != null)
                        m_setup.SetupTabs.Add(new SetupPageViewModel(Resources.HearingBI, "SuiteHearingBI", "HearingBI",
                            () => new Views.Setup.HBIDatabaseSetupView(new HBIDatabaseSetupViewModel(databaseSettings, this))));
                    m_setup.SetupTabs.Add(new SetupPageViewModel(Resources.About, "SuiteAbout", "About", () => new AboutView(this)));
                    m_setup.SelectedSetupTab = m_setup.SetupTabs.FirstOrDefault();
                }
                return m_setup;
            }
        }

        public bool IsSetupShown
        {
            get => m_isSetupShown;
            set
            {
                if (!SetProperty(value, ref m_isSetupShown))
                    return;
                // What was changed in setup is kept for the next start.
                if (!value)
                    SettingsManager.Save();
                OnPropertyChanged(nameof(Content));
            }
        }

        /// <summary>The main window.</summary>
        public new MainWindow View => (MainWindow)base.View;

        protected override FrameworkElement GenerateView() => new MainWindow(this);

        #endregion

        #region Modules

        /// <summary>
        /// Shows <paramref name="module"/> with its start parameters (e.g. the test to open);
        /// the module shown before is deactivated.
        /// </summary>
        public void SelectModule(IModule module, IList<object> parameters)
        {
            if (module == null)
                return;
            module.Parameters = parameters;
            if (module == m_selectedModule)
            {
                SelectTest(module, parameters);
                IsSetupShown = false;
                return;
            }

            m_selectedModule?.Deactivate();
            m_previousModule = m_selectedModule;
            m_selectedModule = module;
            module.Activate();
            SelectTest(module, parameters);
            ModuleTitle = module.Name;
            IsSetupShown = false;
            OnPropertyChanged(nameof(SelectedModule));
            OnPropertyChanged(nameof(Content));
        }

        /// <summary>
        /// A test named in <paramref name="parameters"/> is selected in the module: also in one
        /// open already, or opened before on another test.
        /// </summary>
        private static void SelectTest(IModule module, IList<object> parameters)
        {
            var viewModel = (module as Modules.BaseModule.Module)?.ViewModel;
            if (parameters?.OfType<TestId>().Select(id => viewModel?.Tests.FirstOrDefault(t => t.TestId == id)).LastOrDefault(t => t != null) is ITest test)
                viewModel.SelectedTest = test;
        }

        public IModule SelectedModule
        {
            get => m_selectedModule;
            set => SelectModule(value, null);
        }

        public IEnumerable<IModule> ShownModules
        {
            get
            {
                var shown = SuiteProps.GetSetting<ShownModuleSettings>()?.ModuleIds;
                return m_modules.Where(m => m.IsAvailable && (shown == null || shown.Count == 0 || shown.Contains(m.ModuleId))).ToList();
            }
        }

        public IModule GetModuleIfAvailable(ModuleId moduleId) => m_modules.FirstOrDefault(m => m.ModuleId == moduleId && m.IsAvailable);

        public string ModuleTitle
        {
            get => m_moduleTitle;
            set => SetProperty(value, ref m_moduleTitle);
        }

        public void Back()
        {
            if (m_isSetupShown)
                IsSetupShown = false;
            else if (m_previousModule != null)
                SelectModule(m_previousModule, null);
        }

        #endregion

        #region IModuleController

        public void ShowHelp(string topic) => HelpManager.ShowHelp(topic);

        public IObservableCollection<ISession> Sessions => DatabaseManager.Sessions;

        public ISettingsManager SettingsManager => m_configuration.SettingsManager;

        public IDialogHelper DialogHelper { get; }

        public IKeyboardOverrider KeyboardOverrider => m_keyboardOverrider;

        public IEarsideController EarsideController => m_earsideController;

        public ITelemetryControl TelemetryControl => SuiteProps.Resolve<ITelemetryControl>();

        public IHardwareManager HardwareManager => m_hardwareManager;

        public Dispatcher Dispatcher => View.Dispatcher;

        public bool CheckAccess() => Dispatcher.CheckAccess();

        /// <summary>The module's device; HearingBI keeps the data of a device found.</summary>
        public IHardware GetHardware(ModuleId moduleId)
        {
            var hardware = m_hardwareManager.GetHardware(moduleId, true);
            if (hardware != null)
                (SuiteProps.Resolve<HBIControl>() as StudioHBIControl)?.CacheHardware(moduleId, hardware);
            return hardware;
        }

        public event Action<object, HardwareChangedEventArgs> HardwareChanged;

        /// <summary>A module reports a device of its own (an impedance instrument); HearingBI keeps its data.</summary>
        public void OnHardwareChanged(object sender, HardwareChangedEventArgs args)
        {
            (SuiteProps.Resolve<HBIControl>() as StudioHBIControl)?.CacheHardware(args.ModuleId, args.Id, args.Name, args.Serial);
            HardwareChanged?.Invoke(sender, args);
        }

        /// <summary>Opens or closes the journal editor window.</summary>
        public bool IsShowingJournalEditor
        {
            get => m_isShowingJournalEditor;
            set
            {
                if (m_journalEditor == null || !SetProperty(value, ref m_isShowingJournalEditor))
                    return;
                if (value)
                {
                    m_journalEditor.Activate();
                    DialogHelper.ShowWindow(m_journalEditor, (window, isOpen) =>
                    {
                        if (!isOpen)
                        {
                            m_journalEditor.Deactivate();
                            SetProperty(false, ref m_isShowingJournalEditor, nameof(IsShowingJournalEditor));
                        }
                    });
                }
                else
                    DialogHelper.CloseWindow(m_journalEditor);
            }
        }

        /// <summary>
        /// Saves the sessions with new data (after asking when <paramref name="ask"/>: No saves
        /// nothing), without a client into the client then chosen; false only when the user cancels
        /// (or chooses no client) or the save fails (also when unsaved data can't be saved).
        /// </summary>
        public bool SaveSessions(bool ask)
        {
            if (!DatabaseManager.SupportDataSave || !DatabaseManager.HasNewData)
                return !DatabaseManager.HasNewData;
            if (ask)
            {
                var answer = SuiteProps.ShowDialog(new SaveSessionDialogViewModel(true, false));
                if (answer != ButtonType.YesOkAndNew)
                    return answer == ButtonType.OkNo;
            }
            if (DatabaseManager.SelectedClient == null && (!ShowClientSelector() || DatabaseManager.SelectedClient == null))
                return false;
            SuiteProps.StartWaitCursor();
            // HearingBI uploads what is saved.
            if (SuiteProps.Resolve<HBIControl>() is StudioHBIControl hbiControl)
                foreach (var session in DatabaseManager.Sessions.Where(s => s.HasNewData).ToList())
                    hbiControl.CacheSession(session, false);
            return DatabaseManager.Save(false);
        }

        /// <summary>Prints the selected module's report (at once when <paramref name="direct"/>, else after a preview).</summary>
        public void Print(bool direct)
        {
            new PrintingViewModel(SuiteProps.GetSetting<PrintSettings>(), this).Print(direct);
        }

        /// <summary>
        /// Before the client's work is left for another client: data that can be saved is saved
        /// after asking (data without a client goes on to the client chosen); false when the user
        /// cancels or the save fails.
        /// </summary>
        internal bool AskToSave() => !DatabaseManager.CanSave || SaveSessions(true);

        /// <summary>Saves (after asking) and ends the program; false when the user cancels (the program stays open).</summary>
        public bool CloseApplication()
        {
            if (m_isClosing)
                return true;
            m_isClosing = true;
            // -autosave: the sessions (of -autosavemodules) go to the files, with new data or when forced.
            try
            {
                m_sessionFile.AutoSave(DatabaseManager.Sessions, App.AutoSavePath, App.AutoSaveModuleIds, App.AutoSaveForce);
            }
            catch (Exception e)
            {
                ErrorLogger.Log("AutoSave", e);
            }
            // Also data without a client is asked about: Yes saves it into the client then chosen.
            if (DatabaseManager.SupportDataSave && !SaveSessions(true))
            {
                m_isClosing = false;
                return false;
            }
            m_selectedModule?.Deactivate();
            SuiteProps.Resolve<BackupHelper>()?.Close(true);
            m_accessManager.Save();
            SettingsManager.Save();
            // Telemetry closes the run event, saves its data and flushes the channel.
            TelemetryControl?.Dispose();
            Application.Current?.Shutdown(0);
            return true;
        }

        /// <summary>Brings the main window up.</summary>
        public bool ShowUI()
        {
            if (m_configuration.IsUiHidden || !(View is Window window))
                return false;
            if (!window.IsVisible)
                window.Show();
            if (window.WindowState == WindowState.Minimized)
                window.WindowState = WindowState.Normal;
            return window.Activate();
        }

        #endregion

        #region HearingBI

        /// <summary>
        /// Opens the HearingBI connection of the database settings (it needs a server path),
        /// registers it as HBIControl and logs in; <paramref name="autoSyncOfflineData"/> uploads
        /// the stored data after each login.
        /// </summary>
        public void ActivateHearingBI(bool autoSyncOfflineData)
        {
            var settings = SuiteProps.GetSetting<SuiteSettings>()?.DatabaseSettings?.HearingBISettings;
            if (settings == null || SuiteProps.Resolve<HBIControl>() != null)
                return;
            // The report of a module's data is its sessions in the program's session file.
            var control = new StudioHBIControl(settings)
            {
                AutoSyncOfflineData = autoSyncOfflineData,
                CreateReport = (moduleId, sessions) => m_sessionFile.ToBytes(sessions.Where(s => s.ModuleId == moduleId).ToList())
            };
            if (control.Open())
            {
                SuiteProps.Register<HBIControl>(control);
                control.Login();
            }
        }

        #endregion
    }
}
