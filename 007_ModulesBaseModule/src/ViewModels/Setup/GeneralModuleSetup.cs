/*
 * Builds the "General" setup page for a module. Every constructor ends in the one that takes a
 * ShownTestsViewModel, a settings list, the module view model and a help file. The overloads
 * taking ShownTestSettings first build a ShownTestsViewModel that lists only the module's tests
 * whose IsFeatureAllowed is true. The shown-tests tab is added when present, and the first tab in
 * the list becomes the selected one.
 */
using Common.Config.TestSettings.Common;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SettingsUi;
using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Enums;

namespace Modules.BaseModule.ViewModels.Setup {
    public class GeneralModuleSetup : BaseSetupViewModel     {

        /// <summary>
        /// The settings list and the shown-tests view model are passed to the target constructor in
        /// swapped order, and the help file comes from MakeHelpTopic.
        /// </summary>
        public GeneralModuleSetup(IList<ISettings> settings, ShownTestsViewModel shownTestSettingsViewModel,
                                  BaseModuleViewModel baseModuleViewModel, TestId testId)
            : this(shownTestSettingsViewModel, settings, baseModuleViewModel, MakeHelpTopic(testId)) { }

        public GeneralModuleSetup(ShownTestsViewModel shownTestSettingsViewModel, BaseModuleViewModel baseModuleViewModel, TestId testId)
            : this(shownTestSettingsViewModel, null, baseModuleViewModel, MakeHelpTopic(testId)) { }

        public GeneralModuleSetup(ShownTestsViewModel shownTestSettingsViewModel, IList<ISettings> settings,
                                  BaseModuleViewModel baseModuleViewModel, string helpFile = null)
                : base(Resources.General, settings, null, helpFile) {
            if(shownTestSettingsViewModel != null)
                m_setupTabs.Add(shownTestSettingsViewModel);

            IsShown = true;

            // Becomes null when the tab list is empty.
            SelectedSetupTab = m_setupTabs.FirstOrDefault();
        }
        /// <summary>
        /// When shownTestSettings is non-null, baseModuleViewModel must be non-null too, because
        /// its Tests are read to build the tab.
        /// </summary>
        public GeneralModuleSetup(ShownTestSettings shownTestSettings, BaseModuleViewModel baseModuleViewModel, string helpFile = null)
            : this(shownTestSettings != null
                       ? new ShownTestsViewModel(shownTestSettings, baseModuleViewModel.Tests.Where(t => t.IsFeatureAllowed).Select(test => test.TestId))
                       : null,  null, baseModuleViewModel, helpFile) { }
        public GeneralModuleSetup(ShownTestSettings shownTestSettings, IList<ISettings> settings,
                                  BaseModuleViewModel baseModuleViewModel, string helpFile = null)
            : this(shownTestSettings != null
                       ? new ShownTestsViewModel(shownTestSettings, baseModuleViewModel.Tests.Where(t => t.IsFeatureAllowed).Select(test => test.TestId))
                       : null, settings, baseModuleViewModel, helpFile) { }
    }
}
