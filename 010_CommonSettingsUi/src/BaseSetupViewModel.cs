/*
 * Backs a tabbed settings setup screen and shows only the tabs that the current access level
 * allows. Every constructor ends in the three-argument one. That one resolves the access manager,
 * subscribes to its changes and builds a filtered view over m_setupTabs. The other constructors
 * then add a generic tab around the settings they are given. An access-level change re-filters the
 * tabs, repairs the selection and refreshes the access-related properties, and a change in the
 * shown-tab count refreshes IsShown.
 */
using Common.Icons;
using Common.Interfaces.Access;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Common.SettingsUi
{
    public class BaseSetupViewModel : PropertyChangeHelper, ISetup
    {
        /// <summary>
        /// Holds every tab, including tabs above the current access level; subclasses add to it,
        /// and ShownSetupTabs filters it.
        /// </summary>
        protected readonly IObservableCollection<ISetupTab> m_setupTabs = new ObservableCollection<ISetupTab>();
        /// <summary>
        /// Filters m_setupTabs by access level; the filter is applied again only when Update is
        /// called, as the access-level handler does.
        /// </summary>
        private readonly FilteredObservableCollection<ISetupTab> m_shownSetupTabs;
        private ISetupTab m_selectedSetupTab;

        private readonly string m_name;
        private FrameworkElement m_view;
        protected bool m_isShown;
        /// <summary>
        /// View creates an instance of this type, so the type needs a public constructor that takes
        /// this view model, and a subclass must change it before View is first read.
        /// </summary>
        protected Type m_viewType = typeof(Views.BaseSetupView);

        /// <summary>
        /// Fixed at construction; when false, ShowAccessLevel stays false at every access level.
        /// </summary>
        private readonly bool m_canShowLevel;
        private bool m_showAccessLevel;

        private readonly IAccessManager m_accessManager;
        private readonly string m_helpFile;

        public static string MakeHelpTopic(string topic, string subTopic = null)
        {
            // Example: ("Foo", "Bar") gives "Setup.Foo.Bar"; a null or empty subTopic gives
            // "Setup.Foo".
            return $"Setup.{topic}" + (!string.IsNullOrEmpty(subTopic) ? "." + subTopic : "");
        }

        public static string MakeHelpTopic(TestId testId)
        {
            // Uses the ToString() text of testId as the topic, with no subtopic.
            return MakeHelpTopic(testId.ToString());
        }

        /// <summary>
        /// Chains through the TestId constructor, so the name and help file come from testId while
        /// the tab is labelled with tabName; it then selects that single tab.
        /// </summary>
        public BaseSetupViewModel(string tabName, ISettings settings, TestId testId)
            : this(testId)
        {
            m_setupTabs.Add(new GenericSetupTabViewModel(tabName, null, new SettingsIcon(), settings));
            SelectedSetupTab = m_setupTabs.FirstOrDefault();
        }

        /// <summary>
        /// Unlike the single-settings constructors, this one selects no tab, and with null settings
        /// it adds none, so IsShown reads false until a subclass adds a tab; helpTopic becomes the
        /// help file.
        /// </summary>
        public BaseSetupViewModel(string tabName, IList<ISettings> settings, IList<ISettingViewModel> extraItems = null, string helpTopic = null)
            : this(tabName, helpTopic)
        {
            if (settings != null)
            {
                m_setupTabs.Add(new GenericSetupTabViewModel(tabName, null, new SettingsIcon(), settings, extraItems));
            }
        }

        public BaseSetupViewModel(ISettings settings, string name, TestId testId) : this(name, MakeHelpTopic(testId))
        {
            m_setupTabs.Add(new GenericSetupTabViewModel(m_name, null, new SettingsIcon(), settings));
            SelectedSetupTab = m_setupTabs.FirstOrDefault();
        }

        public BaseSetupViewModel(ISettings settings, TestId testId) : this(testId.Convert("short"), MakeHelpTopic(testId))
        {
            m_setupTabs.Add(new GenericSetupTabViewModel(m_name, null, new SettingsIcon(), settings));
            SelectedSetupTab = m_setupTabs.FirstOrDefault();
        }

        public BaseSetupViewModel(string name, TestId testId) : this(name, MakeHelpTopic(testId)) { }

        public BaseSetupViewModel(TestId testId) : this(testId.Convert("short"), MakeHelpTopic(testId)) { }

        public BaseSetupViewModel(string name, string helpFile, bool canShowLevel = true)
        {
            m_name = name;
            m_helpFile = helpFile;
            m_canShowLevel = canShowLevel;
            m_accessManager = SeldavexServiceProvider.Resolve<IAccessManager>();
            m_accessManager.PropertyChanged += OnAccessManagerPropertyChanged;
            // True only if showing was allowed at construction and the current level reports that
            // it can change access.
            m_showAccessLevel = m_canShowLevel && m_accessManager?.CurrentAccessLevel.CanChangeAccess() == true;
            // Tabs whose AccessLevel is at or below the current level pass; the lambda reads
            // CurrentAccessLevel on every run, so Update picks up a new level.
            m_shownSetupTabs = new FilteredObservableCollection<ISetupTab>(m_setupTabs, tab => tab.AccessLevel <= m_accessManager.CurrentAccessLevel);
            // IsShown depends on the shown count, so a change in the count must raise its
            // notification.
            m_shownSetupTabs.PropertyChanged += OnShowSetupsPropertyChanged;
        }

        private void OnShowSetupsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if(args.PropertyName == "Count") OnPropertyChanged(nameof(IsShown));
        }

        private void OnAccessManagerPropertyChanged(object sender, PropertyChangedEventArgs agrs)
        {
            if (agrs.PropertyName == "CurrentAccessLevel")
            {
                ShowAccessLevel = m_canShowLevel && m_accessManager.CurrentAccessLevel.CanChangeAccess();
                // Re-filters before checking the selection; otherwise the check would run against
                // the tabs of the old level.
                ShownSetupTabs.Update();
                if (!m_shownSetupTabs.Contains(m_selectedSetupTab))
                {
                    // The selected tab is now hidden, so the first shown tab is selected, or null
                    // if no tab remains.
                    SelectedSetupTab = m_shownSetupTabs.FirstOrDefault();
                }

                // Subclasses react here after the tabs and the selection are already updated.
                OnAccessLevelChanged(m_accessManager.CurrentAccessLevel);
            }
            else if (agrs.PropertyName == nameof(IAccessManager.AvailableAccessLevels))
            {
                OnPropertyChanged(nameof(AccessLevels));
            }
        }

        public virtual void OnAccessLevelChanged(AccessLevel accessLevel)
        {
        }

        private bool IsTabVisible(ISetupTab tab)
        {
            foreach (var setupTab in m_shownSetupTabs)
            {
                if (setupTab.AccessLevel <= m_accessManager.CurrentAccessLevel)
                {
                    return true;
                }
            }

            return false;
        }

        public IList<ISetupTab> SetupTabs => m_setupTabs;
        public FilteredObservableCollection<ISetupTab> ShownSetupTabs => m_shownSetupTabs;
        public virtual ISetupTab SelectedSetupTab
        {
            get => m_selectedSetupTab;
            set => SetProperty(value, ref m_selectedSetupTab);
        }

        /// <summary>
        /// Returns the first tab, shown or not, whose Contains accepts settings, or null.
        /// </summary>
        public ISetupTab FindSetupTab(ISettings settings) => m_setupTabs.FirstOrDefault(x => x.Contains(settings));
        public string Name => m_name;
        /// <summary>
        /// Created on first access through Activator, with this view model as the only constructor
        /// argument, and reused after that.
        /// </summary>
        public FrameworkElement View => m_view ?? (m_view = (FrameworkElement)Activator.CreateInstance(m_viewType, this));

        public virtual bool IsShown
        {
            // Needs both the flag and at least one shown tab; setting it to true with no visible
            // tab still reads false.
            get => m_isShown && m_shownSetupTabs.Count > 0;
            set => SetProperty(value, ref m_isShown);
        }

        /// <summary>
        /// Example: help file "Setup.Foo" and selected-tab topic "Bar" give "Setup.Foo.Bar"; with
        /// no selected tab or no topic, the help file alone is returned.
        /// </summary>
        public string HelpFile => SelectedSetupTab?.HelpTopic != null ? $"{m_helpFile}.{SelectedSetupTab.HelpTopic}" : m_helpFile;
        public IAccessManager AccessManager => m_accessManager;
        public bool ShowAccessLevel
        {
            get => m_showAccessLevel;
            set => SetProperty(value, ref m_showAccessLevel);
        }

        /// <summary>
        /// Null when no access manager was resolved.
        /// </summary>
        public List<AccessLevel> AccessLevels => m_accessManager?.AvailableAccessLevels;
    }
}
