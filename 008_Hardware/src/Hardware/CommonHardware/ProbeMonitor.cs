/*
 * Wraps a routed hardware device and keeps the enabled flag and the level locally. Each setter
 * acts only when its value changes: it sends the matching routing, level or mute calls, commits
 * them with Apply, then raises PropertyChanged. The level survives while monitoring is off and is
 * sent to MON3 again when monitoring is turned back on.
 */
using System;
using System.Collections.Generic;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;

namespace Hardware.CommonHardware
{
    /// <summary>
    /// Routes the probe signal to MON3 and controls its level; every change is applied to the
    /// device at once.
    /// </summary>
    public class ProbeMonitor : IProbeMonitor
    {
        private readonly IRoutedHardwareDevice m_device;
        bool m_isEnabled;
        int m_level;
        readonly IList<OutputType> m_monitorOutputs;

        public ProbeMonitor(IHardwareDevice device)
        {
            // The device itself is used if it implements IRoutedHardwareDevice; otherwise the
            // interface is requested from it. A null device makes the GetInterface call throw.
            m_device = device as IRoutedHardwareDevice ?? device.GetInterface<IRoutedHardwareDevice>();
            if (m_device == null)
                throw new Exception("ProbeMonitor: cannot get required interfaces");
            m_monitorOutputs = new List<OutputType>() {OutputType.MON3};
        }

        public ProbeMonitor(IRoutedHardwareDevice device)
        {
            // The device is taken as given; it must be non-null, because the setters call it
            // without a check.
            m_device = device;
            m_monitorOutputs = new List<OutputType>() { OutputType.MON3 };
        }

        #region IProbeMonitor Members

        public virtual bool IsEnabled
        {
            get { return m_isEnabled; }
            set
            {
                if (m_isEnabled != value)
                {
                    m_isEnabled = value;
                    if (value)
                    {
                        // Enabling feeds RF1_2_PORT3 into AMP_IN and TO_RX_PRE_AMP into the MON3
                        // tap, both at 0.0. It then restores the stored level and unmutes MON3.
                        m_device.SetRoutingValue(OutputType.AMP_IN, InputType.RF1_2_PORT3, 0.0);
                        m_device.SetRoutingValue(OutputType.S_TO_MON3_TAP, InputType.TO_RX_PRE_AMP, 0.0);
                        m_device.SetLevel(OutputType.MON3, m_level);
                        m_device.MuteOutputs(m_monitorOutputs, false, false);
                    }
                    else
                    {
                        // Disabling clears both routings and mutes MON3; m_level keeps its value.
                        m_device.ClearRoutingValues(OutputType.AMP_IN);
                        m_device.ClearRoutingValues(OutputType.S_TO_MON3_TAP);
                        m_device.MuteOutputs(m_monitorOutputs, true, false);
                    }
                    // The routing, level and mute calls above take effect only with this single
                    // Apply.
                    m_device.Apply();
                    OnPropertyChanged("IsEnabled");
                }
            }
        }

        public virtual int Level
        {
            get { return m_level; }
            set
            {
                if (m_level != value)
                {
                    m_level = value;
                    // The level is sent even when monitoring is off, while MON3 stays muted.
                    m_device.SetLevel(OutputType.MON3, value);
                    m_device.Apply();
                    OnPropertyChanged("Level");
                }
            }
        }

        #endregion

        #region IPropertyChanged Members

        public virtual event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string name)
        {
            // Copied to a local so that a handler removed on another thread cannot leave a null
            // delegate between the check and the call.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }
}
