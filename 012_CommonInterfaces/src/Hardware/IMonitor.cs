/*
 * Contract for a monitor with settable activity, signal, masking and talk-back levels and a signal
 * side. It adds change notification through INotifyPropertyChanged and update suspension from
 * ISuspendUpdate.
 */
using System.ComponentModel;
using Common.Interfaces.Enums;
using Common.Interfaces.Core.Common;

namespace Common.Interfaces.Hardware
{
    public interface IMonitor
        : INotifyPropertyChanged, ISuspendUpdate
    {
        MonitorCapabilities Capabilities { get; }

        bool IsActive { get; set; }

        /// <summary>
        /// The Min and Max properties after each level give its range and are read-only to callers.
        /// </summary>
        double SignalLevel { get; set; }
        double SignalLevelMin { get; }
        double SignalLevelMax { get; }

        double MaskingLevel { get; set; }
        double MaskingLevelMin { get; }
        double MaskingLevelMax { get; }

        double TalkBackLevel { get; set; }
        double TalkBackLevelMin { get; }
        double TalkBackLevelMax { get; }

        Enums.Earside SignalSide { get; set; }
    }
}
