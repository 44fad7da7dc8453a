using System.Collections.Generic;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Icons;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.SettingsUi;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// Setup tab of the fitting settings that the target calculators read: the prescription
    /// choices, the client, the output and the NAL and DSL settings.
    /// </summary>
    public class FittingSetupViewModel : GenericSetupTabViewModel
    {
        public FittingSetupViewModel(FittingSettings fittingSettings, IModuleController moduleController)
            : base(null, null, new SettingsIcon(), new List<ISettings>
            {
                fittingSettings, fittingSettings.FittingClientSettings, fittingSettings.FittingOutputSettings,
                fittingSettings.FittingNalSettings, fittingSettings.FittingDslSettings
            })
        {
            ModuleController = moduleController;
        }

        public IModuleController ModuleController { get; }
    }
}
