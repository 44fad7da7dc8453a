/*
 * Common pre-calibration state: activation, calibrated and calibrating flags, a per-side check
 * taking a nullable side, a recalibrate switch, and two clearing calls.
 */
using Common.Interfaces.Enums;
using System.ComponentModel;

namespace Common.Interfaces.Core.RemHit
{
    public interface IPrecalibrationControl : INotifyPropertyChanged
    {
        bool IsActive { get; set; }
        bool IsCalibrated { get; }
        bool IsEarsideCalibrated(Earside? earside);
        void ClearCalibration();
        bool IsCalibrating { get; }
        bool Recalibrate { get; set; }
        void ClearAll();
    }
}
