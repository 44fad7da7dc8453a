using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using Common.Config.Attributes;
using Common.Interfaces.Setup;

namespace Common.SettingsUi.ViewModels
{
    /// <summary>
    /// A number setting whose editor hands back another type than the property's (text, a slider's
    /// double): the value is converted to the property's type before it is set.
    /// </summary>
    public class IntSettingViewModel : BaseSettingViewModel
    {
        public IntSettingViewModel(PropertyInfo propertyInfo, ISettings settings, IList<ResourceManager> resourceManagers = null, bool canShowLevels = true)
            : base(propertyInfo, settings, resourceManagers, canShowLevels)
        { }

        public override object Value
        {
            get => base.Value;
            set => base.Value = value is IConvertible && !Equals(value, string.Empty)
                ? Convert.ChangeType(value, Nullable.GetUnderlyingType(m_propertyInfo.PropertyType) ?? m_propertyInfo.PropertyType, CultureInfo.CurrentCulture)
                : value;
        }
    }

    /// <summary>
    /// A number setting edited with a slider; the view attribute's numbers give the minimum, maximum
    /// and tick step, its bool whether the value snaps to the ticks (it does when none is given).
    /// </summary>
    public class SliderSettingViewModel : IntSettingViewModel
    {
        public SliderSettingViewModel(PropertyInfo propertyInfo, ISettings settings, IList<ResourceManager> resourceManagers = null, bool canShowLevels = true)
            : base(propertyInfo, settings, resourceManagers, canShowLevels)
        {
            List<object> parameters = GetAttribute<ViewAttribute>()?.Parameters ?? new List<object>();
            List<double> numbers = parameters.Where(p => !(p is bool)).Select(p => Convert.ToDouble(p, CultureInfo.InvariantCulture)).ToList();
            if (numbers.Count > 0)
                Minimum = numbers[0];
            if (numbers.Count > 1)
                Maximum = numbers[1];
            if (numbers.Count > 2)
                TickFrequency = numbers[2];
            IsSnapToTickEnabled = parameters.OfType<bool>().Select(b => (bool?)b).LastOrDefault() ?? true;
        }

        public double Minimum { get; } = 0;

        public double Maximum { get; } = 100;

        public double TickFrequency { get; } = 1;

        public bool IsSnapToTickEnabled { get; }
    }

    /// <summary>
    /// A setting whose values come from outside its settings (e.g. the devices found), each shown by
    /// the text the converter makes of it.
    /// </summary>
    public class ExternalSettingViewModel : BaseSettingViewModel
    {
        public ExternalSettingViewModel(string propertyName, ISettings settings, IList<ResourceManager> resourceManagers,
            Func<object, object> converter, IList<object> availableValues, bool canShowLevels = true)
            : base(propertyName, settings, resourceManagers, canShowLevels)
        {
            m = availableValues;
            m_availableValueNames = availableValues.ToDictionary(v => v, v => converter(v)?.ToString());
        }
    }
}
