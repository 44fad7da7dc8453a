/*
 * Polls a hardware device every 100 ms through a DispatcherTimer to read the patient response
 * state, and exposes it as IsPushed, raising PropertyChanged when it changes. IsEnabled acts as a
 * nesting counter: each true assignment increments it, each false assignment decrements it, and
 * the timer runs only while the count is above zero. When the last enable is released, polling
 * stops and IsPushed is forced back to false.
 */
#region Using directives

using Common.Interfaces;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using System;
using System.ComponentModel;
using System.Windows.Threading;

#endregion

namespace Cores.AudCore
{
    internal class PatientResponse : IPatientResponse
    {
        #region Private Variables

              private IHardwareDevice m_device;
              /// <summary>
              /// Counts enables. For example, setting true twice gives 2, setting false once leaves
              /// 1 and still enabled, and only a second false brings it to 0 and stops polling.
              /// </summary>
              private int     m_isEnabled;
              private bool    m_isPushed;

              private DispatcherTimer         m_dispatchTimer;

        #endregion

        #region Timer Methods

        private void TickHandler(object sender, EventArgs args)
        {
            bool     isPushed = false;

            // If the device is closed or the read throws, isPushed stays false, so a failure reads
            // as not pushed and may raise an IsPushed change.
            try
            {
            if (m_device.IsOpen)
            {
                isPushed = m_device.GetInterface<IAudHardwareDevice>().IsPatientResponsePushed;
            }
            }
            catch (Exception)
            {
            }

            //check for change
            if (m_isPushed != isPushed)
            {
                m_isPushed = isPushed;
                OnPropertyChanged("IsPushed");
            }

        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        #region Constructors

        public PatientResponse(IHardwareDevice device)
        {
            m_device = device;

            // A DispatcherTimer raises Tick on the dispatcher of the thread that creates it, so
            // TickHandler and its notifications run on that thread.
            m_dispatchTimer          = new DispatcherTimer();
            m_dispatchTimer.Tick    += TickHandler;
            m_dispatchTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
        }

        #endregion

        #region IPatientResponse interface

        public virtual bool IsEnabled
        {
            get { return m_isEnabled > 0; }
            set
            {
                if (value)
                {
                    m_isEnabled++;
                    // Only the first enable starts the timer and notifies; later enables just
                    // raise the count.
                    if (m_isEnabled == 1)
                    {
                        m_dispatchTimer.Start();
                        OnPropertyChanged("IsEnabled");
                    }
                }
                else if (m_isEnabled > 0)
                {
                    m_isEnabled--;
                    if (m_isEnabled <= 0)
                    {
                        OnPropertyChanged("IsEnabled");
                        m_dispatchTimer.Stop();
                        // Cleared so that the next enable starts from not pushed. IsPushed is
                        // announced even if it was already false.
                        m_isPushed = false;
                        OnPropertyChanged("IsPushed");
                    }
                }
            }
        }

        public virtual bool IsPushed
        {
            get { return m_isPushed; }
        }

        public virtual event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
