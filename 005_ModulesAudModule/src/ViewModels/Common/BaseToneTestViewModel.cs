    /*
     * Drives a pure-tone audiometry test: it keeps the current test frequency, steps it through
     * the calibrated frequencies of the selected transducer and writes it to both the signal and
     * the masking channel. Frequency changes flow in a loop: stepping or the Frequency setter
     * writes the channels through UpdateFrequency, and the signal channel's PropertyChanged
     * handler, subscribed in Activate and removed in Deactivate, copies the audiometer's first
     * channel back into Frequency and notifies the view. Level or signal-type changes recheck
     * whether frequencies above 8000 are calibrated. An optional jump strategy steps the frequency
     * after a detection and then lowers the level once.
     */
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    using Seldavex.MvvmTools.Commands;

    using Common.Config.TestSettings.Aud.ToneAudiometry;
    using Common.Interfaces.Core.Aud;
    using Common.Interfaces.Core.Common;
    using Common.Interfaces.Enums;
    using Common.Interfaces.ModuleInterface;


namespace Modules.AudModule.ViewModels.Common
{
    /// <summary>
    /// Base class for tonal audiometry test with configurable signal channel.
    /// </summary>
    public abstract class BaseToneTestViewModel : BaseAudiometryTestViewModel
    {
        /// <summary>Support high frequencies.</summary>
        protected bool m_supportsHighFrequency;

        /// <summary>Changed with strategy</summary>
        protected bool m_frequencyChangedWithJumpStrategy;
        
        /// <summary>flag to support frequency jump by a strategy</summary>
        protected bool m_jumpStrategyDirectionIsDown;

        /// <summary>main-channel</summary>
        protected int m_frequency = 1000;

        /// <summary>Frequency-range.</summary>
        protected FrequencyRange m_frequencyRange = FrequencyRange.Normal;

        /// <summary>The threshold type the test measures.</summary>
        protected ThresholdType m_thresholdType = ThresholdType.Threshold;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseToneTestViewModel" /> class.
        /// </summary>
        /// <param name="testId">the test-id</param>
        /// <param name="moduleController">the module-controller</param>
        /// <param name="audViewModel">the AUD-view-model</param>
        public BaseToneTestViewModel(TestId testId, IModuleController moduleController, BaseAudViewModel audViewModel) : base(testId, moduleController, audViewModel)
        {
            // The bound commands use stepping without a fallback frequency, so they wrap around at
            // either end of the list.
            FrequencyUpCommand = new ManualCommand(FrequencyUp);
            FrequencyDownCommand = new ManualCommand(FrequencyDown);
        }

        /// <summary>
        /// Gets a pure-tone-specific view-model for the AUD-module.
        /// </summary>
        public AudViewModel AudViewModel => m_audViewModel as AudViewModel;

        /// <summary>
        /// Gets the start frequency used in mapping the neighbours.
        /// </summary>
        protected virtual int StartFrequency
        {
            get
            {
                // Lower stepping bound: stepping down below it wraps to the top, and stepping up
                // lands on the first calibrated frequency at or above it.
                return 125;
            }
        }

        /// <summary>
        /// Gets the stop frequency used in mapping the neighbours.
        /// </summary>
        protected virtual int StopFrequency
        {
            get
            {
                // Upper stepping bound: calibrated frequencies above it are skipped when stepping
                // unless a subclass raises it.
                return 8000;
            }
        }

        /// <summary>
        /// Gets the <see cref="FrequencyJumpStrategy"/>.
        /// </summary>
        protected virtual FrequencyJumpStrategy FrequencyJumpStrategy
        {
            get
            {
                // With None, ExecuteFrequencyJumpStrategy changes nothing unless a subclass picks
                // a strategy.
                return FrequencyJumpStrategy.None;
            }
        }

