/*
 * Collects the per-user settings sections of the Rem module into one root object. Each section
 * lives in a backing field that starts null and is created with its defaults on first read.
 * Property reads therefore never return null, even when stored data lacks a section or a setter
 * assigns null. After deserialization, an empty shown-test list is refilled with the default
 * tests. A cached JSON converter lets TestId collections typed as an interface be rebuilt when
 * reading.
 */
using Common.Config.Attributes;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Rem.Common;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Config.TestSettings.Rem.Lsm;
using Common.Config.TestSettings.Rem.Mpo;
using Common.Config.TestSettings.Rem.Recd;
using Common.Config.TestSettings.Rem.ReXr;
using Common.Interfaces.Enums;

using Newtonsoft.Json;

using System.Runtime.Serialization;

using Common.Interfaces.Setup;

using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.Config.TestSettings.Rem
{
    [UserSpecific]
    [SettingFlags(ModuleId.Rem, SettingFlags.Ui | SettingFlags.Protocol)]
    public partial class RemSettings : RootSettings
    {
        /// <summary>
        /// Null until first read; the getter then builds it from GetDefaultTests().
        /// </summary>
        private ShownTestSettings m_shownTestSettings = null;
        public ShownTestSettings ShownTestSettings
        {
            get
            {
                // The assignment inside ?? both stores and returns the new object, so it is
                // created once and reused on later reads.
                return m_shownTestSettings ?? (m_shownTestSettings = new ShownTestSettings(GetDefaultTests()));
            }
            set
            {
                // Assigning null is allowed, and the next read then recreates the default.
                m_shownTestSettings = value;
            }
        }

        /// <summary>
        /// The remaining sections repeat the same lazy pattern, using each type's parameterless
        /// constructor as the default.
        /// </summary>
        private FittingSettings m_fittingSettings = null;
        public FittingSettings FittingSettings
        {
            get
            {
                return m_fittingSettings ?? (m_fittingSettings = new FittingSettings());
            }
            set
            {
                m_fittingSettings = value;
            }
        }

        private RecdSettings m_recdSettings = null;
        public RecdSettings RecdSettings
        {
            get
            {
                // A RecdSettings created here starts as Insert with coupler storage on, as set by
                // its field initializers.
                return m_recdSettings ?? (m_recdSettings = new RecdSettings());
            }
            set
            {
                m_recdSettings = value;
            }
        }

        private GeneralRemSettings m_generalRemSettings = null;
        public GeneralRemSettings GeneralRemSettings
        {
            get
            {
                return m_generalRemSettings ?? (m_generalRemSettings = new GeneralRemSettings());
            }
            set
            {
                m_generalRemSettings = value;
            }
        }

        private MeasurementSettings m_measurementSettings = null;
        public MeasurementSettings MeasurementSettings
        {
            get
            {
                return m_measurementSettings ?? (m_measurementSettings = new MeasurementSettings());
            }
            set
            {
                m_measurementSettings = value;
            }
        }

        private SignalRemSettings m_signalRemSettings = null;
        public SignalRemSettings SignalRemSettings
        {
            get
            {
                return m_signalRemSettings ?? (m_signalRemSettings = new SignalRemSettings());
            }
            set
            {
                m_signalRemSettings = value;
            }
        }

        private SignalReurSettings m_signalReurSettings = null;
        public SignalReurSettings SignalReurSettings
        {
            get
            {
                return m_signalReurSettings ?? (m_signalReurSettings = new SignalReurSettings());
            }
            set
            {
                m_signalReurSettings = value;
            }
        }

        private ProbeMonitorSettings m_probeMonitorSettings = null;
        public ProbeMonitorSettings ProbeMonitorSettings
        {
            get
            {
                return m_probeMonitorSettings ?? (m_probeMonitorSettings = new ProbeMonitorSettings());
            }
            set
            {
                m_probeMonitorSettings = value;
            }
        }

        private RearSettings m_rearSettings = null;
        public RearSettings RearSettings
        {
            get
            {
                // A new RearSettings turns on targets, threshold and UCL in its constructor.
                return m_rearSettings ?? (m_rearSettings = new RearSettings());
            }
            set
            {
                m_rearSettings = value;
            }
        }

        private ReurSettings m_reurSettings = null;
        public ReurSettings ReurSettings
        {
            get
            {
                return m_reurSettings ?? (m_reurSettings = new ReurSettings());
            }
            set
            {
                m_reurSettings = value;
            }
        }

        private ReigSettings m_reigSettings = null;
        public ReigSettings ReigSettings
        {
            get
            {
                // A fresh ReigSettings comes with target levels 50, 65 and 80.
                return m_reigSettings ?? (m_reigSettings = new ReigSettings());
            }
            set
            {
                m_reigSettings = value;
            }
        }

        private ReorSettings m_reorSettings = null;
        public ReorSettings ReorSettings
        {
            get
            {
                return m_reorSettings ?? (m_reorSettings = new ReorSettings());
            }
            set
            {
                m_reorSettings = value;
            }
        }

        private MpoSettings m_mpoSettings = null;
        public MpoSettings MpoSettings
        {
            get
            {
                // A fresh MpoSettings starts with level 90 and two runs.
                return m_mpoSettings ?? (m_mpoSettings = new MpoSettings());
            }
            set
            {
                m_mpoSettings = value;
            }
        }

        private LsmSettings m_lsmSettings = null;
        public LsmSettings LsmSettings
        {
            get
            {
                return m_lsmSettings ?? (m_lsmSettings = new LsmSettings());
            }
            set
            {
                m_lsmSettings = value;
            }
        }

        /// <summary>
        /// Runs after loading, so stored settings with an empty shown-test list still show the
        /// default tests.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            // Reading ShownTestSettings here also creates it from the defaults if the stored data
            // left it null.
            if (ShownTestSettings.TestsToShow.Count == 0)
            {
                // The defaults are appended to the existing empty list rather than replacing the
                // collection object.
                ShownTestSettings.TestsToShow.AddRange(GetDefaultTests());
            }
        }

        [DoNotShow]
        [JsonIgnore]
        public override JsonConverter[] Converters
        {
            get
            {
                // Built on first access and cached in m_converters, so every later call returns
                // the same array.
                if (m_converters == null)
                {
                    // Newtonsoft cannot instantiate an interface, so this converter pairs
                    // IObservableCollection<TestId> with the concrete ObservableCollection<TestId>
                    // to use when reading.
                    m_converters = new JsonConverter[] { new JsonGenericTypeConverter<IObservableCollection<TestId>, ObservableCollection<TestId>>() };
                }

                return m_converters;
            }
        }
        private JsonConverter[] m_converters = null;
    }
}
