/*
 * Holds one equalization setting: the equalization points, the biquad sections, the input and
 * output gains and the compressor settings. Every property setter goes through SetProperty of the
 * PropertyChangeHelper base, and Clone builds a copy that owns its own arrays.
 */
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Interfaces.Core.Common
{
    /// <summary>
    /// A set of equalization points with the gains before and after them.
    /// </summary>
    public class Equalization : PropertyChangeHelper, IEqualization
    {
        private EqPoint[] m_equalizationPoints;
        private BiquadPoint[] m_biquadPoints;
        private double m_inputGain;
        private double m_outputGain;
        private CompressorData m_compressorData;

        public Equalization(EqPoint[] equalizationPoints)
        {
            // The field is set directly rather than through the property, so building an
            // equalization skips SetProperty; a null array is kept as null.
            m_equalizationPoints = equalizationPoints;
        }

        public EqPoint[] EqualizationPoints
        {
            get => m_equalizationPoints;
            set => SetProperty(value, ref m_equalizationPoints);
        }

        public BiquadPoint[] BiquadPoints
        {
            get => m_biquadPoints;
            set => SetProperty(value, ref m_biquadPoints);
        }

        public double InputGain
        {
            get => m_inputGain;
            set => SetProperty(value, ref m_inputGain);
        }

        public double OutputGain
        {
            get => m_outputGain;
            set => SetProperty(value, ref m_outputGain);
        }

        public CompressorData CompressorData
        {
            get => m_compressorData;
            set => SetProperty(value, ref m_compressorData);
        }

        /// <summary>
        /// A copy with its own arrays of points; the points themselves are shared.
        /// </summary>
        public object Clone()
        {
            // The ?. keeps a null array null in the copy. CompressorData is copied as a reference,
            // so both equalizations hold the same CompressorData object.
            return new Equalization((EqPoint[])m_equalizationPoints?.Clone())
            {
                BiquadPoints = (BiquadPoint[])m_biquadPoints?.Clone(),
                InputGain = m_inputGain,
                OutputGain = m_outputGain,
                CompressorData = m_compressorData
            };
        }
    }
}
