using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using Helpers.Native;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Core.Common;
using Tools.Players;
using Cores.CoreEx;
using System.Threading;

namespace Cores.AudCore
{
    /// <summary>
    /// Core audiometer that owns the native audio graph and per-channel signals. Setters on Mode,
    /// Standard, AudioMode and SpeechEqType record pending work in m_globalUpdateFlags and apply it
    /// through Update, while suspension defers that work.
    /// </summary>
    public partial class BaseAudiometer : IAudiometer, ISuspendUpdate, IDisposable
    {
        protected unsafe CPixAudio* m_pixAudio;
        protected internal CPixAudio.CPixAudioAPI m_audioApi;
        protected internal IAudHardwareDevice m_audDevice;
        protected internal IRoutedHardwareDevice m_device;
        protected internal unsafe CPixAudioDevices* m_pixAudioDevices;
        protected internal SignalUpdateFlags m_globalUpdateFlags;

        private IHardware m_hardware;
        private IHardwarePowerMonitor m_hardwarePowerMonitor;
        private AudStandard m_standard;
        private AudiometerMode m_mode;
        private AudioMode m_audioMode;
        private List<ISignalChannel> m_channels;
        private WavePlayer m_wavePlayer;
        private CDPlayer m_cdPlayer;
        private IVuMeter m_vuMeter;
        private PatientResponse m_patientResponse;
        private ICustomSignalManager m_customSignalManager;
        private AudiometerRmsReader m_rmsReader;
        private bool m_isActive;
        private SpeechEqType m_speechEqType;
        private int m_suspendUpdateDepth;
        private int m_warbleFrequency;
        private int m_warbleDeviation;
        private bool m_deviceFound;
        private bool m_isSignalSuspended;
        private int m_pulseOnTime;
        private int m_pulseOffTime;
        private IntPtr m_hwnd;
        private System.Threading.Timer m_unmuteTimer;
        private IList<OutputType> m_mutedOutputs;
        private bool m_internalMute;
        private bool m_externalMute;
        private unsafe CPixAudioMixer* m_outputMixer;
        private unsafe CPixAudioMux* m_inputMux;
        private unsafe CPixAudioMux* m_outputMux;
        private unsafe CPixPulseFilter* m_pulseFilter;
        private unsafe CPixGainFilter* m_inputMuteFilter;
        private unsafe CPixEqualizer* m_equalizerFilter;
        private unsafe CPixRMSFilter* m_rmsFilter;
        private unsafe CPixFilteredProducer* m_filteredInputProducer;
        private unsafe CPixFilteredProducer* m_filteredOutputProducer;
        private int[] m_updateFlags;
        private int m_microphoneIndex;
        private ITinnitusControl m_tinnitusControl;
        private ILoopbackControl m_loopbackControl;
        private Thread m_pulseListenerThread;
        private IList<OutputType> m_availableOutputs;
        private Cores.CoreEx.ExternalAudioStreamWrapper m_externalStream;
        private Action<IList<OutputType>> m_onPowerChangedAction;

        #region Initialization and disposal methods.

        public BaseAudiometer(IHardware hardware, IntPtr hwnd)
            : this(hardware, hwnd, CPixAudio.CPixAudioAPI.WASAPI_Shared)
        {
        }

        private void Dispose__Managed()
        {
            // The instance is deactivated before the players and loopback are disposed, so their
            // producers are no longer in use when they are torn down.
            Deactivate();
            if (m_wavePlayer != null)
            {
                ((IDisposable)m_wavePlayer)?.Dispose();
                m_wavePlayer = null;
            }
            if (m_cdPlayer != null)
            {
                ((IDisposable)m_cdPlayer)?.Dispose();
                m_cdPlayer = null;
            }
            if (m_loopbackControl != null)
            {
                (m_loopbackControl as IDisposable)?.Dispose();
                m_loopbackControl = null;
            }
            Dispose__Unmanaged();
        }

        /// <summary>
        /// Releases are unmanaged resources used by the current instance.
        /// </summary>
        /// <param name="disposing">
        /// A value indicating if the method was called as a result of an explicit call to
        /// Dispose. Will be false if the call is from the finalizer thread.
        /// </param>
        /// <remarks>
        /// Since Dispose can be called from the finalizer thread do not release any managed
        /// resources if disposing is false. These resources will have already been released
        /// by the runtime.
        /// </remarks>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            // On the finalizer path, only native resources are released.
            if (disposing)
                Dispose__Managed();
            else
                Dispose__Unmanaged();
        }

