/*
 * Differs from the base probe response calibration view model only in its view. The constructor
 * passes the REM core and the calibration straight to the base, and GenerateView returns a
 * TubeCalibrationView bound to this instance.
 */
using System.Windows;

using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Hardware;
using Common.Interfaces.Setup;
using Common.SelviTixUiElements.Module.ViewModels.Rem;
using Common.SettingsUi;
using Common.SuiteTools;
using Modules.RemModule.Views.RemCommon;


namespace Modules.RemModule.ViewModels.RemCommon 
{
    public class ProbeResponseCalibrationViewModel : BaseProbeResponseCalibrationViewModel
    {
        public ProbeResponseCalibrationViewModel(IRemHitCore remCore, IRemHitCalibration calibration) : base(remCore, calibration)
        {
          
        }

        protected override FrameworkElement GenerateView()
        {
            return new TubeCalibrationView(this);
        }
    }
}