        /// <summary>
        /// executes the frequency jump strategy after detection
        /// </summary>
        protected void ExecuteFrequencyJumpStrategy()
        {
            using (new SuspendUpdate(m_audiometer))
            {
                switch (FrequencyJumpStrategy)
                {
                    case FrequencyJumpStrategy.BottomUp:
                        // The flag makes the next Frequency notification lower the level by
                        // IntensityDecreaseOnFrequencyChange.
                        m_frequencyChangedWithJumpStrategy = true;
                        FrequencyUp();
                        break;

                    case FrequencyJumpStrategy.Butterfly:
                        m_frequencyChangedWithJumpStrategy = true;

                        // Butterfly steps in one direction until a step falls off the list or past
                        // a bound; it then lands on 1000 and turns. Example with 125, 250, 500,
                        // 1000, 2000, 4000 and 8000 calibrated, going up from 1000: 2000, 4000,
                        // 8000, then 1000 turning down, then 500, 250, 125, then 1000 turning up
                        // again.
                        if (m_jumpStrategyDirectionIsDown)
                        {
                            if (FrequencyDown(1000))
                            {
                                m_jumpStrategyDirectionIsDown = false;
                            }
                        }
                        else if (FrequencyUp(1000))
                        {
                            m_jumpStrategyDirectionIsDown = true;
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// project neighbour-frequency
        /// </summary>
        protected void FrequencyDown()
        {
            // Steps down without a fallback, so at the lower end it wraps to the top of the list.
            this.FrequencyDown(null);
        }

        /// <summary>
        /// Moves to the next lower calibrated frequency and returns true when it left the range,
        /// below the first entry or below StartFrequency; it then uses alt, or without alt the
        /// highest entry, capped to the highest entry not above StopFrequency. A frequency missing
        /// from the list gives IndexOf -1 and wraps too. Example with 125 to 12500 calibrated and
        /// current 125: index -1, candidate 12500, capped to 8000, result true.
        /// </summary>
        private bool FrequencyDown(int? alt)
        {
            bool returnValue = false;

            // Read once so every lookup in this step uses the same list.
            var frequencies = this.Frequencies;

            // get next value in list or jump to higher frequency if we were already on the lowest frequency
            var index = frequencies.IndexOf(this.SignalChannel.Frequency) - 1;
            int frequency;
            if (index < 0)
            {
                returnValue = true;
                frequency = alt ?? frequencies.Last();
            }
            else
            {
                frequency = frequencies[index];
            }

            // we are at the limit
            if (frequency < StartFrequency)
            {
                returnValue = true;
                frequency = alt ?? frequencies.Last();
            }

            if (frequency > StopFrequency)
            {
                frequency = frequencies.Last(n => n <= StopFrequency);
            }

            // Only the channels are written here; m_frequency follows through the Frequency change
            // notification.
            this.UpdateFrequency(frequency);
            return returnValue;
        }

        /// <summary>
        /// project neighbour-frequency
        /// </summary>
        private void FrequencyUp()
        {
            this.FrequencyUp(null);
        }

        /// <summary>
        /// Mirror of FrequencyDown: steps to the next higher calibrated frequency and returns true
        /// when it passes the list end or StopFrequency, then uses alt or the lowest entry. A
        /// result below StartFrequency is raised to the first entry at or above it. A frequency
        /// missing from the list gives index 0, so it moves to the first entry.
        /// </summary>
        private bool FrequencyUp(int? alt)
        {
            bool returnValue = false;

            var frequencies = this.Frequencies;

            // get next value in list or jump to next first frequency if we were already on the highest frequency
            var index = frequencies.IndexOf(this.SignalChannel.Frequency) + 1;
            int frequency;
            if (index >= frequencies.Count)
            {
                returnValue = true;
                frequency = alt ?? frequencies.First();
            }
            else
            {
                frequency = frequencies[index];
            }

            // we are at the limit
            if (frequency > StopFrequency)
            {
                returnValue = true;
                frequency = alt ?? frequencies.First();
            }

            if (frequency < StartFrequency)
            {
                frequency = frequencies.First(n => n >= StartFrequency);
            }

            this.UpdateFrequency(frequency);
            return returnValue;
        }

        /// <inheritdoc />
        public override void Activate(bool loadDefault = true)
        {
            // A repeated Activate while active is ignored, which also keeps the handler below from
            // being subscribed twice.
            if (IsActive) return;

            m_audViewModel.EarsideController.MakeSingleEarside();

            if (m_audiometer == null)
            {
                // The audiometer interface is fetched once and reused in later activations.
                m_audiometer = m_audViewModel.Hardware.Device.GetInterface<IAudiometer>();
            }

            using (new SuspendUpdate(m_audiometer))
            {
                // Without loadDefault the previous signal type, level and pulse type stay as they
                // are.
                if (loadDefault)
                {
                    SignalType = AudiometryGeneralSettings.DefaultSignalType;
                    Level = AudiometryGeneralSettings.DefaultLevel;
                    PulseType = AudiometryGeneralSettings.DefaultPulseType;
                }

                // Subscribed before the frequencies are written, so a change notification caused
                // by those writes is already handled.
                this.SignalChannel.PropertyChanged += this.OnToneChannelPropertyChanged;
                // Both channels start on the stored frequency, 1000 on first use.
                this.SignalChannel.Frequency = m_frequency;
                this.MaskingChannel.Frequency = m_frequency;
            }

            // The base activation runs only after the channels are set up.
            base.Activate(loadDefault);
        }

        /// <inheritdoc />
        public override void Deactivate(bool resetTest)
        {
            base.Deactivate(resetTest);

            // The handler is removed only when an audiometer was obtained, as Activate does before
            // subscribing.
            if (m_audiometer != null)
            {
                this.SignalChannel.PropertyChanged -= this.OnToneChannelPropertyChanged;
            }
        }

        /// <summary>
        /// Gets the frequencies of this transducer.
        /// </summary>
        protected IList<int> Frequencies
        {
            get
            {
                // Null while no output, transducer or calibration is available; the list depends
                // on the earside and the signal type.
                return OutputsViewModel?.SelectedOutputViewModel?.Transducer?.Calibration?.GetCalibratedFrequencies(Earside, m_signalType);
            }
        }

        /// <summary>
        /// Updates the frequency.
        /// </summary>
        protected virtual void UpdateFrequency(int frequency)
        {
            using (new SuspendUpdate(m_audiometer))
            {
                // When configured, masking is switched off on every frequency change made through
                // here.
                if (AudiometryGeneralSettings.StopMaskingOnFrequencyChange)
                {
                    MaskingChannel.IsSignalPresented = false;
                }

                // Both channels always get the same frequency.
                SignalChannel.Frequency = frequency; // "main"-channel
                MaskingChannel.Frequency = frequency;
            }
        }

        /// <inheritdoc />
        public override int Frequency
        {
            get
            {
                return m_frequency;
            }

            set
            {
                // Equal values return early, which is the case when the change handler copies back
                // a frequency that is already stored.
                if (value == m_frequency)
                {
                    return;
                }
                var frequencies = Frequencies;
                // Frequencies not calibrated for the current transducer, and any value while no
                // calibration is available, are ignored without notice.
                if (frequencies != null && frequencies.Contains(value))
                {
                    m_frequency = value;
                    UpdateFrequency(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the current frequency-range.
        /// </summary>
        public virtual FrequencyRange FrequencyRange
        {
            get
            {
                return m_frequencyRange;
            }
            set
            {
                SetProperty(value, ref m_frequencyRange, nameof(FrequencyRange));
            }
        }

        /// <summary>
        /// Gets or sets whether the current transducer supports high frequencies.
        /// </summary>
        public bool SupportsHighFrequency
        {
            get
            {
                return m_supportsHighFrequency;
            }
            set
            {
                if (value == m_supportsHighFrequency) return;

                m_supportsHighFrequency = value;

                // Losing high-frequency support forces the range back to Normal, so no high range
                // stays selected.
                if (!m_supportsHighFrequency && m_frequencyRange != FrequencyRange.Normal)
                {
                    FrequencyRange = FrequencyRange.Normal;
                }

                this.OnPropertyChanged(nameof(this.SupportsHighFrequency));
            }
        }

        /// <summary>
        /// Gets the microphone the microphone signal is taken from.
        /// </summary>
        public int MicrophoneIndex => m_audSettings.GeneralSpeechSettings.MicrophoneIndex;

        /// <summary>
        /// Gets the input side the signal channel reads (the chosen signal side).
        /// </summary>
        protected Earside EffectiveSignalChannelSide => m_signalChannelSide;

        /// <summary>
        /// Gives the audiometer the pulse on and off times of the settings.
        /// </summary>
        protected void SetPulseTiming()
        {
            // Copies both pulse times from the settings; m_audiometer has to be set first, as
            // Activate does.
            m_audiometer.PulseOnTime = AudiometryGeneralSettings.PulseOnTime;
            m_audiometer.PulseOffTime = AudiometryGeneralSettings.PulseOffTime;
        }

        /// <summary>
        /// Is being called after the frequency changed.
        /// </summary>
        protected virtual void OnFrequencyChanged()
        {
        }


        /// <summary>
        /// Level and signal-type changes recheck high-frequency support; a frequency change copies
        /// the audiometer's first channel into Frequency, applies the one-time level drop after a
        /// strategy jump, refreshes the delete-point command and raises the change notifications.
        /// </summary>
        private void OnToneChannelPropertyChanged(object sender, PropertyChangedEventArgs agrs)
        {
            switch (agrs.PropertyName)
            {
                case nameof(ISignalChannel.Level):
                case nameof(ISignalChannel.SignalType):
                    this.UpdateSupportsHighFrequency();
                    break;
                case nameof(ISignalChannel.Frequency):
                    Frequency = m_audiometer.Channels[0].Frequency;

                    if (this.m_frequencyChangedWithJumpStrategy)
                    {
                        this.m_frequencyChangedWithJumpStrategy = false;
                        // Example: with a decrease of 10, a level of 40 becomes 30, once per
                        // strategy jump.
                        this.SignalChannel.Level -= this.AudiometryGeneralSettings.IntensityDecreaseOnFrequencyChange;
                    }

                    this.DeletePointCommand.Update();
                    this.OnPropertyChanged(nameof(this.Frequency));
                    this.OnFrequencyChanged();
                    break;
            }
        }

        protected void UpdateSupportsHighFrequency()
        {
            // Reads the output actually set on the audiometer's first channel, not the selection
            // in OutputsViewModel.
            var frequencies = m_audiometer.Channels[0].OutputChannel?.Transducer.Calibration?.GetCalibratedFrequencies(this.Earside, m_signalType);
            // True only when a calibrated frequency above 8000 exists: a list ending at 12500
            // gives true, one ending at 8000 gives false, and no calibration gives false.
            this.SupportsHighFrequency = frequencies != null && frequencies.Any(n => n > 8000);
        }

        /// <inheritdoc />
        protected override void OnEarsideChanged()
        {
            base.OnEarsideChanged();
            this.UpdateSupportsHighFrequency();
        }

        /// <inheritdoc />
        protected override void OnOutputTypeChanged(OutputType type)
        {
            // Playback is stopped before the transducer switch.
            Stop();

            var frequencies = OutputsViewModel?.SelectedOutputViewModel?.Transducer?.Calibration?.GetCalibratedFrequencies(Earside, m_signalType);
            // The current frequency stays when the new transducer is calibrated for it; otherwise
            // the next higher calibrated one is taken, or the highest when FirstOrDefault returns
            // 0 because none is higher.
            if (frequencies != null && !frequencies.Contains(m_frequency))
            {
                var next = frequencies.FirstOrDefault(f => f > m_frequency);
                if (next == default(int))
                {
                    next = frequencies.LastOrDefault();
                }
                Frequency = next;
            }

            // Only the signal channel is rerouted here, to the current earside; the masking
            // channel is not touched.
            SignalChannel.OutputChannel = m_outputsViewModel.CreateOutputChannel(m_audViewModel.Earside);

            base.OnOutputTypeChanged(type);
        }

        /// <summary>
        /// Routes the masking channel to the output of the selected masking earside.
        /// </summary>
        protected virtual void UpdateMaskingEarside()
        {
            // Same and Opposite are resolved against the test earside, Both uses both outputs, and
            // any other value throws.
            switch (this.m_maskingEarside)
            {
                case Earside.Both:
                    this.MaskingChannel.OutputChannel = this.MaskingOutputsViewModel.CreateOutputChannel(Earside.Both);
                    break;
                case Earside.Opposite:
                    this.MaskingChannel.OutputChannel = this.MaskingOutputsViewModel.CreateOutputChannel(this.Earside.Opposite());
                    break;
                case Earside.Same:
                    this.MaskingChannel.OutputChannel = this.MaskingOutputsViewModel.CreateOutputChannel(this.Earside);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <inheritdoc />
        public override bool CommandExecuter(Commands command)
        {
            // Only the two frequency commands are handled here; every other command goes to the
            // base class and its result is returned.
            switch (command)
            {
                case Commands.FrequencyUp:
                    this.FrequencyUpCommand.Execute(null);
                    return true;
                    case Commands.FrequencyDown:
                    this.FrequencyDownCommand.Execute(null);
                    return true;
                default:
                    return base.CommandExecuter(command);
            }
        }

        /// <inheritdoc />
        public override ManualCommand FrequencyUpCommand { get; }

        /// <inheritdoc />
        public override ManualCommand FrequencyDownCommand { get; }
    }
}
