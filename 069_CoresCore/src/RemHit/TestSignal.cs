using System;
using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Playlists;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Cores.Core.RemHit
{
    /// <summary>
    /// Test signal of the REM/HIT core: signal type, frequency and level of the output, set on the routed
    /// output of the hardware device when the signal is playing. The device's playback control makes
    /// the signal (its producer: tone or noise, or the wave player on the playlist's track) through
    /// the equalizer and the speaker calibration. Playlist signals list the playlist's tracks as
    /// sub-signals.
    /// </summary>
    public class TestSignal : PropertyChangeHelper, ITestSignal
    {
        private readonly IPlaylistManager m_playlistManager;
        private readonly ObservableCollection<string> m_subSignals = new ObservableCollection<string>();
        private IHardware m_hardware;
        private OutputType m_outputType;
        private SignalType m_signalType;
        private double m_level;
        private int m_frequency = 1000;
        private int m_subSignalIndex;
        private IPlaylist m_playlist;
        private bool m_isPlaying;
        private bool m_isCalibrating;
        private bool m_isActive;
        private int m_suspendCount;
        private readonly double[] m_outputGain = new double[2];
        /// <summary>The wave player of the track the signal plays, whose end is handed on.</summary>
        private IMediaPlayer m_trackPlayer;

        public TestSignal(IPlaylistManager playlistManager)
        {
            m_playlistManager = playlistManager;
        }

        private IRoutedHardwareDevice Device => m_hardware?.Device as IRoutedHardwareDevice;

        /// <summary>The device's signal maker; null when it has none.</summary>
        private IPlaybackControl Playback => m_hardware?.Device?.GetInterface<IPlaybackControl>();

        public IHardware Hardware { get => m_hardware; set { if (SetProperty(value, ref m_hardware)) Update(); } }
        public OutputType OutputType { get => m_outputType; set { if (SetProperty(value, ref m_outputType)) Update(); } }
        public SignalType SignalType { get => m_signalType; set { if (SetProperty(value, ref m_signalType)) Update(); } }
        public double Level { get => m_level; set { if (SetProperty(Math.Max(MinLevel, Math.Min(MaxLevel, value)), ref m_level)) Update(); } }
        public double MaxLevel => Device?.GetMaxLevel(m_outputType, m_signalType, m_frequency) ?? 120.0;
        public double MinLevel => 0.0;
        public int Frequency { get => m_frequency; set { if (SetProperty(value, ref m_frequency)) Update(); } }
        public IObservableCollection<string> SubSignals => m_subSignals;
        public int SubSignalIndex { get => m_subSignalIndex; set { if (SetProperty(value, ref m_subSignalIndex)) Update(); } }

        public IPlaylist Playlist
        {
            get => m_playlist;
            set
            {
                if (!SetProperty(value, ref m_playlist)) return;
                m_subSignals.Clear();
                foreach (var track in m_playlist?.AudioTracks ?? Enumerable.Empty<IAudioTrack>()) m_subSignals.Add(track.ToString());
                SubSignalIndex = 0;
            }
        }

        public IMediaPlayer CdPlayer => Playback?.CdPlayer;
        public IMediaPlayer WavePlayer => Playback?.WavePlayer;
        public IDictionary<SignalType, IPlaylist> Playlists { get; } = new Dictionary<SignalType, IPlaylist>();
        public event Action FileHasEndedEvent;
        public bool IsPlaying { get => m_isPlaying; set { if (SetProperty(value, ref m_isPlaying)) Update(); } }

        public void Reset()
        {
            IsPlaying = false;
            SubSignalIndex = 0;
        }

        public bool CanCalibrate => Device != null;
        public bool IsCalibrating { get => m_isCalibrating; set => SetProperty(value, ref m_isCalibrating); }

        public void Activate()
        {
            Playback?.Activate();
            m_isActive = true;
            OnPropertyChanged(nameof(IsActive));
            Update();
        }

        public void Deactivate()
        {
            IsPlaying = false;
            Playback?.Deactivate();
            m_isActive = false;
            OnPropertyChanged(nameof(IsActive));
        }

        public bool IsActive => m_isActive;
        public double InputGain { get; set; }

        public void SetOutputGain(double negativeGain, Earside earside = Earside.Both)
        {
            if (earside.Includes(Earside.Left)) m_outputGain[0] = negativeGain;
            if (earside.Includes(Earside.Right)) m_outputGain[1] = negativeGain;
            Update();
        }

        public double Latency => Device?.LevelLatency ?? 0.0;
        public IEqualization Equalization { get; private set; }
        public void SetEqualizer(IEqualization eq)
        {
            Equalization = eq;
            Update();
        }

        public ISpeakerCalibration SpeakerCalibration { get; private set; }

        public bool SetSpeakerCalibration(ISpeakerCalibration calibration)
        {
            SpeakerCalibration = calibration;
            Update();
            return true;
        }

        /// <summary>
        /// The equalization of one side's output: the equalizer points of the side's speaker
        /// calibration (none for the signal without correction), each raised by the equalizer's gain
        /// at its nearest point; else the equalizer alone.
        /// </summary>
        private IEqualization OutputEqualization(Earside earside)
        {
            var points = m_signalType == SignalType.NoCorrection ? null : SpeakerCalibration?.Get(earside)?.CalibrationPoints;
            if (points == null) return Equalization;
            var equalizer = Equalization?.EqualizationPoints ?? new EqPoint[0];
            return new Equalization(points.Select(p => new EqPoint(p)
            {
                Gain = p.Gain + (RemHitCore.Nearest(equalizer, e => e.Frequency, p.Frequency)?.Gain ?? 0.0)
            }).ToArray()) { InputGain = Equalization?.InputGain ?? 0.0, OutputGain = Equalization?.OutputGain ?? 0.0 };
        }

        /// <summary>
        /// The playlist the signal plays: the one given for its type, else the module's playlist
        /// whose id is the signal's name (the speech and ISTS signals), else for a file the chosen one.
        /// </summary>
        private IPlaylist SignalPlaylist =>
            Playlists.TryGetValue(m_signalType, out var playlist) ? playlist
            : m_playlistManager?.Playlists?.FirstOrDefault(p => p.Id == m_signalType.ToString()) ?? (m_signalType == SignalType.Wave ? m_playlist : null);

        /// <summary>
        /// Plays <paramref name="number"/> tone bursts of the frequency, each on and off for the period [ms],
        /// <paramref name="gain"/> dB from the level; then the signal is as before.
        /// </summary>
        public void Beep(int frequency, int number = 2, int period = 125, double gain = -12.0)
        {
            var playback = Playback;
            if (playback == null || !m_isActive) return;
            System.Threading.Tasks.Task.Run(async () =>
            {
                playback.SignalType = SignalType.Tone;
                playback.Frequency = frequency;
                playback.Level = m_level + gain;
                for (int i = 0; i < number; i++)
                {
                    playback.IsPlaying = true;
                    await System.Threading.Tasks.Task.Delay(period);
                    playback.IsPlaying = false;
                    await System.Threading.Tasks.Task.Delay(period);
                }
                Update();
            });
        }
        public IInlineSpeakerCalibrator InlineSpeakerCalibrator => null;

        public bool IsUpdateSuspended => m_suspendCount > 0;

        public void SuspendUpdate() => m_suspendCount++;

        public void ResumeUpdate(bool doUpdate = true)
        {
            if (m_suspendCount > 0) m_suspendCount--;
            if (doUpdate) Update();
        }

        /// <summary>
        /// Sets the signal and each side's equalization on the device's playback control and the output
        /// level on the routed device (muted while not playing). A playlist signal plays the track of
        /// the sub-signal.
        /// </summary>
        private void Update()
        {
            var device = Device;
            if (device == null || !m_isActive || m_suspendCount > 0) return;
            double level = m_level + Math.Max(m_outputGain[0], m_outputGain[1]);
            var playback = Playback;
            if (playback != null)
            {
                var tracks = SignalPlaylist?.AudioTracks;
                var track = tracks?.ElementAtOrDefault(m_subSignalIndex);
                playback.SuspendUpdate();
                playback.OutputType = m_outputType;
                playback.SignalType = track != null ? SignalType.Wave : m_signalType;
                playback.Frequency = m_frequency;
                playback.Level = level;
                playback.SetOutputEqualization(OutputEqualization(Earside.Left), Earside.Left);
                playback.SetOutputEqualization(OutputEqualization(Earside.Right), Earside.Right);
                playback.IsPlaying = m_isPlaying;
                playback.ResumeUpdate(true);
                var player = playback.WavePlayer;
                if (track != null && player != null)
                {
                    if (m_trackPlayer != player)
                    {
                        if (m_trackPlayer != null) m_trackPlayer.PropertyChanged -= OnTrackPlayerPropertyChanged;
                        m_trackPlayer = player;
                        player.PropertyChanged += OnTrackPlayerPropertyChanged;
                    }
                    var files = tracks.Select(t => t.FileName).ToList();
                    if (player.Tracks == null || !player.Tracks.SequenceEqual(files)) player.Tracks = files;
                    player.Index = m_subSignalIndex;
                    if (m_isPlaying && !player.IsPlaying) player.Play();
                    else if (!m_isPlaying && player.IsPlaying) player.Stop();
                }
            }
            else if (m_isPlaying)
            {
                device.SetLevel(m_outputType, level);
            }
            device.MuteOutputs(new List<OutputType> { m_outputType }, !m_isPlaying, false);
            device.Apply();
        }

        /// <summary>The track stopped while the signal is on: the file has ended, and it plays again.</summary>
        private void OnTrackPlayerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(m_trackPlayer.IsPlaying) || !m_isPlaying || m_trackPlayer.IsPlaying) return;
            FileHasEndedEvent?.Invoke();
            Update();
        }
    }
}