        /// <summary>
        /// Performs any finalization operations appropriate for the current audiometer.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            // Keeps the instance reachable until Dispose has returned, so the finalizer cannot run
            // while native resources are being released.
            GC.KeepAlive(this);
        }

        #endregion

        #region IAudiometer interface implementation.

        /// <summary>
        /// Gets the hardware device manager object on which the audiometer core is running.
        /// </summary>
        public virtual IHardware Hardware
        {
            get { return m_hardware; }
        }

        /// <summary>
        /// Gets the audiometer hardware device object used to control audio routing.
        /// </summary>
        public virtual IRoutedHardwareDevice AudHardwareDevice
        {
            get { return m_device; }
        }

        /// <summary>
        /// Gets a bool value indicating whether the audiometer is a simulated device.
        /// </summary>
        public virtual bool IsSimulated
        {
            get
            {
                // A missing device counts as simulated, because the result is true unless a device
                // exists and reports itself as real.
                var ret = m_device != null && !m_device.IsSimulated;
                GC.KeepAlive(this);
                return !ret;
            }
        }

        /// <summary>
        /// Gets a bool value indicating if the current channel is active.
        /// </summary>
        public virtual bool IsActive
        {
            get { return m_isActive; }
        }

        /// <summary>
        /// Gets or sets the mode of operation of the audiometer.
        /// </summary>
        public virtual AudiometerMode Mode
        {
            get { return m_mode; }
            set
            {
                if (m_mode != value)
                {
                    var oldMode = m_mode;
                    m_mode = value;
                    if (m_isActive)
                    {
                        m_availableOutputs = UpdateAvailableOutputs();
                        using (new SuspendUpdate(this))
                        {
                            m_globalUpdateFlags |= SignalUpdateFlags.Level | SignalUpdateFlags.MinMaxLevels;
                            // The output routing is rebuilt only when entering or leaving a
                            // calibration mode. Level limits are refreshed on every mode change.
                            if (m_mode.IsCalibration() || oldMode.IsCalibration())
                                m_globalUpdateFlags |= SignalUpdateFlags.OutputChannel;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Requests the the audiometer configure its output channels to the specified transducers.
        /// </summary>
        /// <param name="transducers">
        /// The transducers to put on the audiometer's output channels, in channel order.
        /// </param>
        /// <returns>
        /// A value indicating whether or not the audiometer was able to negotiate connection
        /// to the transducers.
        /// </returns>
        public virtual bool NegotiateTransducers(IList<ITransducer> transducers)
        {
            return false;
        }

        /// <summary>
        /// Requests the the audiometer set its signals to the specified frequencies.
        /// </summary>
        /// <param name="frequencies">
        /// The frequencies to apply to the audiometer's signals, in channel order.
        /// </param>
        /// <returns>
        /// A value indicating whether or not the audiometer was able to negotiate connection
        /// to the frequencies.
        /// </returns>
        public virtual bool NegotiateFrequencies(IList<int> frequencies)
        {
            return false;
        }

        /// <summary>
        /// Requests the the audiometer set its signals to the specified signal types.
        /// </summary>
        /// <param name="signalTypes">
        /// The signal types to apply to the audiometer's signals, in channel order.
        /// </param>
        /// <returns>
        /// A value indicating whether or not the audiometer was able to negotiate the
        /// signal types.
        /// </returns>
        public virtual bool NegotiateSignals(IList<SignalType> signalTypes)
        {
            return false;
        }

        /// <summary>
        /// Gets list of OutputType the audiometer supports.
        /// </summary>
        public IList<OutputType> Outputs
        {
            get
            {
                // Without a cached list, a fresh list is built on every call. The Talk mode
                // outputs depend on the current mode.
                return m_availableOutputs == null ? UpdateAvailableOutputs() : m_availableOutputs;
            }
        }

        /// <summary>
        /// Gets the list of channels supported by the audiometer.
        /// </summary>
        public IList<ISignalChannel> Channels
        {
            get { return m_channels; }
        }

        /// <summary>
        /// Gets or sets the audiometry standard the audiometer implements.
        /// </summary>
        public virtual AudStandard Standard
        {
            get { return m_standard; }
            set
            {
                if (Equals(m_standard, value))
                {
                    GC.KeepAlive(this);
                    return;
                }
                m_standard = value;
                m_globalUpdateFlags |= SignalUpdateFlags.Level | SignalUpdateFlags.MinMaxLevels;
                this.Update();
            }
        }

        /// <summary>
        /// Gets or sets the audio mode used to generate the audiometer's signals.
        /// </summary>
        public virtual AudioMode AudioMode
        {
            get { return m_audioMode; }
            set
            {
                if (m_audioMode != value)
                {
                    m_audioMode = value;
                    m_globalUpdateFlags |= SignalUpdateFlags.Level | SignalUpdateFlags.Weighting | SignalUpdateFlags.MinMaxLevels;
                    this.Update();
                }
            }
        }

        /// <summary>
        /// Returns the maximum absolute dBHL level allowed through the audiometers output by the controller.
        /// </summary>
        /// <param name="outputType">The audiometer transducer output for which to limit the signal.</param>
        /// <param name="signalType">The signal type.</param>
        /// <param name="frequency">The signal frequency, in hertz.</param>
        /// <returns></returns>
        public virtual double GetAbsMaxLevel(OutputType outputType, SignalType signalType, int frequency)
        {
            // The null check is on m_audDevice, but the call goes through m_device. Without a
            // frequency-dependent signal and a positive frequency, the limit is asked for with a
            // null frequency.
            var ret = signalType.IsFrequencyDependent() && frequency > 0 && m_audDevice != null
                ? m_device.GetMaxLevel(outputType, signalType, frequency)
                : m_device.GetMaxLevel(outputType, signalType, null);
            GC.KeepAlive(this);
            return ret;
        }

        /// <summary>
        /// Returns the SMPTE audiometer microphone number.
        /// </summary>
        public virtual int MicrophoneNumber
        {
            get
            {
                var ret = m_audDevice?.TalkMicrophoneNumber ?? 0;
                GC.KeepAlive(this);
                return ret;
            }
        }

        /// <summary>
        /// Gets or sets the index of the audiometer microphone to use in Talk mode.
        /// </summary>
        public virtual int MicrophoneIndex
        {
            get { return m_microphoneIndex; }
            set
            {
                if (m_microphoneIndex != value)
                {
                    m_microphoneIndex = value;
                    using (new SuspendUpdate(this))
                    {
                        // Channels are cast to SignalChannel, so a channel of any other type
                        // throws here.
                        foreach (SignalChannel sc  in m_channels)
                            sc.MicrophoneIndex = m_microphoneIndex;
                    }
                    GC.KeepAlive(this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the equalization filter to be used by the audiometer's
        /// Speech signal channels.
        /// </summary>
        public virtual SpeechEqType SpeechEqType
        {
            get { return m_speechEqType; }
            set
            {
                if (m_speechEqType != value)
                {
                    m_speechEqType = value;
                    m_globalUpdateFlags |= SignalUpdateFlags.Equalization | SignalUpdateFlags.MinMaxLevels;
                    this.Update();
                }
            }
        }

        /// <summary>
        /// Gets aN IHardwareMonitor object in order to monitor the responses of the device.
        /// </summary>
        public IHardwareMonitor Monitor
        {
            get
            {
                var ret = m_device.GetInterface<IHardwareMonitor>();
                GC.KeepAlive(this);
                return ret;
            }
        }

        /// <summary>
        /// Gets aN IHardwareTalkForward object in order to send Talk Forward data.
        /// </summary>
        public IHardwareTalkForward TalkForward
        {
            get
            {
                var ret = m_device.GetInterface<IHardwareTalkForward>();
                GC.KeepAlive(this);
                return ret;
            }
        }

        /// <summary>
        /// Gets or sets the VU meter object.
        /// </summary>
        public virtual IVuMeter VuMeter
        {
            get { return m_vuMeter; }
            set { m_vuMeter = value; }
        }

        /// <summary>
        /// Gets aN IMediaPlayer object in order to play wave files.
        /// </summary>
        public IMediaPlayer WavePlayer
        {
            get { return m_wavePlayer; }
        }

        /// <summary>
        /// Gets aN IMediaPlayer object in order to play audio CDs.
        /// </summary>
        public IMediaPlayer CdPlayer
        {
            get { return m_cdPlayer; }
        }

        /// <summary>
        /// Gets or sets the custom signal manager object that maintains a library of custom signals.
        /// </summary>
        public virtual ICustomSignalManager CustomSignalManager
        {
            get { return m_customSignalManager; }
            set { m_customSignalManager = value; }
        }

        /// <summary>
        /// Gets an IPatientResponse object in order to handle patient responses for serial mode.
        /// </summary>
        public virtual IPatientResponse PatientResponse
        {
            get { return m_patientResponse; }
        }

        /// <summary>
        /// Gets or sets if the all active audiometer's signals should be suspended.
        /// </summary>
        public virtual bool IsSignalSuspended
        {
            get { return m_isSignalSuspended; }
            set
            {
                if (m_isSignalSuspended != value)
                {
                    m_isSignalSuspended = value;
                    m_globalUpdateFlags |= SignalUpdateFlags.SignalSuspended;

                    // Suspending clears each channel's presentation state right away. Resuming
                    // does not restore it.
                    if (m_isSignalSuspended)
                        foreach (SignalChannel channel in m_channels)
                            channel.IsSignalPresented = false;

                    Update();
                }
            }
        }

        /// <summary>
        /// Gets or sets the pulse on time, in milliseconds.
        /// </summary>
        public virtual unsafe int PulseOnTime
        {
            get { return m_pulseOnTime; }
            set
            {
                if (m_pulseOnTime != value)
                {
                    m_pulseOnTime = value;
                    // While updates are suspended, the new timing is only flagged and is applied
                    // later by Update. Otherwise it goes straight to the native filter, where -1
                    // leaves the off time unchanged.
                    if (IsUpdateSuspended)
                        m_globalUpdateFlags |= SignalUpdateFlags.PulseTiming;
                    else if (m_pulseFilter != null)
                        m_pulseFilter->set_Timing(m_pulseOnTime, -1);
                }
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Gets or sets the pulse off time, in milliseconds.
        /// </summary>
        public virtual unsafe int PulseOffTime
        {
            get { return m_pulseOffTime; }
            set
            {
                if (m_pulseOffTime != value)
                {
                    m_pulseOffTime = value;
                    // Same pattern as PulseOnTime, here with -1 leaving the on time unchanged.
                    if (IsUpdateSuspended)
                        m_globalUpdateFlags |= SignalUpdateFlags.PulseTiming;
                    else if (m_pulseFilter != null)
                        m_pulseFilter->set_Timing(-1, m_pulseOffTime);
                }
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Returns the warble modulation frequency in hertz.
        /// </summary>
        public virtual unsafe int WarbleModulationFrequency
        {
            get { return m_warbleFrequency; }
            set
            {
                if (m_warbleFrequency != value)
                {
                    m_warbleFrequency = value;

                    for (int i = 0; i < m_channels.Count; i++)
                    {
                        var producer = ((BaseSignalChannel)m_channels[i]).Producer;
                        if (producer == null)
                            continue;
                        // Only warble producers take warble parameters, so the native producer is
                        // cast to a sound producer only after its sound type is checked.
                        if (producer->GetSoundType() == CPixAudioProducer.SoundType.eSoundWarble)
                            ((CPixSoundProducer*) producer)->SetWarbleParms(m_warbleFrequency, m_warbleDeviation);
                    }
                }
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Returns the warble deviation as a percent.
        /// </summary>
        public virtual unsafe int WarbleDeviationPercent
        {
            get { return m_warbleDeviation; }
            set
            {
                if (m_warbleDeviation != value)
                {
                    m_warbleDeviation = value;
                    // Only the first two channels are visited here, while the modulation frequency
                    // setter visits every channel, so a warble channel beyond index 1 keeps its
                    // old deviation.
                    for (int i = 0; i < 2; i++)
                    {
                        var producer = ((BaseSignalChannel)m_channels[i]).Producer;
                        if (producer == null)
                            continue;
                        if (producer->GetSoundType() == CPixAudioProducer.SoundType.eSoundWarble)
                            ((CPixSoundProducer*)producer)->SetWarbleParms(m_warbleFrequency, m_warbleDeviation);
                    }
                }
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Suspends updates of the audiometer signals until ResumeUpdate is called.
        /// </summary>
        public virtual void SuspendUpdate()
        {
            // Each channel is suspended as well, so nested suspensions stay balanced per channel
            // through ResumeUpdate.
            m_suspendUpdateDepth++;
            for (int i = 0; i < m_channels.Count; i++)
                m_channels[i].SuspendUpdate();
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Resumes updates of the current audiometer signals.
        /// </summary>
        /// <param name="doUpdate">If set to true the signals will be updated immediately.</param>
        /// <remarks>
        /// The number of AudiometerSignal.ResumeUpdate calls must match the number of 
        /// AudiometerSignal.SuspendUpdate calls.
        /// </remarks>
        public virtual void ResumeUpdate(bool doUpdate)
        {
            // A resume without a matching suspend is ignored before any channel is touched, so the
            // throw below cannot be reached.
            if (m_suspendUpdateDepth <= 0)
                return;
            for (int i = 0; i < m_channels.Count; i++)
                m_channels[i].ResumeUpdate(doUpdate);
            m_suspendUpdateDepth--;
            if (m_suspendUpdateDepth < 0)
                throw new Exception("Resume called more times than suspend");

            // Pending flags are applied only when the outermost suspension ends and the caller
            // asked for an update.
            if (m_suspendUpdateDepth != 0 || !doUpdate)
                return;
            Update();
        }

        /// <summary>
        /// Gets a value indicating whether updates are suspended.
        /// </summary>
        public bool IsUpdateSuspended
        {
            get { return m_suspendUpdateDepth > 0; }
        }

        /// <summary>
        /// Calculates the offset needed for the specified channel using the requested earside
        /// and transducer. The returned value should be added to the channel Level value in
        /// order to compensate for transducer and audio mode level differences.
        /// </summary>
        /// <param name="channel">The target signal channel.</param>
        /// <param name="earsdie">The target earside.</param>
        /// <param name="transducer">The target transducer.</param>
        /// <returns></returns>
        public double CalculateTargetOffset(ISignalChannel channel, Earside earsdie, ITransducer transducer)
        {
            return CalculateTargetOffset(channel, earsdie, transducer, null, null, null);
        }

        /// <summary>
        /// Gets the RMS reader object associated with this audiometer.
        /// </summary>
        public virtual IAudiometerRmsReader RmsReader
        {
            get { return m_rmsReader; }
        }

        public CPixAudio.CPixAudioAPI AudioApi => m_audioApi;

        /// <summary>
        /// Gets an interface controlling loopback operations if loopback is supported
        /// by the hardware, or null.
        /// </summary>
        public virtual ILoopbackControl LoopbackControl
        {
            get
            {
                // Returns null without creating a controller when the device lacks the loopback
                // capability. Otherwise it creates the controller once and caches it.
                if ((m_device.Capabilities & HardwareCaps.Loopback) == 0)
                {
                    GC.KeepAlive(this);
                    return null;
                }
                return m_loopbackControl ?? (m_loopbackControl = new LoopbackControl(this));
            }
        }

        /// <summary>
        /// Mutes or unmutes the outputs of the audiometer.
        /// </summary>
        /// <param name="doMute">If set to true the outputs will be muted</param>
        public virtual void MuteOutputs(bool doMute)
        {
            // Repeated calls with the same state do nothing, and m_externalMute tracks only the
            // caller's request.
            if (m_externalMute == doMute)
                return;
            m_externalMute = doMute;
            MuteHwOutputs(doMute, true);
        }

        /// <summary>
        /// Returns the value of the audiometer's CPixAudio object Context property.
        /// </summary>
        /// <returns></returns>
        public virtual unsafe CPixContext* GetContext()
        {
            return Helpers.Audio.pixaudio_GetContext();
        }

        #endregion

        #region Members to be overridden by derived classes

        /// <summary>
        /// Callback for the pulse filter's SoundChanged event.
        /// </summary>
        /// <param name="soundOn">Is true if sound was turned on and false if it was turned off</param>
        protected virtual unsafe void OnPulseFilterSoundChanged(bool soundOn)
        {
            if (m_pulseFilter == null)
                return;
            for (int id = 0; id < 2; id++)
            {
                // Tests bit id+1 of the pulse filter's channel mask plus one. For example, a mask
                // of 0 gives 1, which matches only channel 0, and a mask of 2 gives 3, which
                // matches channels 0 and 1.
                if((m_pulseFilter->GetChannelMask() + 1 & id + 1) == 0)
                    continue;
                var sc = (SignalChannel) m_channels[id];
                // A channel is audible only while the pulse gate is open and its signal is
                // presented, so an unpresented signal stays silent during the on phase.
                sc.IsSoundAudible = soundOn && m_channels[id].IsSignalPresented;
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Updates the output mux object (might not exist in some audiometers.
        /// </summary>
        /// <param name="outputMux"></param>
        protected virtual unsafe void UpdateOutputMux(CPixAudioMux* outputMux)
        {
        }
        /// <summary>
        /// Updates the output filters.
        /// </summary>
        /// <param name="filteredProducer"></param>
        protected virtual unsafe void UpdateOutputProducerFilters(CPixFilteredProducer* filteredProducer)
        {
        }

        /// <summary>
        /// Creates the audio object.
        /// </summary>
        protected virtual unsafe CPixAudio* CreatePixAudio(CPixContext* context, CPixAudio.CPixAudioAPI api)
        {
            var ret = Helpers.Audio.pixaudio_Create(context, api);
            GC.KeepAlive(this);
            return ret;
        }

        /// <summary>
        /// Gets the audio format value.
        /// </summary>
        [IndexerName("Format")]
        protected internal unsafe CPixAudioFormat* this[CPixAudioFormat* e]
        {
            get
            {
                // Fills the caller's format buffer in place and returns the same pointer.
                CoreEx.Audio.pixAudioDevice_getFormat(e, Helpers.Audio.pixaudio_GetPixAudioDevice(m_pixAudio));
                GC.KeepAlive(this);
                return e;
            }
        }

        #endregion

        #region Helper functions

        private unsafe bool ValidateDevices()
        {
            // Simulated hardware skips validation and returns false without throwing.
            if (m_device.IsSimulated)
            {
                GC.KeepAlive(this);
                return false;
            }
            var requiresOutput = m_mode != AudiometerMode.Monitor;
            string msg = null;
            if (requiresOutput && !m_deviceFound)
            {
                // The message is set only when pixaudio_isIdevOk succeeds for the default output
                // while no device was found, and that message is then thrown.
                if (Helpers.Audio.pixaudio_isIdevOk(&m_pixAudioDevices->DefOut))
                    msg = $"Cannot connect to output line on {m_hardware.Name}";
            }

            if (!string.IsNullOrEmpty(msg))
                throw new Exception(msg);

            GC.KeepAlive(this);
            return true;
        }

        private unsafe void UpdateInputProducerFilters()
        {
            // Filter order is RMS, equalizer, pulse, then mute. RMS therefore measures the signal
            // before equalization, and the mute stage applies last.
            Helpers.Audio.pixaudioflt_setInput(m_filteredInputProducer, (CPixAudioProducer*)m_inputMux, 0);
            Helpers.Audio.pixaudioprod_append(m_filteredInputProducer, (CPixAudioFilter*)m_rmsFilter, false);
            Helpers.Audio.pixaudioprod_append(m_filteredInputProducer, (CPixAudioFilter*)m_equalizerFilter, false);
            Helpers.Audio.pixaudioprod_append(m_filteredInputProducer, (CPixAudioFilter*)m_pulseFilter, false);
            Helpers.Audio.pixaudioprod_append(m_filteredInputProducer, (CPixAudioFilter*)m_inputMuteFilter, false);
            GC.KeepAlive(this);
        }

        private void UpdateOutputLevels(IOutputChannel outputChannel)
        {
            for (var e = Earside.Left; e <= Earside.Right; e++)
            {
                if (outputChannel.Earside.Includes(e))
                    UpdateOutputLevels(outputChannel, e);
            }
        }

        private void UpdateOutputLevels(ISignalChannel channel)
        {
            foreach (var outputChannel in channel.OutputChannels)
            {
                if (outputChannel != null)
                    UpdateOutputLevels(outputChannel);
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Updates the hardware high pass filter for a transducer output.
        /// </summary>
        /// <param name="outputType">The output for which to update the filter.</param>
        private bool UpdateHighPassFilter(OutputType outputType, IList<SignalChannel> signalChannels)
        {
            if (m_audDevice == null)
                return false;
            // The high pass filter is set to the lowest frequency amongst the channels
            // on the output, or to 0 if any channel carries a signal that is not frequency dependent.
            var lowFreq = int.MaxValue;
            // An empty channel list leaves lowFreq at int.MaxValue, and that value is passed to
            // the device unchanged.
            foreach (var signalChannel in signalChannels)
            {
                if (!signalChannel.SignalType.IsFrequencyDependent())
                {
                    lowFreq = 0;
                    break;
                }
                // Example: 250 Hz and 1000 Hz tones on one output give 250. One noise channel on
                // the output gives 0.
                lowFreq = Math.Min(lowFreq, signalChannel.Frequency);
            }
            var ret = m_audDevice.SetHighPassFilter(outputType, lowFreq);
            GC.KeepAlive(this);
            return ret;
        }

        /// <summary>
        /// Calculates the target output level of a signal channel's earside on a specific
        /// transducer.
        /// </summary>
        /// <param name="channel">The target signal channel.</param>
        /// <param name="earside">The target Earside.</param>
        /// <param name="transducer">The target transducer.</param>
        /// <returns></returns>
        private double CalculateTargetLevel(ISignalChannel channel, Earside earside, ITransducer transducer)
        {
            var ret = CalculateTargetOffset(channel, earside, transducer);
            // The requested level is clamped to the channel maximum before the transducer offset
            // is added. For example, a level of 120 with a maximum of 110 and an offset of -3
            // gives 107.
            return Math.Min(channel.Level, channel.MaxLevel) + ret;
        }

        /// <summary>
        /// Called when the player object PropertyChanged event is raised.
        /// </summary>
        private void OnPlayerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change of the Producer property rebuilds the audio graph. Other property
            // changes are ignored.
            if (e.PropertyName == "Producer")
                UpdateProducer();
        }

        private void MuteHwOutputs(bool mute)
        {
            MuteHwOutputs(mute, false);
        }

        private void OnUnmuteTimerCallback(object sender)
        {
            if (!m_isActive)
                return;
            // Locks on the instance so clearing the mute list cannot interleave with other locked
            // mute changes. The timer is stopped first so the callback does not repeat.
            lock (this)
            {
                if (m_unmuteTimer == null)
                    return;
                m_unmuteTimer.Change(-1, -1);
                // Unmutes all outputs by passing null and clears the internal mute flag. The
                // external mute flag is left alone.
                m_device.MuteOutputs(null, false, true);
                m_mutedOutputs.Clear();
                m_internalMute = false;
            }
        }

        private IList<OutputType> UpdateAvailableOutputs()
        {
            var outputTypes = m_hardware.Device.Outputs;
            var outputs = new List<OutputType>();
            foreach (var type in outputTypes)
            {
                // Non-transducer outputs are offered only in Talk mode.
                if (type.IsTransducer() || m_mode == AudiometerMode.Talk)
                    outputs.Add(type);
            }
            GC.KeepAlive(this);
            return outputs;
        }

        /// <summary>
        /// A worker thread procedure to that waits for pulse filter change signals.
        /// </summary>
        private unsafe void PulseListenerThreadProc(object audiometer)
        {
            // The native event is reset before waiting, so an edge left from an earlier run does
            // not fire a spurious change.
            var ev = m_pulseFilter->get_OutputEnabledEvent();
            Helpers.Native.Threading.ResetEvent(ev);
            // The loop exits only after m_isActive becomes false and the event is signalled.
            // Otherwise the infinite wait keeps the thread blocked.
            while (m_isActive)
            {
                Helpers.Native.Threading.WaitForSingleObject(ev, uint.MaxValue);
                if (!m_isActive)
                {
                    GC.KeepAlive(this);
                    return;
                }
                // Reads the current gate state instead of counting signals, so several edges that
                // collapse into one wake still end in the right state.
                OnPulseFilterSoundChanged(m_pulseFilter->GetOutputEnabled());
                Helpers.Native.Threading.ResetEvent(ev);
            }
            GC.KeepAlive(this);
        }
        #endregion
    }
}
