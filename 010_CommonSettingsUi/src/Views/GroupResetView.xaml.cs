/*
 * Clicking reset takes the group name of the setting in DataContext and writes each default
 * attribute's value into every writable property of the same settings object that carries that
 * group.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Common.Config.Attributes;
using Common.SettingsUi.ViewModels;

namespace Common.SettingsUi.Views
{
    /// <summary>
    /// A button that sets every setting of its group that declares a default back to that default.
    /// </summary>
    public partial class GroupResetView : Grid
    {
        public GroupResetView()
        {
            InitializeComponent();
        }

        public GroupResetView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }

        private void OnResetClick(object sender, RoutedEventArgs e)
        {
            // The cast throws when DataContext holds something other than a setting view model.
            var setting = (BaseSettingViewModel)DataContext;
            string group = setting.GetAttribute<GroupAttribute>()?.Name;
            foreach (PropertyInfo property in setting.Settings.GetType().GetProperties())
            {
                DefaultAttribute defaultValue = property.GetCustomAttribute<DefaultAttribute>(true);
                // Names are compared with ==, so a setting without a group resets every defaulted
                // property that has no group either.
                if (defaultValue != null && property.CanWrite && property.GetCustomAttribute<GroupAttribute>(true)?.Name == group)
                {
                    property.SetValue(setting.Settings, defaultValue.Value);
                }
            }
        }
    }
}
