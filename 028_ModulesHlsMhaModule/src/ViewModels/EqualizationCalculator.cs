using System;
using System.Linq;

using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Modules.HlsMhaModule.ViewModels
{
    /// <summary>
    /// What the points of an equalization calculator stand for.
    /// </summary>
    public enum EqMode
    {
        /// <summary>Hearing levels [dB HL] of a simulated hearing loss: the ear is attenuated by them.</summary>
        Hls,

        /// <summary>Gains [dB] of a simulated hearing aid: the ear is amplified by them, divided by the divisor.</summary>
        Mha
    }

    /// <summary>
    /// The output equalization of one ear of a playback control, made from a curve of points.
    /// While not simulating, the ear is left flat.
    /// </summary>
    public class EqualizationCalculator
    {
        private readonly EqMode m_mode;
        private readonly IPlaybackControl m_playbackControl;
        private readonly Earside m_earside;
        private GainPoint[] m_points;
        private double m_divisor = 1.0;
        private bool m_isSimulating;

        public EqualizationCalculator(EqMode mode, IPlaybackControl playbackControl, Earside earside)
        {
            m_mode = mode;
            m_playbackControl = playbackControl;
            m_earside = earside;
        }

        /// <summary>
        /// What the gains of a hearing aid simulation are divided by.
        /// </summary>
        public double Divisor
        {
            get => m_divisor;
            set
            {
                m_divisor = value;
                SetEqualizer();
            }
        }

        public bool IsSimulating
        {
            get => m_isSimulating;
            set
            {
                m_isSimulating = value;
                SetEqualizer();
            }
        }

        /// <summary>
        /// Takes new points (null or none for a flat ear) and applies them.
        /// </summary>
        public void Calculate(GainPoint[] points)
        {
            m_points = points;
            SetEqualizer();
        }

        /// <summary>
        /// Hands the equalization of the current points to the playback control; none while not
        /// simulating.
        /// </summary>
        public void SetEqualizer()
        {
            m_playbackControl.SetOutputEqualization(m_isSimulating ? Equalization : null, m_earside);
        }

        /// <summary>
        /// The gains of the points in order of frequency: a hearing level above 0 dB HL attenuates
        /// by that level, a hearing aid gain amplifies by the gain divided by the divisor. Null
        /// without points.
        /// </summary>
        public IEqualization Equalization
        {
            get
            {
                if (m_points == null || m_points.Length == 0)
                {
                    return null;
                }

                return new Equalization(m_points.OrderBy(p => p.Frequency)
                                                .Select(p => new EqPoint
                                                {
                                                    Frequency = p.Frequency,
                                                    Gain = m_mode == EqMode.Hls ? -Math.Max(p.Gain, 0.0) : p.Gain / m_divisor
                                                })
                                                .ToArray());
            }
        }
    }
}
