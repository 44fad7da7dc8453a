using System.Collections.Generic;
using System.Linq;
using Common.Data.Helpers.Calc;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;

namespace Cores.Hit
{
    /// <summary>
    /// A tone stepped from a start frequency up to the highest, a 1/octaveBands octave a step (the
    /// last step the highest), as the tone-sweep calibration and the frequency response run it: each
    /// stable measurement of the ear measured (the right one only when it alone runs) is read in the
    /// tone's band, but the first after a step, which may still hold the tone before.
    /// </summary>
    internal class ToneSteps
    {
        private bool m_skip = true;

        public ToneSteps(int start, int max, int octaveBands)
        {
            Frequencies = Enumerable.Range(0, Calc.NumberOfFrequencies(start, max, octaveBands))
                                    .Select(i => Calc.RoundI(Calc.Index2Frequency(i, octaveBands, start)))
                                    .Where(f => f < max).Append(max).ToList();
        }

        /// <summary>The tones, in the order they are played.</summary>
        public IList<int> Frequencies { get; }

        /// <summary>
        /// The input and output [dB] in the band of the tone of the step of a stable measurement of
        /// the core; false for the other ear's and for the first after a step.
        /// </summary>
        public bool Read(IRemHitCore core, Earside earside, ProbePoint[] points, int step, out double input, out double output)
        {
            input = output = 0;
            if (earside != (core.ActiveRunningEarside == Earside.Right ? Earside.Right : Earside.Left))
                return false;
            if (m_skip)
            {
                m_skip = false;
                return false;
            }
            Calc.RmsBandwidth(points, out input, out output, Frequencies[step], Tests.BaseHitTest.c_toneRmsBandwidth);
            return true;
        }

        /// <summary>The tone has stepped on: the next measurement may still hold the tone before.</summary>
        public void Stepped() => m_skip = true;
    }
}
