/*
 * The core's test signal source. It binds to hardware, picks output and signal type, and sets a
 * level in dBSPL within a read-only minimum and maximum. It plays tones at a frequency, sub
 * signals chosen by index, or playlists per signal type through CD and wave players, and raises
 * FileHasEndedEvent. Activate, Deactivate and Reset drive its lifecycle. Input gain, per-side
 * output gain, an equalizer and a speaker calibration shape the output, and updates can be
 * suspended.
 */
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Playlists;
using Seldavex.MvvmTools.Collections.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Common.Interfaces.Core.RemHit
{
    public interface ITestSignal : INotifyPropertyChanged, ISuspendUpdate
    {
        IHardware Hardware { get; set; }
        OutputType OutputType { get; set; }
        SignalType SignalType { get; set; }
        /// <summary>
        /// dBSPL
        /// </summary>
        double Level { get; set; }      // dBSPL
        double MaxLevel { get; }        // dBSPL
        double MinLevel { get; }        // dBSPL
        int Frequency { get; set; }             // Hz
        IObservableCollection<string> SubSignals { get; }
        int SubSignalIndex { get; set; }    // SequentialLevelReduction
        IPlaylist Playlist { get; set; }
        IMediaPlayer CdPlayer { get; }
        IMediaPlayer WavePlayer { get; }
        IDictionary<SignalType, IPlaylist> Playlists { get; }

        event Action FileHasEndedEvent;

        bool IsPlaying { get; set; }

        void Reset();
        bool CanCalibrate { get; }
        bool IsCalibrating { get; set; }
        void Activate();
        void Deactivate();
        bool IsActive { get; }
        /// <summary>
        /// Gets and sets the input gain applied at the core
        /// </summary>
        double InputGain { get; set; }
        void SetOutputGain(double negativeGain, Earside earside = Earside.Both);
        double Latency { get; }

        void SetEqualizer(IEqualization eq);
        bool SetSpeakerCalibration(ISpeakerCalibration calibration);

        /// <summary>
        /// Beep defaults to two beeps, period 125 and gain -12.0.
        /// </summary>
        void Beep(int frequency, int number = 2, int period = 125, double gain = -12.0);

        /// <summary>
        /// The inline speaker calibrator attached to this signal, with its own start, stop and
        /// calibrate calls.
        /// </summary>
        IInlineSpeakerCalibrator InlineSpeakerCalibrator { get; }
    }
}
