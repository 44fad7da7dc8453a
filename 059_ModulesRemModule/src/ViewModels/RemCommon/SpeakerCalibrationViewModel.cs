using System.Linq;
using System.Windows;
using Common.Interfaces.Core.RemHit;
using Modules.RemModule.Views.RemCommon;
using Seldavex.MvvmTools.Interfaces;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// The REM speaker calibration dialog: the accepted calibration goes into the core's speaker
    /// calibrations (replacing one of the same id) and they are saved.
    /// </summary>
    public class SpeakerCalibrationViewModel : BaseSpeakerCalibrationViewModel
    {
        private readonly ISpeakerCalibrationManager m_manager;

        public SpeakerCalibrationViewModel(ISpeakerCalibrationManager manager, BaseRemViewModel remViewModel) : base(remViewModel.RemHitCore)
        {
            m_manager = manager;
            Buttons.Add(new DialogButton(ButtonType.View, ViewCommand) { HorizontalAlignment = HorizontalAlignment.Left });
        }

        protected override void Save()
        {
            var calibration = CurrentSpeakerCalibration;
            if (m_manager == null || calibration == null) return;
            var old = m_manager.SpeakerCalibrations.FirstOrDefault(c => c.Guid == calibration.Guid);
            if (old != null) m_manager.SpeakerCalibrations.Remove(old);
            m_manager.SpeakerCalibrations.Add(calibration);
            m_manager.Save();
        }

        protected override FrameworkElement GenerateView() => new SpeakerCalibrationView(this);
    }
}
