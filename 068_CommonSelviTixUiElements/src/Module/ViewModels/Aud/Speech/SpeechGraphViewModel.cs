using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.SelviTixUiElements.Module.ViewModels.Aud.Speech
{
    /// <summary>
    /// The speech graph of a speech test: the audio mode its level axis shows.
    /// </summary>
    public class SpeechGraphViewModel : PropertyChangeHelper
    {
        private AudioMode m_audioMode = AudioMode.HL;

        public AudioMode AudioMode
        {
            get => m_audioMode;
            set => SetProperty(value, ref m_audioMode);
        }
    }
}
