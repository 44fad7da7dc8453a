/*
 * Reports a read-only powered state and a settable enabled flag, with property-change
 * notification.
 */
using System.ComponentModel;

namespace Common.Interfaces.Hardware
{
    public interface IExternalPowerMonitor : INotifyPropertyChanged
    {
        bool IsPowered { get; }
        bool IsEnabled { get; set; }
    }
}
