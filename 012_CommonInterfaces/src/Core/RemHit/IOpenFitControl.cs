using Common.Interfaces.Enums;
using System.ComponentModel;

namespace Common.Interfaces.Core.RemHit
{
	/// <summary>
	/// Open-fit precalibration, with gain compensation applied to probe points.
	/// </summary>
	public interface IOpenFitControl : IPrecalibrationControl, INotifyPropertyChanged
    {
        #region Properties
        /// <summary>
        /// Write-only, so the control receives these dependencies rather than exposing them.
        /// </summary>
        ILevelRegulator LevelRegulator { set; }
        ITestSignal TestSignal { set; }
        #endregion
        #region Methods

        /// <summary>
        /// Perform a calibration with the current settings
        /// </summary>
        void Calibrate(Earside earside, Common.ProbePoint[] points);

        /// <summary>
        /// Process probe points using the internal gain compensation data
        /// </summary>
        void Process(Earside earside, Common.ProbePoint[] points);

        /// <summary>
        /// Force a set of the calculated signallevel. The knee points will then call it with the active signallevel.
        /// </summary>
        /// <returns>If the signal level is not calculated it returns false</returns>
        bool SetSignalLevel(); 
		#endregion
	}
}
