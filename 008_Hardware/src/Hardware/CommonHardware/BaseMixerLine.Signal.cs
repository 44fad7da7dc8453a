using Common.Interfaces.Hardware;
using System;
using System.Runtime.InteropServices;

namespace Hardware.CommonHardware
{
    /// <summary>
    /// Rest of BaseMixerLine.
    /// </summary>
    public abstract partial class BaseMixerLine
    {
        /// <summary>
        /// True when any input is routed to this output and not muted.
        /// </summary>
        public virtual bool HaveSignal
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                foreach (InputPinType inputType in m_inputTypes)
                {
                    if (!IsInputMuted(inputType))
                    {
                        GC.KeepAlive(this);
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
