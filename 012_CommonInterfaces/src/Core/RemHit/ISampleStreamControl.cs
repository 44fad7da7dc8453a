/*
 * Sample stream settings plus the per-stream measurements that raise sample data.
 */
namespace Common.Interfaces.Core.RemHit
{
    public interface ISampleStreamControl : ISampleStreamProperties
    {
        ISampleStreamMeasurement[] SampleStreamMeasurement { get; }
    }
}
