using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.RemHit
{
    /// <summary>
    /// Delivers one ear side's points per call. Both sides arrive as two separate calls.
    /// </summary>
    public delegate void NewMeasurementDataDelegate(Earside earside, ProbePoint[] points);

    /// <summary>
    /// Base contract of any measurement that publishes points.
    /// </summary>
    public interface IMeasurement
    {
        /// <summary>
        /// NewDataAvailable will always be called with right channel data first then left channel data
        /// </summary>
        event NewMeasurementDataDelegate NewDataAvailable;
    }
}
