/*
 * Exposes a signal monitor on a routed hardware device. Enabling it routes AMP_IN from RF1_2_PORT3
 * and S_TO_MON3_TAP from TO_RX_PRE_AMP, disabling it clears both outputs, and Level sets the MON3
 * output level. Each setter acts only on a real change: it updates the device, calls Apply, then
 * raises PropertyChanged. The state lives in two backing fields that start at false and 0 and are
 * not read back from the device.
 */
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using System;
using System.ComponentModel;

namespace Cores.RemHit
{
    public class ProbeMonitor : IProbeMonitor
    {
        IRoutedHardwareDevice m_device;

        /// <summary>
        /// Uses the device directly if it is already routed, otherwise asks it for the routed
        /// interface, and throws if neither way yields one.
        /// </summary>
        public ProbeMonitor(IHardwareDevice device) 
        {
            var routedDevice = device as IRoutedHardwareDevice;
            m_device = routedDevice;
            if (m_device == null)
            {
                m_device = device.GetInterface<IRoutedHardwareDevice>();
            }

            if (m_device == null)
            {
                throw new Exception("ProbeMonitor: cannot get required interfaces");
            }

        }

        /// <summary>
        /// Stores the routed device as given, skipping the lookup and check done by the other
        /// constructor.
        /// </summary>
        public ProbeMonitor(IRoutedHardwareDevice device)
        {
            m_device = device;
        }

        bool m_isEnabled;
        public virtual bool IsEnabled
        {
            get
            {
                return m_isEnabled;
            }
            set
            {
                if (m_isEnabled != value)
                {
                    m_isEnabled = value;

                    if (value)
                    {                        
                        EnableMonitor();
                    }
                    else
                    {
                        DisableMonitor();
                    }

                    // One Apply follows the routing calls in either direction.
                    m_device.Apply();
                    OnPropertyChanged(nameof(IsEnabled));  
                }
            }
        }

        int m_level;
        public virtual int Level
        {
            get
            {
                return m_level;
            }
            set
            {
                if (m_level != value)
                {
                    m_level = value;
                    // Setting Level to 5 twice issues only one SetLevel, one Apply and one event.
                    m_device.SetLevel(OutputType.MON3, value);
                    m_device.Apply();
                    OnPropertyChanged(nameof(Level));
                }
            }
        }

        private void OnPropertyChanged(string name)
        {
            raise_PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        public virtual event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual, so subclasses can replace how the event is raised.
        /// </summary>
        protected virtual void raise_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(sender, e);
        }

        private void EnableMonitor()
        {
            m_device.SetRoutingValue(OutputType.AMP_IN, InputType.RF1_2_PORT3, 0);
            m_device.SetRoutingValue(OutputType.S_TO_MON3_TAP, InputType.TO_RX_PRE_AMP, 0);
        }

        private void DisableMonitor()
        {
            // Clears the two outputs that EnableMonitor sets.
            m_device.ClearRoutingValues(OutputType.AMP_IN);
            m_device.ClearRoutingValues(OutputType.S_TO_MON3_TAP);
        }
    }
}
