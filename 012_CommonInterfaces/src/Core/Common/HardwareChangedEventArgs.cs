using System;

namespace Common.Interfaces.Core.Common
{
    /// <summary>Tells what changed in the hardware.</summary>
    public class HardwareChangedEventArgs : EventArgs
    {
    }
}
