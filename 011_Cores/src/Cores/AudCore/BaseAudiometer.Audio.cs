using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Cores.CoreEx;
using Tools.Players;

namespace Cores.AudCore
{
    /// <summary>
    /// Rest of BaseAudiometer: the audio graph on the sound device of the hardware and the update
    /// that applies the pending flags. The filtered producer of each signal channel (signal, gain)
    /// feeds its input of the input mux, whose output runs through the RMS, equalizer, pulse and
    /// mute filters to the sound device. The hardware routes the device's channels (the channels'
    /// input types) to the transducers, each output at the loudest target level of its channels;
    /// a quieter channel on the same output takes the difference in its gain filter.
    /// </summary>
    public partial class BaseAudiometer
    {
        private const int ChannelCount = 2;

        /// <summary>Producers (and the loopback devices) the audiometer made for each channel.</summary>
        private unsafe CPixAudioProducer*[] m_ownProducers = new CPixAudioProducer*[ChannelCount];
        private unsafe CPixAudioDevices*[] m_ownDevices = new CPixAudioDevices*[ChannelCount];
        private readonly List<OutputType> m_routedOutputs = new List<OutputType>();

        public unsafe BaseAudiometer(IHardware hardware, IntPtr hwnd, CPixAudio.CPixAudioAPI audioApi)
        {
            m_hardware = hardware ?? throw new ArgumentNullException(nameof(hardware));
            m_hwnd = hwnd;
            m_audioApi = audioApi;
            m_device = hardware.Device as IRoutedHardwareDevice ?? hardware.Device?.GetInterface<IRoutedHardwareDevice>();
            if (m_device == null)
                throw new Exception("BaseAudiometer:: Cannot get required device implementations");
            m_audDevice = m_device as IAudHardwareDevice ?? m_device.GetInterface<IAudHardwareDevice>();

            m_mode = AudiometerMode.Normal;
            m_audioMode = AudioMode.HL;
            m_pulseOnTime = 225;
            m_pulseOffTime = 225;
            m_warbleFrequency = 5;
            m_warbleDeviation = 5;
            m_mutedOutputs = new List<OutputType>();
            m_unmuteTimer = new System.Threading.Timer(OnUnmuteTimerCallback, null, -1, -1);
            m_channels = new List<ISignalChannel>();
            for (var i = 0; i < ChannelCount; i++)
                m_channels.Add(new SignalChannel(this, i));
            m_patientResponse = new PatientResponse(m_device);
            m_rmsReader = new AudiometerRmsReader(this);
            m_wavePlayer = new WavePlayer();
            m_wavePlayer.PropertyChanged += OnPlayerPropertyChanged;
            m_cdPlayer = new CDPlayer();
            m_cdPlayer.PropertyChanged += OnPlayerPropertyChanged;
        }

        /// <summary>
        /// Gets the playback latency of the sound device, in milliseconds.
        /// </summary>
        public virtual unsafe double PlaybackLatency => m_pixAudio != null ? m_pixAudio->GetLatency() : 0.0;

        /// <summary>
        /// Gets the sound device the audiometer plays on, or null without one.
        /// </summary>
        public virtual unsafe IStreamingDeviceInfo StreamingDeviceInfo
        {
            get
            {
                var device = m_pixAudio != null ? Helpers.Audio.pixaudio_GetPixAudioDevice(m_pixAudio) : null;
                return device != null ? new StreamingDeviceInformation(device) : null;
            }
        }

        internal unsafe bool HasAudioGraph => m_inputMux != null;

