/*
 * Probe monitor with a settable enabled flag and an integer level, plus change notification
 * through INotifyPropertyChanged.
 */
using System.ComponentModel;

namespace Common.Interfaces.Core.Rem
{
    public interface IProbeMonitor : INotifyPropertyChanged
    {
        bool IsEnabled { get; set; }
        int  Level { get; set; }
    }
}
