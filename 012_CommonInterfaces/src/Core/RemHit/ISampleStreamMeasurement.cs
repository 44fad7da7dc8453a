/*
 * Raises sample stream points per ear side through the core's SampleStreamDataDelegate.
 */
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.RemHit
{
    public interface ISampleStreamMeasurement
    {
        event SampleStreamDataDelegate NewSampleDataAvailable;
    }
}
