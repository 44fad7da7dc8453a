using System;
using System.Collections.Generic;
using System.Linq;
using Common.Config.TestSettings.Aud.Common;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using IRoutedHardwareDevice = Common.Interfaces.Hardware.IRoutedHardwareDevice;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Cores.Core.Aud
{
    /// <summary>
    /// Talk forward: the operator's talk microphone on the channels of the audiometer, so the
    /// patient hears the operator on the transducers in use. While active the audiometer is in Talk
    /// mode and every channel presents the microphone at the talk forward level and input gain;
    /// switching it off puts back the mode and what each channel had before.
    /// </summary>
    public class TalkForward : PropertyChangeHelper, ITalkForward
    {
        private IAudiometer m_audiometer;
        private bool m_isActive;
        private double m_inputGain;
        private double m_level;
        private double? m_defaultLevel;
        private bool m_saveDefaultLevel;
        private IStreamingDeviceInfo m_auxDevice;
        private double m_auxInputGain;
        private double m_inputVuMeterLevel;
        private AudiometerMode m_previousMode;
        private readonly List<Action> m_restoreChannels = new List<Action>();

        public TalkForward(MonitorSettings monitorSettings)
        {
            MonitorSettings = monitorSettings;
        }

        public TalkForward(IAudiometer audiometer, MonitorSettings monitorSettings)
            : this(monitorSettings)
        {
            m_audiometer = audiometer;
        }

        public MonitorSettings MonitorSettings { get; }

        /// <summary>
        /// The audiometer talked through; a talk forward on the previous one is ended first.
        /// </summary>
        public IAudiometer Audiometer
        {
            get => m_audiometer;
            set
            {
                if (m_audiometer == value)
                    return;
                IsActive = false;
                m_audiometer = value;
            }
        }

        /// <summary>
        /// Starts or ends the talk forward; without an audiometer it stays off.
        /// </summary>
        public bool IsActive
        {
            get => m_isActive;
            set
            {
                if (m_isActive == value || m_audiometer == null)
                    return;
                using (new SuspendUpdate(m_audiometer))
                {
                    if (value)
                        Start();
                    else
                        Stop();
                }
                m_isActive = value;
                OnPropertyChanged();
            }
        }

        private void Start()
        {
            m_previousMode = m_audiometer.Mode;
            m_restoreChannels.Clear();
            if (m_defaultLevel != null)
                m_level = m_defaultLevel.Value;
            m_audiometer.Mode = AudiometerMode.Talk;
            foreach (var channel in m_audiometer.Channels)
            {
                var signalType = channel.SignalType;
                var inputGain = channel.InputGain;
                var level = channel.Level;
                var isSignalPresented = channel.IsSignalPresented;
                m_restoreChannels.Add(() => Apply(channel, signalType, inputGain, level, isSignalPresented));
                Apply(channel, SignalType.Microphone, m_inputGain, m_level, true);
            }
            m_audiometer.VuMeter?.RegisterCallback(MicrophoneInput, OnVuLevelChanged);
        }

        private void Stop()
        {
            m_audiometer.VuMeter?.UnRegisterCallback(OnVuLevelChanged);
            m_audiometer.Mode = m_previousMode;
            foreach (var restore in m_restoreChannels)
                restore();
            m_restoreChannels.Clear();
        }

        /// <summary>
        /// A new signal type resets the channel's input gain, so the gain is set after it.
        /// </summary>
        private static void Apply(ISignalChannel channel, SignalType signalType, double inputGain, double level, bool isSignalPresented)
        {
            channel.SignalType = signalType;
            channel.InputGain = inputGain;
            channel.Level = level;
            channel.IsSignalPresented = isSignalPresented;
        }

        private InputType MicrophoneInput => SignalType.Microphone.ToInputType(MicrophoneIndex);

        /// <summary>
        /// The device's gain range of the talk microphone; null when the device has none.
        /// </summary>
        public Tuple<double, double> InputGainRange
        {
            get
            {
                var hardwareDevice = m_audiometer?.Hardware?.Device;
                var device = hardwareDevice as IRoutedHardwareDevice ?? hardwareDevice?.GetInterface<IRoutedHardwareDevice>();
                double min = 0.0, max = 0.0;
                if (device == null || !device.GetInputGainRange(MicrophoneInput, ref min, ref max))
                    return null;
                return Tuple.Create(min, max);
            }
        }

        public double InputGainMin => InputGainRange?.Item1 ?? 0.0;

        public double InputGainMax => InputGainRange?.Item2 ?? 0.0;

        public int MicrophoneNumber => m_audiometer?.MicrophoneNumber ?? 0;

        public int MicrophoneIndex
        {
            get => m_audiometer?.MicrophoneIndex ?? 0;
            set
            {
                if (m_audiometer == null || m_audiometer.MicrophoneIndex == value)
                    return;
                m_audiometer.VuMeter?.UnRegisterCallback(OnVuLevelChanged);
                m_audiometer.MicrophoneIndex = value;
                if (m_isActive)
                    m_audiometer.VuMeter?.RegisterCallback(MicrophoneInput, OnVuLevelChanged);
                OnPropertyChanged();
                OnPropertyChanged(nameof(InputGainRange));
            }
        }

        /// <summary>
        /// Input gain of the talk microphone, within its range when the device has one.
        /// </summary>
        public double InputGain
        {
            get => m_inputGain;
            set
            {
                var range = InputGainRange;
                if (range != null)
                    value = Math.Max(range.Item1, Math.Min(range.Item2, value));
                if (!SetProperty(value, ref m_inputGain))
                    return;
                if (m_isActive)
                {
                    foreach (var channel in m_audiometer.Channels)
                        channel.InputGain = value;
                }
            }
        }

        /// <summary>
        /// Levels the channels take the microphone at: from the highest minimum to the lowest
        /// maximum of the channels with an output; null when no channel has one.
        /// </summary>
        public Tuple<double, double> LevelRange
        {
            get
            {
                var channels = m_audiometer?.Channels.Where(c => c.HasOutput()).ToList();
                if (channels == null || channels.Count == 0)
                    return null;
                return Tuple.Create(channels.Max(c => c.MinLevel), channels.Min(c => c.GetMaxLevel(c.Frequency, SignalType.Microphone)));
            }
        }

        public double LevelMin => LevelRange?.Item1 ?? 0.0;

        public double LevelMax => LevelRange?.Item2 ?? 0.0;

        /// <summary>
        /// Level of the microphone on the channels, within the level range when there is one.
        /// </summary>
        public double Level
        {
            get => m_level;
            set
            {
                var range = LevelRange;
                if (range != null)
                    value = Math.Max(range.Item1, Math.Min(range.Item2, value));
                if (!SetProperty(value, ref m_level))
                    return;
                if (m_saveDefaultLevel)
                    m_defaultLevel = value;
                if (m_isActive)
                {
                    foreach (var channel in m_audiometer.Channels)
                        channel.Level = value;
                }
            }
        }

        /// <summary>
        /// While set, the level is kept as the level the next activation starts at.
        /// </summary>
        public bool SaveDefaultLevel
        {
            get => m_saveDefaultLevel;
            set
            {
                if (SetProperty(value, ref m_saveDefaultLevel) && value)
                    m_defaultLevel = m_level;
            }
        }

        public bool HaveInputVuMeter => m_audiometer?.VuMeter != null;

        public double InputVuMeterLevel => m_inputVuMeterLevel;

        private void OnVuLevelChanged(InputType inputType, double level)
        {
            m_inputVuMeterLevel = level;
            OnPropertyChanged(nameof(InputVuMeterLevel));
        }

        public IStreamingDeviceInfo AuxDevice
        {
            get => m_auxDevice;
            set => SetProperty(value, ref m_auxDevice);
        }

        /// <summary>
        /// The audiometer has no auxiliary input for talk forward, so there is no range.
        /// </summary>
        public Tuple<double, double> AuxInputGainRange => null;

        public double AuxInputGain
        {
            get => m_auxInputGain;
            set => SetProperty(value, ref m_auxInputGain);
        }
    }
}
