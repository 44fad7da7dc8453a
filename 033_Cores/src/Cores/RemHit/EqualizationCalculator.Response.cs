/*
 * Loads an equalization into a native equalizer filter and reads the filter's response back at the
 * equalization's point frequencies. SetEqualization creates the filter on first use and swaps in
 * the new data before freeing the old. Response is empty until both the points and the filter
 * exist, and release frees the filter and its data.
 */
namespace Cores.RemHit
{
    /// <summary>
    /// Rest of EqualizationCalculator: the equalization is loaded into an equalizer filter of the
    /// engine, whose response is read at the frequencies of the equalization points.
    /// </summary>
    public partial class EqualizationCalculator
    {
        /// <summary>
        /// Reading returns the stored equalization; assigning rebuilds the filter's native data
        /// through SetEqualization.
        /// </summary>
        Common.Interfaces.Core.Common.IEqualization Common.Interfaces.Core.Common.IEqualizationCalculator.Equalization
        {
            get
            {
                return m_equalization;
            }
            set
            {
                SetEqualization(value);
            }
        }

        public unsafe Common.Interfaces.Core.Common.GainPoint[] Response
        {
            get
            {
                var points = m_equalization?.EqualizationPoints;
                // With no points, or no filter because SetEqualization has not run yet, an empty
                // array comes back.
                if (points == null || m_equalizerFilter == null)
                    return new Common.Interfaces.Core.Common.GainPoint[0];

                var response = new Common.Interfaces.Core.Common.GainPoint[points.Length];
                for (int i = 0; i < points.Length; i++)
                {
                    // The frequency is truncated (1000.7 gives 1000), and that integer is both the
                    // frequency asked of the filter and the frequency of the returned point.
                    int frequency = (int)points[i].Frequency;
                    response[i] = new Common.Interfaces.Core.Common.GainPoint(frequency, m_equalizerFilter->GetResponse(0, frequency));
                }

                // Keeps this object from being collected while the native filter pointer taken
                // from its field is still in use.
                System.GC.KeepAlive(this);
                return response;
            }
        }

        private unsafe void SetEqualization(Common.Interfaces.Core.Common.IEqualization equalization)
        {
            m_equalization = equalization;

            // The filter is created once and reused by every later call.
            if (m_equalizerFilter == null)
                m_equalizerFilter = CPixEqualizer.Create(CPixAudio.getContext());

            // The old data is set aside so the filter is handed the new data before the old is
            // destroyed, and never points at freed data.
            CPixEqualizer.CEqData* oldData = m_eqData;
            m_eqData = null;

            var points = equalization?.EqualizationPoints;
            // A null equalization or one without points leaves m_eqData null, and null is what the
            // filter is given.
            if (points != null)
            {
                var frequencies = new double[points.Length];
                var gains = new double[points.Length];
                for (int i = 0; i < points.Length; i++)
                {
                    frequencies[i] = points[i].Frequency;
                    gains[i] = points[i].Gain;
                }

                // The arrays are pinned so the collector cannot move them while Create reads
                // through the pointers.
                fixed (double* f = frequencies, g = gains)
                    m_eqData = CPixEqualizer.CEqData.Create(points.Length, f, g, equalization.InputGain, equalization.OutputGain);
            }

            m_equalizerFilter->SetEqData(0, m_eqData);
            CAudCoreCalls.DestroyEqData(oldData);
            System.GC.KeepAlive(this);
        }

        private unsafe void release()
        {
            // The field is nulled after deleting, so a second call does not delete the filter
            // again.
            if (m_equalizerFilter != null)
            {
                CAudCoreCalls.Delete(m_equalizerFilter);
                m_equalizerFilter = null;
            }

            CAudCoreCalls.DestroyEqData(m_eqData);
            m_eqData = null;
        }
    }
}
