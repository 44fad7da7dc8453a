using System.Runtime.InteropServices;
using Common.Interfaces.Hardware;

namespace Hardware.SplMeters
{
    /// <summary>
    /// Rest of SplMeterWrapper: the meter's name comes from its settings, and Connect opens the
    /// native meter.
    /// </summary>
    public abstract partial class SplMeterWrapper
    {
        public virtual string Name => Settings?.Name;

        public ISplMeterInformation Information => m_information;

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool Connect()
        {
            return AsSplMeter()->Connect();
        }
    }
}
