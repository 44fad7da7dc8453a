using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Converters;

namespace Modules.AudBaseModule.ViewModels;

/// <summary>
/// This class represents the view-model of a masking signal.
/// </summary>
public class MaskingSignalViewModel
{
    private readonly SignalType m_signalType;
    private readonly string m_name;
    private readonly string m_toolTip;
    /// <summary>
    /// The constructor
    /// </summary>
    public MaskingSignalViewModel(ICustomSignal customSignal)
    {
        // Name and tooltip come from the custom signal as given, so a custom signal keeps its own
        // label.
        m_signalType = customSignal.Signal;
        m_name = customSignal.Name;
        m_toolTip = customSignal.ToolTip;
    }
    /// <summary>
    /// Constructor
    /// </summary>
    public MaskingSignalViewModel(SignalType signalType)
    {
        // Signals built from a bare type take their display name from the localized enum text and
        // get no tooltip, so ToolTip stays null.
        m_signalType = signalType;
        m_name = EnumLocalizationConverter.Convert(signalType, null);
    }
    /// <summary>
    /// The signal type
    /// </summary>
    public SignalType SignalType => m_signalType;
    /// <summary>
    /// The name of the masking signal
    /// </summary>
    public string Name => m_name;
    /// <summary>
    /// Tooltip info for signal selection
    /// </summary>
    public string ToolTip => m_toolTip;
}
