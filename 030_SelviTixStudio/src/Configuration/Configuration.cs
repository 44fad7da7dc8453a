/*
 * Gathers the program's identity, version, folders, branding and keys from one assembly into a
 * single configuration object. The constructor reads the assembly attributes once. Most paths and
 * keys are computed on each read from CompanyName, ProgramKey and InstallPath, so a subclass that
 * sets CompanyName or the key field changes every path, registry key and transform derived after
 * that. The machine id, icon and settings manager are made on first use and then kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using Common.Config;
using Common.Interfaces.Configuration;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.SuiteTools;
using Microsoft.Win32;

namespace ConfigurationNS
{
    /// <summary>
    /// The program's configuration: who made it, its version, where it keeps its files and
    /// settings, its launch flags and the crypto transforms of its protected files. The values
    /// come from the program's own assembly; an OEM configuration (<see cref="OemConfiguration"/>)
    /// may replace the company, branding and keys.
    /// </summary>
    public class Configuration : IConfiguration
    {
        /// <summary>
        /// The assembly that the names, version, build id, install folder and icon are all taken
        /// from.
        /// </summary>
        private readonly Assembly m_assembly;
        private ISettingsManager m_settingsManager;
        private string m_installPath;
        private Guid? m_machineGuid;
        private System.Drawing.Icon m_applicationIcon;

        /// <summary>
        /// The OEM key of the protected files; an OEM module sets its own. The program's own key
        /// is not part of the sources.
        /// </summary>
        protected string m_communicationKey = "<oem-communication-key>";

        /// <summary>
        /// A null assembly falls back to the entry assembly, and to this library's own assembly
        /// where there is no entry assembly, as when the code is hosted from unmanaged code.
        /// </summary>
        public Configuration(string programKey, Assembly assembly = null)
        {
            m_assembly = assembly ?? Assembly.GetEntryAssembly() ?? typeof(Configuration).Assembly;
            ProgramKey = programKey;
            // A missing or empty company attribute gives a fixed company name, and every data
            // folder and registry key below is built on it.
            CompanyName = m_assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company is string company && company.Length > 0 ? company : "SelviTix";
            // Without a product attribute, the assembly's simple name becomes the program name.
            ProgramName = m_assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? m_assembly.GetName().Name;
            Version = m_assembly.GetName().Version;
            // The manifest module's version id, a GUID that identifies the compiled module rather
            // than its version number.
            BuildId = m_assembly.ManifestModule.ModuleVersionId;
            Copyright = m_assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright;
        }

        #region Identity and version

        /// <summary>
        /// Read once and then cached in the nullable field; the assignment inside the brackets
        /// stores the value before Value unwraps it.
        /// </summary>
        public Guid MachineGuid => m_machineGuid ?? (m_machineGuid = ReadMachineGuid()).Value;

        public string CompanyName { get; protected set; }

        public string ProgramTitle => ProgramName;

        public string ProgramName { get; protected set; }

        public string ProgramKey { get; }

        /// <summary>
        /// For company Co and program key Prog this gives CoProg, and RegistryKey below gives
        /// SOFTWARE\Co\Prog.
        /// </summary>
        public string DataKey => CompanyName + ProgramKey;

        public string RegistryKey => @"SOFTWARE\" + CompanyName + @"\" + ProgramKey;

        public Version Version { get; }

        public Guid BuildId { get; }

        public ReleaseChannel ReleaseChannel { get; set; }

        /// <summary>True for any build that is not a release.</summary>
        public bool IsPreRelease => ReleaseChannel != ReleaseChannel.Release;

        public string VersionText => $"{Version.Major}.{Version.Minor}.{Version.Build}" + (IsPreRelease ? " " + ReleaseChannel.ToString().ToUpperInvariant() : string.Empty);

        public string VersionTextFull => $"{Version.Major}.{Version.Minor}.{Version.Build}" + (IsPreRelease ? "-" + ReleaseChannel.ToString().ToLowerInvariant() : string.Empty) + $"+{Version.Revision}";

        public string Copyright { get; protected set; }

        public string Culture { get; set; }

        public string OEM { get; protected set; }

        public bool IsDemoMode { get; protected set; }

        #endregion

        #region Paths

        /// <summary>
        /// Setting a path overrides the assembly's folder; setting null goes back to it.
        /// </summary>
        public string InstallPath
        {
            get => m_installPath ?? Path.GetDirectoryName(m_assembly.Location);
            set => m_installPath = value;
        }

        public string ProgramPath => InstallPath;

        public string HomePath => InstallPath;

        /// <summary>
        /// Machine-wide data under the common application data folder, shared by the company's
        /// programs; DataPath adds the program key.
        /// </summary>
        public string CompanyDataPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), CompanyName);

        public string DataPath => Path.Combine(CompanyDataPath, ProgramKey);

        public string StoragePath => DataPath;

        /// <summary>The data installed with the program.</summary>
        public string ProtectedDataPath => Path.Combine(InstallPath, "Data");

        public string ProtectedSettingsPath => Path.Combine(ProtectedDataPath, "Settings");

        public string CommonSettingsPath => Path.Combine(DataPath, "Settings");

        /// <summary>
        /// Kept per Windows user in the roaming application data folder, unlike CommonSettingsPath,
        /// which all users of the machine share.
        /// </summary>
        public string UserSettingsPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), CompanyName, ProgramKey, "Settings");

        public string DefaultSettingsPath => Path.Combine(InstallPath, "DefaultSettings");

        public string OemDefaultSettingsPath => Path.Combine(DataPath, "OemDefaultSettings");

        public string ErrorLogPath => Path.Combine(DataPath, "Logs");

        public string LanguagesPath => Path.Combine(InstallPath, "Languages");

        public string AudioTracksPath => Path.Combine(CompanyDataPath, "AudioTracks");

        /// <summary>
        /// A local per-user cache, kept per company rather than per program, as AudioTracksPath is.
        /// </summary>
        public string CachedAudioTracksPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), CompanyName, "AudioTracks");

        public string NoahIconModulePath => Path.Combine(InstallPath, "Noah");

        #endregion

        #region Branding

        /// <summary>The program's icon: that of its executable.</summary>
        public System.Drawing.Icon ApplicationIcon
        {
            get
            {
                if (m_applicationIcon == null)
                {
                    try
                    {
                        m_applicationIcon = System.Drawing.Icon.ExtractAssociatedIcon(m_assembly.Location);
                    }
                    catch (Exception e)
                    {
                        // A failure is logged and null is returned; the field stays null, so each
                        // later read tries again.
                        ErrorLogger.Log("Configuration", e);
                    }
                }
                return m_applicationIcon;
            }
        }

        public virtual System.Windows.UIElement TitleBarIcon => null;

        public virtual System.Windows.UIElement LogoIcon => null;

        /// <summary>
        /// Both addresses start from the same resource value; a subclass may set either one.
        /// </summary>
        public string ManufacturerUrl { get; protected set; } = SelviTix.Studio.Properties.Resources.ManufacturerURL;

        public string TechnicalSupportUrl { get; protected set; } = SelviTix.Studio.Properties.Resources.ManufacturerURL;

        /// <summary>
        /// These lists start empty; callers or subclasses add the modules and tests the program
        /// leaves out.
        /// </summary>
        public IList<ModuleId> ExcludedModules { get; } = new List<ModuleId>();

        public IList<TestId> ExcludedTests { get; } = new List<TestId>();

        public short NoahVendorId { get; protected set; }

        public short NoahModuleId { get; protected set; }

        public string NoahModuleName => ProgramName;

        #endregion

        #region Settings, launch flags and keys

        /// <summary>The program's settings manager, made on first use.</summary>
        public ISettingsManager SettingsManager => m_settingsManager ?? (m_settingsManager = new SettingsManager(this));

        public bool ShowWindow { get; set; } = true;

        public string GlobalUniqueId => DataKey;

        /// <summary>
        /// Each read makes a new transform from the current key field, so a value set by a subclass
        /// constructor applies to every transform made after it.
        /// </summary>
        public ICryptoTransform EncryptorTransform => SuiteProps.CreateCryptoTransform(m_communicationKey, true);

        public ICryptoTransform DecryptorTransform => SuiteProps.CreateCryptoTransform(m_communicationKey, false);

        public bool IsUiHidden { get; set; }

        public bool IsLaunchedByNoah { get; set; }

        public bool IsLaunchedByOtoAccess { get; set; }

        public IntPtr MainWindowHandle { get; set; }

        #endregion

        /// <summary>The machine's id from the registry; a hash of the machine name where there is none.</summary>
        private static Guid ReadMachineGuid()
        {
            try
            {
                // The 64-bit registry view is opened so that a 32-bit process reads the machine's
                // value rather than the redirected one; a missing key, or a value that is no GUID,
                // falls through to the hash.
                using (var key = Microsoft.Win32.RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\Cryptography", false))
                    if (Guid.TryParse(key?.GetValue("MachineGuid") as string, out Guid guid))
                        return guid;
            }
            catch (Exception)
            {
                // no registry here
            }
            // The first 16 bytes of the machine name's hash, so the id follows the machine name.
            return new Guid(SuiteProps.Hash(Environment.MachineName).Take(16).ToArray());
        }
    }
}
