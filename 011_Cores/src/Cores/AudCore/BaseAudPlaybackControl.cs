/*
 * Holds an audiometer's playback settings and copies each change to its two signal channels. Every
 * setter compares against its cached field and does nothing when the value is unchanged. Otherwise
 * it stores the new value and applies it between base.SuspendUpdate() and base.ResumeUpdate(true).
 * Output type is handed to the derived class through the abstract SetOutputType. Signal type,
 * frequency, level, enabled sides and input gain are written to channels 0 and 1. Activate runs
 * the base activation and then re-applies the enabled sides and the input routing inside one such
 * bracket.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Cores.CoreEx;

namespace Cores.AudCore
{
    public abstract partial class BaseAudPlaybackControl : BaseAudiometer, IPlaybackControl
    {
        private OutputType m_outputType;

        private SignalType m_signalType;

        private int m_frequency;

        private double m_level;

        private double m_maxLevel;

        private bool m_isPlaying;

        /// <summary>
        /// Ear sides whose channels present a signal; mapped to per-channel flags by the
        /// EnableOutput setter and again by Activate.
        /// </summary>
        private Earside m_enabledOutput;

        public virtual OutputType OutputType
        {
            get
            {
                return this.m_outputType;
            }
            set
            {
                if (this.m_outputType != value)
                {
                    // The cache is updated before SetOutputType runs, so the getter already
                    // reports the new type while the derived class applies it.
                    this.m_outputType = value;
                    base.SuspendUpdate();
                    this.SetOutputType(value);
                    base.ResumeUpdate(true);
                }
            }
        }

        protected abstract void SetOutputType(OutputType outputType);

        public virtual SignalType SignalType
        {
            get
            {
                return this.m_signalType;
            }
            set
            {
                if (this.m_signalType != value)
                {
                    this.m_signalType = value;
                    base.SuspendUpdate();
                    // Both channels, 0 and 1, receive the same signal type; there is no per-ear
                    // signal type here.
                    for (int i = 0; i < 2; i++)
                    {
                        base.Channels[i].SignalType = value;
                    }
                    base.ResumeUpdate(true);
                }
            }
        }

        public virtual int Frequency
        {
            get
            {
                return this.m_frequency;
            }
            set
            {
                if (this.m_frequency != value)
                {
                    this.m_frequency = value;
                    base.SuspendUpdate();
                    for (int i = 0; i < 2; i++)
                    {
                        base.Channels[i].Frequency = value;
                    }
                    base.ResumeUpdate(true);
                }
            }
        }

        public virtual double Level
        {
            get
            {
                return this.m_level;
            }
            set
            {
                if (this.m_level != value)
                {
                    this.m_level = value;
                    base.SuspendUpdate();
                    for (int i = 0; i < 2; i++)
                    {
                        base.Channels[i].Level = this.m_level;
                    }
                    base.ResumeUpdate(true);
                }
            }
        }

        public virtual double MaxLevel
        {
            get
            {
                return this.m_maxLevel;
            }
        }

        public virtual Earside EnableOutput
        {
            get
            {
                return this.m_enabledOutput;
            }
            set
            {
                if (this.m_enabledOutput != value)
                {
                    this.m_enabledOutput = value;
                    base.SuspendUpdate();
                    for (int i = 0; i < 2; i++)
                    {
                        // Includes(i) turns the side into a per-channel flag. For a side that
                        // includes only index 0, channel 0 presents the signal and channel 1 is
                        // silenced.
                        base.Channels[i].IsSignalPresented = this.m_enabledOutput.Includes(i);
                    }
                    base.ResumeUpdate(true);
                }
            }
        }

        public virtual void SetInputGain(double gain, int channel)
        {
            base.SuspendUpdate();
            // A channel of 0 or 1 targets that channel alone; any other value, such as -1 or 2,
            // sets the same gain on both channels.
            if (channel >= 0 && channel < 2)
            {
                base.Channels[channel].InputGain = gain;
            }
            else
            {
                for (int i = 0; i < 2; i++)
                {
                    base.Channels[i].InputGain = gain;
                }
            }
            base.ResumeUpdate(true);
        }

        public virtual double GetInputGain(int channel)
        {
            // Out-of-range channels fall back to channel 0 rather than throwing, so
            // GetInputGain(5) returns channel 0's gain, unlike SetInputGain, which would write
            // both.
            if (channel < 0 || channel > 1)
            {
                channel = 0;
            }
            double inputGain = base.Channels[channel].InputGain;
            GC.KeepAlive(this);
            return inputGain;
        }

        public override void Activate()
        {
            base.SuspendUpdate();
            // Base activation runs inside the suspension, so the single ResumeUpdate covers both
            // it and the channel re-wiring below.
            base.Activate();
            for (int i = 0; i < 2; i++)
            {
                base.Channels[i].IsSignalPresented = this.m_enabledOutput.Includes(i);
                // Each channel takes its input from the source of the same index.
                base.Channels[i].InputChannel = i;
            }
            base.ResumeUpdate(true);
        }

        public virtual bool IsPlaying
        {
            get
            {
                return this.m_isPlaying;
            }
        }

        public virtual void SetOutputEqualization(IEqualization equalization, Earside earside)
        {
            base.SuspendUpdate();
            // A dual side writes the same equalization to both channels; a single side picks its
            // channel through Index().
            if (earside.IsDualSide())
            {
                base.Channels[0].SetEqualization(equalization, 0, true);
                base.Channels[1].SetEqualization(equalization, 0, true);
            }
            else
            {
                base.Channels[earside.Index()].SetEqualization(equalization, 0, true);
            }
            base.ResumeUpdate(true);
        }

        public virtual void SetCompressor(double? threshold, double? ratio, double? gain, double? attackTime, double? releaseTime)
        {
            CompressorData compressorData = null;
            // A null threshold leaves compressorData null, and that null is what gets assigned to
            // the channels' Compression. Missing attack, release and ratio values default to 10.0,
            // 100.0 and 0.025.
            if (threshold != null)
            {
                compressorData = new CompressorData();
                compressorData.AttackTime = ((attackTime != null) ? attackTime.Value : 10.0);
                compressorData.ReleaseTime = ((releaseTime != null) ? releaseTime.Value : 100.0);
                compressorData.Ratio = ((ratio != null) ? ratio.Value : 0.025);
                compressorData.Threshold = threshold.Value;
            }
            Earside earside = Earside.Both;
            if (earside.IsDualSide())
            {
                // Both channels receive the same CompressorData instance, not two copies.
                base.Channels[0].Compression = compressorData;
                base.Channels[1].Compression = compressorData;
            }
            else
            {
                base.Channels[earside.Index()].Compression = compressorData;
            }
            GC.KeepAlive(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // The disposing flag is forwarded to the base unchanged.
            if (disposing)
            {
                base.Dispose(true);
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
