using Common.Interfaces.Core.Common;

namespace Common.Interfaces.Hardware
{
    /// <summary>The calibration of a HIT device.</summary>
    public interface IHitCalibration
    {
        GainPoint[] ToneSweepCalibration { get; set; }

        IEqualization SpeakerEqualization { get; set; }
    }
}
