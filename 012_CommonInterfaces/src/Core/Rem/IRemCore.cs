/*
 * Extends the RemHit core contract with speaker calibration management, swappable output hardware,
 * MPO control and probe state monitoring.
 */
namespace Common.Interfaces.Core.Rem
{
    public interface IRemCore : global::Common.Interfaces.Core.RemHit.IRemHitCore
    {
        RemHit.ISpeakerCalibrationManager SpeakerCalibrationManager { get; }
        Hardware.IHardware OutputHardware { get; set; }
        IMpoControl MpoControl { get; }
        Hardware.IRemProbeStateMonitor ProbeStateMonitor { get; }
    }
}
