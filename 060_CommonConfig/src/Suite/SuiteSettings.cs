/*
 * Bundles the database, localization and advanced settings into one root, and each one is created
 * on first read if missing. Because the getters create defaults lazily, a null assigned through a
 * setter is replaced by a fresh instance on the next read, so a read never returns null.
 */
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Interfaces.JsonConverters;
using Common.Interfaces.Setup;

using AccessLevel = Common.Interfaces.Enums.AccessLevel;
using AccessRight = Common.Interfaces.Setup.SettingFlags;

namespace Common.Config.Suite
{
    [AccessLevel(AccessLevel.Restricted, false)]
    [SettingFlags(AccessRight.LocalConfig)]
    public class SuiteSettings : RootSettings
    {
        private DatabaseSettings m_databaseSettings;
        private LocalizationSettings m_localizationSettings;
        private AdvancedSettings m_advancedSettings;

        #region Properties

        [AccessLevel(AccessLevel.Administrator, false)]
        public DatabaseSettings DatabaseSettings
        {
            get => m_databaseSettings ?? (m_databaseSettings = new DatabaseSettings());
            set => m_databaseSettings = value;
        }

        [AccessLevel(AccessLevel.Restricted, false)]
        public LocalizationSettings LocalizationSettings
        {
            // The first read builds a LocalizationSettings, whose constructor reads
            // SuiteProps.Configuration.Culture, so the configuration must exist by then.
            get => m_localizationSettings ?? (m_localizationSettings = new LocalizationSettings());
            set => m_localizationSettings = value;
        }

        /// <summary>
        /// Unlike the other two members, this access attribute passes true as its second argument.
        /// </summary>
        [AccessLevel(AccessLevel.Developer, true)]
        public AdvancedSettings AdvancedSettings
        {
            get => m_advancedSettings ?? (m_advancedSettings = new AdvancedSettings());
            set => m_advancedSettings = value;
        }

        #endregion Properties
    }
}
