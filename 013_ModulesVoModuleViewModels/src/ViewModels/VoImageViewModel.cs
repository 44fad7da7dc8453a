using Common.Data.Vo;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.VoModule.ViewModels
{
    /// <summary>
    /// One stored ear image and how far its DrumBeat.ai request has come.
    /// </summary>
    public class VoImageViewModel : PropertyChangeHelper
    {
        private AIDataStatus m_aiDataStatus;

        public VoImageViewModel(VoDataImage dataImage)
        {
            DataImage = dataImage;
        }

        public VoDataImage DataImage { get; }

        public Earside Earside => DataImage.Earside;

        public AIDataStatus AIDataStatus
        {
            get => m_aiDataStatus;
            set => SetProperty(value, ref m_aiDataStatus);
        }
    }
}
