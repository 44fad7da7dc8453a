/*
 * A Hit test over a settable frequency list with a chosen harmonic number. It reports a list of
 * results, each with its frequency, level, Thd and probe points.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Common.Interfaces.Core;
using Common.Interfaces.Core.Common;

namespace Common.Interfaces.Core.Hit
{
    public interface IHarmonicDistortionResult
    {
        int Frequency { get; }
        double Level { get; }
        double Thd { get; }
        IList<ProbePoint> Points { get; }
    }

    public interface IHarmonicDistortionTest : IHitTest, INotifyPropertyChanged
    {
        IList<int> Frequencies { get; set; }
        /// <summary>
        /// This value, together with the frequency list, is the test input.
        /// </summary>
        int HarmonicNumber { get; set; }

        IList<IHarmonicDistortionResult> ResultThd { get; }
    }
}
