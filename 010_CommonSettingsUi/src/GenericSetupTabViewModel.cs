using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using Common.Config.Attributes;
using Common.Interfaces.Access;
using Common.Interfaces.Setup;
using Common.SettingsUi.ViewModels;
using Common.SettingsUi.Views;
using Seldavex.MvvmTools.Collections;

namespace Common.SettingsUi
{
    /// <summary>
    /// A setup tab made from settings objects: an editor for each public property of each of them that
    /// is not marked DoNotShow, in Index order and grouped by Group, then the extra items (before them
    /// with <see cref="ReverseOrder"/>) and <see cref="ExtraView"/>. Only the settings whose access level
    /// the current user reaches are shown. A settings list that tells of its changes rebuilds the
    /// editors.
    /// </summary>
    public class GenericSetupTabViewModel : BaseSetupTabViewModel
    {
        private readonly IList<ISettings> m_settings;
        private readonly IList<ISettingViewModel> m_extraItems;
        private readonly bool m_canShowLevels;
        private readonly ObservableCollection<ISettingViewModel> m_items = new ObservableCollection<ISettingViewModel>();
        private readonly FilteredObservableCollection<ISettingViewModel> m_shownItems;
        private bool m_reverseOrder;

        /// <param name="canShowLevels">False hides the access level editors, i.e. because the levels are managed elsewhere.</param>
        public GenericSetupTabViewModel(string name = null, string helpTopic = null, UIElement icon = null, ISettings settings = null,
            IList<ISettingViewModel> extraItems = null, bool canShowLevels = true)
            : this(name, helpTopic, icon, settings != null ? new List<ISettings> { settings } : null, extraItems, canShowLevels)
        { }

        /// <param name="canShowLevels">False hides the access level editors, i.e. because the levels are managed elsewhere.</param>
        public GenericSetupTabViewModel(string name, string helpTopic, UIElement icon, IList<ISettings> settings,
            IList<ISettingViewModel> extraItems = null, bool canShowLevels = true)
            : base(name, helpTopic, icon)
        {
            m_settings = settings ?? new List<ISettings>();
            m_extraItems = extraItems;
            m_canShowLevels = canShowLevels;
            m_shownItems = new FilteredObservableCollection<ISettingViewModel>(m_items,
                item => m_accessManager == null || item.AccessLevel <= m_accessManager.CurrentAccessLevel);
            if (m_settings is INotifyCollectionChanged observableSettings)
            {
                observableSettings.CollectionChanged += (s, e) => CreateItems();
            }
            CreateItems();
        }

        private void CreateItems()
        {
            List<ISettingViewModel> items = new List<ISettingViewModel>();
            foreach (ISettings settings in m_settings.Where(s => s != null))
            {
                items.AddRange(settings.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.GetIndexParameters().Length == 0 && p.GetCustomAttribute<DoNotShowAttribute>(true)?.DoNotShow(settings) != true)
                    .Select(p => SettingsViewModelFactory.Create(p, settings, m_canShowLevels))
                    .OrderBy(item => item.Index));
            }
            if (m_extraItems != null)
            {
                items.InsertRange(m_reverseOrder ? 0 : items.Count, m_extraItems);
            }

            m_items.Clear();
            m_items.AddRange(items);
        }

        protected override void OnAccessManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            base.OnAccessManagerPropertyChanged(sender, args);
            if (args.PropertyName == nameof(IAccessManager.CurrentAccessLevel))
            {
                m_shownItems.Update();
            }
        }

        protected override ISettings Settings => m_settings.FirstOrDefault();

        protected override UIElement CreateView() => new GenericSetupTabView(this);

        public override bool Contains(ISettings settings)
        {
            return m_settings.Any(s => ReferenceEquals(s, settings)) || m_extraItems?.Any(item => item.Contains(settings)) == true;
        }

        public override bool ShowAccessLevel => m_canShowLevels && base.ShowAccessLevel;

        /// <summary>
        /// The editors shown at the current access level.
        /// </summary>
        public FilteredObservableCollection<ISettingViewModel> ShownItems => m_shownItems;

        /// <summary>
        /// Shown below the editors.
        /// </summary>
        public UIElement ExtraView { get; set; }

        /// <summary>
        /// Puts the extra items before the editors of the settings.
        /// </summary>
        public bool ReverseOrder
        {
            get => m_reverseOrder;
            set
            {
                if (value == m_reverseOrder)
                    return;

                m_reverseOrder = value;
                CreateItems();
            }
        }
    }
}
