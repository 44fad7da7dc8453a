/*
 * Stores computed target results under a key of ear, curve type, module and an integer, and keeps
 * them only while the hearing thresholds stay the same. The remembered measures are those passed
 * to the first Add after a Clear. Each Find compares its measures with them and empties the whole
 * cache on any difference. Related curve types fold into one key, so a single stored result serves
 * the whole group.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using NALNL3;

namespace Common.TargetCalculator
{
    internal class Nl3Cache
    {
        private AudiometricMeasures? m_am;

        private readonly Dictionary<(Earside, FittingCurveType, NL3Module, int), object> m_cache = new Dictionary<(Earside, FittingCurveType, NL3Module, int), object>();

        public void Clear()
        {
            m_am = null;
            m_cache.Clear();
        }

        public void Add(AudiometricMeasures? am, (Earside, FittingCurveType, NL3Module, int) key, object targetResults)
        {
            // Later calls keep the first measures, so entries added with other measures are still
            // checked against the first ones.
            if (!m_am.HasValue)
                m_am = am;
            m_cache[(key.Item1, GroupCurveType(key.Item2), key.Item3, key.Item4)] = targetResults;
        }

        /// <summary>
        /// Curve types in one group share a cache slot, so REIG, REAG and REARSpl all read and
        /// write the same entry.
        /// </summary>
        private FittingCurveType GroupCurveType(FittingCurveType curveType)
        {
            // Types outside the three groups keep their own key.
            return curveType switch
            {
                FittingCurveType.REIG or FittingCurveType.REAG or FittingCurveType.REARSpl => FittingCurveType.REAG,
                FittingCurveType.LtasSpl or FittingCurveType.SpeechOgramMinMax or FittingCurveType.PeakSpl => FittingCurveType.LtasSpl,
                FittingCurveType.CouplerGain or FittingCurveType.MPO => FittingCurveType.CouplerGain,
                _ => curveType,
            };
        }

        public object? Find(AudiometricMeasures? am, (Earside, FittingCurveType, NL3Module, int) key)
        {
            // A mismatch discards every entry and the remembered measures, so the next Add starts
            // a fresh set.
            if (!Equal(am))
            {
                Clear();
                return null;
            }

            if (m_cache.TryGetValue((key.Item1, GroupCurveType(key.Item2), key.Item3, key.Item4), out var result))
                return result;
            return null;
        }

        private bool Equal(AudiometricMeasures? am)
        {
            // Only the ACHL and BCHL values of both ears are compared; other members of the
            // measures do not affect a match.
            var values = new[] { m_am?.ThresholdsLeft?.ACHL, m_am?.ThresholdsRight?.ACHL, m_am?.ThresholdsLeft?.BCHL, m_am?.ThresholdsRight?.BCHL };
            var other = new[] { am?.ThresholdsLeft?.ACHL, am?.ThresholdsRight?.ACHL, am?.ThresholdsLeft?.BCHL, am?.ThresholdsRight?.BCHL };
            for (var i = 0; i < values.Length; i++)
            {
                // Two missing sequences count as equal and one missing counts as a difference.
                // Present sequences must match element by element in order. With nothing stored,
                // any measures that carry thresholds fail this check and clear the cache.
                if (values[i] == null && other[i] == null)
                    continue;
                if (values[i] == null || other[i] == null)
                    return false;

                if (!values[i].SequenceEqual(other[i]))
                    return false;
            }
            return true;
        }
    }
}
