/*
 * Holds a fixed table of levels at 25 frequencies from 63 Hz to 16000 Hz, and lets callers read
 * the whole table or look up one entry by exact frequency. A second table with the same
 * frequencies sits beside it, and each entry of the looked-up table equals its counterpart there
 * minus 70. Both arrays are static, so every caller sees the same data.
 */
namespace Common.TargetCalculator
{
    using System.Collections.Generic;
    using Common.Interfaces.Core.Common;
    using System;
    using System.Linq;

    public static class Ltass
    {
        private static readonly GainPoint[] s_valuesAt70 =
        {
            new GainPoint(63,38.6),
            new GainPoint(80,43.5),
            new GainPoint(100,54.4),
            new GainPoint(125,57.7),
            new GainPoint(160,56.8),
            new GainPoint(200,60.2),
            new GainPoint(250,60.3),
            new GainPoint(315,59.0),
            new GainPoint(400,62.1),
            new GainPoint(500,62.1),
            new GainPoint(630,60.5),
            new GainPoint(800,56.8),
            new GainPoint(1000,53.7),
            new GainPoint(1250,53.0),
            new GainPoint(1600,52.0),
            new GainPoint(2000,48.7),
            new GainPoint(2500,48.1),
            new GainPoint(3150,46.8),
            new GainPoint(4000,45.6),
            new GainPoint(5000,44.5),
            new GainPoint(6300,44.3),
            new GainPoint(8000,43.7),
            new GainPoint(10000,43.4),
            new GainPoint(12500,41.3),
            new GainPoint(16000,40.7)
        };

        /// <summary>
        /// Check of the minus-70 rule: at 1000 Hz, 53.7 − 70 gives −16.3, stored with
        /// floating-point residue as −16.299999999999997; at 400 Hz, 62.1 − 70 gives −7.9.
        /// </summary>
        private static readonly GainPoint[] values =
        {
            new GainPoint(63,-31.4),
            new GainPoint(80,-26.5),
            new GainPoint(100,-15.600000000000001),
            new GainPoint(125,-12.299999999999997),
            new GainPoint(160,-13.200000000000003),
            new GainPoint(200,-9.799999999999997),
            new GainPoint(250,-9.700000000000003),
            new GainPoint(315,-11),
            new GainPoint(400,-7.899999999999999),
            new GainPoint(500,-7.899999999999999),
            new GainPoint(630,-9.5),
            new GainPoint(800,-13.200000000000003),
            new GainPoint(1000,-16.299999999999997),
            new GainPoint(1250,-17.0),
            new GainPoint(1600,-18.0),
            new GainPoint(2000,-21.299999999999997),
            new GainPoint(2500,-21.9),
            new GainPoint(3150,-23.200000000000003),
            new GainPoint(4000,-24.4),
            new GainPoint(5000,-25.5),
            new GainPoint(6300,-25.700000000000003),
            new GainPoint(8000,-26.299999999999997),
            new GainPoint(10000,-26.6),
            new GainPoint(12500,-28.700000000000003),
            new GainPoint(16000,-29.299999999999997)
        };

        /// <summary>
        /// Hands out the same array on every call, so writing through its indexer changes what
        /// GetLTASSValue returns; Add or Remove throw because arrays have a fixed size.
        /// </summary>
        public static IList<GainPoint> LtassValues => values;

        /// <summary>
        /// Scans linearly for an exact frequency match with no interpolation. For example, 1000
        /// returns about −16.3, while 1100 or any other value between table points reaches the
        /// throw below.
        /// </summary>
        public static double GetLTASSValue(int frequency)
        {
            for (int index = 0; index < values.Count(); index++)
            {
                if (frequency == values[index].Frequency)
                {
                    return values[index].Gain;
                }
            }
            throw new NotSupportedException("The frequency is not suported");
        }
    }
}
