using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace Hardware.CommonHardware
{
    /// <summary>
    /// Report available power at opend device
    /// </summary>
    public class BaseHardwarePower : IHardwarePower
    {
        #region protected fields

        protected BaseHardwareDevice m_device;

        /// <summary>
        /// These fields stay null until set, and the setters store the caller's references without
        /// copying.
        /// </summary>
        protected PowerType[] m_supportedPower;																	///<summary>List of supported power</summary>
        protected IDictionary<PowerType, OutputType[]> m_reqPower;        						///<summary>Required power</summary>
        protected IDictionary<PowerType, OutputType[]> m_usePower;        						///<summary>Using power</summary>
        protected IDictionary<PowerType, bool> m_isConnected;									///<summary>isConnected</summary>

        #endregion protected fields

        #region Constructors

        public BaseHardwarePower(BaseHardwareDevice device)
        {
            m_device = device;
        }

        public BaseHardwarePower()
        {
        }

        #endregion

        #region Public properties
        /// <summary>
        /// List of supported power
        /// </summary>
        public virtual PowerType[] SupportedPower
        {
            get
            {
                return m_supportedPower;
            }
            set
            {
                m_supportedPower = value;
            }
        }

        /// <summary>
        /// Required power
        /// </summary>
        public virtual IDictionary<PowerType, OutputType[]> RequirePower
        {
            get
            {
                return m_reqPower;
            }
            set
            {
                m_reqPower = value;
            }
        }

        /// <summary>
        /// Using power
        /// </summary>
        public virtual IDictionary<PowerType, OutputType[]> UsePower
        {
            get
            {
                return m_usePower;
            }
            set
            {
                m_usePower = value;
            }
        }

        /// <summary>
        /// Is the power connected
        /// </summary>
        /// <param name="power">Power type</param>
        /// <returns>True - connected, False - disconnected</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool IsConnected(PowerType power)
        {
            // Lets the device refresh connection state before it is read. Without a device, only
            // values set through SetConnected count.
            if (m_device != null)
            {
                m_device.UpdatePower(this);
            }
            int result;
            if (m_isConnected != null)
            {
                // Connected is the default: only an explicit false entry reports disconnected. For
                // example, with no map, or a map lacking this power type, the result is true.
                if(m_isConnected.TryGetValue(power, out bool connected) && !connected)
                {
                    result = 0;
                }
                else
                {
                    result = 1;
                }
            }
            else
            {
                result = 1;
            }
            GC.KeepAlive(this);
            return result != 0;
        }

        /// <summary>
        /// Set the power connected or disconnected
        /// <param name="power">Power type</param>
        /// <param name="isConnected">Connect state</param>
        /// </summary>
        public virtual void SetConnected(PowerType power, [MarshalAs(UnmanagedType.U1)] bool isConnected)
        {
            // The map is created on first use, and a later call for the same power type overwrites
            // the earlier state.
            if (m_isConnected == null)
            {
                m_isConnected = new Dictionary<PowerType, bool>();
            }
            m_isConnected[power] = isConnected;
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Power given type has status
        /// </summary>
        /// <param name="power">Power type</param>
        public virtual System.Nullable<double> GetVoltage(PowerType power)
        {
            // The base class has no voltage reading for any power type.
            return null;
        }
        #endregion
    } // end of BaseHardwarePower class
}
