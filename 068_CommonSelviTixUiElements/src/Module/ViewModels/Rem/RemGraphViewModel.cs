using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Rem;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;

namespace Common.SelviTixUiElements.Module.ViewModels.Rem
{
    /// <summary>
    /// The REM graph with the speech area: through the speech banana transform on an SPL graph,
    /// or the plain speech area on an HL graph.
    /// </summary>
    public class RemGraphViewModel : BaseRemGraphViewModel, IRemSpeechBananaViewModel
    {
        private SpeechBananaTransform m_speechBananaTransform;
        private bool m_showHLSpeechBanana;

        public RemGraphViewModel(Earside earside, IRemDataViewModel dataViewModel, IEarsideController earsideController,
                                 IRemDataEdit dataEdit, RemSettings remSettings, AudSettings audSettings = null, bool isPrinting = false)
            : base(earside, dataViewModel, earsideController, dataEdit, remSettings, audSettings, isPrinting)
        {
        }

        public SpeechBananaTransform SpeechBananaTransform
        {
            get => m_speechBananaTransform;
            set => SetProperty(value, ref m_speechBananaTransform);
        }

        public bool ShowHLSpeechBanana
        {
            get => m_showHLSpeechBanana;
            set => SetProperty(value, ref m_showHLSpeechBanana);
        }
    }
}
