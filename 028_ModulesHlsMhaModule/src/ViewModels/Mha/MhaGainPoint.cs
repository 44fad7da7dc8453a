using System.Windows;

using Seldavex.MvvmTools.Helpers.Implementations;

using Common.Interfaces.Core.Common;


namespace Modules.HlsMhaModule.ViewModels.Mha
{
    /// <summary>
    /// Editable gain point: a frequency plus a gain in the same units as GainPoint.Gain. Changes
    /// raise PropertyChanged, which the curve view and the calculator listen to.
    /// </summary>
    public class MhaGainPoint : PropertyChangeHelper
    {
        private int m_frequency;
        private double m_gain;

        public MhaGainPoint(int frequency, double gain)
        {
            m_frequency = frequency;
            m_gain      = gain;
        }

        public MhaGainPoint(GainPoint point)
        {
            m_frequency = point.Frequency;
            m_gain      = point.Gain;
        }

        public int Frequency
        {
            get => m_frequency;
            set => SetProperty(value, ref m_frequency);
        }

        public double Gain
        {
            get => m_gain;
            set => SetProperty(value, ref m_gain);
        }

        /// <summary>
        /// A new value is built on each read, with X as frequency and Y as gain, for plotting.
        /// </summary>
        public Point Point => new Point(m_frequency, m_gain);
    }
}
