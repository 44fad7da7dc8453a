using System.Windows;
using Common.Interfaces.Core.RemHit;
using Modules.RemModule.Views.RemCommon;
using Seldavex.MvvmTools.Interfaces;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// Lists the points of a speaker calibration (equalizer and result per ear); for a hearing
    /// device (HIT) only the one channel it uses.
    /// </summary>
    public class SpeakerCalibrationListViewModel : BaseDialogViewModel
    {
        private ISpeakerCalibration m_speakerCalibration;

        public SpeakerCalibrationListViewModel(bool isHearingDevice)
        {
            IsHearingDevice = isHearingDevice;
            m_buttons.Add(new DialogButton(ButtonType.Close));
        }

        public bool IsHearingDevice { get; }

        public ISpeakerCalibration SpeakerCalibration
        {
            get => m_speakerCalibration;
            set => SetProperty(value, ref m_speakerCalibration);
        }

        protected override FrameworkElement GenerateView() => new SpeakerCalibrationListView(this);
    }
}
