/*
 * Picks the WPF control that edits one setting and wraps it in a SettingPresenter, with the given
 * view model passed to the control as its data context. A caller picks the view either by the
 * setting's CLR type or by an explicit ViewType; BaseSettingViewModel.CreateView uses the ViewType
 * form when the property has a ViewAttribute and the type form otherwise.
 */
using System;
using System.Windows;
using Common.Config;
using Common.Config.Attributes;

namespace Common.SettingsUi.Views
{
    internal static class SettingViewFactory
    {
        /// <summary>
        /// Checks run in order and the first match wins; any type not listed, such as int or
        /// double, gets a DummySettingView, so numeric settings need an explicit ViewType.
        /// </summary>
        private static FrameworkElement CreateSettingsView(object dataContext, Type type)
        {
            if (type == typeof (string))
            {
                return new StringSettingView(dataContext);
            }

            // A nullable bool uses the same view as a plain bool.
            if (type == typeof (bool) || type == typeof (bool?))
            {
                return new BoolSettingView(dataContext);
            }

            // For enum properties BaseSettingViewModel fills AvailableValues with the enum's
            // members, which this list of radio buttons can show.
            if (type.IsEnum)
            {
                return new ListRadioButtonSettingView(dataContext);
            }

            if (type == typeof (GroupReset))
            {
                return new GroupResetView(dataContext);
            }

            return new DummySettingView(dataContext);
        }

        /// <summary>
        /// A ViewType with no case here falls back to DummySettingView.
        /// </summary>
        private static FrameworkElement CreateSettingsView(object dataContext, ViewType viewType)
        {
            switch (viewType)
            {
                case ViewType.Bool:
                    return new BoolSettingView(dataContext);
                case ViewType.String:
                    return new StringSettingView(dataContext);
                // Both number text kinds open the same DoubleSettingView.
                case ViewType.IntText:
                    return new DoubleSettingView(dataContext);
                case ViewType.DoubleText:
                    return new DoubleSettingView(dataContext);
                case ViewType.ListRadioButtonNonUniform:
                    return new ListNonUniformRadioButtonSettingView(dataContext);
                case ViewType.ListRadioButton:
                    return new ListRadioButtonSettingView(dataContext);
                case ViewType.ComboBox:
                    return new ComboBoxSettingView(dataContext);
                case ViewType.ListCheckbox:
                    return new ListCheckboxSettingView(dataContext);
                case ViewType.ListCheckboxNonUniform:
                    return new ListNonUniformCheckboxSettingView(dataContext);
                case ViewType.Slider:
                    return new SliderSettingView(dataContext);
                case ViewType.IntList:
                    return new IntListSettingView(dataContext);
                // Same view as a property whose type is GroupReset.
                case ViewType.ResetButton:
                    return new GroupResetView(dataContext);
                case ViewType.DateTime:
                    return new DateTimeSettingView(dataContext);
                case ViewType.FilePath:
                    return new FilePathSettingView(dataContext);

                default:
                    return new DummySettingView(dataContext);
            }
        }

        /// <summary>
        /// BaseSettingViewModel caches the returned element in its View property, so each view
        /// model builds its view only once.
        /// </summary>
        public static UIElement GetSettingsView(object dataContext, Type type)
        {
            return new SettingPresenter(SettingViewFactory.CreateSettingsView(dataContext, type));
        }

        public static UIElement GetSettingsView(object dataContext, ViewType viewType)
        {
            return new SettingPresenter(SettingViewFactory.CreateSettingsView(dataContext, viewType));
        }
    }
}
