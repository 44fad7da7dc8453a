/*
 * A frequency and level pair with change notification; the setters clamp frequency to 125..8000
 * and level to -20..120 before storing.
 */
using System.Windows;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Config.TestSettings.Aud.ToneAudiometry
{
    public class TonePoint : PropertyChangeHelper
    {
        /// <summary>
        /// The fields stay at 0 here because the clamping setters never run, so Frequency reads 0
        /// although its setter never stores less than 125.
        /// </summary>
        public TonePoint()
        {

        }

        /// <summary>
        /// X becomes the frequency and Y the level, each clamped by its setter.
        /// </summary>
        public TonePoint(Point point)
        {
            Frequency = point.X;
            Level = point.Y;
        }

        public TonePoint(double frequency, double level)
        {
            Frequency = frequency;
            Level = level;
        }

        private double m_frequency;
        public double Frequency
        {
            get => m_frequency;
            set
            {
                if (value == m_frequency)
                    return;

                // For example, 100 becomes 125 and 9000 becomes 8000.
                if (value < 125)
                {
                    value = 125;
                }
                if (value > 8000)
                {
                    value = 8000;
                }

                m_frequency = value;
                OnPropertyChanged();
            }
        }

        private double m_level;
        public double Level
        {
            get => m_level;
            set
            {
                if (value == m_level)
                    return;

                // For example, -30 becomes -20 and 130 becomes 120.
                if (value < -20)
                {
                    value = -20;
                }

                if (value > 120)
                {
                    value = 120;
                }

                m_level = value;
                OnPropertyChanged();
            }
        }
    }
}
