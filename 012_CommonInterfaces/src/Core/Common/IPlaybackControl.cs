using System;
using System.Collections.Generic;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Common
{
    public interface IPlaybackControl : ISuspendUpdate, IDisposable
    {
        /// <summary>
        /// Gets the available outputs of the playback control
        /// </summary>
        IList<OutputType> Outputs { get; }

        /// <summary>
        /// Gets or sets the output in which to enable the output, i.e. left, right, both or none. Using 
        /// this method instead of activate/deactivate reduces suspiciousness as the sound is already
        /// activated on the output and there's no audible pop.
        /// </summary>
        Earside EnableOutput { get; set; }

        /// <summary>
        /// Gets or sets the output type in which we want to play stimuli in.
        /// </summary>
        OutputType OutputType { get; set; }

        /// <summary>
        /// Gets or sets the signal type (tone, BBN etc.)
        /// </summary>
        SignalType SignalType { get; set; }

        /// <summary>
        /// Gets or sets the frequency or center frequency of the stimuli.
        /// </summary>
        int Frequency { get; set; }

        /// <summary>
        /// Gets or sets the level of the stimuli.
        /// </summary>
        double Level { get; set; }

        /// <summary>
        /// Reports what is the max level possible for the given transducer type currently 
        /// mounted in the audiometer provided all the settings above.
        /// </summary>
        double MaxLevel { get; }

        /// <summary>
        /// Get or set if the port control is triggering a stimuli (i.e. ToneGenerator).
        /// </summary>
        bool IsPlaying { get; set; }

        /// <summary>
        /// WavePlayer and CdPlayer are the media sources that can be routed to the playback
        /// outputs.
        /// </summary>
        IMediaPlayer WavePlayer { get; }
        IMediaPlayer CdPlayer { get; }

        /// <summary>
        /// Activate must come before playing; for quick on and off switching use EnableOutput
        /// instead, which avoids an audible pop.
        /// </summary>
        void Activate();
        void Deactivate();
        /// <summary>
        /// IsActive reports whether Activate has been called and Deactivate has not.
        /// </summary>
        bool IsActive { get; }

        /// <summary>
        /// The channel defaults to 2 for both the setter and the getter, so pass the same channel
        /// to both.
        /// </summary>
        void SetInputGain(double gain, int channel = 2);
        double GetInputGain(int channel = 2);

        /// <summary>
        /// The equalization applies to Both ears unless one earside is given.
        /// </summary>
        void SetOutputEqualization(IEqualization equalization, Earside esrside = Earside.Both);
        /// <summary>
        /// A null argument leaves that compressor parameter unspecified; threshold is the only
        /// required one.
        /// </summary>
        void SetCompressor(double? threshold, double? ratio = null, double? gain = null, double? attackTime = null, double? releaseTime = null);

        /// <summary>
        /// Gets the latency of the playback control. This method can be conservative, i.e. predict/return
        /// an uncertainty based latency. The actual delay will mostly be the same time on every play out.
        /// </summary>
        double PlaybackLatency { get; }

    }
}
