/*
 * Builds the setup tabs for a Hit test dialog, choosing the set of tabs by testId. Fitting gets a
 * fitting tab followed by general, view and signal tabs. MPO gets the fitting tab and its own
 * signal tab, and Calibration adds none. Every other id gets the hearing aid tab and a test tab
 * that edits the settings argument, which is used only in that branch.
 */
using System.Linq;
using Common.Interfaces.Setup;
using Common.Config.TestSettings.Rem;
using Modules.RemModule.ViewModels.RemCommon;
using Common.SettingsUi;
using Common.Icons;
using Common.Localization.Properties;
using Common.Interfaces.Enums;

namespace Modules.HitModule.ViewModels.Common
{
    public class HitTestSetupViewModel : BaseSetupViewModel
    {
        /// <summary>
        /// The default TestId.Hit has no case of its own and lands in the default branch.
        /// </summary>
        public HitTestSetupViewModel(HitModuleViewModel hitModuleViewModel, ISettings settings, TestId testId = TestId.Hit)
            : base(testId)
        {
            switch (testId)
            {
                case TestId.HitFitting:
                    // Fitting and MPO both start with the same fitting tab built from the module's
                    // fitting settings and controller.
                    m_setupTabs.Add(new FittingSetupViewModel(hitModuleViewModel.FittingSettings, hitModuleViewModel.ModuleController));
                    m_setupTabs.Add(new GenericSetupTabViewModel(SettingsResources.General_Group, nameof(SettingsResources.General), new GlobalSettingsIcon(), hitModuleViewModel.HitSettings.FittingMeasurementSettings));
                    m_setupTabs.Add(new GenericSetupTabViewModel(SettingsResources.View_Group, nameof(SettingsResources.View), new Eye(), hitModuleViewModel.HitSettings.HitFittingSettings));
                    m_setupTabs.Add(new GenericSetupTabViewModel(SettingsResources.Signal_Group, "Signals", new SignalIcon(), hitModuleViewModel.HitSettings.HitFittingSettings.HitSignalSettings));
                    break;

                case TestId.HitMPO:
                    m_setupTabs.Add(new FittingSetupViewModel(hitModuleViewModel.FittingSettings, hitModuleViewModel.ModuleController));
                    // MPO signals come from MpoSignalSettings nested under the fitting settings,
                    // not from the fitting signal settings.
                    m_setupTabs.Add(new GenericSetupTabViewModel(SettingsResources.Signal_Group, "Signals", new SignalIcon(), hitModuleViewModel.HitSettings.HitFittingSettings.MpoSignalSettings));

                    break;
                // Calibration adds no tabs of its own.
                case TestId.Calibration:
                    break;

                default:
                    m_setupTabs.Add(new GenericSetupTabViewModel(SettingsResources.HearingAid_Group, nameof(SettingsResources.HearingAid), new HearingAid2(), new HearingAidSetupViewModel("HIT")));
                    m_setupTabs.Add(new GenericSetupTabViewModel(SettingsResources.Test_Group, "HitTest", new SettingsIcon(), settings));
                    break;
            }

            // If neither this constructor nor the base added a tab, for example for Calibration,
            // this leaves null selected.
            SelectedSetupTab = m_setupTabs.FirstOrDefault();
        }
    }
}
