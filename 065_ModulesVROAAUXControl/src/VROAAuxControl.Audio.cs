namespace Modules.VROA.AUXControl
{
    using System;
    using Common.Interfaces.Core.Common;
    using Common.Interfaces.Enums;
    using Common.Interfaces.Hardware;
    using Cores.CoreEx;

    /// <summary>
    /// Rest of VROAAuxControl: its sound cards and the aux graph. The noise is the signal of the
    /// playback control; it runs through the noise gain filter into input 0 of the aux mux. The
    /// microphone of the input card runs through an RMS filter (the VU meter) and the input gain
    /// filter into input 1. The aux mux feeds the output chain of the playback control.
    /// </summary>
    public partial class VROAAuxControl
    {
        private readonly VROAAuxDevice m_auxDevice;
        private readonly AuxVuMeter m_auxInputVuMeter;
        private VROAAuxControlSettings m_settings;
        private IStreamingDeviceInfo m_outputDeviceInfo;
        private IStreamingDeviceInfo m_inputDeviceInfo;
        private bool m_isNoiseEnabled;

        /// <summary>Level range (dB); the top plays at full scale.</summary>
        private readonly Tuple<double, double> m_vraOutputRange = new Tuple<double, double>(0.0, 100.0);
        private readonly Tuple<double, double> m_vraInputRange = new Tuple<double, double>(0.0, 100.0);

        private unsafe CPixAudioDevices* m_vraInputDevices;
        private unsafe CPixAudio* m_vraInput;
        private unsafe CPixAudioMixer* m_vraInputMixer;
        private unsafe CPixInputProducer* m_vraMicrophone;
        private unsafe CPixRMSFilter* m_vraInputRmsFilter;
        private unsafe CPixGainFilter* m_vraInputGainFilter;
        private unsafe CPixFilteredProducer* m_vraInputProducer;
        private unsafe CPixGainFilter* m_vraNoiseGainFilter;
        private unsafe CPixFilteredProducer* m_vraNoiseProducer;
        private unsafe CPixAudioMux* m_vraMux;

        /// <summary>
        /// The control of an aux device, with default settings and no sound card chosen.
        /// </summary>
        public VROAAuxControl(VROAAuxDevice device)
            : base((IRoutedHardwareDevice)device, IntPtr.Zero, false)
        {
            m_auxDevice = device;
            m_settings = new VROAAuxControlSettings();
            m_signalType = m_settings.NoiseSignalType;
            m_auxInputVuMeter = new AuxVuMeter(ReadInputLevel);
        }

        /// <summary>
        /// A control on a device of its own, playing on the sound cards of the settings.
        /// </summary>
        public VROAAuxControl(VROAAuxControlSettings settings)
            : this(new VROAAuxDevice())
        {
            m_settings = settings;
            m_signalType = settings.NoiseSignalType;
            SetDevices(settings.OutputDevice, settings.InputDevice);
        }

        /// <summary>
        /// Level (dB) of the aux output, within <see cref="OutputLevelRange"/>.
        /// </summary>
        public override double Level
        {
            get => base.Level;
            set
            {
                base.Level = value;
                SetOutputGain(Earside.Both, Math.Min(value, m_vraOutputRange.Item2) - m_vraOutputRange.Item2);
            }
        }

        /// <summary>
        /// Chooses the output and input sound cards; they are opened on the next activation.
        /// </summary>
        public void SetDevices(IStreamingDeviceInfo outputDevice, IStreamingDeviceInfo inputDevice)
        {
            m_outputDeviceInfo = outputDevice;
            m_inputDeviceInfo = inputDevice;

            // The base activation opens the card that the device names.
            m_auxDevice.HardwareId = outputDevice?.HardwareId;
            m_auxDevice.Name = outputDevice?.DeviceName;
        }

        /// <summary>
        /// Selects the output card in the devices, when they are there, and opens the microphone
        /// of the input card.
        /// </summary>
        private unsafe void SelectAudioDevices(CPixAudioDevices* devices)
        {
            if (devices != null)
            {
                devices->Select(m_auxDevice.HardwareId);
            }

            if (m_inputDeviceInfo == null || m_vraInputDevices != null)
            {
                return;
            }

            var context = GetContext();
            m_vraInputDevices = CPixAudioDevices.Create(context, true);
            if (!m_vraInputDevices->Select(m_inputDeviceInfo.HardwareId))
            {
                CAudCoreCalls.Delete(m_vraInputDevices);
                m_vraInputDevices = null;
                return;
            }

            m_vraInput = CPixAudio.Create(context, &m_vraInputDevices->Device, m_audioApi, m_hwnd);
            m_vraInputMixer = CPixAudioMixer.Create(m_vraInput, false);
            m_vraMicrophone = CPixInputProducer.Create(context, &m_vraInputDevices->Device);
            m_vraInputRmsFilter = CPixRMSFilter.Create(context);
            m_vraInputGainFilter = CPixGainFilter.Create(context);
            m_vraInputProducer = CPixFilteredProducer.Create(context);
            CAudCoreCalls.SetProducer(m_vraInputProducer, (CPixAudioProducer*)m_vraMicrophone);
            CAudCoreCalls.AddFilter(m_vraInputProducer, (CPixAudioFilter*)m_vraInputRmsFilter, false);
            CAudCoreCalls.AddFilter(m_vraInputProducer, (CPixAudioFilter*)m_vraInputGainFilter, false);
            VROAAuxControlMethods.pix_filter_level_mute(m_vraInputGainFilter, !Settings.IsInputEnabled, 2);
        }

        /// <summary>
        /// Puts the aux mux in front of the output chain once the base activation has built it.
        /// </summary>
        protected override unsafe void Update()
        {
            if (m_filteredInputProducer != null && m_vraMux == null)
            {
                var context = GetContext();
                m_vraNoiseGainFilter = CPixGainFilter.Create(context);
                m_vraNoiseProducer = CPixFilteredProducer.Create(context);
                CAudCoreCalls.SetProducer(m_vraNoiseProducer, (CPixAudioProducer*)m_muxProducer);
                CAudCoreCalls.AddFilter(m_vraNoiseProducer, (CPixAudioFilter*)m_vraNoiseGainFilter, false);
                VROAAuxControlMethods.pix_filter_level_mute(m_vraNoiseGainFilter, !m_isNoiseEnabled, 2);

                m_vraMux = CPixAudioMux.Create(context, m_vraInputProducer != null ? 2 : 1);
                m_vraMux->SetInput(0, (CPixAudioProducer*)m_vraNoiseProducer);
                if (m_vraInputProducer != null)
                {
                    m_vraMux->SetInput(1, (CPixAudioProducer*)m_vraInputProducer);
                }

                CAudCoreCalls.SetProducer(m_filteredInputProducer, (CPixAudioProducer*)m_vraMux);
            }

            base.Update();
        }

        /// <summary>
        /// Applies the microphone gain (dB) of the settings.
        /// </summary>
        private unsafe void UpdateInputGain()
        {
            if (m_vraInputGainFilter != null)
            {
                CPixGainFilter.setLevel(m_vraInputGainFilter, Settings.InputGain, 2);
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Level (dB) of the microphone; null while none has been measured.
        /// </summary>
        private unsafe double? ReadInputLevel()
        {
            double level;
            if (m_vraInputRmsFilter != null && m_vraInputRmsFilter->GetRms(&level))
            {
                return level;
            }

            return null;
        }

        /// <inheritdoc/>
        protected override void ReleaseNativeResources()
        {
            ReleaseUnmanagedResources();
            base.ReleaseNativeResources();
        }

        /// <summary>
        /// Frees the aux graph and closes the input card.
        /// </summary>
        private unsafe void ReleaseUnmanagedResources()
        {
            CAudCoreCalls.Delete(m_vraMux);
            m_vraMux = null;
            CAudCoreCalls.Delete(m_vraNoiseProducer);
            m_vraNoiseProducer = null;
            CAudCoreCalls.Delete(m_vraNoiseGainFilter);
            m_vraNoiseGainFilter = null;
            CAudCoreCalls.Delete(m_vraInputProducer);
            m_vraInputProducer = null;
            CAudCoreCalls.Delete(m_vraInputGainFilter);
            m_vraInputGainFilter = null;
            CAudCoreCalls.Delete(m_vraInputRmsFilter);
            m_vraInputRmsFilter = null;
            CAudCoreCalls.Delete(m_vraMicrophone);
            m_vraMicrophone = null;
            CAudCoreCalls.Delete(m_vraInputMixer);
            m_vraInputMixer = null;
            CAudCoreCalls.Delete(m_vraInput);
            m_vraInput = null;
            CAudCoreCalls.Delete(m_vraInputDevices);
            m_vraInputDevices = null;

            GC.KeepAlive(this);
        }
    }
}
