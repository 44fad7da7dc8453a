/*
 * An FFT measurement with its own FFT settings that can be started, stopped and enabled, and
 * raises IMeasurement data.
 */
namespace Common.Interfaces.Core.RemHit
{
    public interface IFftMeasurement : IFftProperties, IMeasurement, System.IDisposable
    {
        void Start();
        void Stop();
        bool IsRunning { get; }

        bool IsEnabled { get; set; }
    }
}
