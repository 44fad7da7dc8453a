/*
 * Playback control that also sets output gain per side, applies signal and indexed output
 * equalization, plays beeps, and exposes level latency and the signal FFT measurement. It inherits
 * update suspension and disposal. The beep defaults to two beeps, period 125 and gain -12.0.
 */
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using System;

namespace Common.Interfaces.Core.RemHit
{
    public interface IOutputControl : IPlaybackControl, ISuspendUpdate, IDisposable
    {
        void SetOutputGain(Earside earside, double gain);
        void SetSignalEqualization(IEqualization equalization, Earside esrside = Earside.Both);
        void SetOutputEqualization(int index, IEqualization equalization, Earside esrside = Earside.Both);
        void Beep(int frequency, int number = 2, int period = 125, double gain = -12.0);
        double LevelLatency { get; }
        IFftMeasurement SignalFftMeasurement { get; }
    }
}
