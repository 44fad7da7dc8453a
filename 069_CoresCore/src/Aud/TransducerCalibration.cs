/*
 * Holds one transducer's calibration as levels nested by earside, signal and frequency, alongside
 * per-earside serials, device serials and times, all serialized opt-in with Newtonsoft JSON so
 * that only members marked JsonProperty are written. SetLevel builds missing nested dictionaries
 * on demand, while Clear and Trim act on the level dictionaries that Select picks out; each of
 * these raises PropertyChanged for Calibrations. ToBinary and FromBinary round-trip that JSON, and
 * Export, Import, Equals and Clone are all built on them. Environments, notes, the transducer and
 * the warning state never enter the JSON.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Newtonsoft.Json;

namespace Cores.Core.Aud
{
    /// <summary>
    /// The calibration of one transducer: levels per earside, signal and frequency, with the serials,
    /// times and notes of the calibration. Stored as JSON (file and binary form alike).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TransducerCalibration : ITransducerCalibration
    {
        /// <summary>
        /// These private fields are still serialized, because opt-in serialization honours
        /// JsonProperty on fields as well as properties.
        /// </summary>
        [JsonProperty] private readonly Dictionary<Earside, string> m_serials = new Dictionary<Earside, string>();
        [JsonProperty] private readonly Dictionary<Earside, string> m_deviceSerials = new Dictionary<Earside, string>();
        [JsonProperty] private readonly Dictionary<Earside, DateTime> m_times = new Dictionary<Earside, DateTime>();
        /// <summary>
        /// This field has no JsonProperty, so ToBinary leaves environments out, and Clone has to
        /// copy them by hand.
        /// </summary>
        private readonly Dictionary<Earside, IEnvironmentalConditions> m_environments = new Dictionary<Earside, IEnvironmentalConditions>();
        /// <summary>
        /// Backs HasBeenWarned; it is not part of the JSON, so FromBinary leaves it as it was.
        /// </summary>
        private bool m_hasBeenWarned;

        public event PropertyChangedEventHandler PropertyChanged;

        [JsonProperty] public string Version { get; set; }

        [JsonProperty] public string TransducerId { get; set; }

        [JsonProperty] public string HardwareId { get; set; }

        [JsonProperty] public AudStandard Standard { get; set; }

        [JsonProperty] public int? Impedance { get; set; }

        [JsonProperty] public string CouplerId { get; set; }

        [JsonProperty] public string NormCouplerId { get; set; }

        public ICalibrationNotes CalibrationNotes { get; set; }

        /// <summary>
        /// The transducer this calibration belongs to, set by whoever hands the calibration out.
        /// </summary>
        public ITransducer Transducer { get; set; }

        /// <summary>
        /// Levels by earside, signal and frequency.
        /// </summary>
        [JsonProperty]
        public IDictionary<Earside, IDictionary<SignalType, IDictionary<int, double>>> Calibrations { get; private set; }
            = new Dictionary<Earside, IDictionary<SignalType, IDictionary<int, double>>>();

        /// <summary>
        /// A warning marks the session and the day it was shown in.
        /// </summary>
        public bool HasBeenWarned
        {
            get => m_hasBeenWarned;
            set
            {
                m_hasBeenWarned = value;
                // Setting false clears only the flag and leaves HasBeenWarnedInSession and
                // LastWarningTime alone, so the session mark only ever moves from false to true.
                if (value)
                {
                    HasBeenWarnedInSession = true;
                    LastWarningTime = DateTime.Now;
                }
                OnPropertyChanged();
            }
        }

        public bool HasBeenWarnedInSession { get; private set; }

        public DateTime? LastWarningTime { get; private set; }

        public string GetSerial(Earside earside) => Get(m_serials, earside);

        public void SetSerial(Earside earside, string serial) => m_serials[earside] = serial;

        public string GetDeviceSerial(Earside earside) => Get(m_deviceSerials, earside);

        public void SetDeviceSerial(Earside earside, string serial) => m_deviceSerials[earside] = serial;

        public DateTime GetTime(Earside earside) => m_times.TryGetValue(earside, out var time) ? time : DateTime.MinValue;

        /// <summary>
        /// Gives the latest time over all earsides, or DateTime.MinValue when none is set. For
        /// example, left set to 1 March and right to 5 March gives 5 March.
        /// </summary>
        public DateTime GetTime() => m_times.Count == 0 ? DateTime.MinValue : m_times.Values.Max();

        public void SetTime(Earside earside, DateTime calibrationTime)
        {
            m_times[earside] = calibrationTime;
            // The notification carries the method name GetTime rather than a property name.
            OnPropertyChanged(nameof(GetTime));
        }

        /// <summary>
        /// A calibration counts as done once any earside and signal has at least one frequency;
        /// empty level dictionaries left behind by Clear count as uncalibrated.
        /// </summary>
        public bool IsCalibrated() => Calibrations.Values.Any(signals => signals.Values.Any(levels => levels.Count > 0));

        /// <summary>
        /// When the earside or signal is missing, the null-propagated Count is null, and null &gt;
        /// 0 evaluates to false.
        /// </summary>
        public bool IsCalibrated(Earside earside, SignalType signal = SignalType.Tone) =>
            Levels(earside, signal)?.Count > 0;

        public bool IsCalibrated(Earside earside, SignalType signal, int frequency) =>
            Levels(earside, signal)?.ContainsKey(frequency) == true;

        public bool IsCalibrationValid(int calibrationPeriodInMonths, int gracePeriodInDays)
        {
            // A period of zero or less means the calibration never expires.
            if (calibrationPeriodInMonths <= 0)
                return true;
            // The period runs from the latest earside time. For example, 10 January, 12 months and
            // 30 days of grace stay valid until 9 February of the next year. With no time at all,
            // the due date lies at MinValue plus the period, which is long past, so the result is
            // false.
            var due = GetTime().AddMonths(calibrationPeriodInMonths);
            return DateTime.Now < due.AddDays(gracePeriodInDays);
        }

        /// <summary>
        /// An earside without a stored environment gives null.
        /// </summary>
        public IEnvironmentalConditions GetEnvironment(Earside earside, bool autoCreate = false) =>
            m_environments.TryGetValue(earside, out var environment) ? environment : null;

        public void SetEnvironment(Earside earside, IEnvironmentalConditions environment) => m_environments[earside] = environment;

        public IList<int> GetCalibratedFrequencies(Earside earside, SignalType signal) =>
            Levels(earside, signal)?.Keys.OrderBy(f => f).ToList() ?? new List<int>();

        /// <summary>
        /// With approximate set, a frequency without its own level takes the nearest calibrated one's.
        /// </summary>
        public double? GetLevel(Earside earside, SignalType signal, int frequency, bool approximate = true)
        {
            var levels = Levels(earside, signal);
            if (levels == null || levels.Count == 0)
                return null;
            if (levels.TryGetValue(frequency, out var level))
                return level;
            if (!approximate)
                return null;
            // Picks the level of the nearest calibrated frequency. For example, with levels at
            // 1000 and 2000, a request for 1400 is 400 and 600 away and takes 1000's level. On an
            // equal distance, the stable sort keeps whichever entry the dictionary enumerates
            // first.
            return levels.OrderBy(l => Math.Abs(l.Key - frequency)).First().Value;
        }

        public void SetLevel(Earside earside, SignalType signal, int frequency, double? calibrationValue)
        {
            // The earside and signal dictionaries are created before the null check, so even a
            // null value leaves an empty level dictionary behind.
            if (!Calibrations.TryGetValue(earside, out var signals))
                Calibrations[earside] = signals = new Dictionary<SignalType, IDictionary<int, double>>();
            if (!signals.TryGetValue(signal, out var levels))
                signals[signal] = levels = new Dictionary<int, double>();
            if (calibrationValue.HasValue)
                levels[frequency] = calibrationValue.Value;
            else
                levels.Remove(frequency);
            OnPropertyChanged(nameof(Calibrations));
        }

        public double? TryGetLevel(Earside earside, SignalType signal, int frequency) => GetLevel(earside, signal, frequency, false);

        /// <summary>
        /// Both stands for every earside and None for every signal.
        /// </summary>
        public void Clear(Earside earside = Earside.Both, SignalType signal = SignalType.None)
        {
            // Empties the level dictionaries but keeps their earside and signal keys, so
            // IsCalibrated() turns false while the structure stays in place.
            foreach (var levels in Select(earside, signal))
                levels.Clear();
            OnPropertyChanged(nameof(Calibrations));
        }

        public void Trim(IList<int> allowedFrequencies, Earside earside = Earside.Both, SignalType signal = SignalType.None)
        {
            foreach (var levels in Select(earside, signal))
            {
                // The keys are snapshotted with ToList before removal, because removing from a
                // dictionary while enumerating its Keys throws.
                foreach (var frequency in levels.Keys.Where(f => !allowedFrequencies.Contains(f)).ToList())
                    levels.Remove(frequency);
            }
            OnPropertyChanged(nameof(Calibrations));
        }

        public bool PrepareSave(IAudiometerCalibrationStorage storage) => storage != null && !storage.IsReadOnly;

        /// <summary>
        /// Stamps every calibrated earside with the current time and stores the calibration.
        /// </summary>
        public bool Save(IAudiometerCalibrationStorage storage)
        {
            // A missing or read-only storage stops the save before any time is stamped.
            if (!PrepareSave(storage))
                return false;
            var now = DateTime.Now;
            // Every earside key gets the same time, including earsides whose levels are empty.
            foreach (var earside in Calibrations.Keys.ToList())
                m_times[earside] = now;
            storage.Add(this);
            return storage.Save();
        }

        public void Export(string path) => File.WriteAllBytes(path, ToBinary());

        public bool Import(string path) => File.Exists(path) && FromBinary(File.ReadAllBytes(path));

        /// <summary>
        /// Only JsonProperty members are written, so Export, Equals and Clone all work on that same
        /// subset.
        /// </summary>
        public byte[] ToBinary() => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this));

        public bool FromBinary(byte[] data)
        {
            try
            {
                // The JSON is deserialized into a separate object and then copied in, so this
                // instance and its PropertyChanged subscribers stay the same.
                var loaded = JsonConvert.DeserializeObject<TransducerCalibration>(Encoding.UTF8.GetString(data));
                if (loaded == null)
                    return false;
                Version = loaded.Version;
                TransducerId = loaded.TransducerId;
                HardwareId = loaded.HardwareId;
                Standard = loaded.Standard;
                Impedance = loaded.Impedance;
                CouplerId = loaded.CouplerId;
                NormCouplerId = loaded.NormCouplerId;
                // Takes over the loaded object's dictionary itself rather than copying it entry by
                // entry.
                Calibrations = loaded.Calibrations;
                // Copy clears the target first, so any earside missing from the data loses its
                // serial, device serial and time.
                Copy(loaded.m_serials, m_serials);
                Copy(loaded.m_deviceSerials, m_deviceSerials);
                Copy(loaded.m_times, m_times);
                // An empty property name tells INotifyPropertyChanged listeners that every
                // property changed.
                OnPropertyChanged(string.Empty);
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }

        /// <summary>
        /// Two calibrations are equal only when their JSON text matches byte for byte, property
        /// order included; environments, notes and warning state play no part.
        /// </summary>
        public bool Equals(ITransducerCalibration tc) => tc != null && ToBinary().SequenceEqual(tc.ToBinary());

        public object Clone()
        {
            // Transducer and notes are shared by reference, while FromBinary gives the clone
            // freshly deserialized level dictionaries that are independent of this instance's.
            var clone = new TransducerCalibration { Transducer = Transducer, CalibrationNotes = CalibrationNotes };
            clone.FromBinary(ToBinary());
            foreach (var environment in m_environments)
                clone.m_environments[environment.Key] = environment.Value;
            return clone;
        }

        private IDictionary<int, double> Levels(Earside earside, SignalType signal) =>
            Calibrations.TryGetValue(earside, out var signals) && signals.TryGetValue(signal, out var levels) ? levels : null;

        /// <summary>
        /// Both stands for every earside and None for every signal; the result is materialized, so
        /// callers may change the dictionaries while iterating.
        /// </summary>
        private IEnumerable<IDictionary<int, double>> Select(Earside earside, SignalType signal) =>
            Calibrations.Where(e => earside == Earside.Both || e.Key == earside)
                .SelectMany(e => e.Value.Where(s => signal == SignalType.None || s.Key == signal).Select(s => s.Value))
                .ToList();

        private static string Get(Dictionary<Earside, string> values, Earside earside) =>
            values.TryGetValue(earside, out var value) ? value : null;

        private static void Copy<T>(Dictionary<Earside, T> from, Dictionary<Earside, T> to)
        {
            to.Clear();
            foreach (var pair in from)
                to[pair.Key] = pair.Value;
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
