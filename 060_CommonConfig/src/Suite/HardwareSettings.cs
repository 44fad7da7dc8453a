/*
 * Stores machine-local hardware choices: automatic assignment, whether the selector always shows,
 * the LED ear-side option, the CD drive, and a per-module map of default hardware. The four
 * DefaultXxxHardware properties are JSON-ignored views onto that one map; they read through
 * GetDefaultHardware and write through SetDefaultHardware, and raise a property change only when
 * the entry really changed. The DefaultHardware dictionary itself is what gets serialized, with
 * HardwareConverter supplied through Converters. The constructor seeds CdDriveName from the first
 * optical drive found.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Common.Interfaces.Hardware;
using Seldavex.MvvmTools;

using Common.Config.Attributes;
using Common.Interfaces.JsonConverters;
using Common.Interfaces.Enums;

using Newtonsoft.Json;

using AccessLevel = Common.Interfaces.Enums.AccessLevel;

namespace Common.Config.Suite
{
    [AccessLevel(AccessLevel.Restricted, false)]
    [SettingFlags(Interfaces.Setup.SettingFlags.EncryptedFile | Interfaces.Setup.SettingFlags.LocalConfig)]
    public class HardwareSettings : RootSettings
    {
        #region Fields

        private bool m_autoAssignHardware = true;
        private bool m_showEarsideOnLed = true;
        /// <summary>
        /// Starts null; SetDefaultHardware creates it on the first write, and GetDefaultHardware
        /// treats null as holding no entries.
        /// </summary>
        private IDictionary<ModuleId, IHardware> m_defaultHardware;

        private bool m_alwaysShowHardwareSelector = false;
        private string m_cdDriveName;

        #endregion Fields
        #region Constructors

        public HardwareSettings()
        {
            // Takes the first drive reported as CDRom and keeps its first two characters, e.g. a
            // root name "D:\" becomes "D:"; with no optical drive, both null-conditional operators
            // leave the name null.
            DriveInfo cdDrive = DriveInfo.GetDrives().FirstOrDefault(n => n.DriveType == DriveType.CDRom);
            m_cdDriveName = cdDrive?.Name?.Substring(0, 2);
        }

        #endregion Constructors
        #region Properties

        #region Start-Up

        [Group("StartUp_Group")]
        [Label("AlwaysShowHardwareSelector_Desc")]
        [AccessLevel(AccessLevel.Restricted, false)]
        public bool AlwaysShowHardwareSelector
        {
            get => m_alwaysShowHardwareSelector;
            set => SetProperty(value, ref m_alwaysShowHardwareSelector);
        }

        #endregion Start-Up
        #region Hardware Specifics

        [Group("Default")]
        [Label("AutoAssignHardware_Desc")]
        [AccessLevel(AccessLevel.Restricted, false)]
        public bool AutoAssignHardware
        {
            get => m_autoAssignHardware;
            set => SetProperty(value, ref m_autoAssignHardware);
        }

        [DoNotShow]
        public IDictionary<ModuleId, IHardware> DefaultHardware
        {
            get => m_defaultHardware;
            set => SetProperty(value, ref m_defaultHardware);
        }

        #endregion Hardware Specifics
        #region Shown In Hardware Settings

        #region Default Display

        [DoNotShow]
        [JsonIgnore]
        [Group("Default")]
        [View(ViewType.ComboBox)]
        [Label("DefaultAudHardware_Desc")]
        [AccessLevel(AccessLevel.Restricted, false)]
        public IHardware DefaultAudHardware
        {
            get => GetDefaultHardware(ModuleId.Aud);
            set
            {
                // OnPropertyChanged runs only when SetDefaultHardware reports a change, so
                // assigning the same instance again raises nothing; the other three defaults
                // follow the same pattern for their module.
                if (SetDefaultHardware(ModuleId.Aud, value))
                {
                    OnPropertyChanged();
                }
            }
        }

        [DoNotShow]
        [JsonIgnore]
        [Group("Default")]
        [View(ViewType.ComboBox)]
        [Label("DefaultRemHardware_Desc")]
        [AccessLevel(AccessLevel.Restricted, false)]
        public IHardware DefaultRemHardware
        {
            get => GetDefaultHardware(ModuleId.Rem);
            set
            {
                if (SetDefaultHardware(ModuleId.Rem, value))
                {
                    OnPropertyChanged();
                }
            }
        }

        [DoNotShow]
        [JsonIgnore]
        [Group("Default")]
        [View(ViewType.ComboBox)]
        [Label("DefaultHitHardware_Desc")]
        [AccessLevel(AccessLevel.Restricted, false)]
        public IHardware DefaultHitHardware
        {
            get => GetDefaultHardware(ModuleId.Hit);
            set
            {
                if (SetDefaultHardware(ModuleId.Hit, value))
                {
                    OnPropertyChanged();
                }
            }
        }

        [DoNotShow]
        [JsonIgnore]
        [Group("Default")]
        [View(ViewType.ComboBox)]
        [Label("DefaultTinnitusHardware_Desc")]
        [AccessLevel(AccessLevel.Restricted, false)]
        public IHardware DefaultTinnitusHardware
        {
            get => GetDefaultHardware(ModuleId.Tinnitus);
            set
            {
                if (SetDefaultHardware(ModuleId.Tinnitus, value))
                {
                    OnPropertyChanged();
                }
            }
        }

        #endregion Default Display
        #region PC Hardware

        [DoNotShow]
        [Group("PcHardware_Group")]
        [View(ViewType.ComboBox)]
        [Label("CdDriveLetter_Desc")]
        [AccessLevel(AccessLevel.Restricted, false)]
        public string CdDriveName
        {
            get => m_cdDriveName;
            set => SetProperty(value, ref m_cdDriveName);
        }

        #endregion PC Hardware
        #region General Hardware

        [DoNotShow]
        [Group("Hardware_Group")]
        [Label("ShowEarsideOnDeviceLed_Desc")]
        [AccessLevel(AccessLevel.Restricted, false)]
        public bool ShowEarsideOnLed
        {
            get => m_showEarsideOnLed;
            set => SetProperty(value, ref m_showEarsideOnLed);
        }

        #endregion General Hardware
        #endregion Shown In Hardware Settings

        [DoNotShow]
        [JsonIgnore]
        public override JsonConverter[] Converters => m_converters ?? (m_converters = new JsonConverter[]
        {
            new HardwareConverter()
        });
        private JsonConverter[] m_converters;

        #endregion Properties
        #region Methods

        public IHardware GetDefaultHardware(ModuleId moduleId)
        {
            // Returns null both when the map is missing and when moduleId has no entry, and the
            // same null comes back for an entry that was explicitly set to null.
            return m_defaultHardware != null && m_defaultHardware.TryGetValue(moduleId, out IHardware hw) ? hw : null;
        }

        /// <returns>true if value was set</returns>
        public bool SetDefaultHardware(ModuleId moduleId, IHardware hw)
        {
            // When the map is null it is created, and the write then always counts as a change,
            // even for a null hw.
            if (m_defaultHardware == null)
            {
                m_defaultHardware = new Dictionary<ModuleId, IHardware>();
            }
            else
            if (m_defaultHardware.TryGetValue(moduleId, out IHardware originalHardware) && originalHardware == hw)
            {
                return false;
            }
            // Writes to the field directly, bypassing SetProperty, so DefaultHardware raises
            // nothing itself; only the calling wrapper property notifies.
            m_defaultHardware[moduleId] = hw;
            return true;
        }

        #endregion Methods
    }
}
