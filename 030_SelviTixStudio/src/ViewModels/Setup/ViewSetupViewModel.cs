/*
 * Builds the General settings page from three settings objects: the supplied general settings, the
 * suite's telemetry settings and its advanced settings. A generic settings tab displays them, and
 * its view becomes this page's view.
 */
namespace SelviTix.Studio.ViewModels.Setup
{
    using System.Collections.Generic;
    using System.Windows;

    using Common.Config.Suite;
    using Common.Config.TestSettings;
    using Common.Interfaces.Setup;
    using Common.Localization.Properties;
    using Common.SettingsUi;
    using Common.SuiteTools;

    /// <summary>
    /// Settings page view-model.
    /// </summary>
    internal class ViewSetupViewModel : BaseSuiteSetupPageViewModel
    {
        /// <summary>
        /// Static, so all instances share one tab view model, and each construction replaces it.
        /// </summary>
        private static GenericSetupTabViewModel m_genericSetupTabViewModel;

        public ViewSetupViewModel(GeneralSettings generalSettings)
            : base(
                new List<ISettings>()
                    {
                        generalSettings,
                        SuiteProps.GetSetting<TelemetrySettings>(),
                        SuiteProps.GetSetting<SuiteSettings>().AdvancedSettings,
                    })

        {
            // The tab is built from this page's settings with all other arguments null, and its
            // View is then cast to FrameworkElement.
            m_genericSetupTabViewModel = new GenericSetupTabViewModel(null, null, null, this.Settings, null, true);
            m_view = (FrameworkElement)m_genericSetupTabViewModel.View;
        }

        public override string AccessLevelName => "SuiteGeneral";

        public override string ToString() => Resources.General;

        public override string HelpSubKey => "General";
    }
}
