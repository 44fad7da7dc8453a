namespace Modules.VROA.AUXControl
{
    using Common.Interfaces.Core.Common;
    using Common.Interfaces.Enums;

    /// <summary>
    /// When the aux noise plays by itself: not at all, while a signal is presented, or during the
    /// whole session.
    /// </summary>
    public enum AuxNoiseType
    {
        None,
        SignalLength,
        All
    }

    /// <summary>
    /// Settings of the aux control: its sound cards, output level, microphone gain and the balance
    /// (percent of noise) between noise and microphone.
    /// </summary>
    public class VROAAuxControlSettings
    {
        public IStreamingDeviceInfo OutputDevice { get; set; }

        public IStreamingDeviceInfo InputDevice { get; set; }

        public double Level { get; set; }

        public double InputGain { get; set; }

        public double Balance { get; set; } = 50.0;

        public bool IsInputEnabled { get; set; }

        public AuxNoiseType NoiseType { get; set; }

        public SignalType NoiseSignalType { get; set; } = SignalType.WhiteNoise;
    }
}
