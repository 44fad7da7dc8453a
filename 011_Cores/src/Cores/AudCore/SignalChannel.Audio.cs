using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Cores.AudCore
{
    /// <summary>
    /// Rest of SignalChannel: its filtered producer (signal and gain) on the audiometer's audio
    /// graph, and the speech equalization of its transducer.
    /// </summary>
    internal partial class SignalChannel
    {
        /// <summary>
        /// Distance (dB) of the channel's target level below the level of its output.
        /// </summary>
        internal double m_levelOffset;

        internal override unsafe void ActivateAudio()
        {
            if (m_filteredProducer == null && m_baseAudiometer.HasAudioGraph)
            {
                var context = m_baseAudiometer.GetContext();
                m_filteredProducer = CPixFilteredProducer.Create(context);
                m_gainFilter = CPixGainFilter.Create(context);
                CAudCoreCalls.SetProducer(m_filteredProducer, m_signalProducer);
            }
            base.ActivateAudio();
        }

        internal override unsafe void DeactivateAudio()
        {
            Producer = null;
            CAudCoreCalls.Delete(m_filteredProducer);
            m_filteredProducer = null;
            CAudCoreCalls.Delete(m_gainFilter);
            m_gainFilter = null;
            m_levelOffset = 0;
            base.DeactivateAudio();
        }

        /// <summary>
        /// Loads the speech equalization of the transducer for the channel's equalizer type (the
        /// audiometer's when the channel has none) on broadband signals; a custom one stays as
        /// SetEqualization gave it.
        /// </summary>
        protected override void UpdateTransducerEqualization()
        {
            var eqType = m_equalizerType ?? m_baseAudiometer.SpeechEqType;
            if (eqType == SpeechEqType.Custom)
                return;
            var transducer = OutputChannel?.Transducer;
            var equalization = eqType != SpeechEqType.None && m_signalType.IsBroadband() ? transducer?.GetSpeechEqualization(eqType) : null;
            LoadEqualization(equalization, 0, false);
        }

        internal void UpdateEqualization() => UpdateTransducerEqualization();

        /// <summary>
        /// Keeps the equalization and its native copy; false when it is the one already loaded and
        /// force is not set. The equalizer switches to it at once (crossFadeTime is not used).
        /// </summary>
        protected unsafe bool LoadEqualization(IEqualization equalization, int crossFadeTime, bool force)
        {
            if (!force && Equals(m_equalization, equalization))
                return false;
            FreeEqData();
            m_equalization = equalization;
            m_eqCompressorData = equalization?.CompressorData;
            var points = equalization?.EqualizationPoints;
            if (points != null && points.Length > 0)
            {
                var frequencies = new double[points.Length];
                var gains = new double[points.Length];
                for (var i = 0; i < points.Length; i++)
                {
                    frequencies[i] = points[i].Frequency;
                    gains[i] = points[i].Gain;
                }
                fixed (double* f = frequencies, g = gains)
                    m_eqData = CPixEqualizer.CEqData.Create(points.Length, f, g, equalization.InputGain, equalization.OutputGain);
            }
            return true;
        }
    }
}
