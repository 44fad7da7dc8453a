using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Common.Config;
using Common.Interfaces.Access;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Interfaces;

namespace SelviTix.Studio.ViewModels.Setup
{
    /// <summary>
    /// A setup page of the program itself (users, general settings) shown as a tab of the setup.
    /// The level needed to see it is kept in the settings' access level table under
    /// <see cref="AccessLevelName"/>; the help topic is <see cref="HelpSubKey"/>.
    /// </summary>
    internal abstract class BaseSuiteSetupPageViewModel : PropertyChangeHelper, ISetupTab, IViewModel
    {
        private const string c_pageLevel = "Page";

        protected FrameworkElement m_view;

        protected BaseSuiteSetupPageViewModel()
            : this(new List<ISettings>())
        {
        }

        protected BaseSuiteSetupPageViewModel(IList<ISettings> settings)
        {
            Settings = settings;
            AccessManager = SuiteProps.Resolve<IAccessManager>();
        }

        public IAccessManager AccessManager { get; }

        /// <summary>The settings the page edits.</summary>
        public IList<ISettings> Settings { get; }

        /// <summary>The page's name in the access level table.</summary>
        public abstract string AccessLevelName { get; }

        public abstract string HelpSubKey { get; }

        public FrameworkElement View => m_view ?? (m_view = GenerateView());

        protected virtual FrameworkElement GenerateView() => null;

        #region ISetupTab

        UIElement ISetupTab.View => View;

        public UIElement Icon => null;

        string ISetupTab.Name => ToString();

        public string HelpTopic => HelpSubKey;

        public TestId TestId { get; set; }

        public bool Contains(ISettings settings) => settings != null && Settings.Contains(settings);

        private static ISettingsAccessLevelManager LevelManager => SuiteProps.Resolve<ISettingsAccessLevelManager>();

        public AccessLevel AccessLevel
        {
            get => LevelManager?.GetAccessLevel(AccessLevelName, c_pageLevel, AccessLevel.Lowest) ?? AccessLevel.Lowest;
            set
            {
                if (LevelManager == null || value == AccessLevel)
                    return;
                LevelManager.SetAccessLevel(AccessLevelName, c_pageLevel, value);
                LevelManager.Save();
                OnPropertyChanged();
            }
        }

        public IList<AccessLevel> AccessLevels => AccessManager?.AvailableAccessLevels ?? new List<AccessLevel>();

        public bool ShowAccessLevel => AccessManager?.CanEditAccessLevels ?? false;

        #endregion
    }
}
