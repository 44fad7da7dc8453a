/*
 * Keeps the settings of one audiometer signal channel (level, signal and pulse type, frequency,
 * input channel and gains, output channels) and turns each change into bits in m_updateFlags.
 * Setters record what changed and call Update, which forwards to the owning audiometer's Update
 * only while the channel is active and not suspended. Otherwise the bits wait for a later call.
 * SuspendUpdate and ResumeUpdate nest through a depth counter, so a group of changes reaches the
 * audiometer once. Edits to the two observable collections go through handlers that set flags and
 * raise PropertyChanged. The core region holds the native producer and filter pointers that
 * ActivateAudio wires together.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;


namespace Cores.AudCore
{
    using Common.Interfaces.Enums;
    using InputType = Common.Interfaces.Enums.InputType;
    using SignalType = Common.Interfaces.Enums.SignalType;

    public partial class BaseSignalChannel : Common.Interfaces.Core.Aud.ISignalChannel
    {
        protected Common.Interfaces.Core.Aud.IAudiometer m_audiometer;
        protected int m_index;
        protected int m_inputChannel;
        protected bool m_swapInputChannels;
        protected double m_level;
        protected double m_minLevel;
        protected double m_maxLevel;
        protected bool m_isActive;
        protected bool m_isSignalPresented;
        protected Common.Interfaces.Enums.PulseType m_pulseType;
        protected Common.Interfaces.Enums.SignalType m_signalType;
        protected Common.Interfaces.Enums.SignalType? m_proxySignalType;
        protected Common.Interfaces.Enums.InputType m_inputType;
        /// <summary>
        /// One gain per input slot, 0 and 1; an InputChannel of 2 reads slot 0 and writes both
        /// slots.
        /// </summary>
        protected ObservableCollection<double> m_inputGains;
        protected int m_frequency;
        protected int m_microphoneIndex;
        protected bool m_isSoundAudible;
        /// <summary>
        /// Nesting count from SuspendUpdate; Update does nothing while it is above zero.
        /// </summary>
        protected int m_suspendUpdateDepth;
        /// <summary>
        /// Bits accumulated by setters. Update reads them but does not clear them, and activation
        /// resets them to None.
        /// </summary>
        protected Cores.AudCore.SignalUpdateFlags m_updateFlags;
        protected ObservableCollection<Common.Interfaces.Core.Aud.IOutputChannel> m_outputChannels;
        protected double? m_maxSplLimit;

        /// <summary>
        /// The channel starts inactive, so the Update calls made by setters do nothing until
        /// IsActive is set. Defaults are a level range of -10 to 120, a tone at 1000 Hz, a
        /// continuous pulse and two zero input gains. The gain handler is attached after the two
        /// Adds, so filling the list raises no events.
        /// </summary>
        public unsafe BaseSignalChannel(Common.Interfaces.Core.Aud.IAudiometer audiometer, int index)
        {
            m_index = index;
            m_audiometer = audiometer;
            m_minLevel = -10.0;
            m_maxLevel = 120.0;
            m_signalType = Common.Interfaces.Enums.SignalType.Tone;
            // m_signalType is already Tone here, so the input type comes from the tone and this
            // channel's index.
            m_inputType = GetInputType();
            m_inputChannel = 0;
            m_swapInputChannels = false;
            m_inputGains = new ObservableCollection<double>();
            m_inputGains.Add(0.0);
            m_inputGains.Add(0.0);
            m_inputGains.CollectionChanged += OnInputGainCollectionChanged;
            m_outputChannels = new ObservableCollection<Common.Interfaces.Core.Aud.IOutputChannel>();
            m_outputChannels.CollectionChanged += OnOutputChannelsCollectionChanged;
            m_frequency = 1000;
            m_pulseType = Common.Interfaces.Enums.PulseType.Continuous;
            m_isSignalPresented = false;
            m_isSoundAudible = false;
        }

        public virtual bool IsActive
        {
            get { return m_isActive; }
            set
            {
                if (m_isActive != value)
                {
                    m_isActive = value;
                    if (m_isActive)
                    {
                        // Pending flags are dropped on activation, and ActivateAudio rebuilds the
                        // native filter chain from scratch.
                        m_updateFlags = Cores.AudCore.SignalUpdateFlags.None;
                        ActivateAudio();
                    }
                    else
                    {
                        // The level is zeroed directly, so no Level event is raised and the clamp
                        // in the Level setter is bypassed.
                        m_level = 0;
                        DeactivateAudio();
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsActive)));
                }
            }
        }

        public virtual IList<Common.Interfaces.Core.Aud.IOutputChannel> OutputChannels => m_outputChannels;

        public virtual Common.Interfaces.Core.Aud.IOutputChannel OutputChannel
        {
            // When several outputs are attached, the first entry stands for the channel.
            get => (m_outputChannels.Count == 0) ? null : m_outputChannels[0];
            set
            {
                // Returns early when the list is already exactly this one channel, or is empty and
                // value is null. A list of two or more never matches, so assigning one of its
                // members still collapses it to that one entry.
                if (
                    (m_outputChannels.Count == 0 && (value == null)) ||
                    (m_outputChannels.Count == 1 && Object.Equals(m_outputChannels[0], value))
                    )
                    return;

                using Common.Interfaces.Core.Common.SuspendUpdate suspendContext = new Common.Interfaces.Core.Common.SuspendUpdate(this);

                // Each Clear, replace or Add below raises CollectionChanged, whose handler sets
                // flags and calls Update; the scope object declared above lives until the setter
                // returns. With exactly one entry, the slot is replaced or cleared. Otherwise the
                // list is emptied and value, if not null, becomes its only entry.
                if (m_outputChannels.Count == 1)
                {
                    if (value == null)
                    {
                        m_outputChannels.Clear();
                    }
                    else
                    {
                        m_outputChannels[0] = value;
                    }
                }
                else
                {
                    if (m_outputChannels.Count > 0)
                    {
                        m_outputChannels.Clear();
                    }
                    if (value != null)
                    {
                        m_outputChannels.Add(value);
                    }
                }
                m_updateFlags |= Cores.AudCore.SignalUpdateFlags.OutputChannel | Cores.AudCore.SignalUpdateFlags.Monitor | Cores.AudCore.SignalUpdateFlags.Equalization | Cores.AudCore.SignalUpdateFlags.MinMaxLevels;
            }
        }

        public bool HasOutput => (m_outputChannels.Count > 0);

        public virtual double Level
        {
            get { return m_level; }
            set
            {
                // The level is clamped to MinLevel below and to 1.5 above MaxLevel. With MaxLevel
                // 120, setting 125 stores 121.5; with MinLevel -10, setting -20 stores -10. A
                // clamped value equal to the current one changes nothing.
                if (value < m_minLevel)
                {
                    value = m_minLevel;
                }
                if (value > m_maxLevel + 1.5)
                {
                    value = m_maxLevel + 1.5;
                }
                if (m_level != value)
                {
                    m_level = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Level)));
                    m_updateFlags |= Cores.AudCore.SignalUpdateFlags.Level;
                    Update();
                }
            }
        }

        /// <summary>
        /// Changing a bound only raises PropertyChanged. The current Level is not re-clamped and no
        /// update flags are set.
        /// </summary>
        public virtual double MinLevel
        {
            get { return m_minLevel; }
            set
            {
                if (m_minLevel != value)
                {
                    m_minLevel = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MinLevel)));
                }
            }
        }

        public virtual double MaxLevel
        {
            get { return m_maxLevel; }
            set
            {
                if (m_maxLevel != value)
                {
                    m_maxLevel = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MaxLevel)));
                }
            }
        }

        /// <summary>
        /// Forwards to the four-argument overload with frequency -1, SignalType.None and no audio
        /// mode.
        /// </summary>
        protected double GetMaxLevel(Common.Interfaces.Core.Aud.IOutputChannel outputChannel) => GetMaxLevel(outputChannel, -1, SignalType.None, null);

        /// <summary>
        /// Returns the lowest limit among the non-null output channels, so the strictest output
        /// wins. For example, outputs reporting 110 and 120 give 110. With no outputs the result is
        /// Double.MaxValue. SignalType.None is replaced by the channel's current signal type before
        /// each per-output query.
        /// </summary>
        public virtual double GetMaxLevel(int frequency, SignalType signalType, Common.Interfaces.Enums.AudioMode? audioMode)
        {
            double maxLevel = Double.MaxValue;

            if (signalType == SignalType.None)
            {
                signalType = this.SignalType;
            }

            foreach (Common.Interfaces.Core.Aud.IOutputChannel outputChannel in m_outputChannels)
            {
                if (outputChannel != null)
                {
                    var newLevel = GetMaxLevel(outputChannel, frequency, signalType, audioMode);
                    if (newLevel < maxLevel)
                    {
                        maxLevel = newLevel;
                    }
                }
            }
            return maxLevel;
        }

        public virtual double? MaxSplLimit
        {
            get => m_maxSplLimit;
            set
            {
                // Object.Equals compares the nullable values, so setting null over null does
                // nothing. Only MinMaxLevels is flagged, and no PropertyChanged is raised.
                if (Object.Equals(m_maxSplLimit, value)) 
                    return;

                m_maxSplLimit = value;

                m_updateFlags |= Cores.AudCore.SignalUpdateFlags.MinMaxLevels;
                Update();
            }
        }

        public virtual bool IsSignalPresented
        {
            get { return m_isSignalPresented; }
            set
            {
                // Presentation is forced off when there is no audiometer or it is inactive. A
                // request for true then turns an already presented signal off.
                if ((m_audiometer == null) || !m_audiometer.IsActive)
                {
                    value = false;
                }

                if (m_isSignalPresented != value)
                {
                    m_isSignalPresented = value;

                    if (m_isSignalPresented)
                    {
                        // Only continuous and tone-burst pulses count as audible on presentation;
                        // other pulse types leave it false here.
                        IsSoundAudible = ((m_pulseType == Common.Interfaces.Enums.PulseType.Continuous) || (m_pulseType == Common.Interfaces.Enums.PulseType.ToneBurst));
                    }
                    else
                    {
                        IsSoundAudible = false;
                    }

                    // The event is raised after Update, so listeners see the state the audiometer
                    // was just asked to apply, provided the channel is active and not suspended.
                    m_updateFlags |= Cores.AudCore.SignalUpdateFlags.IsSignalPresented;
                    Update();

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSignalPresented)));
                }
            }
        }

        public virtual Common.Interfaces.Enums.PulseType PulseType
        {
            get { return m_pulseType; }
            set
            {
                if (m_pulseType != value)
                {
                    m_pulseType = value;

                    // Update turns this flag into audibility when the signal is presented and the
                    // pulse is continuous.
                    m_updateFlags |= Cores.AudCore.SignalUpdateFlags.PulseType;
                    Update();

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PulseType)));
                }
            }
        }

        public virtual SignalType SignalType
        {
            get { return m_signalType; }
            set
            {
                if (m_signalType != value)
                {
                    var prevSignalType = m_signalType;
                    var prevInputType = m_inputType;

                    m_signalType = value;
                    // The input type follows the signal type, so both are recomputed together.
                    // InputType gets its own flag and events only when it actually changes.
                    m_inputType = GetInputType();

                    m_updateFlags |= Cores.AudCore.SignalUpdateFlags.Level | Cores.AudCore.SignalUpdateFlags.SignalType | Cores.AudCore.SignalUpdateFlags.MinMaxLevels;
                    if (m_inputType != prevInputType)
                    {
                        m_updateFlags |= Cores.AudCore.SignalUpdateFlags.InputType;
                    }
                    // Equalization is flagged only when the change crosses between broadband and
                    // non-broadband signals.
                    if (m_signalType.IsBroadband() != prevSignalType.IsBroadband())
                    {
                        m_updateFlags |= Cores.AudCore.SignalUpdateFlags.Equalization;
                    }

                    // The gain reset goes through the InputGain setter. For input channel 2 both
                    // gains become 0, otherwise only the current slot does. Each slot write runs
                    // the collection handler, which may call Update on its own.
                    InputGain = 0.0; 

                    Update();

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SignalType)));

                    if (m_inputType != prevInputType)
                    {
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(InputType)));
                        // The gain range is announced together with InputType, because
                        // SignalChannel's InputGainRange reads the input type.
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SignalGainRange"));
                    }
                }
            }
        }

        public virtual SignalType? ProxySignalType
        {
            get { return m_proxySignalType; }
            set 
            {
                if (Object.Equals(value, m_proxySignalType))
                    return;

                m_proxySignalType = value;

                // Sets the same flags as a SignalType change, but leaves the input type, gains and
                // equalization alone.
                m_updateFlags |= Cores.AudCore.SignalUpdateFlags.Level | Cores.AudCore.SignalUpdateFlags.SignalType | Cores.AudCore.SignalUpdateFlags.MinMaxLevels;
                Update();

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProxySignalType)));
            }
        }

        public virtual int InputChannel
        {
            get { return m_inputChannel; }
            set
            {
                if (m_inputChannel != value)
                {
                    m_inputChannel = value;
                    // A new input channel clears the swap without raising SwapInputChannels.
                    m_swapInputChannels = false;

                    m_updateFlags |= Cores.AudCore.SignalUpdateFlags.InputChannel;
                    Update();

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(InputChannel)));
                    // InputGain is announced because its getter now reads the slot of the new
                    // input channel.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(InputGain)));
                }
            }
        }

        public virtual bool SwapInputChannels
        {
            get { return m_swapInputChannels; }
            set
            {
                if (m_swapInputChannels != value)
                {
                    m_swapInputChannels = value;

                    m_updateFlags |= Cores.AudCore.SignalUpdateFlags.InputChannel;
                    Update();

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SwapInputChannels)));
                }
            }
        }

        public virtual InputType InputType => m_inputType;

        public virtual double InputGain
        {
            // Channel 0 or 1 reads its own slot; 2 or any other value reads slot 0.
            get { return m_inputGains[(m_inputChannel < 2) ? m_inputChannel : 0]; }
            set
            {
                // Channel 2 means both inputs: both slots are written, and the setter returns
                // early only when both already equal value. Any other channel writes its own slot.
                if (m_inputChannel == 2)
                {
                    if ((m_inputGains[0] == value) && (m_inputGains[1] == value))
                        return;

                    m_inputGains[0] = value;
                    m_inputGains[1] = value;
                }
                else
                {
                    if (m_inputGains[m_inputChannel] == value)
                        return;

                    m_inputGains[m_inputChannel] = value;
                }
                // Each slot write has already run OnInputGainCollectionChanged. This line adds the
                // flag once more and calls Update again.
                m_updateFlags |= Cores.AudCore.SignalUpdateFlags.InputGain;
                Update();
            }
        }

        public virtual IList<double> InputGains => m_inputGains;

        /// <summary>
        /// Fixed range of plus or minus 20; SignalChannel overrides it for microphone inputs.
        /// </summary>
        public virtual (double, double) InputGainRange => (-20.0, 20.0);

        public virtual int Frequency
        {
            get { return m_frequency; }
            set
            {
                if (m_frequency != value)
                {
                    m_frequency = value;

                    // Alongside Frequency, a change also flags level, presentation, equalization
                    // and min/max levels.
                    m_updateFlags |= Cores.AudCore.SignalUpdateFlags.Level | Cores.AudCore.SignalUpdateFlags.IsSignalPresented | Cores.AudCore.SignalUpdateFlags.Frequency | Cores.AudCore.SignalUpdateFlags.Equalization | Cores.AudCore.SignalUpdateFlags.MinMaxLevels;
                    Update();

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Frequency)));
                }
            }
        }

        public bool IsSoundAudible
        {
            get { return m_isSoundAudible; }
            // The setter is internal, so from outside the assembly audibility follows only
            // IsSignalPresented, PulseType and Update.
            internal set
            {
                if (m_isSoundAudible != value)
                {
                    m_isSoundAudible = value;

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSoundAudible)));
                }
            }
        }

        public virtual int Index => m_index;

        public int MicrophoneIndex
        {
            get { return m_microphoneIndex; }
            set
            {
                // Only the input type follows a microphone change, and it can differ only for
                // microphone signals. The flags are set without calling Update or raising
                // PropertyChanged, so they take effect on the next Update.
                if (m_microphoneIndex != value)
                {
                    m_microphoneIndex = value;

                    InputType prevInputType = m_inputType;
                    m_inputType = GetInputType();
                    if (m_inputType != prevInputType)
                    {
                        m_updateFlags |= Cores.AudCore.SignalUpdateFlags.InputGain | Cores.AudCore.SignalUpdateFlags.InputType;
                    }
                }
            }
        }

        public virtual void CalibrationChanged()
        {
            // Recalibration marks level and level limits for the audiometer to apply again.
            m_updateFlags |= Cores.AudCore.SignalUpdateFlags.Level | Cores.AudCore.SignalUpdateFlags.MinMaxLevels;
            Update();
        }

        /// <summary>
        /// Each call must be matched by a ResumeUpdate.
        /// </summary>
        public virtual void SuspendUpdate() => m_suspendUpdateDepth++;

        public virtual void ResumeUpdate(bool doUpdate)
        {
            // With the depth already at zero, the call does nothing. The pending update runs only
            // when the outermost resume ends the nesting, flags are pending and doUpdate is true.
            // With doUpdate false, the flags stay for a later Update.
            if (m_suspendUpdateDepth > 0)
            {
                m_suspendUpdateDepth--;

                if (m_suspendUpdateDepth < 0)
                {
                    throw new Exception("SignalChannel: Resume called more times than suspend");
                }
                if ((m_suspendUpdateDepth == 0) && (m_updateFlags != Cores.AudCore.SignalUpdateFlags.None) && doUpdate)
                {
                    Update();
                }
            }
        }

        public bool IsUpdateSuspended => (m_suspendUpdateDepth > 0);

        public SignalUpdateFlags UpdateFlags
        {
            get => m_updateFlags;
            set
            {
                // Assigning replaces all pending bits instead of adding to them. Any non-None
                // result triggers Update, and None simply discards them.
                if (m_updateFlags != value)
                {
                    m_updateFlags = value;
                    if (m_updateFlags != SignalUpdateFlags.None)
                    {
                        Update();
                    }
                }
            }
        }

        protected SpeechEqType? m_equalizerType;

        public virtual SpeechEqType? EqualizerType
        {
            get => m_equalizerType;
            set
            {
                if (Object.Equals(m_equalizerType, value))
                    return;

                m_equalizerType = value;
                // A new equalizer type changes both the equalization and the reachable level
                // limits.
                m_updateFlags |= Cores.AudCore.SignalUpdateFlags.Equalization | Cores.AudCore.SignalUpdateFlags.MinMaxLevels;
                Update();

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EqualizerType)));
            }
        }

        /// <summary>
        /// Base channels accept no equalization and report false; SignalChannel overrides this.
        /// </summary>
        public virtual bool SetEqualization(Common.Interfaces.Core.Common.IEqualization equalization, int crossFadeTime, bool force) => false;

        public virtual Common.Interfaces.Core.Common.CompressorData Compression
        {
            get => null;
            set
            {
                // Not implemented
            }
        }

        protected Common.Interfaces.Core.Common.IExternalAudioStream m_externalAudioStream;

        public virtual Common.Interfaces.Core.Common.IExternalAudioStream ExternalAudioStream
        {
            get => m_externalAudioStream;
            set => m_externalAudioStream = value;
        }

        public virtual event PropertyChangedEventHandler PropertyChanged;

        public override String ToString()
        {
            // Example output: "[0->0] Tone 1000Hz 40.0dB -> " followed by one (earside, output
            // type, transducer id) group per output, then On or Off. The proxy type, when set,
            // follows the signal type in parentheses.
            String lStr = String.Format("[{0}->{1}] {2}", Index, InputChannel, SignalType);
            if (ProxySignalType != null)
            {
                lStr += String.Format(" ({0})", ProxySignalType);
            }
            lStr += String.Format(" {0}Hz {1:0.0}dB -> ", Frequency, Level);
            foreach (Common.Interfaces.Core.Aud.IOutputChannel outputChannel in OutputChannels)
            {
                lStr += String.Format("({0}, {1}, {2})", outputChannel.Earside, outputChannel.OutputType, (outputChannel.Transducer != null) ? outputChannel.Transducer.Id : "");
            }
            lStr += String.Format(" {0}", IsSignalPresented ? "On" : "Off");

            return lStr;
        }

        /// <summary>
        /// Reaches the hardware through the audiometer, so m_audiometer must be set.
        /// </summary>
        protected Common.Interfaces.Hardware.IHardwareDevice Device => m_audiometer.Hardware.Device;

        protected InputType GetInputType()
        {
            // Microphone signals take the input type from the selected microphone; all other
            // signals take it from this channel's index.
            if (m_signalType == SignalType.Microphone)
            {
                return m_signalType.ToInputType(m_microphoneIndex);
            }
            else
            {
                return m_signalType.ToInputType(m_index);
            }
        }

        /// <summary>
        /// Called by Update when the Equalization bit is pending.
        /// </summary>
        protected virtual void UpdateTransducerEqualization()
        {
            // Nothing done in BaseSignalChannel
        }

        /// <summary>
        /// Adds to the pending flags before updating and never clears them.
        /// </summary>
        protected void Update(SignalUpdateFlags flags)
        {
            m_updateFlags |= flags;
            Update();
        }

        protected virtual void Update()
        {
            // An inactive or suspended channel only keeps its flags; nothing reaches the
            // audiometer.
            if (m_isActive && (m_suspendUpdateDepth <= 0))
            {
                // Locking on the channel object makes concurrent updates of the same channel run
                // one at a time.
                lock (this)
                {
                    if ((m_updateFlags & Cores.AudCore.SignalUpdateFlags.Equalization) != 0)
                    {
                        UpdateTransducerEqualization();
                    }

                    if ((m_updateFlags & Cores.AudCore.SignalUpdateFlags.PulseType) != 0)
                    {
                        // A continuous pulse on a presented signal makes the signal audible and
                        // also asks the audiometer to refresh presentation.
                        if (m_isSignalPresented && (m_pulseType == Common.Interfaces.Enums.PulseType.Continuous))
                        {
                            m_updateFlags |= Cores.AudCore.SignalUpdateFlags.IsSignalPresented;

                            if (!m_isSoundAudible)
                            {
                                m_isSoundAudible = true;
                                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSoundAudible)));
                            }
                        }
                    }

                    // The audiometer is called with whatever flags are pending; they are not
                    // cleared here.
                    m_audiometer.Update();
                }
            }
        }

        protected void OnOutputChannelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change to the output list affects routing, monitoring, equalization and level
            // limits.
            m_updateFlags |= Cores.AudCore.SignalUpdateFlags.OutputChannel | Cores.AudCore.SignalUpdateFlags.Monitor | Cores.AudCore.SignalUpdateFlags.Equalization | Cores.AudCore.SignalUpdateFlags.MinMaxLevels;
            Update();

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OutputChannel)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OutputChannels)));
        }

        protected void OnInputGainCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // This bit test pairs the input channel with the changed slot: channel+1 is 1, 2 or 3
            // and slot+1 is 1 or 2. Channel 0 matches slot 0 (1&1), channel 1 matches slot 1
            // (2&2), and channel 2 matches both (3&1, 3&2). Only a change to a gain that InputGain
            // uses triggers the update.
            if (((InputChannel + 1) & (e.NewStartingIndex + 1)) != 0)
            {
                m_updateFlags |= Cores.AudCore.SignalUpdateFlags.InputGain;
                Update();

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(InputGain)));
            }
            // A per-slot name, chosen by the changed index, is raised for every change.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs((e.NewStartingIndex == 1) ? "InputGain[1]" : "InputGain[0]"));
        }

        protected void OnPropertyChanged(String propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Core level

        /// <summary>
        /// Replacing the signal producer re-points the filtered producer at it when one exists, so
        /// the filter chain keeps running on the new source.
        /// </summary>
        internal unsafe CPixAudioProducer* Producer
        {
            get { return m_signalProducer; }
            set
            {
                if (m_signalProducer != value)
                {
                    m_signalProducer = value;

                    if (m_filteredProducer != null)
                    {
                        CAudCoreCalls.SetProducer(m_filteredProducer, m_signalProducer);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the chain in a fixed order: existing filters are removed, then the gain filter
        /// is added, then the compressor if one is set. Nothing happens while there is no filtered
        /// producer.
        /// </summary>
        internal unsafe virtual void ActivateAudio()
        {
            if (m_filteredProducer != null)
            {
                CAudCoreCalls.RemoveAllFilters(m_filteredProducer);
                CAudCoreCalls.AddFilter(m_filteredProducer, (CPixAudioFilter*)m_gainFilter, false);
                if (m_compressorFilter != null)
                {
                    CAudCoreCalls.AddFilter(m_filteredProducer, (CPixAudioFilter*)m_compressorFilter, false);
                }
            }
        }

        /// <summary>
        /// These native objects are null until assigned elsewhere in the class.
        /// </summary>
        internal unsafe CPixFilteredProducer* m_filteredProducer = (CPixFilteredProducer*)null;
        internal unsafe CPixGainFilter* m_gainFilter = (CPixGainFilter*)null;
        internal unsafe CPixCompressorFilter* m_compressorFilter = (CPixCompressorFilter*)null;

        protected unsafe CPixAudioProducer* m_signalProducer = (CPixAudioProducer*)null;

        #endregion
    }
}
