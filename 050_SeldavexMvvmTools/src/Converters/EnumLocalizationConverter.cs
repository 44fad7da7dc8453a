using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using Common.Localization.Properties;

namespace Seldavex.MvvmTools.Converters
{
    /// <summary>
    /// Gives the shown text of an enum value: the application resource "[prefix_]Type_Member"
    /// (type: <see cref="EnumNameAttribute"/> or the full name with '_', of the
    /// <see cref="ParentEnumAttribute"/> type if set; member: its EnumName or name), else that
    /// key of the enum table (Common.Localization EnumResources), else its Description, else its name.
    /// </summary>
    public static class EnumLocalizationConverter
    {
        public static string Convert(this object value, string prefix = null)
        {
            if (value == null)
                return null;
            Type type = value.GetType();
            string name = value.ToString();
            if (!type.IsEnum)
                return name;

            Type keyType = type.GetCustomAttribute<ParentEnumAttribute>()?.ParentEnum ?? type;
            string typeName = keyType.GetCustomAttribute<EnumNameAttribute>()?.Name ?? keyType.FullName.Replace('.', '_').Replace('+', '_');
            FieldInfo field = type.GetField(name);
            string key = typeName + "_" + (field?.GetCustomAttribute<EnumNameAttribute>()?.Name ?? name);

            string text = prefix != null ? Find(prefix + "_" + key) : null;
            text = text ?? Find(key);
            return text ?? field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? name;
        }

        static string Find(string key)
        {
            string text = Application.Current?.TryFindResource(key) as string ?? EnumResources.ResourceManager.GetString(key, EnumResources.Culture);
            return string.IsNullOrEmpty(text) ? null : text;
        }
    }
}
