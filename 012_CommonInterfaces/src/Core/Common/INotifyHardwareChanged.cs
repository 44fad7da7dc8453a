using System;

namespace Common.Interfaces.Core.Common
{
    /// <summary>
    /// Notifies listeners that the hardware has changed.
    /// </summary>
    public interface INotifyHardwareChanged
    {
        /// <summary>
        /// Handlers receive the sender first and then the args describing what changed.
        /// </summary>
        event Action<object, HardwareChangedEventArgs> HardwareChanged;
        /// <summary>
        /// OnHardwareChanged raises HardwareChanged so other components can forward the change.
        /// </summary>
        void OnHardwareChanged(object sender, HardwareChangedEventArgs args);
    }
}
