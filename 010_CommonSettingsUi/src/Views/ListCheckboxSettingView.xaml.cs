using System.Collections;
using System.Windows.Controls;
using Common.SettingsUi.ViewModels;

namespace Common.SettingsUi.Views
{
    /// <summary>
    /// Choice of several of the available values by check boxes of one width; the setting holds the list of the checked ones.
    /// </summary>
    public partial class ListCheckboxSettingView : Grid
    {
        public ListCheckboxSettingView()
        {
            InitializeComponent();
        }

        public ListCheckboxSettingView(object context)
        {
            DataContext = context;
            InitializeComponent();
            SyncSelection(List, (BaseSettingViewModel)context);
        }

        /// <summary>
        /// Keeps the checked items of <paramref name="list"/> and the setting's value, the list of the
        /// checked values, the same.
        /// </summary>
        internal static void SyncSelection(ListBox list, BaseSettingViewModel setting)
        {
            list.Loaded += (s, e) =>
            {
                if (setting.Value is IList values)
                {
                    foreach (object item in list.Items)
                    {
                        if (values.Contains(item) && !list.SelectedItems.Contains(item))
                            list.SelectedItems.Add(item);
                    }
                }
            };
            list.SelectionChanged += (s, e) =>
            {
                if (setting.Value is IList values)
                {
                    foreach (object item in e.RemovedItems)
                        values.Remove(item);
                    foreach (object item in e.AddedItems)
                    {
                        if (!values.Contains(item))
                            values.Add(item);
                    }
                }
            };
        }
    }
}
