/*
 * Keeps the list of module ids to show as an observable collection, which is serialized through
 * its JsonProperty attribute even though the setter is private.
 */
using System.Linq;

using Common.Config.Attributes;

using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.JsonConverters;

using Common.SuiteTools;

using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;

using Newtonsoft.Json;

using AccessLevel = Common.Interfaces.Enums.AccessLevel;
using AccessRight = Common.Interfaces.Setup.SettingFlags;
using SettingType = Common.Interfaces.Enums.ModuleId;

namespace Common.Config.Suite
{
    [AccessLevel(AccessLevel.Restricted, false)]
    [SettingFlags(AccessRight.LocalConfig)]
    public class ShownModuleSettings : RootSettings
    {
        #region Fields

        private IObservableCollection<SettingType> m_moduleIds = new ObservableCollection<SettingType>();

        #endregion Fields
        #region Properties

        [JsonProperty]
        [AccessLevel(AccessLevel.Administrator, false)]
        public IObservableCollection<SettingType> ModuleIds
        {
            get => m_moduleIds;
            // Any sequence assigned here is rebuilt with duplicates dropped, e.g. Aud, Rem, Aud
            // keeps one Aud and one Rem; a null value makes Distinct throw.
            private set => m_moduleIds = new ObservableCollection<SettingType>(value.Distinct());
        }

        #endregion Properties
    }
}
