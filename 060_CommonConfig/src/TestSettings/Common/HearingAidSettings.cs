/*
 * Describes one hearing-aid preset: its fitting and test parameters, three frequency lists and a
 * name, serialized with Json.NET to a .haid file in the data folder's HearingAids directory.
 * Setters notify through SetProperty, and several also raise Description or NumberOfChannels,
 * which are derived from other values. The OnPropertyChanged override sends every notification to
 * SaveInternal, so once IsLoaded is true each change rewrites the file at Path. Load and SaveAs
 * clear IsLoaded while they change values, and Save sets it again. Clone gives each copy a new
 * Guid and its own copies of the frequency lists, and the deserialization callbacks clear those
 * lists first and fill in defaults afterwards.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Common.Config.TestSettings.Common
{
    public partial class HearingAidSettings : Settings, ICloneable
    {
        /// <summary>
        /// Identity that HearingAidManager uses to recognize its default preset; Clone assigns a
        /// new one, and Load assigns one when the file holds none.
        /// </summary>
        [DoNotShow]
        [CloneIgnore]
        public Guid Guid { get; set; }
        
        private string m_name;

        [DoNotShow]
        public string Name
        {
            get { return m_name; }
            set
            {
                // Description embeds Name, so it is raised too.
                if (SetProperty(value, ref m_name))
                    OnPropertyChanged(nameof(Description));
            }
        }


        public override string ToString()
        {
            return Name;
        }

        [DoNotShow]
        [JsonIgnore]
        public string Description
        {
            get
            {
                // Example: Name "Demo" with HearingAidType RIC gives "Demo (RIC)", while a null or
                // empty Name gives just "RIC".
                var result = "";
                if (!string.IsNullOrEmpty(Name)) result = $"{Name} (";
                result += $"{HearingAidType}";
                if (!string.IsNullOrEmpty(Name)) result += ")";
                return result;
            }
        }

        public HearingAidSettings(string name) : this()
        {
            Name = name;
        }
        

        /// <summary>
        /// Spaces become underscores, so Name "Open Fit" gives "Open_Fit.haid"; Name must be
        /// non-null when this is read.
        /// </summary>
        [DoNotShow]
        [JsonIgnore]
        [CloneIgnore]
        public string FileName => $"{Name.Replace(@" ", "_")}.haid";

        private HiVentTypes m_ventSize;
        [Target("Fitting")]
        [AvailableValues(HiVentTypes.Mm1, HiVentTypes.Mm2, HiVentTypes.Mm3, HiVentTypes.Mm4, HiVentTypes.Mm5, HiVentTypes.Occluded)]
        [Label("VentSize_Desc")]
        public HiVentTypes VentSize
        {
            get { return m_ventSize; }
            set
            {
                if (SetProperty(value, ref m_ventSize))
                    OnPropertyChanged(nameof(Description));
            }
        }

        private HiType m_hearingAidType;

        [Target("Fitting")]
        [ExcludedValues(HiType.None, HiType.CustomBTE, HiType.CustomRITE)]
        [Label("HearingAidType_Desc")]
        public HiType HearingAidType
        {
            get { return m_hearingAidType; }
            set
            {
                // Custom types are stored as RIC, matching their exclusion from the offered
                // values.
                if (value == HiType.CustomBTE || value == HiType.CustomRITE) value = HiType.RIC;
                if (SetProperty(value, ref m_hearingAidType))
                    OnPropertyChanged(nameof(Description));
            }
        }

        private HiTubing m_tubing;

        [Target("Fitting")]
        [ExcludedValues(HiTubing.None)]
        [Label("Tubing_Desc")]
        public HiTubing Tubing
        {
            get { return m_tubing; }
            set
            {
                if (SetProperty(value, ref m_tubing))
                    OnPropertyChanged(nameof(Description));
            }
        }


        private HiDepth m_fittingDepth;

        [Target("Fitting")]
        [ExcludedValues(HiDepth.Undefined)]
        [Label("FittingDepth_Desc")]
        public HiDepth FittingDepth
        {
            get { return m_fittingDepth; }
            set
            {
                if (SetProperty(value, ref m_fittingDepth))
                    OnPropertyChanged(nameof(Description));
            }
        }

        private HiCircuitType m_circuitType;

        private bool? m_isBinaural;

        /// <summary>
        /// These lists have no setters, so deserialized values are added into these same instances;
        /// Load and OnDeserializing clear them first, so a reload does not append to earlier
        /// values.
        /// </summary>
        private readonly ObservableCollection<int> m_crossoverFrequencies =
            new ObservableCollection<int>();

        private readonly ObservableCollection<int> m_hfaFrequencies =
            new ObservableCollection<int>();

        private readonly ObservableCollection<int> m_agcTestFrequencies =
            new ObservableCollection<int>();

        [Target("Fitting")]
        [Label("IsBinaural_Desc")]
        public bool? IsBinaural
        {
            get { return m_isBinaural; }
            set { SetProperty(value, ref m_isBinaural); }
        }


        [Target("Fitting")]
        [ExcludedValues(HiCompressionSpeed.Undefined)]
        [Label("CompressionSpeed_Desc")]
        public HiCompressionSpeed CompressionSpeed
        {
            get { return m_compressionSpeed; }
            set { SetProperty(value, ref m_compressionSpeed); }
        }

        [Target("Fitting")]
        [ExcludedValues(HiCircuitType.Undefined)]
        [Label("CircuitType_Desc")]
        public HiCircuitType CircuitType
        {
            get { return m_circuitType; }
            set
            {
                if (SetProperty(value, ref m_circuitType))
                {
                    // NumberOfChannels is computed from CircuitType, so it is raised along with
                    // it.
                    OnPropertyChanged(nameof(NumberOfChannels));
                    OnPropertyChanged(nameof(Description));
                }
            }
        }

        [Target("Fitting")]
        [View(ViewType.IntList, 1, 8000)]
        [Label("CrossOverFrequencies_Desc")]
        public IObservableCollection<int> CrossoverFrequencies
        {
            get { return m_crossoverFrequencies; }
        }

        [Target("HIT")]
        [View(ViewType.IntList, 1, 8000)]
        [Label("HFAFrequencies_Desc")]
        public IObservableCollection<int> HfaFrequencies
        {
            get { return m_hfaFrequencies; }
        }

        [Target("HIT")]
        [View(ViewType.IntList, 1, 8000)]
        [Label("AgcTestFrequencies_Desc")]
        public IObservableCollection<int> AgcTestFrequencies
        {
            get { return m_agcTestFrequencies; }
        }

        /// <summary>
        /// Linear circuits have one channel, and other circuit types have one more than the
        /// crossover count; the four default crossovers give 5. Only a CircuitType change raises a
        /// notification for this property.
        /// </summary>
        [DoNotShow]
        [JsonIgnore]
        [CloneIgnore]
        public int NumberOfChannels => CircuitType != HiCircuitType.Linear ? CrossoverFrequencies.Count + 1 : 1;

        /// <summary>
        /// True when a change of the property leaves the fitting targets as they are: it carries no
        /// Target("Fitting") attribute.
        /// </summary>
        public bool IgnoreTargets(string propertyName)
        {
            // A null or unknown name leaves property null, and the null-propagated result then
            // differs from true, so the method returns true.
            var property = propertyName == null ? null : GetType().GetProperty(propertyName);
            return property?.GetCustomAttributes(typeof(TargetAttribute), true).OfType<TargetAttribute>().Any(a => a.Name == "Fitting") != true;
        }

        [DoNotShow]
        [JsonIgnore]
        [CloneIgnore]
        internal string Path { get; set; }

        [DoNotShow]
        [JsonIgnore]
        [CloneIgnore]
        public bool IsLoaded { get; set; }

        /// <summary>
        /// A null path falls back to the default location built from FileName. Any exception makes
        /// Load return false, leaving IsLoaded false and Path set to the location it tried.
        /// </summary>
        public bool Load(string path)
        {
            try
            {
                Path = path ?? System.IO.Path.Combine(SuiteProps.Configuration.DataPath,
                           @"HearingAids", FileName);

                // Cleared before any values change, so the notifications raised while loading do
                // not make SaveInternal write a half-filled file.
                IsLoaded = false;
                CrossoverFrequencies.Clear();
                HfaFrequencies.Clear();
                AgcTestFrequencies.Clear();
                JsonTools.Load(this, Path, new JsonConverter[] { new StringEnumConverter() });

                IsLoaded = true;
                // The new Guid exists only in memory; Guid raises no notification, so the file is
                // not rewritten here.
                if (Guid == Guid.Empty) Guid = Guid.NewGuid();
                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        public void Save()
        {
            JsonTools.Save(this, Path, new JsonConverter[] { new StringEnumConverter() });
            // From here on, every property change saves the file.
            IsLoaded = true;
        }

        public void SaveAs(string name, string path = null)
        {
            // Cleared before the rename, so Name's notifications do not write to the old Path;
            // Path is then built from the new Name.
            IsLoaded = false;
            Name = name;
            Path = path ?? System.IO.Path.Combine(SuiteProps.Configuration.DataPath,
                                       @"HearingAids", FileName);
            Save();
        }

        public void Delete()
        {
            // File.Exists returns false for a null Path, so a preset that was never saved is
            // simply skipped.
            if (File.Exists(Path)) File.Delete(Path);
        }


        private void SaveInternal()
        {
            // Saving happens automatically only after a successful Load or a Save.
            if (!IsLoaded) return;
            Save();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (sender == m_crossoverFrequencies)
            {
                OnPropertyChanged(nameof(CrossoverFrequencies));
            }
            else if (sender == m_hfaFrequencies)
            {
                OnPropertyChanged(nameof(HfaFrequencies));
            }
            else if (sender == m_agcTestFrequencies)
            {
                OnPropertyChanged(nameof(AgcTestFrequencies));
            }
        }

        public override object Clone()
        {
            // Guid, Path, IsLoaded, FileName and NumberOfChannels are marked CloneIgnore. The
            // three lists are then rebuilt item by item, so the copy's collections hold the same
            // values as this instance without being shared with it.
            var result = CloneHelper.CloneObject(this) as HearingAidSettings;
            result.Guid = Guid.NewGuid();
            result.CrossoverFrequencies.Clear();
            foreach (var crossOverFrequency in CrossoverFrequencies)
            {
                result.CrossoverFrequencies.Add(crossOverFrequency);
            }

            result.HfaFrequencies.Clear();
            foreach (var hfaFrequency in HfaFrequencies)
            {
                result.HfaFrequencies.Add(hfaFrequency);
            }

            result.AgcTestFrequencies.Clear();
            foreach (var agcTestFrequency in AgcTestFrequencies)
            {
                result.AgcTestFrequencies.Add(agcTestFrequency);
            }

            return result;
        }



        [OnDeserializing]
        internal void OnDeserializing(StreamingContext context)
        {
            // Runs before Json.NET applies values and clears entries left from construction or
            // from an earlier load.
            CrossoverFrequencies.Clear();
            HfaFrequencies.Clear();
            AgcTestFrequencies.Clear();
        }

        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            // Lists that are still empty after reading get defaults, so an empty list in the file
            // is replaced as well. Example: a file without crossovers gets 500, 1000, 2000 and
            // 4000, which means five channels for a non-linear circuit.
            if (HfaFrequencies.Count == 0)
            {
                HfaFrequencies.Add(1000);
                HfaFrequencies.Add(1600);
                HfaFrequencies.Add(2500);
            }

            if (CrossoverFrequencies.Count == 0)
            {
                CrossoverFrequencies.Add(500);
                CrossoverFrequencies.Add(1000);
                CrossoverFrequencies.Add(2000);
                CrossoverFrequencies.Add(4000);
            }

            if (AgcTestFrequencies.Count == 0)
            {
                AgcTestFrequencies.Add(1000);
            }
        }

        private HiCompressionSpeed m_compressionSpeed;

        private double m_voltage;
        

        [Target("HIT")]
        [AvailableValues(0.1, 1.5, 0.1)]
        [View(ViewType.ComboBox)]
        [Label("Voltage_Desc")]
        public double Voltage
        {
            get { return m_voltage; }
            set { SetProperty(value, ref m_voltage); }
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Every notification saves when IsLoaded is true, including derived ones: a
            // CircuitType change raises CircuitType, NumberOfChannels and Description, and so
            // writes the file three times.
            base.OnPropertyChanged(propertyName);
            SaveInternal();
        }
    }
}
