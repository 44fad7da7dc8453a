/*
 * Raises RMS stream points per ear side; IFftControl exposes these as its RmsStreamMeasurement
 * array.
 */
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.RemHit
{
    public delegate void RmsStreamDataDelegate(Earside earside, StreamRmsPoint[] points);

    public interface IRmsStreamMeasurement
    {
        event RmsStreamDataDelegate NewRmsDataAvailable;
    }
}
