/*
 * Factory contract that builds an IFftControl for given hardware and ear side.
 */
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;

namespace Common.Interfaces.Core.RemHit
{
    public interface IMeasurementProvider
    {
        IFftControl CreateFftMeasurement(IHardware hardware, Earside earside);
    }
}
