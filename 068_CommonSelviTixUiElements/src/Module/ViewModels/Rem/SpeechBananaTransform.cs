using Common.Data.Aud.Audiometry;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.SelviTixUiElements.Module.ViewModels.Rem
{
    /// <summary>
    /// Carries the client's audiometry to the graphs that draw the speech area over it. The
    /// graphs draw again when the data set is set or <see cref="Update"/> is called.
    /// </summary>
    public class SpeechBananaTransform : PropertyChangeHelper
    {
        private AudiometryDataSet m_audiometryDataSet;
        private int m_version;
        private double m_offset;

        /// <summary>Shift [dB] of the speech area, e.g. down for curves per band rather than per third octave.</summary>
        public double Offset
        {
            get => m_offset;
            set => SetProperty(value, ref m_offset);
        }

        public AudiometryDataSet AudiometryDataSet
        {
            get => m_audiometryDataSet;
            set => SetProperty(value, ref m_audiometryDataSet);
        }

        /// <summary>Counts the updates; the views redraw when it changes.</summary>
        public int Version
        {
            get => m_version;
            private set => SetProperty(value, ref m_version);
        }

        /// <summary>Tells the graphs that the audiometry changed in place.</summary>
        public void Update() => Version++;
    }
}
