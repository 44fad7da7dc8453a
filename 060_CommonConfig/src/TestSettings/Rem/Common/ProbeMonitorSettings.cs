/*
 * Holds whether the probe monitor is on and its level, off and 70 by default. Both setters return
 * early on an unchanged value and call OnPropertyChanged only after storing a new one. Level
 * accepts any int, with no range check.
 */
using System;
using Common.Interfaces;
using Newtonsoft.Json;

namespace Common.Config.TestSettings.Rem.Common
{
    public class ProbeMonitorSettings : Settings
    {
        private bool m_isEnabled;
        public bool IsEnabled
        {
            get { return m_isEnabled; }
            set
            {
                if (value.Equals(m_isEnabled))
                {   
                    return;
                }

                m_isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }
        
        public int Level
        {
            get { return m_level; }
            set
            {
                if (value == m_level)
                {
                    return;
                }

                m_level = value;
                OnPropertyChanged(nameof(Level));
            }
        }

        private int m_level = 70;
    }
}
