/*
 * Builds one row of a printed acoustic reflex summary table for one ear. For each requested
 * frequency, in order, it turns the matching reflex data into a display string in Data. Earside
 * and output type are stored as given, and the signal type is read from the first reflex line.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Data.Impedance.Reflex;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Collections;

namespace Common.Print.Model.Imp
{
    public class ReflexSummaryTableLineModel
    {
        private readonly ObservableCollection<int> m_frequencies = new ObservableCollection<int>();
        private Earside m_earside;
        private List<ReflexDataLine> m_reflexData;
        private ImpOutputType m_outputType;
        public List<string> Data { get; } = new List<string>();

        public ReflexSummaryTableLineModel(List<ReflexDataLine> reflexData, IEnumerable<int> frequencies, Earside earside, ImpOutputType outputType)
        {
            m_frequencies.AddRange(frequencies);
            m_reflexData = reflexData;
            m_earside = earside;
            m_outputType = outputType;
            foreach (var frequency in m_frequencies)
            {
                var currentFrequencyReflexData = m_reflexData.Where(n => n.Frequency == frequency).FirstOrDefault();
                // An empty string keeps the cell aligned with its frequency when no line matches;
                // only the first matching line is used.
                if (currentFrequencyReflexData == null)
                {
                    Data.Add("");
                    continue;
                }

                // A found entry wins over any not-found entries and shows its level in dB with its
                // maximum impedance to two decimals, so 0.5 prints as 0.50.
                var found = currentFrequencyReflexData.Where(x=>x.Status==ReflexStatus.Found).FirstOrDefault();
                if(found != null)
                    Data.Add($"{found.Level} {Localization.Properties.Resources.dB} ({found.MaxImpedanceLevel.ToString("N2")} {Localization.Properties.Resources.MilliLitre_Symbol})");
                else
                {
                    // With nothing found, the cell shows NR with the highest tested not-found
                    // level, so levels 90 and 100 give NR at 100.
                    var nr = currentFrequencyReflexData.Where(x => x.Status == ReflexStatus.NotFound).OrderByDescending(y => y.Level).FirstOrDefault();
                    Data.Add($"NR ({nr.Level} {Localization.Properties.Resources.dB}/{nr.MaxImpedanceLevel.ToString("N2")} {Localization.Properties.Resources.MilliLitre_Symbol})");
                }
            }
        }

        public Earside Earside { get => m_earside; }

        public ImpOutputType OutputType { get => m_outputType; }

        public ImpSignalType SignalType { get => m_reflexData.FirstOrDefault().SignalType; }

    }

}
