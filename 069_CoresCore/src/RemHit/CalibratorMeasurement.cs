namespace Cores.Core.RemHit
{
    /// <summary>
    /// Calibrator input of one side of a REM/HIT core; Mode selects what it measures.
    /// </summary>
    public class CalibratorMeasurement
    {
        public enum CalibratorMode
        {
            Off,
            Measure,
            GenericProbe
        }

        public CalibratorMode Mode { get; set; }
    }
}
