/*
 * Tone decay point for one frequency: a collection of time samples that also carries level,
 * frequency, optional masking level and status, with change notification and a deep copy.
 */
using Common.Data.Helpers;
using Common.Interfaces.Enums;
using Newtonsoft.Json;
using System.Linq;
using System.Windows.Threading;

namespace Common.Data.Aud.ToneDecay
{
    public class ToneDecayDataPoint: AsyncObservableDataCollection<ToneDecayTimePoint>
    {
        public ToneDecayDataPoint() { }
        internal ToneDecayDataPoint(Dispatcher dispatcher) : base(dispatcher) { }
        
        private int? m_level;

        public int? Level
        {
            get => m_level;
            set
            {
                // Writes are ignored while read-only, and an unchanged value returns before
                // OnPropertyChanged, so only real changes notify; Frequency, MaskingLevel and
                // Status follow the same pattern.
                if (IsReadOnly) return;
                if (value == m_level) return;
                m_level = value;
                OnPropertyChanged();
            }
        }

        private int m_frequency;

        public int Frequency
        {
            get => m_frequency;
            set
            {
                if (IsReadOnly) return;
                if (value == m_frequency) return;
                m_frequency = value;
                OnPropertyChanged();
            }
        }

        private int? m_maskingLevel;

        public int? MaskingLevel
        {
            get => m_maskingLevel;
            set
            {
                if (IsReadOnly) return;
                if (m_maskingLevel == value) return;
                m_maskingLevel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Derived from MaskingLevel and left out of JSON, so it comes back from MaskingLevel after
        /// loading; ToneDecayCurveData.Add uses it to order points of equal frequency.
        /// </summary>
        [JsonIgnore] public bool IsMasked => m_maskingLevel != null;

        private AudStatus m_status;

        public AudStatus Status
        {
            get => m_status;
            set
            {
                if (IsReadOnly) return;
                if (value.Equals(m_status)) return;
                m_status = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Copies the four properties through their setters onto a new point on the same
        /// Dispatcher, then adds a clone of each time point, iterating a snapshot list.
        /// </summary>
        public override object Clone()
        {
            var clone = new ToneDecayDataPoint(Dispatcher)
            {
                Level = m_level,
                Frequency = m_frequency,
                MaskingLevel = m_maskingLevel,
                Status = m_status
            };
            var pts = this.ToList();
            foreach (var p in pts)
            {
                clone.Add((ToneDecayTimePoint)p.Clone());
            }

            return clone;
        }

    }
}
