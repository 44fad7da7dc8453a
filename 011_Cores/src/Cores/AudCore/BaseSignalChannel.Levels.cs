using System;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;

namespace Cores.AudCore
{
    /// <summary>
    /// Rest of BaseSignalChannel: the highest level of the channel on one output and the release
    /// of its audio path.
    /// </summary>
    public partial class BaseSignalChannel
    {
        /// <summary>
        /// The highest channel level on the output: the device's limit for the output less the
        /// offset from channel level to output level, within the transducer's limit and the
        /// channel's SPL limit. A negative frequency takes the channel's, None its signal type and
        /// a null audio mode the audiometer's.
        /// </summary>
        protected virtual double GetMaxLevel(IOutputChannel outputChannel, int frequency, SignalType signalType, AudioMode? audioMode)
        {
            if (frequency < 0)
                frequency = m_frequency;
            if (signalType == SignalType.None)
                signalType = m_signalType;
            var mode = audioMode ?? m_audiometer.AudioMode;
            var transducer = outputChannel.Transducer;
            var offset = m_audiometer.CalculateTargetOffset(this, outputChannel.Earside, transducer, frequency, signalType, mode);
            var maxLevel = m_audiometer.GetAbsMaxLevel(outputChannel.OutputType, signalType, frequency) - offset;
            if (transducer != null)
                maxLevel = Math.Min(maxLevel, transducer.GetMaxLevel(signalType, frequency, mode));
            if (m_maxSplLimit != null)
                maxLevel = Math.Min(maxLevel, m_maxSplLimit.Value - offset);
            return maxLevel;
        }

        internal virtual void DeactivateAudio()
        {
        }
    }
}
