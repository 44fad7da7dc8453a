using System;
using System.Collections.Generic;
using System.Linq;
using Common.Data.Rem.Percentile;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Common.Imc.TestData.Rem.Percentile
{
    /// <summary>
    /// Collects the probe (output) levels of each frame per ear and frequency and gives their
    /// percentiles. Frames count only while the processor is active; switching it on or off, or
    /// setting the percentages, starts the collection anew.
    /// </summary>
    internal class PercentileProcessor
    {
        // Per ear (index 0 = left, 1 = right): the frame's frequencies and, per frequency, the sorted output levels.
        private readonly int[][] m_frequencies = new int[2][];
        private readonly List<double>[][] m_outputs = new List<double>[2][];

        private IList<int> m_percentages;
        private bool m_isActive;

        public IList<int> Percentages
        {
            get => m_percentages;
            set
            {
                m_percentages = value;
                Reset();
            }
        }

        public bool IsActive
        {
            get => m_isActive;
            set
            {
                if (value == m_isActive) return;
                m_isActive = value;
                Reset();
            }
        }

        public void Reset()
        {
            for (int side = 0; side < 2; side++)
            {
                m_frequencies[side] = null;
                m_outputs[side] = null;
            }
        }

        public void Process(Earside earside, ProbePoint[] points)
        {
            if (!m_isActive || m_percentages == null || points == null || !earside.IsSingleSide()) return;
            int side = earside.Index();
            // A frame with another layout of frequencies starts the collection for this ear anew.
            if (m_frequencies[side] == null || !m_frequencies[side].SequenceEqual(points.Select(p => p.Frequency)))
            {
                m_frequencies[side] = points.Select(p => p.Frequency).ToArray();
                m_outputs[side] = points.Select(p => new List<double>()).ToArray();
            }
            for (int i = 0; i < points.Length; i++)
            {
                var values = m_outputs[side][i];
                int index = values.BinarySearch(points[i].Output);
                values.Insert(index < 0 ? ~index : index, points[i].Output);
            }
        }

        /// <summary>
        /// The percentiles of the ear, one point per frequency; null while nothing is collected.
        /// Percentile p is the value at position p/100 of the frames, counted from the lowest.
        /// </summary>
        public PercentileDataPoint[] GetPercentiles(Earside earside)
        {
            if (!m_isActive || m_percentages == null || !earside.IsSingleSide()) return null;
            int side = earside.Index();
            var outputs = m_outputs[side];
            if (outputs == null || outputs.Length == 0 || outputs[0].Count == 0) return null;
            return outputs.Select((values, i) => new PercentileDataPoint
            {
                Frequency = m_frequencies[side][i],
                Percentages = m_percentages.ToArray(),
                OutputPercentiles = m_percentages.Select(p => values[Math.Min(values.Count - 1, (int)(p / 100d * values.Count))]).ToArray()
            }).ToArray();
        }
    }
}
