using System;
using System.Text;
using Common.Interfaces.Hardware;

namespace Hardware.CommonHardware
{
    /// <summary>
    /// Rest of BtAvantHardwareDevice: closing, the wireless power switches, the power reading and
    /// the last connected serials.
    /// </summary>
    public abstract unsafe partial class BtAvantHardwareDevice
    {
        /// <summary>
        /// A shutdown also powers down every wireless module at once, in place of the pending
        /// delayed shutdown.
        /// </summary>
        public override void CloseEx(bool shutdown)
        {
            lock (this)
            {
                if (shutdown)
                {
                    StopBTShutdownTimer();
                    ShutdownBT(true);
                }
                base.CloseEx(shutdown);
            }
        }

        /// <summary>
        /// Writes the wireless power switches when they changed since the last write; false when
        /// the device is closed or the write fails.
        /// </summary>
        protected virtual bool UpdateBtSwitches()
        {
            if (!IsOpen || m_modeSwitch == null)
                return false;

            if (m_btSwitches == m_prevBtSwitches)
                return true;

            byte switches = (byte)m_btSwitches;
            if (!m_modeSwitch->WriteCommand(m_btAddress, &switches, 1))
                return false;

            m_prevBtSwitches = m_btSwitches;
            return true;
        }

        /// <summary>
        /// Reads the three supply voltages (millivolts) into Power, in volts. A reading younger
        /// than a second is reused. False when the device is closed or cannot be read.
        /// </summary>
        public override bool UpdatePower(IHardwarePower power)
        {
            if (!IsOpen || m_modeSwitch == null)
                return false;

            DateTime now = DateTime.Now;
            if (now - m_lastPowerUpdate < TimeSpan.FromSeconds(1))
                return true;

            ushort* millivolts = stackalloc ushort[3];
            if (!m_modeSwitch->ReadCommand(m_powerAddress, millivolts, 3 * sizeof(ushort)))
                return false;

            for (int i = 0; i < 3; i++)
                m_power[i] = millivolts[i] / 1000.0;
            m_lastPowerUpdate = now;
            return true;
        }

        /// <summary>
        /// Stores the serial (null clears it) in the 18-byte slot of the module and writes the
        /// product data when it changed.
        /// </summary>
        public virtual bool SetLastConnectedSerial(int btIndex, string serial)
        {
            if (!IsOpen)
                return false;

            CBtProductData* data = BtProductData;
            if (data == null || btIndex < 0 || (btIndex + 1) * 18 > data->m_size)
                return false;

            if (GetLastConnectedSerial(btIndex) == serial)
                return true;

            byte* slot = &data->m_connectedSerial + btIndex * 18;
            for (int i = 0; i < 18; i++)
                slot[i] = 0;
            if (serial != null)
            {
                byte[] bytes = Encoding.ASCII.GetBytes(serial);
                for (int i = 0; i < bytes.Length && i < 17; i++)
                    slot[i] = bytes[i];
            }

            return WriteBtProductData();
        }
    }
}
