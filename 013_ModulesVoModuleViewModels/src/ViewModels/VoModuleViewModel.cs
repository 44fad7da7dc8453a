using Common.Config.TestSettings.Vo;
using Modules.BaseModule.ViewModels;
using Modules.VoModule.ViewModels.AI;

namespace Modules.VoModule.ViewModels
{
    /// <summary>
    /// Video otoscopy module: its settings, the DrumBeat.ai sender and the otoscopy test.
    /// </summary>
    public class VoModuleViewModel : BaseModuleViewModel
    {
        public VoModuleViewModel(VoModule module) : base(module)
        {
            Settings = m_moduleController.SettingsManager.GetSetting<VoSettings>();
            DrumBeatControl = new DrumBeatControl(this);
            Tests.Add(new VoTestViewModel(m_moduleController, this));
        }

        public VoSettings Settings { get; }

        public DrumBeatControl DrumBeatControl { get; }
    }
}
