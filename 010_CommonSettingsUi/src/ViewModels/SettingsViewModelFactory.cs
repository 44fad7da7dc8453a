using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using Common.Config.Attributes;
using Common.Interfaces.Setup;

namespace Common.SettingsUi.ViewModels
{
    /// <summary>
    /// Makes the view model of a settings property: the one its editor needs (a date, a slider, a
    /// file path, a number typed as text), else the base one.
    /// </summary>
    public static class SettingsViewModelFactory
    {
        /// <summary>
        /// The tables that labels, groups and value names are looked up in, first match first; modules
        /// add their own.
        /// </summary>
        public static IList<ResourceManager> Resources { get; } = new List<ResourceManager> { Common.Localization.Properties.Resources.ResourceManager };

        public static BaseSettingViewModel Create(PropertyInfo propertyInfo, ISettings settings, bool canShowLevels = true)
        {
            if (propertyInfo.PropertyType == typeof(DateTime) || propertyInfo.PropertyType == typeof(DateTime?))
            {
                return new DateTimeSettingViewModel(propertyInfo, settings, canShowLevels, Resources);
            }

            switch (propertyInfo.GetCustomAttribute<ViewAttribute>(true)?.ViewType)
            {
                case ViewType.Slider:
                    return new SliderSettingViewModel(propertyInfo, settings, Resources, canShowLevels);
                case ViewType.FilePath:
                    return new FilePathSettingViewModel(propertyInfo, settings, canShowLevels, Resources);
                case ViewType.IntText:
                case ViewType.DoubleText:
                    return new IntSettingViewModel(propertyInfo, settings, Resources, canShowLevels);
                default:
                    return new BaseSettingViewModel(propertyInfo, settings, Resources, canShowLevels);
            }
        }
    }
}
