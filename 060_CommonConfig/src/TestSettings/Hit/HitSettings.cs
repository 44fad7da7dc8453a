/*
 * Holds the per-user settings for the Hit module as a tree of sub-settings objects, each created
 * with defaults the first time its property is read, so code walking the tree never has to create
 * branches itself. Two separate MeasurementSettings objects are kept, one for general measurement
 * and one for fitting, and they differ in their default OctaveBands. After deserialization the
 * list of shown tests is refilled from GetDefaultTests when it comes back empty. The Converters
 * property supplies a cached JSON converter for the TestId collection type and is kept out of the
 * JSON itself.
 */
using System.Runtime.Serialization;
using Common.Config.Attributes;
using Common.Config.Properties;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Hit.Common;
using Common.Interfaces;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Newtonsoft.Json;

namespace Common.Config.TestSettings.Hit
{
    [UserSpecific]
    [SettingFlags(ModuleId.Hit)]
    public partial class HitSettings : RootSettings
    {
        /// <summary>
        /// Backing fields start null; each getter below creates its default on first read, so
        /// reading a field directly can still see null.
        /// </summary>
        private GeneralHitSettings m_generalHitSettings;
        private MeasurementSettings m_measurementSettings;
        private MeasurementSettings m_fittingMeasurementSettings;
        private HitSignalSettings m_hitSignalSettings;
        private ShownTestSettings m_shownTestSettings;
        private HitTestSettings m_hitTestSettings;
        private HitFittingSettings m_hitFittingSettings;
        private HearingAidSettings m_hearingAidSettings;
        private Newtonsoft.Json.JsonConverter[] m_converters;

        public GeneralHitSettings GeneralHitSettings
        {
            // Assigning null through a setter does not leave the property null: the next read
            // replaces it with a fresh default instance.
            get { return m_generalHitSettings ?? (m_generalHitSettings = new GeneralHitSettings()); }
            set { m_generalHitSettings = value; }
        }

        public MeasurementSettings MeasurementSettings
        {
            get
            {
                // General measurements default to 24 octave bands, applied only when no instance
                // was loaded or assigned.
                return m_measurementSettings ?? (m_measurementSettings = new MeasurementSettings
                                                                         {
                                                                             OctaveBands = 24
                                                                         });
            }
            set { m_measurementSettings = value; }
        }

        public MeasurementSettings FittingMeasurementSettings
        {
            get
            {
                // A separate instance from MeasurementSettings that defaults to 3 octave bands, so
                // fitting and general measurements keep their own band setting.
                return m_fittingMeasurementSettings ?? (m_fittingMeasurementSettings = new MeasurementSettings
                                                                                       {
                                                                                           OctaveBands = 3
                                                                                       });
            }
            set { m_fittingMeasurementSettings = value; }
        }

        public HitSignalSettings HitSignalSettings
        {
            get { return m_hitSignalSettings ?? (m_hitSignalSettings = new HitSignalSettings()); }
            set { m_hitSignalSettings = value; }
        }

        public ShownTestSettings ShownTestSettings
        {
            // A new ShownTestSettings is seeded with the array from GetDefaultTests.
            get { return m_shownTestSettings ?? (m_shownTestSettings = new ShownTestSettings(GetDefaultTests())); }
            set { m_shownTestSettings = value; }
        }

        public HitTestSettings HitTestSettings
        {
            get { return m_hitTestSettings ?? (m_hitTestSettings = new HitTestSettings()); }
            set { m_hitTestSettings = value; }
        }

        public HearingAidSettings HearingAidSettings
        {
            get { return m_hearingAidSettings ?? (m_hearingAidSettings = new HearingAidSettings()); }
            set { m_hearingAidSettings = value; }
        }

        public HitFittingSettings HitFittingSettings
        {
            get { return m_hitFittingSettings ?? (m_hitFittingSettings = new HitFittingSettings()); }
            set { m_hitFittingSettings = value; }
        }

        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            // Reading through the property creates ShownTestSettings if the JSON lacked it, so the
            // check never meets null; a list that loads with zero entries is refilled with the
            // defaults, so an empty saved list does not survive a reload.
            if (ShownTestSettings.TestsToShow.Count == 0)
                ShownTestSettings.TestsToShow.AddRange(GetDefaultTests());
        }
        
        [DoNotShow]
        [JsonIgnore]
        public override JsonConverter[] Converters
        {
            get
            {
                // Built once and cached; the converter is declared for
                // IObservableCollection<TestId> with ObservableCollection<TestId> as its concrete
                // type argument.
                return m_converters ?? (m_converters = new JsonConverter[]
                                                       {
                                                           new JsonGenericTypeConverter<IObservableCollection<TestId>,
                                                               ObservableCollection<TestId>>()
                                                       });
            }
        }
    }
}
