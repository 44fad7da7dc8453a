/*
 * Holds the per-user Impedance module settings: the device name, which tests are shown and the
 * tymp view settings, all marked DoNotShow. ShownTestSettings and TympSettings are created on
 * first read, the first seeded from GetDefaultTests, and after deserialization an empty test list
 * is refilled with those same defaults. Converters returns a cached JSON converter for the TestId
 * collection and is kept out of the JSON itself.
 */
using System.Runtime.Serialization;
using Common.Config.Attributes;
using Common.Config.Helpers;
using Common.Config.Properties;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Impedance;
using Common.Interfaces;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Newtonsoft.Json;

namespace Common.Config.TestSettings.Impedance
{
    [UserSpecific]
    [SettingFlags(ModuleId.Impedance)]
    public class ImpSettings : RootSettings
    {
        /// <summary>
        /// Device has no default and stays null until it is set or loaded.
        /// </summary>
        private string m_device;
        private ShownTestSettings m_shownTestSettings;
        private Newtonsoft.Json.JsonConverter[] m_converters;
        private TympSettings m_tympSettings;

        [DoNotShow]
        [Label(nameof(StringTable.TympDevice_Desc))]
        [View(ViewType.ComboBox)]
        [Group(nameof(StringTable.Hardware_Group))]
        public string Device
        {
            get { return m_device; }
            set { SetProperty(value, ref m_device); }
        }

        [DoNotShow]
        public ShownTestSettings ShownTestSettings
        {
            get { return m_shownTestSettings ?? (m_shownTestSettings = new ShownTestSettings(GetDefaultTests())); }
            set { m_shownTestSettings = value; }
        }

        [DoNotShow]
        public TympSettings TympSettings
        {
            get { return m_tympSettings ?? (m_tympSettings = new TympSettings()); }
            set { m_tympSettings = value; }
        }

        /// <summary>
        /// Returns a new array on each call, listing Tymp then Reflex, so a caller can change the
        /// result without altering later defaults.
        /// </summary>
        internal TestId[] GetDefaultTests()
        {
            return new TestId[]
            {
                TestId.Tymp, TestId.Reflex
            };
        }
        
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            // Goes through the property so a missing ShownTestSettings is created first; a list
            // that loads empty gets Tymp and Reflex added.
            if (ShownTestSettings.TestsToShow.Count == 0)
                ShownTestSettings.TestsToShow.AddRange(GetDefaultTests());
        }

        [DoNotShow]
        [JsonIgnore]
        public override JsonConverter[] Converters
        {
            get
            {
                return m_converters ?? (m_converters = new JsonConverter[]
                       {
                           new JsonGenericTypeConverter<IObservableCollection<TestId>,
                               ObservableCollection<TestId>>()
                       });
            }
        }
    }
}
