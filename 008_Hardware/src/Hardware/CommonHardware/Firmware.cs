/*
 * Base firmware implementation that stores an unmanaged mode-switch pointer, reports a null
 * version and ignores updates unless a subclass overrides these virtual members.
 */
using Common.Interfaces.Hardware;
using System;

namespace Hardware.CommonHardware
{
    public class Firmware : IFirmware
    {
        unsafe CModeSwitch* m_modeSwitch;

        public unsafe Firmware(CModeSwitch* modeSwitch)
        {
            m_modeSwitch = modeSwitch;
        }

        public virtual Version Version { get { return null; } }
        
        public virtual void Update(byte[] firmware, Version version, IProgress progress)
        {
        }
    }
}
