/*
 * FFT settings shared by IFftControl and IFftMeasurement: frequency range, octave divider,
 * empty-bin filling, transform rate, input channel, read-only latency and a WPF Dispatcher.
 */
namespace Common.Interfaces.Core.RemHit
{
    public interface IFftProperties
    {
        int MinFrequency { get; set; }
        int MaxFrequency { get; set; }
        int OctaveDivider { get; set; }
        bool FillEmptyBins { get; set; }
        int TransformsPerSecond { get; set; }

        double Latency { get; }

        int Channel { get; set; }
        
        System.Windows.Threading.Dispatcher Dispatcher { get; set; }
    }
}
