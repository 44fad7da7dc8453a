using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Common.Interfaces.Access;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;

namespace Common.SettingsUi
{
    /// <summary>
    /// Base of a setup tab: name and help topic, an icon and a view made once on first use, and the
    /// tab's access level, kept in the access level table of its settings under the tab's class name.
    /// </summary>
    public abstract class BaseSetupTabViewModel : PropertyChangeHelper, ISetupTab
    {
        private readonly string m_name;
        private readonly string m_helpTopic;
        private UIElement m_icon;
        private UIElement m_view;

        /// <summary>
        /// The manager may be missing: then every level is shown and none can be edited.
        /// </summary>
        protected readonly IAccessManager m_accessManager;

        protected BaseSetupTabViewModel(string name, string helpTopic, UIElement icon)
        {
            m_name = name;
            m_helpTopic = helpTopic;
            m_icon = icon;
            m_accessManager = SeldavexServiceProvider.ResolveOrDefault<IAccessManager>();
            if (m_accessManager != null)
            {
                m_accessManager.PropertyChanged += OnAccessManagerPropertyChanged;
            }
        }

        /// <summary>
        /// The settings the tab edits (the first of them); it keeps the tab's access level.
        /// </summary>
        protected abstract ISettings Settings { get; }

        protected virtual UIElement CreateIcon() => null;

        protected abstract UIElement CreateView();

        protected virtual void OnAccessManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(IAccessManager.AvailableAccessLevels))
            {
                OnPropertyChanged(nameof(AccessLevels));
            }
            else if (args.PropertyName == nameof(IAccessManager.CanEditAccessLevels))
            {
                OnPropertyChanged(nameof(ShowAccessLevel));
            }
        }

        public UIElement Icon => m_icon ?? (m_icon = CreateIcon());

        public UIElement View => m_view ?? (m_view = CreateView());

        public string Name => m_name;

        public string HelpTopic => m_helpTopic;

        public TestId TestId { get; set; }

        public virtual bool Contains(ISettings settings) => settings != null && ReferenceEquals(settings, Settings);

        public AccessLevel AccessLevel
        {
            get => Settings?.GetAccessLevel(GetType().Name) ?? AccessLevel.Lowest;
            set
            {
                if (Settings == null || value == AccessLevel)
                    return;

                Settings.SetAccessLevel(GetType().Name, value);
                OnPropertyChanged();
            }
        }

        public IList<AccessLevel> AccessLevels => m_accessManager?.AvailableAccessLevels;

        public virtual bool ShowAccessLevel => m_accessManager?.CanEditAccessLevels ?? false;
    }
}
