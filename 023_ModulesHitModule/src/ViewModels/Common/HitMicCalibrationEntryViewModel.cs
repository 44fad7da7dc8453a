using Common.Interfaces.Hardware;
using Common.Localization.Properties;
using Modules.RemModule.ViewModels.RemCommon;

namespace Modules.HitModule.ViewModels.Common
{
    /// <summary>
    /// Entry by hand of the HIT box microphones' corrections (reference and coupler values and
    /// serials), saved to the device's HIT calibration. The box has no probe monitor, so both
    /// sides can be entered.
    /// </summary>
    public class HitMicCalibrationEntryViewModel : RemMicManualEnterDialogViewModel
    {
        public HitMicCalibrationEntryViewModel(IHitCalibration calibration)
            : base(null, (IRemHitCalibration)calibration)
        {
            m_title = Resources.HitMicrophoneCalibration;
        }
    }
}
