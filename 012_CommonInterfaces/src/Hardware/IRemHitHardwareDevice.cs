using System.Collections.Generic;

namespace Common.Interfaces.Hardware
{
    /// <summary>A REM/HIT device with switchable probe gains.</summary>
    public interface IRemHitHardwareDevice
    {
        /// <summary>The probe gains [dB] in rising order; null if the gain is fixed</summary>
        IList<double> ProbeGains { get; }
    }

    /// <summary>A REM device: probes with LEDs and a REM microphone.</summary>
    public interface IRemHardwareDevice : IRemHitHardwareDevice
    {
    }

    /// <summary>Level offsets of the inputs of a REM/HIT device.</summary>
    public interface IRemHitHardwareOffsets
    {
    }
}
