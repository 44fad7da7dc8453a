/*
 * Starts the WPF application from a custom Main. It builds and registers the shared configuration,
 * runs one-shot command-line actions that end the process early, and enforces a single running
 * instance. It then creates the App, loads theme resources and runs the message loop. Command-line
 * and registry input is kept in static fields and properties (exit code, start module, auto-save
 * and auto-load paths) that later steps read. Inside Run, OnStartup either shuts down with a
 * preset exit code or calls Initialize, which builds the main view model, picks the database and
 * opens the requested start module.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Configuration;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Xml;
using Microsoft.Win32;
using ConfigurationNS;
using Common.Config.Suite;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Localization.Properties;
using Common.SelviTixUiElements.Module.Helpers;
using Common.SettingsUi;
using Common.SuiteTools;
using Common.Telemetry;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Interfaces;
using Seldavex.MvvmTools.Services;
using Seldavex.MvvmTools.Services.Interfaces;
using Hardware.CommonHardware;
using Hardware.HardwareManager;
using HearingBI;
using SelviTix.Studio.Plugins;
using SelviTix.Studio.Services;
using SelviTix.Studio.ViewModels;
using SelviTix.Studio.Views;

namespace SelviTix.Studio
{
   public partial class App : System.Windows.Application
   {
      #region Public Methods

      /// <summary>
      /// Application entry point
      /// </summary>
      [STAThread]
      public static int Main()
      {
         // Returns true when a mutex with this name already existed, meaning another process holds
         // it; the handle is disposed at once, so this process never keeps the mutex.
         bool _CheckMutex(string name)
         {
            new Mutex(true, name, out bool m).Dispose();
            return !m;
         }

         // The configuration is created and registered before any other step because the helpers
         // called below read m_configuration or resolve IConfiguration.
         m_configuration = StudioConfiguration.CreateConfiguration();

         SuiteProps.Configuration = m_configuration;
         SuiteProps.Register<IConfiguration>(m_configuration);
         SuiteProps.Register<IOnApplicationExitExecutor>(new OnApplicationExitExecutor());
         SuiteProps.Register<IBusyCursorService>(new BusyCursorService());

         m_configuration.ReleaseChannel = ReleaseChannel.Release;

         try
         {
            // Runs before command-line handling, so InstallPath and the registry paths are set
            // even when an action such as encrypt ends the process early.
            StoreExecutablePath();

            // A value here means a one-shot action (Noah registration, encrypt, machine info,
            // eprom and so on) has finished; it becomes the process exit code and no App is
            // created.
            int? exitCode = ProcessCommandLine();
            if (exitCode.HasValue)
               return exitCode.Value;

            // True when any of three global mutexes already exists; this instance is then refused
            // further below, even if it would be the first of its own kind.
            var isAnySingleInstance = 
               _CheckMutex("Global\\Mutex_SelviTix_AvantAUDX") ||
               _CheckMutex("Global\\Mutex_SelviTix_AvantREMX") ||
               _CheckMutex("Global\\Mutex_SelviTix_AvantHITX");            


            var singleInstance = new SingleInstance(m_configuration.GlobalUniqueId);
            SeldavexServiceProvider.Register<ISingleAplicationArgumentProvider>(singleInstance);

            // Registry defaults for auto-load and auto-save are read on a worker thread while
            // startup continues; because the command line was already parsed, its values win, as
            // ProcessRegistry fills only properties that are still null.
            var processRegistryTask = Task.Run(ProcessRegistry);

            StartTelemetry();

            // The Noah and OtoAccess flags are set before the instance check, because IsLocalImc
            // and the IMC state are consulted there and IsUiHidden is decided here.
            InitializeNoah();
            InitializeOtoAccess();

            // A second instance normally forwards its arguments to the first and exits with 0;
            // when a related mutex is held or IMC mode is in use, it warns instead and exits with
            // -1.
            if (!singleInstance.IsFirstInstance || isAnySingleInstance)
            {
               if (isAnySingleInstance || NoahControl.IsUsingImc || App.IsLocalImc)
               {
                  MessageBox.Show(Common.Localization.Properties.Resources.SoftwareAlreadyRunning, Common.Localization.Properties.Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
                  return -1;
               }

               singleInstance.PassArgumentsToFirstInstance(Environment.GetCommandLineArgs());
               return 0;
            }

            // Check License
            var licenseCheckTask = Task.Run(() => LicenseKey.CheckLicense(null, Path.Combine(m_configuration.CompanyDataPath, m_configuration.CompanyName + m_configuration.ProgramKey + ".lic")));

            var app = new App();

            CreateLogWindow();

            LoadResources(app);

            // Startup is raised inside app.Run, so OnStartup sees the resources, priority and
            // render mode that are applied below.
            app.Startup += OnStartup;

            app.InitializeComponent();
            // With explicit shutdown the process keeps running while no window is open, for
            // example with hidden UI or between splash and main window, and ends only through
            // Shutdown calls.
            app.ShutdownMode = ShutdownMode.OnExplicitShutdown;

            Common.SelviTixUiElements.Module.Helpers.ListViewKeyboardFixer.Fix();

            // A missing or unknown PriorityClass setting fails TryParse and leaves the process
            // priority unchanged.
            if (Enum.TryParse<System.Diagnostics.ProcessPriorityClass>(ConfigurationManager.AppSettings.Get("PriorityClass"), out System.Diagnostics.ProcessPriorityClass priorityClass))
               Process.GetCurrentProcess().PriorityClass = priorityClass;

            // A missing setting gives Convert.ToBoolean(null) == false, which keeps hardware
            // rendering; a value that is not a boolean throws FormatException and lands in the
            // catch below.
            if (Convert.ToBoolean(ConfigurationManager.AppSettings.Get("DisableHardwareAcceleration")))
               System.Windows.Media.RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;

            return app.Run();
         }
         catch (Exception e)
         {
            ErrorLogger.LogWithTime("Error", e);
            var m = e.ToString();
            // The text is cut to its first 4200 characters and "\n..." is always appended: a
            // 5000-character trace shows 4200 characters, a 300-character one shows all 300.
            SuiteProps.ErrorMessageBox(m.Substring(0, Math.Min(m.Length, 4200)) + "\n...");
            throw;
         }
      }

      static void CreateLogWindow()
      {
         var registryKey = m_configuration.RegistryKey;

         // Any argument containing "-showlog" counts, as does a nonzero DWORD ShowLog value under
         // the HKLM key; a missing key yields null, so the pattern fails and the result is false.
         bool showLog = Environment.GetCommandLineArgs().Any(n => n.Contains("-showlog")) ||
                        Registry.LocalMachine.OpenSubKey(registryKey, false)?.GetValue("ShowLog", 0) is int v && v != 0;

         // Showing the log implies writing it, while "-log" or a nonzero EnableLog value enables
         // writing without showing the window.
         bool enableLog = showLog ||
                          Environment.GetCommandLineArgs().Any(n => n.Contains("-log")) ||
                          Registry.LocalMachine.OpenSubKey(registryKey, false)?.GetValue("EnableLog", 0) is int w && w != 0;

         if (enableLog)
         {
            // In the current local time string, slashes become dashes, colons become dots and
            // spaces become underscores, so the string can serve as a file name in ErrorLogPath.
            var logWindow = new LogWindow(Path.Combine(m_configuration.ErrorLogPath, $"Log_{DateTime.Now.ToString().Replace('/', '-').Replace(':', '.').Replace(' ', '_')}.log"), true);
            SeldavexServiceProvider.Register<ILogWindow>(logWindow);

            if (showLog)
            {
               WindowsPositionHelper.RecallPosition(m_configuration.SettingsManager.GetSetting<WindowsPositionSettings>().LogWindowPosition, logWindow);
               SeldavexServiceProvider.Resolve<ILogWindow>().IsShown = true;
            }
         }
      }

      /// <summary>
      /// Builds the merged dictionaries: a custom theme file or the default colors, then brushes,
      /// styles and icons. If the shared dictionaries fail after a custom theme loaded, everything
      /// is cleared and the method calls itself once with disableCustom true. A failure on that
      /// pass, or with no custom theme, is rethrown.
      /// </summary>
      static void LoadResources(App app, bool disableCustom = false)
      {
         var resourcesDict = app.Resources.MergedDictionaries;

         var colorSettings = m_configuration.SettingsManager.GetSetting<ColorSettings>();

         ResourceDictionary customRes = null;

         if (!disableCustom && colorSettings != null)
         {
            // When no theme is chosen and no OEM default has been applied yet, an OEM
            // configuration's DefaultTheme is adopted and IsOEM is set, so this step is skipped on
            // later loads.
            if (string.IsNullOrEmpty(colorSettings.ThemeName) && !colorSettings.IsOEM)
            {
               var oemConfiguration = m_configuration as OemConfiguration;
               if (oemConfiguration != null && !string.IsNullOrEmpty(oemConfiguration.DefaultTheme))
               {
                  colorSettings.ThemeName = oemConfiguration.DefaultTheme;
                  colorSettings.IsOEM = true;
               }
            }

            if (!string.IsNullOrEmpty(colorSettings.ThemeName))
            {
               try
               {
                  // The file at FilePath is parsed as a ResourceDictionary; any read or parse
                  // error is logged and leaves customRes null, so the default colors are used.
                  var xr = XmlReader.Create(colorSettings.FilePath);
                  resourcesDict.Add(customRes = (ResourceDictionary)System.Windows.Markup.XamlReader.Load(xr));
               }
               catch (Exception e)
               {
                  ErrorLogger.LogWithTime("Error", e.ToString());
                  customRes = null;
               }
            }
         }

         // Exactly one color source is added: either the custom theme or ColorsDefault.
         if (customRes == null)
         {
            resourcesDict.Add(new ResourceDictionary() { Source = new Uri($"pack://application:,,,/SybeVel;component/ColorsDefault.xaml") });
         }

         try
         {
            resourcesDict.Add(new ResourceDictionary() { Source = new Uri($"pack://application:,,,/SybeVel;component/Brushes.xaml") });
            resourcesDict.Add(new ResourceDictionary() { Source = new Uri($"pack://application:,,,/SelviTixUiElements;component/Style/SybeVel.xaml") });
            resourcesDict.Add(new ResourceDictionary() { Source = new Uri($"pack://application:,,,/Icons;component/Icons.xaml") });
         }

         catch (Exception e)
         {
            // Only a custom theme gets a retry, because the second pass uses the defaults;
            // clearing first removes the theme and any dictionaries already added.
            if (customRes != null)
            {
               ErrorLogger.LogWithTime("Error", e.ToString());
               resourcesDict.Clear();
               LoadResources(app, true);
            }
            else
               throw;
         }
      }

      /// <summary>
      /// m_exitCode comes from the "exit" option, so the app shuts down before any window opens,
      /// after command-line side effects such as importsettings have already run.
      /// </summary>
      static void OnStartup(object sender, StartupEventArgs startupEventArgs)
      {
         if (m_exitCode.HasValue)
         {
            System.Windows.Application.Current.Shutdown(m_exitCode.Value);
         }
         else
         {
            // Initialize is deferred until the splash has rendered, so the splash is on screen
            // while Initialize runs on the UI thread; with hidden UI it runs immediately.
            if (!m_configuration.IsUiHidden)
            {
               var splashWindow = new SplashWindow(m_configuration, m_configuration.ApplicationIcon.IconToImageSource());
               splashWindow.Show();
               splashWindow.ContentRendered += OnSplashWindowContentRendered;
            }
            else
               Initialize();
         }
      }

      static void Initialize()
      {
         var generalSettings = m_configuration.SettingsManager.GetSetting<SuiteSettings>();
         m_configuration.Culture = generalSettings.LocalizationSettings.Language;

         // SQLite is the default, Noah is used when launched by Noah, and OtoAccess overrides both
         // when its flag is also set.
         var databaseType = DatabaseType.SQLite;
         if (m_configuration.IsLaunchedByNoah)
            databaseType = DatabaseType.Noah;
         if (m_configuration.IsLaunchedByOtoAccess)
            databaseType = DatabaseType.OtoAccess;

         m_mainViewModel = new MainViewModel(m_configuration, databaseType);
         Current.MainWindow = (MainWindow)m_mainViewModel.View;

         // Without a database the program ends: no window is shown and no module is activated.
         if (m_mainViewModel.Database == null)
         {
            Current.Shutdown(-1);
            return;
         }

         if (!m_configuration.IsUiHidden)
         {
            if (CultureProps.IsRightToLeft)
               m_mainViewModel.View.FlowDirection = FlowDirection.RightToLeft;

            m_mainViewModel.View.Show();
         }
         else
         {
            // In hidden mode a log window is still ensured, either the existing one or a newly
            // registered one.
            var logWindow = SuiteProps.LogWindow ?? SeldavexServiceProvider.Register<ILogWindow>(new LogWindow());

            // The getter is read only for its effect; the value is discarded.
            _ = m_configuration.MainWindowHandle;
         }

         m_mainViewModel.Activate();

         // The command-line start module is applied only when one was given and Activate did not
         // already select a module; FirstOrDefault passes null if no module has that id.
         if (m_startModule.ModuleId != ModuleId.None && m_mainViewModel.SelectedModule == null)
         {
            m_mainViewModel.SelectModule(m_mainViewModel.Modules.FirstOrDefault(n => n.ModuleId == m_startModule.ModuleId), m_startModule.Parameters);
         }

         // Parameters are dropped after first use so they are not applied again.
         m_startModule.Parameters = null;
      }

      private static void OnSplashWindowContentRendered(object sender, EventArgs agrs)
      {
         // The handler is removed before Initialize, so a later re-render cannot start a second
         // initialization; the splash closes only after the main window has been shown.
         var splashWindow = (sender as SplashWindow);
         (sender as SplashWindow).ContentRendered -= OnSplashWindowContentRendered;

         Initialize();

         splashWindow.Close();
      }
      #endregion

      #region Private Methods

      #region Noah

      /// <summary>
      /// Set from the -IMCLOCAL argument; it hides the UI and makes Main refuse a second instance.
      /// </summary>
      public static bool IsLocalImc { get; private set; } = false;

      static void InitializeNoah()
      {
         NoahControl.Configuration = m_configuration;
         var args = Environment.GetCommandLineArgs();
         // Case-insensitive substring match, so any argument containing -NoahModuleAPI counts.
         var isLaunchedByNoah = args.Any(s => s.IndexOf("-NoahModuleAPI", StringComparison.OrdinalIgnoreCase) >= 0);
         // Also requires a NoahHelper, which guards the NoahHelper access in the IsUiHidden
         // assignment.
         m_configuration.IsLaunchedByNoah = isLaunchedByNoah && (NoahControl.NoahHelper != null);

         IsLocalImc = args.Any(s => s.IndexOf("-IMCLOCAL", StringComparison.OrdinalIgnoreCase) >= 0);
         m_configuration.IsUiHidden = (m_configuration.IsLaunchedByNoah && NoahControl.NoahHelper.IsLauchedWithImc) || App.IsLocalImc;
      }
      #endregion

      #region OtoAccess
      /// <summary>
      /// The flag is written only when a helper exists; otherwise the configuration keeps its
      /// current value.
      /// </summary>
      static void InitializeOtoAccess()
      {
         OtoAccessControl.Configuration = m_configuration;

         if (OtoAccessControl.OtoAccessHelper != null)
         {
            var args = Environment.GetCommandLineArgs();
            var isLaunchedByOtoAccess = args.Any(s => s.IndexOf("-OtoAccess",  StringComparison.OrdinalIgnoreCase) >= 0);
            m_configuration.IsLaunchedByOtoAccess = isLaunchedByOtoAccess;
         }
      }
      #endregion



      #region AutoSave
      /// <summary>
      /// Filled from -autosave options (one entry per option, environment variables expanded) or,
      /// when none were given, from the AutoSave registry value.
      /// </summary>
      public static List<string> AutoSavePath { get; private set; }
      public static string AutoLoadPath { get; private set; }

      public static IList<ModuleId> AutoSaveModuleIds { get; private set; }
      public static bool AutoSaveForce { get; private set; }

      #endregion

      /// <summary>
      /// Combines the HKLM CommandLine value with the advanced-settings CommandLine text and passes
      /// each option to the callback. Options that return a number are one-shot actions, and Main
      /// returns a non-null Parse result as the exit code. Options that return null only store
      /// state in static fields and startup continues.
      /// </summary>
      static int? ProcessCommandLine()
      {
         CommandLineHelper cmdHelper;

         string commandLine = null;
         using (var key = Registry.LocalMachine.OpenSubKey(m_configuration.RegistryKey, false))
         {
            if ((key?.GetValue("CommandLine", string.Empty) is string clString) && !string.IsNullOrEmpty(clString))
               commandLine = clString;

            var advCmFine = SuiteProps.GetSetting<SuiteSettings>()?.AdvancedSettings?.CommandLine;
            if (advCmFine != null && !string.IsNullOrEmpty(advCmFine))
            {
               // With no registry value the advanced text gets a leading space; when a registry
               // value exists, the text is appended to it directly.
               if (commandLine == null)
                  commandLine = " ";

               commandLine += advCmFine;
            }

            cmdHelper = new CommandLineHelper(commandLine, true);
            return cmdHelper.Parse((cmd, param) =>
            {
               switch (cmd.ToLowerInvariant())
               {
                  case "registernoah":
                     NoahControl.Configuration = m_configuration;
                     return NoahControl.Register(true) ? 0 : 1;
                  case "dregisternoah":
                     NoahControl.Configuration = m_configuration;
                     return NoahControl.Register(true, isDev: true) ? 0 : 1;
                  case "unregisternoah":
                     NoahControl.Configuration = m_configuration;
                     return NoahControl.Register(false) ? 0 : 1;
                  case "decrypt":
                     // The input file comes from the option's own value, or else from the named
                     // "in" value; 0 means success and 1 means failure.
                     return DecryptFile(param ?? cmdHelper["in"], cmdHelper["out"], cmdHelper["password"]) ? 0 : 1;
                  case "encrypt":
                     return EncryptFile(param ?? cmdHelper["in"], cmdHelper["out"], cmdHelper["password"]) ? 0 : 1;
                  case "moduleid":
                  case "module":
                  case "testid":
                  case "test":
                  case "activeaud":
                  case "calibrate":
                     // These options are handed to m_startModule, whose ModuleId and Parameters
                     // Initialize reads later.
                     m_startModule.Pick(cmd, param, cmdHelper);
                     break;
                  case "machineinfo":
                     // Shows the machine keys one per line in Notepad, or in a message box if that
                     // fails; a null key set shows an error text instead, and the result is 0
                     // either way.
                     var keys = LicenseKey.CreateKeys();
                     var keyArray = keys?.ToArray();
                     var text = keyArray != null ? string.Join("\n", keyArray.ToArray()) : "Invalid machine descriptor!";
                     if (!NotepadHelper.Show(text))
                        SuiteProps.WinMessageBox(text, "Machine Information", MessageBoxButton.OK, MessageBoxImage.Information);
                     return 0;

                  #region AutoSave

                  case "autosave":
                     (AutoSavePath ?? (AutoSavePath = new List<string>())).Add(Environment.ExpandEnvironmentVariables(param));
                     break;
                  case "autoload":
                     AutoLoadPath = Environment.ExpandEnvironmentVariables(param);
                     break;
                  case "autosaveforce":
                     AutoSaveForce = true;
                     break;
                  case "autosavemodules":
                     try
                     {
                        // A bad module list shows an error, leaves AutoSaveModuleIds unchanged and
                        // lets startup continue.
                        AutoSaveModuleIds = param.ParseModules(true);
                     }
                     catch (Exception e)
                     {
                        SuiteProps.ErrorMessageBox(cmd + "\n" + e.Message);
                     }
                     break;

                  #endregion

                  case "importsettings":
                     m_configuration.SettingsManager.Import(Environment.ExpandEnvironmentVariables(param));
                     break;
                  case "eprom":
                     // Without supervisor rights the process exits with -1.
                     return IsSupervisor ? EpromWriter.WriteEPROM(param, m_configuration) : -1;

                  case "exit":
                     // Startup continues, and OnStartup then shuts down with 0.
                     m_exitCode = 0;
                     break;

                  case "synchearingbi":
                     SyncHearingBI();
                     return 0;
               }
               return default(int?);
            });
         }
      }

      static bool IsSupervisor
      {
         get
         {
            // Evaluated on every access: product supervisor access, or else a license check
            // against StudioSupervisor.key.
            return ProductInfo.HaveSupervisorAccess || LicenseKey.CheckLicense("<SUPERVISOR_LICENSE_ID>", "StudioSupervisor.key");
         }
      }

      /// <summary>
      /// Writes an encrypted copy (FileCrypter). Errors are written to an attached console and
      /// return false.
      /// </summary>
      static bool EncryptFile(string inFile, string outFile, string password)
      {
         // A non-supervisor caller gets NotSupportedException, which is handled like any other
         // error: the message goes to the attached console and false becomes exit code 1.
         try
         {
            if (!IsSupervisor)
               throw new NotSupportedException();

            FileCrypter.EncryptFile(inFile, outFile, password, m_configuration);
            return true;
         }
         catch (Exception e)
         {
            ConsoleHelper.Attach();
            Console.WriteLine("\n" + e.Message + "\n");
         }
         return false;
      }

      /// <summary>
      /// Reverses EncryptFile (FileCrypter).
      /// </summary>
      static bool DecryptFile(string inFile, string outFile, string password)
      {
         // Uses the same supervisor rule and error handling as EncryptFile.
         try
         {
            if (!IsSupervisor)
               throw new NotSupportedException();

            FileCrypter.DecryptFile(inFile, outFile, password, m_configuration);
            return true;
         }
         catch (Exception e)
         {
            ConsoleHelper.Attach();
            Console.WriteLine("\n" + e.Message + "\n");
         }
         return false;
      }

      static void SyncHearingBI()
      {
         // Automatic offline sync is switched off so that the explicit call below does the
         // syncing.
         var control = new StudioHBIControl(SuiteProps.GetSetting<SuiteSettings>()?.DatabaseSettings?.HearingBISettings) { AutoSyncOfflineData = false };
         if (!control.Open())
            return;

         // Blocks on login, then waits up to ten minutes for the sync; the command returns 0
         // whether or not login or sync succeeded.
         if (control.Login().Result)
            control.SyncOfflineData().Wait(TimeSpan.FromMinutes(10));
      }

      /// <summary>
      /// Runs on a worker thread started from Main. It fills AutoLoadPath and AutoSavePath from
      /// HKLM only where the command line left them null, and reads AutoSaveModules only together
      /// with AutoSave.
      /// </summary>
      static void ProcessRegistry()
      {
         using (var key = Registry.LocalMachine.OpenSubKey(m_configuration.RegistryKey, false))
         {
            if (key == null)
               return;

            // AutoLoad
            if (AutoLoadPath == null)
            {
               if ((key?.GetValue("AutoLoad", string.Empty) is string al) && !string.IsNullOrEmpty(al))
               {
                  AutoLoadPath = Environment.ExpandEnvironmentVariables(al);
               }
            }

            // AutoSave
            if (AutoSavePath == null)
            {
               if ((key?.GetValue("AutoSave", string.Empty) is string asp) && !string.IsNullOrEmpty(asp))
               {
                  AutoSavePath = new List<string> { Environment.ExpandEnvironmentVariables(asp) };

                  if (key?.GetValue("AutoSaveModules", string.Empty) is string asm)
                  {
                     try
                     {
                        AutoSaveModuleIds = asm.ParseModules(true);
                     }
                     catch (Exception e)
                     {
                        // An invalid module list is reported and leaves AutoSaveModuleIds
                        // unchanged.
                        System.Windows.MessageBox.Show("Invalid AutoSaveModules registry entry.\n" + e.Message);
                     }
                  }
               }
            }
         }
      }

      static void StoreExecutablePath()
      {
         var path = Assembly.GetEntryAssembly().Location;
         m_configuration.InstallPath = Path.GetDirectoryName(path);

         // Values are written only when HKCU\SOFTWARE\<CompanyName> already exists, since the key
         // is not created. The same executable path is stored under the program-specific name and
         // under each fixed Active...Path name.
         using (var l = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\" + m_configuration.CompanyName, true))
         {
            if (l != null)
            {
               l.SetValue("Active" + m_configuration.ProgramKey + "Path", path);
               l.SetValue("ActiveAudiometerPath", path);
               l.SetValue("ActiveREMPath", path);
               l.SetValue("ActiveTympPath", path);
               l.SetValue("ActiveHITPath", path);
               l.SetValue("ActiveOtoscopePath", path);
            }
         }
      }

      static void StartTelemetry()
      {
         try
         {
            var telemetrySettings = m_configuration.SettingsManager.GetSetting<TelemetrySettings>();
            // Telemetry starts only when the settings exist, are enabled and carry an
            // ApplicationId; the control is registered as a service before Start.
            if (telemetrySettings != null && telemetrySettings.IsEnabled && !string.IsNullOrEmpty(telemetrySettings.ApplicationId))
            {
               m_telemetryControl = new TelemetryControl(m_configuration, telemetrySettings);
               SeldavexServiceProvider.Register<Common.Interfaces.Core.Common.ITelemetryControl>(m_telemetryControl);
               m_telemetryControl.Start();
            }
         }
         catch (Exception)
         {
            // Telemetry should not impact the operation of the application - any exceptions are ignored
         }
      }
      #endregion

      #region Variables

      /// <summary>
      /// Assigned first in Main and read by most methods here.
      /// </summary>
      static ConfigurationNS.Configuration m_configuration;

      /// <summary>
      /// Set only by the "exit" option and checked in OnStartup.
      /// </summary>
      static int? m_exitCode;
      /// <summary>
      /// Collects the start-module options during parsing; Initialize consumes them and clears
      /// Parameters.
      /// </summary>
      static StartModule m_startModule = new StartModule();

      static ITelemetryControl m_telemetryControl;
      static MainViewModel m_mainViewModel;


      #endregion
   }
}