        /// <summary>
        /// Activates the audiometer: finds the sound device of the hardware and, when it is there,
        /// builds the audio graph; then the channels are activated and every setting is applied.
        /// </summary>
        public virtual unsafe void Activate()
        {
            if (m_isActive)
                return;
            var context = GetContext();
            m_pixAudioDevices = CPixAudioDevices.Create(context, false);
            m_deviceFound = m_pixAudioDevices->Select(m_hardware.HardwareId);
            ValidateDevices();

            if (m_deviceFound)
            {
                m_pixAudio = CreatePixAudio(context, m_audioApi);
                m_pixAudio->AudioDevice = &m_pixAudioDevices->Device;
                m_outputMixer = CPixAudioMixer.Create(m_pixAudio, false);
                m_outputMixer->Activate(true);
                m_inputMux = CPixAudioMux.Create(context, ChannelCount);
                m_rmsFilter = CPixRMSFilter.Create(context);
                m_equalizerFilter = CPixEqualizer.Create(context);
                m_pulseFilter = CPixPulseFilter.Create(context);
                m_pulseFilter->set_Timing(m_pulseOnTime, m_pulseOffTime);
                m_inputMuteFilter = CPixGainFilter.Create(context);
                m_filteredInputProducer = CPixFilteredProducer.Create(context);
                UpdateInputProducerFilters();
                m_filteredOutputProducer = CPixFilteredProducer.Create(context);
                CAudCoreCalls.SetProducer(m_filteredOutputProducer, (CPixAudioProducer*)m_filteredInputProducer);
                UpdateOutputProducerFilters(m_filteredOutputProducer);
                m_pixAudio->SetProducer((CPixAudioProducer*)m_filteredOutputProducer);
                m_pixAudio->Start();
            }

            m_isActive = true;
            m_availableOutputs = UpdateAvailableOutputs();
            using (new SuspendUpdate(this))
            {
                foreach (var channel in m_channels)
                    channel.IsActive = true;
                m_globalUpdateFlags = SignalUpdateFlags.All;
            }
            if (m_pulseFilter != null)
            {
                m_pulseListenerThread = new Thread(PulseListenerThreadProc) { IsBackground = true, Name = "Audiometer pulse listener" };
                m_pulseListenerThread.Start(this);
            }
            if (m_externalMute)
                MuteHwOutputs(true, true);
        }

        /// <summary>
        /// Deactivates the audiometer: the outputs are muted, the channels deactivated and the
        /// audio graph released.
        /// </summary>
        public virtual unsafe void Deactivate()
        {
            if (!m_isActive)
                return;
            m_wavePlayer?.Stop();
            m_cdPlayer?.Stop();
            m_isActive = false;
            m_unmuteTimer.Change(-1, -1);
            if (m_pulseFilter != null)
                Helpers.Native.Threading.SetEvent(m_pulseFilter->get_OutputEnabledEvent());
            m_pulseListenerThread?.Join();
            m_pulseListenerThread = null;
            if (m_pixAudio != null)
                m_pixAudio->Stop();
            foreach (var channel in m_channels)
                channel.IsActive = false;

            m_device.MuteOutputs(Outputs, true, false);
            foreach (var output in m_routedOutputs)
                m_device.ClearRoutingValues(output);
            m_routedOutputs.Clear();
            m_device.Apply();
            m_mutedOutputs.Clear();
            m_internalMute = false;
            Dispose__Unmanaged();
        }

        /// <summary>
        /// Applies the changes flagged on the audiometer and its channels. While the audiometer is
        /// inactive or updates are suspended they stay pending.
        /// </summary>
        public virtual unsafe void Update()
        {
            if (!m_isActive || IsUpdateSuspended)
                return;
            lock (this)
            {
                var any = m_globalUpdateFlags;
                var global = m_globalUpdateFlags;
                m_globalUpdateFlags = SignalUpdateFlags.None;
                foreach (BaseSignalChannel channel in m_channels)
                {
                    any |= channel.UpdateFlags;
                    channel.UpdateFlags = SignalUpdateFlags.None;
                }
                if (any == SignalUpdateFlags.None)
                    return;

                // Rerouting and a new signal are switched while the outputs are muted.
                var switching = (any & (SignalUpdateFlags.OutputChannel | SignalUpdateFlags.SignalType | SignalUpdateFlags.InputType)) != 0;
                if (switching)
                    MuteHwOutputs(true);

                if ((global & SignalUpdateFlags.Equalization) != 0)
                {
                    foreach (SignalChannel channel in m_channels)
                        channel.UpdateEqualization();
                }
                if ((any & SignalUpdateFlags.MinMaxLevels) != 0)
                {
                    foreach (BaseSignalChannel channel in m_channels)
                    {
                        if (channel.HasOutput)
                            channel.MaxLevel = channel.GetMaxLevel(channel.Frequency, SignalType.None, null);
                    }
                }
                if ((any & (SignalUpdateFlags.OutputChannel | SignalUpdateFlags.InputType | SignalUpdateFlags.SignalType | SignalUpdateFlags.Frequency)) != 0)
                    UpdateRouting();
                if ((any & (SignalUpdateFlags.SignalType | SignalUpdateFlags.InputType | SignalUpdateFlags.InputChannel | SignalUpdateFlags.Frequency)) != 0)
                    UpdateProducer();
                if ((any & (SignalUpdateFlags.Level | SignalUpdateFlags.OutputChannel | SignalUpdateFlags.MinMaxLevels | SignalUpdateFlags.SignalType | SignalUpdateFlags.Frequency)) != 0)
                {
                    foreach (var channel in m_channels)
                        UpdateOutputLevels(channel);
                }
                if ((any & SignalUpdateFlags.InputGain) != 0)
                {
                    foreach (SignalChannel channel in m_channels)
                        UpdateChannelGain(channel);
                }
                if ((any & (SignalUpdateFlags.IsSignalPresented | SignalUpdateFlags.PulseType | SignalUpdateFlags.SignalSuspended)) != 0)
                    UpdatePresentation();
                if (m_equalizerFilter != null && (any & SignalUpdateFlags.Equalization) != 0)
                {
                    for (var i = 0; i < m_channels.Count; i++)
                        m_equalizerFilter->SetEqData(i, ((SignalChannel)m_channels[i]).EqData);
                }
                if (m_pulseFilter != null && (any & SignalUpdateFlags.PulseTiming) != 0)
                    m_pulseFilter->set_Timing(m_pulseOnTime, m_pulseOffTime);

                m_device.Apply();
                if (switching)
                    MuteHwOutputs(false);
            }
        }

