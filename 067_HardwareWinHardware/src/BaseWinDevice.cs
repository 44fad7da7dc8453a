using System.Collections.Generic;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;

namespace Hardware.WinHardware
{
    /// <summary>
    /// A sound card of Windows as a hardware device. It plays on one stereo output and has no
    /// router, attenuator or input gain of its own: levels and routing are left to the playback
    /// on the card. The device is its own hardware entry, named by the hardware id of the card.
    /// </summary>
    public abstract class BaseWinDevice : BaseRoutedHardwareDevice, IHardware
    {
        private static readonly IList<OutputType> s_outputs = new[] { OutputType.Main };
        private readonly IDictionary<string, string> m_options = new Dictionary<string, string>();

        protected BaseWinDevice()
            : base(null)
        {
            m_hardware = this;
        }

        /// <summary>Hardware id of the sound card</summary>
        public string HardwareId { get; set; }

        /// <summary>Name of the sound card</summary>
        public string Name { get; set; }

        string IHardware.Id => HardwareId;

        IList<string> IHardware.HardwareIds => null;

        public IDictionary<string, string> Options => m_options;

        IHardwareDevice IHardware.Device => this;

        public override IList<OutputType> Outputs => s_outputs;

        /// <summary>Windows has no acoustical loopback of what the card plays</summary>
        public override HardwareCaps Capabilities => HardwareCaps.NoAudioInput;

        /// <summary>Delay [ms] from the playback to the card's output</summary>
        public abstract uint PlaybackLatency { get; }

        /// <summary>True while the sound card is there</summary>
        public abstract bool IsConnected { get; }

        /// <summary>The card has no output switches, so nothing changes</summary>
        public override bool MuteOutputs(IList<OutputType> outputTypes, bool mute, bool wait) => false;

        /// <summary>The card has no level of its own: it plays at full scale</summary>
        public override double GetMaxLevel(OutputType outputType, SignalType signalType, int? frequency) => 0.0;

        public override bool GetInputGainRange(InputType inputType, ref double min, ref double max) => false;

        public override void SetLevel(OutputType outputType, double level)
        {
        }

        public override void SetRoutingValue(OutputType outputType, InputType inputType, double value)
        {
        }

        public override void ClearRoutingValues(OutputType outputType)
        {
        }

        public override void Apply()
        {
        }
    }
}
