using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;

namespace Cores.Core.Aud
{
    /// <summary>
    /// Snapshot of an audiometer's mode and channel settings, taken before another use of the
    /// audiometer (talk forward) and put back afterwards. IsMaskingPresented is held by the test,
    /// so its owner copies it in.
    /// </summary>
    public class AudiometerState
    {
        private readonly AudiometerMode m_mode;
        private readonly List<ChannelState> m_channels;

        public AudiometerState(IAudiometer audiometer)
        {
            m_mode = audiometer.Mode;
            m_channels = audiometer.Channels.Select(channel => new ChannelState(channel)).ToList();
        }

        public bool IsMaskingPresented { get; set; }

        /// <summary>
        /// Puts the snapshot back; the input gains only when restoreInputGains is set (a microphone
        /// signal, whose gain the talk forward shares).
        /// </summary>
        public void Restore(IAudiometer audiometer, bool restoreInputGains)
        {
            audiometer.Mode = m_mode;
            for (int i = 0; i < m_channels.Count && i < audiometer.Channels.Count; i++)
            {
                m_channels[i].Restore(audiometer.Channels[i], restoreInputGains);
            }
        }

        private class ChannelState
        {
            private readonly SignalType m_signalType;
            private readonly IOutputChannel m_outputChannel;
            private readonly double m_level;
            private readonly int m_frequency;
            private readonly double m_inputGain;
            private readonly bool m_isSignalPresented;

            public ChannelState(ISignalChannel channel)
            {
                m_signalType = channel.SignalType;
                m_outputChannel = channel.OutputChannel;
                m_level = channel.Level;
                m_frequency = channel.Frequency;
                m_inputGain = channel.InputGain;
                m_isSignalPresented = channel.IsSignalPresented;
            }

            public void Restore(ISignalChannel channel, bool restoreInputGain)
            {
                channel.SignalType = m_signalType;
                channel.OutputChannel = m_outputChannel;
                channel.Frequency = m_frequency;
                channel.Level = m_level;
                if (restoreInputGain)
                {
                    channel.InputGain = m_inputGain;
                }
                channel.IsSignalPresented = m_isSignalPresented;
            }
        }
    }
}