        /// <summary>
        /// Calculates the offset that turns a channel level into the target output level: the
        /// RETSPL of the transducer for the signal and frequency (of the standard, when one is
        /// set) with the delta its calibration holds for the earside there (none: 0). SPL and
        /// absolute levels are put out as they are.
        /// </summary>
        public virtual double CalculateTargetOffset(ISignalChannel channel, Earside earsdie, ITransducer transducer, int? frequency, SignalType? signalType, AudioMode? audioMode)
        {
            var mode = audioMode ?? m_audioMode;
            if (transducer == null || mode == AudioMode.SPL || mode == AudioMode.Absolute)
                return 0.0;
            var signal = signalType ?? channel.ProxySignalType ?? channel.SignalType;
            var f = frequency ?? channel.Frequency;
            var delta = transducer.Calibration?.TryGetLevel(earsdie, signal, f) ?? 0.0;
            return delta + (m_standard == AudStandard.Undefined
                ? transducer.GetRETSPL(signal, f)
                : transducer.GetRETSPL(m_standard, transducer.Coupler?.Id, signal, f));
        }

        /// <summary>
        /// Activates the tinnitus control (created on first use), or deactivates it; a full
        /// deactivation disposes it.
        /// </summary>
        public virtual ITinnitusControl ActivateTinnitusControl(bool activate, bool softReset)
        {
            if (activate)
            {
                if (m_tinnitusControl == null)
                    m_tinnitusControl = new TinnitusControl(this);
                m_tinnitusControl.Activate(softReset);
                return m_tinnitusControl;
            }
            if (m_tinnitusControl == null)
                return null;
            m_tinnitusControl.Deactivate(softReset);
            if (softReset)
                return m_tinnitusControl;
            m_tinnitusControl.Dispose();
            m_tinnitusControl = null;
            return null;
        }

        /// <summary>
        /// Gives the equalization points (frequency, gain in dB) of the channel of the earside.
        /// </summary>
        public virtual unsafe bool GetEqualizerResponse(Earside earside, ref IList<Point> response)
        {
            var eqData = ((SignalChannel)m_channels[earside.Index()]).EqData;
            if (eqData == null)
                return false;
            if (response == null)
                response = new List<Point>();
            response.Clear();
            for (var i = 0; i < eqData->Count; i++)
                response.Add(new Point(eqData->Frequencies[i], eqData->Gains[i] + eqData->OutputGain));
            return true;
        }

        /// <summary>
        /// Mutes the outputs, or unmutes them once the level changes have settled (after the
        /// device's level latency). The outputs stay muted while the caller's mute (external) is
        /// on, whatever the audiometer itself asks.
        /// </summary>
        private void MuteHwOutputs(bool mute, bool external)
        {
            if (!m_isActive)
                return;
            lock (this)
            {
                if (mute)
                {
                    if (!external)
                        m_internalMute = true;
                    m_unmuteTimer.Change(-1, -1);
                    foreach (var output in Outputs)
                    {
                        if (!m_mutedOutputs.Contains(output))
                            m_mutedOutputs.Add(output);
                    }
                    m_device.MuteOutputs(m_mutedOutputs, true, true);
                }
                else if (!m_externalMute)
                {
                    m_unmuteTimer.Change((int)Math.Ceiling(m_device.LevelLatency), -1);
                }
            }
        }

