using System;
using System.Windows;

namespace SelviTix.Studio.ViewModels.Setup
{
    /// <summary>
    /// A setup tab of the program around a page that is no settings page of its own (the HearingBI
    /// database page, the About view).
    /// </summary>
    internal class SetupPageViewModel : BaseSuiteSetupPageViewModel
    {
        private readonly string m_name;
        private readonly Func<FrameworkElement> m_createView;

        public SetupPageViewModel(string name, string accessLevelName, string helpSubKey, Func<FrameworkElement> createView)
        {
            m_name = name;
            AccessLevelName = accessLevelName;
            HelpSubKey = helpSubKey;
            m_createView = createView;
        }

        public override string AccessLevelName { get; }

        public override string HelpSubKey { get; }

        protected override FrameworkElement GenerateView() => m_createView();

        public override string ToString() => m_name;
    }
}
