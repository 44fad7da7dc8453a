using Common.Config.TestSettings.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.SettingsUi;

namespace Modules.AudModule.ACT.ViewModels
{
    /// <summary>
    /// The ACT setup: the audiometry settings the test uses (default level, output, audio mode,
    /// silent keys).
    /// </summary>
    public class ActSetupViewModel : BaseSetupViewModel
    {
        public ActSetupViewModel(ISettingsManager settingsManager)
            : base(settingsManager.GetSetting<AudSettings>().AudiometryGeneralSettings, TestId.Act)
        {
        }
    }
}