        /// <summary>
        /// Sets the level of one side of an output: the loudest target level of the active
        /// channels on it. Each of those channels takes its distance from it in its gain filter.
        /// </summary>
        private void UpdateOutputLevels(IOutputChannel outputChannel, Earside earside)
        {
            var outputType = outputChannel.OutputType.Output();
            var level = double.MinValue;
            var channels = new List<SignalChannel>();
            foreach (SignalChannel channel in m_channels)
            {
                if (!channel.IsActive)
                    continue;
                foreach (var oc in channel.OutputChannels)
                {
                    if (oc != null && oc.OutputType.Output() == outputType && oc.Earside.Includes(earside))
                    {
                        channel.m_targetLevel = CalculateTargetLevel(channel, earside, oc.Transducer);
                        level = Math.Max(level, channel.m_targetLevel);
                        channels.Add(channel);
                        break;
                    }
                }
            }
            if (channels.Count == 0)
                return;
            m_device.SetLevel(outputType.AddEarside(earside), level);
            foreach (var channel in channels)
            {
                channel.m_levelOffset = channel.m_targetLevel - level;
                UpdateChannelGain(channel);
            }
        }

        private unsafe void UpdateChannelGain(SignalChannel channel)
        {
            if (channel.m_gainFilter == null)
                return;
            for (var i = 0; i < 2; i++)
                CPixGainFilter.setLevel(channel.m_gainFilter, channel.InputGains[i] + channel.m_levelOffset, i);
        }

        /// <summary>
        /// Routes the input of each active channel to its outputs, which take the high pass filter
        /// of the channels on them; outputs no longer used are cleared.
        /// </summary>
        private unsafe void UpdateRouting()
        {
            foreach (var output in m_routedOutputs)
                m_device.ClearRoutingValues(output);
            m_routedOutputs.Clear();
            var outputs = new Dictionary<OutputType, IList<SignalChannel>>();
            foreach (SignalChannel channel in m_channels)
            {
                if (!channel.IsActive)
                    continue;
                foreach (var oc in channel.OutputChannels)
                {
                    if (oc == null)
                        continue;
                    var output = oc.OutputType.AddEarside(oc.Earside);
                    m_device.SetRoutingValue(output, channel.InputType, 0.0);
                    m_routedOutputs.Add(output);
                    if (!outputs.TryGetValue(oc.OutputType.Output(), out var list))
                        outputs[oc.OutputType.Output()] = list = new List<SignalChannel>();
                    if (!list.Contains(channel))
                        list.Add(channel);
                }
            }
            foreach (var pair in outputs)
                UpdateHighPassFilter(pair.Key, pair.Value);
            if (m_outputMux != null)
                UpdateOutputMux(m_outputMux);
        }

        /// <summary>
        /// Puts the producer of each active channel's signal into its filtered producer and
        /// connects that to the channel's input of the mux, from the source channel chosen.
        /// </summary>
        private unsafe void UpdateProducer()
        {
            if (m_inputMux == null)
                return;
            for (var i = 0; i < m_channels.Count; i++)
            {
                var channel = (SignalChannel)m_channels[i];
                var oldProducer = m_ownProducers[i];
                var oldDevices = m_ownDevices[i];
                m_ownProducers[i] = null;
                m_ownDevices[i] = null;
                channel.Producer = channel.IsActive ? CreateProducer(channel, i) : null;
                CAudCoreCalls.Delete(oldProducer);
                CAudCoreCalls.Delete(oldDevices);
                m_inputMux->SetInput(i, (CPixAudioProducer*)channel.m_filteredProducer);
                var source = channel.InputChannel >= 2 ? -1 : channel.SwapInputChannels ? 1 - channel.InputChannel : channel.InputChannel;
                CPixAudioMux.connect(m_inputMux, i, i, source);
            }
        }

