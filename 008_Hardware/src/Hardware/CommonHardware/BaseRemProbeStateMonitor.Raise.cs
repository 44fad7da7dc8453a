/*
 * Raises the state-change event with the changed state, the ear side and the monitor; nothing
 * happens when no handler is subscribed.
 */
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;

namespace Hardware.CommonHardware
{
    /// <summary>
    /// Rest of BaseRemProbeStateMonitor.
    /// </summary>
    public partial class BaseRemProbeStateMonitor
    {
        protected void raise_StateChanged(IRemProbeStateMonitor.StateChange state, Earside earside, IRemProbeStateMonitor monitor)
        {
            m_StateChanged?.Invoke(state, earside, monitor);
        }
    }
}
