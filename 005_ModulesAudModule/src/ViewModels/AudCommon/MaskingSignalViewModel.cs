/*
 * Read-only display item for a masking signal, built either from a custom signal, taking its
 * signal type, name and tooltip, or from a plain SignalType, whose name comes from
 * EnumLocalizationConverter and whose tooltip stays null.
 */
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Converters;

namespace Modules.AudModule.ViewModels.AudCommon
{
    public class MaskingSignalViewModel
    {
        private readonly SignalType m_signalType;
        private readonly string m_name;
        private readonly string m_toolTip;

        public MaskingSignalViewModel(ICustomSignal customSignal)
        {
            m_signalType = customSignal.Signal;
            m_name = customSignal.Name;
            m_toolTip = customSignal.ToolTip;
        }

        public MaskingSignalViewModel(SignalType signalType)
        {
            m_signalType = signalType;
            m_name = EnumLocalizationConverter.Convert(signalType);
        }

        public SignalType SignalType => m_signalType;

        public string Name => m_name;

        public string ToolTip => m_toolTip;
    }
}
