/*
 * Builds the Hit module's general setup dialog on top of GeneralModuleSetup by putting three
 * Hit-specific tabs ahead of any tabs the base constructor created, then selecting the first one.
 */
using Common.Config.TestSettings.Common;
using Common.Icons;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SettingsUi;
using Modules.BaseModule.ViewModels.Setup;
using Modules.RemModule.ViewModels.RemCommon;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Modules.HitModule.ViewModels.Common
{
    public class HitGeneralSetupViewModel : GeneralModuleSetup
    {
        public HitGeneralSetupViewModel(ShownTestSettings shownTestSettings, HitModuleViewModel hitModuleViewModel)
            : base(shownTestSettings, hitModuleViewModel, MakeHelpTopic("Hit"))
        {
            // Each insert goes to index 0, so the last one inserted ends up first: the final order
            // is hearing aid, general, signals, then any tabs from the base.
            m_setupTabs.Insert(0, new GenericSetupTabViewModel(SettingsResources.Signal_Group, "Signals", new SignalIcon(), hitModuleViewModel.HitSettings.HitSignalSettings));
            // The General tab edits two settings objects together, the general Hit settings and
            // the measurement settings.
            m_setupTabs.Insert(0, new GenericSetupTabViewModel(SettingsResources.General_Group, nameof(SettingsResources.General), new GlobalSettingsIcon(), new List<ISettings>() { hitModuleViewModel.GeneralHitSettings, hitModuleViewModel.MeasurementSettings }));
            m_setupTabs.Insert(0, new GenericSetupTabViewModel(SettingsResources.HearingAid_Group, nameof(SettingsResources.HearingAid), new HearingAid2(), new HearingAidSetupViewModel("HIT")));
            // This picks the hearing aid tab, the last one inserted at the front.
            SelectedSetupTab = m_setupTabs.FirstOrDefault();
        }
    }
}
