/*
 * Wraps a fitting module type with a bindable enabled flag and gives it a localized display text.
 */
using Common.Interfaces.Targets;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.RemModule.ViewModels.RemCommon
{
    public class FittingModuleTypeWrapper : PropertyChangeHelper
    {
        private bool m_isEnabled = true;

        public FittingModuleTypeWrapper(FittingModuleType t)
        {
            Type = t;
        }

        public FittingModuleType Type { get; }

        public bool IsEnabled
        {
            get => m_isEnabled;
            set => SetProperty(value, ref m_isEnabled);
        }

        public override string ToString()
        {
            // The text comes from the enum localization converter with a null parameter, so bound
            // lists show the converted name instead of the raw enum member.
            return EnumLocalizationConverter.Convert(Type, null);
        }
    }
}
