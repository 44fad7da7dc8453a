using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Converters;

namespace Cores.Core.Aud
{
    /// <summary>
    /// A transducer of the transducer manager: its reference levels come from its model in the
    /// transducer data file (none for an unknown name), its calibration from the device's
    /// calibration storage unless one is set. A signal takes the pure-tone reference levels.
    /// </summary>
    public class Transducer : ITransducer
    {
        private readonly TransducerManager m_manager;
        private readonly TransducerModel m_model;
        private ITransducerCalibration m_calibration;
        private ICoupler m_coupler;

        public Transducer(TransducerManager manager, string id, TransducerType type, TransducerSubType subType, TransducerFlags flags)
        {
            m_manager = manager;
            m_model = TransducerModel.Find(id);
            Id = id;
            Name = m_model?.Name ?? id.Substring(id.LastIndexOf(':') + 1);
            Type = type;
            SubType = subType;
            Flags = flags;
            Standard = manager.Standard;
        }

        public string Id { get; }

        public TransducerType Type { get; }

        public TransducerSubType SubType { get; }

        public TransducerFlags Flags { get; }

        public string Name { get; }

        public string LongName => Name;

        /// <summary>Inserts are named after their subtype, every other transducer after its type.</summary>
        public string LocalName => EnumLocalizationConverter.Convert(KindName);

        public string ShortLocalName => EnumLocalizationConverter.Convert(KindName, "short");

        public string LongLocalName => Name + ", " + LocalName;

        public string ParentId => null;

        public AudStandard Standard { get; set; }

        public IList<int> Frequencies => GetFrequencies(Standard);

        public int[] Impedances { get; } = new int[0];

        public int? Impedance => null;

        public IList<ICoupler> Couplers => GetCouplers(Standard);

        /// <summary>The coupler set, while the standard has it; else the standard's first.</summary>
        public ICoupler Coupler
        {
            get
            {
                var couplers = Couplers;
                return couplers.Contains(m_coupler) ? m_coupler : couplers.FirstOrDefault();
            }
            set => m_coupler = value;
        }

        /// <summary>The transducer sets no limit beyond the device's.</summary>
        public double GetMaxLevel(SignalType signalType, int frequency, AudioMode audioMode = AudioMode.HL, AudStandard? audStandard = null) =>
            double.MaxValue;

        public IList<int> GetFrequencies(AudStandard? standard = null) =>
            Tables(standard).SelectMany(t => t.Levels.Keys).Distinct().OrderBy(f => f).ToList();

        public IList<ICoupler> GetCouplers(AudStandard? standard = null) =>
            Tables(standard).Select(t => m_manager.Couplers.FirstOrDefault(c => c.Id == t.Coupler)).Where(c => c != null).Distinct().ToList();

        public double GetRETSPL(SignalType signalType, int frequency, bool interpolate = true) =>
            GetRETSPL(Standard, Coupler?.Id, signalType, frequency, interpolate);

        /// <summary>
        /// The reference level of the standard (Undefined: any) on the coupler (null: the
        /// standard's first). Between tabulated frequencies it is interpolated linearly, outside
        /// them the nearest is taken; without interpolation, or without a table, an untabulated
        /// frequency gives 0.
        /// </summary>
        public double GetRETSPL(AudStandard standard, string couplerId, SignalType signalType, int frequency, bool interpolate = true)
        {
            var table = Tables(standard).FirstOrDefault(t => couplerId == null || t.Coupler == couplerId);
            if (table == null || table.Levels.Count == 0)
                return 0.0;
            if (table.Levels.TryGetValue(frequency, out var level))
                return level;
            if (!interpolate)
                return 0.0;
            var below = table.Levels.LastOrDefault(l => l.Key < frequency);
            var above = table.Levels.FirstOrDefault(l => l.Key > frequency);
            if (above.Key == 0)
                return below.Value;
            if (below.Key == 0)
                return above.Value;
            return below.Value + (above.Value - below.Value) * (frequency - below.Key) / (above.Key - below.Key);
        }

        public double GetSignalCorrection(SignalType signalType, int frequency) => GetRETSPL(signalType, frequency, false);

        public double GetTestCorrection(SignalType signalType, int frequency) => 0.0;

        public bool IsCalibrated => Calibration?.IsCalibrated() == true;

        /// <summary>The calibration set, else the one of this transducer in the device's storage.</summary>
        public ITransducerCalibration Calibration
        {
            get => m_calibration ?? m_manager.CalibrationStorage?.Calibrations?.FirstOrDefault(c => c.TransducerId == Id);
            set => m_calibration = value;
        }

        public double? GetCalibrationLevel(int frequency, AudioMode audioMode = AudioMode.HL, string levelKey = null) => null;

        public IDictionary<string, IDictionary<int, double>> CalibrationLevels => null;

        public double GetCalibrationCorrection(SignalType signalType, int frequency, IEnvironmentalConditions environment = null) =>
            GetRETSPL(signalType, frequency, false) + GetTestCorrection(signalType, frequency);

        public double? GetStandardCalibraton(SignalType signalType, int frequency) => null;

        public IDictionary<SignalType, IDictionary<int, double>> StandardCalibration => null;

        public bool IsCalibrating { get; set; }

        public IEqualization GetSpeechEqualization(SpeechEqType eqType) => null;

        private object KindName => SubType == TransducerSubType.Inserts ? SubType : (object)Type;

        private IEnumerable<ReferenceTable> Tables(AudStandard? standard) =>
            (m_model?.References ?? new List<ReferenceTable>())
            .Where(t => standard == null || standard == AudStandard.Undefined || t.Standards.Contains(standard.Value));
    }
}
