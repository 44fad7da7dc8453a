using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.RemHit
{
    /// <summary>
    /// Averages successive probe spectra with the settings below.
    /// </summary>
    public interface IAverageMeasurement : IMeasurement
    {
        /// <summary>
        /// Sampling interval in seconds
        /// </summary>
        double SamplingInterval { get; set; }

        /// <summary>
        /// Averaging Time Factor, 0.5 for exponential, 1.0 for linear
        /// </summary>
        double? AveragingTimeFactor { get; set; }

        /// <summary>
        /// Averaging Time in seconds
        /// </summary>
        double AverageTime { get; set; }

        
        /// <summary>
        /// Clears the averaging state
        /// </summary>
        void Reset();

        /// <summary>
        /// Gets the number of averaged samples, can be useful for stats on measurement.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Process input and output results
        /// </summary>
        /// <param name="points">The input points to process</param>
        /// <returns>Returns the result starting from the log point.</returns>
        ProbePoint[] Process(ProbePoint[] points);

        /// <summary>
        /// Gets the stored points
        /// </summary>
        ProbePoint[] Points { get; }

        /// <summary>
        /// Raises NewDataAvailable for one side. This lets callers push out the averaged points on
        /// demand.
        /// </summary>
        void InvokeNewDataAvailable(Earside earside);
    }
}