        private unsafe CPixAudioProducer* CreateProducer(SignalChannel channel, int index)
        {
            if (index == 0 && m_audioMode == AudioMode.Tinnitus && m_tinnitusControl is TinnitusControl tinnitusControl)
                return tinnitusControl.GetProducer();
            switch (channel.SignalType)
            {
                case SignalType.Wave:
                    return m_wavePlayer.Producer;
                case SignalType.Cd:
                    return m_cdPlayer.Producer;
                case SignalType.External:
                    m_externalStream?.Dispose();
                    m_externalStream = channel.ExternalAudioStream != null ? new ExternalAudioStreamWrapper(channel.ExternalAudioStream) : null;
                    return m_externalStream != null ? (CPixAudioProducer*)m_externalStream.Producer : null;
                case SignalType.Loopback:
                    return CreateLoopbackProducer(index);
            }

            CPixAudioProducer.SoundType soundType;
            if (channel.SignalType == SignalType.PedN)
                soundType = CPixAudioProducer.SoundType.eSoundNarrowBand;
            else if (!PlaybackControl.TryGetSoundType(channel.SignalType, out soundType))
                return null;
            var producer = CPixSoundProducer.Create(GetContext(), soundType);
            producer->SetFrequency(channel.Frequency);
            if (soundType == CPixAudioProducer.SoundType.eSoundWarble)
                producer->SetWarbleParms(m_warbleFrequency, m_warbleDeviation);
            return m_ownProducers[index] = (CPixAudioProducer*)producer;
        }

        /// <summary>
        /// The input of the device that the active loopback control has chosen, when it is there.
        /// </summary>
        private unsafe CPixAudioProducer* CreateLoopbackProducer(int index)
        {
            var device = m_loopbackControl != null && m_loopbackControl.IsActive ? m_loopbackControl.Device : null;
            if (device?.HardwareId == null)
                return null;
            var devices = m_ownDevices[index] = CPixAudioDevices.Create(GetContext(), true);
            if (!devices->Select(device.HardwareId))
                return null;
            return m_ownProducers[index] = (CPixAudioProducer*)CPixInputProducer.Create(GetContext(), &devices->Device);
        }

        /// <summary>
        /// Opens the mute filter of each channel whose signal is presented (and not suspended);
        /// the pulse filter pulses the presented channels that are not continuous or a tone burst
        /// (which sound at once, as the channel's IsSoundAudible has it).
        /// </summary>
        private unsafe void UpdatePresentation()
        {
            var pulsed = 0;
            for (var i = 0; i < m_channels.Count; i++)
            {
                var channel = m_channels[i];
                var presented = channel.IsActive && channel.IsSignalPresented && !m_isSignalSuspended;
                if (m_inputMuteFilter != null)
                    CPixGainFilter.setMute(m_inputMuteFilter, !presented, i);
                if (presented && channel.PulseType != PulseType.Continuous && channel.PulseType != PulseType.ToneBurst)
                    pulsed |= 1 << i;
            }
            if (m_pulseFilter != null)
                m_pulseFilter->SetChannelMask(pulsed - 1);
        }

        private unsafe void Dispose__Unmanaged()
        {
            for (var i = 0; i < ChannelCount; i++)
            {
                CAudCoreCalls.Delete(m_ownProducers[i]);
                m_ownProducers[i] = null;
                CAudCoreCalls.Delete(m_ownDevices[i]);
                m_ownDevices[i] = null;
            }
            if (m_pixAudio != null)
            {
                m_pixAudio->Stop();
                CAudCoreCalls.Delete(m_pixAudio);
                m_pixAudio = null;
            }
            CAudCoreCalls.Delete(m_filteredOutputProducer);
            m_filteredOutputProducer = null;
            CAudCoreCalls.Delete(m_filteredInputProducer);
            m_filteredInputProducer = null;
            CAudCoreCalls.Delete(m_inputMux);
            m_inputMux = null;
            CAudCoreCalls.Delete(m_rmsFilter);
            m_rmsFilter = null;
            CAudCoreCalls.Delete(m_equalizerFilter);
            m_equalizerFilter = null;
            CPixPulseFilter.Destroy(m_pulseFilter);
            m_pulseFilter = null;
            CAudCoreCalls.Delete(m_inputMuteFilter);
            m_inputMuteFilter = null;
            CAudCoreCalls.Delete(m_outputMixer);
            m_outputMixer = null;
            CAudCoreCalls.Delete(m_pixAudioDevices);
            m_pixAudioDevices = null;
            m_externalStream?.Dispose();
            m_externalStream = null;
        }
    }
}
