/*
 * Length and delay settings shared by sample stream controls and measurements.
 */
namespace Common.Interfaces.Core.RemHit
{
    public interface ISampleStreamProperties
    {
        double SampleLength { get; set; }
        double SampleDelay { get; set; }
    }
}
