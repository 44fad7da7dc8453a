/*
 * Keeps the state of an RMS reading taken from a BaseAudiometer: the signal type, the frequency,
 * an active flag and the latest RMS value, along with native input-producer, reader and filter
 * pointers. The constructor sets all of these native pointers to null. SignalType and Rms raise
 * PropertyChanged only when the stored value actually changes. Both audiometer event handlers and
 * both Dispose paths call Deactivate, so every teardown goes through that one method.
 */
#region Using directives

using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using System;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Threading;

#pragma warning disable 1591

#endregion

namespace Cores.AudCore
{
    public partial class AudiometerRmsReader : IAudiometerRmsReader, IDisposable
    {
        #region Private Variables

               /// <summary>
               /// Set once by the constructor and never replaced in the code here.
               /// </summary>
               protected BaseAudiometer                     m_audiometer;

               protected DispatcherTimer                    m_dispatchTimer;
               protected SignalType                        m_signalType;
               protected bool                              m_isActive;
               protected int                               m_frequency;

               /// <summary>
               /// These native pointers are null after construction, so any code that uses them
               /// must allow for null until they are assigned.
               /// </summary>
               protected unsafe CPixInputProducer    *     m_inputProducer;
               protected unsafe CPixAudioReader      *     m_pixAudioReader;
               protected unsafe CPixRMSFilter        *     m_rmsFilter;
               protected unsafe CIIRFilter           *     m_iirFilter;

               //output fields
               private double  m_rms;


        #endregion

        #region Constructors
        public unsafe AudiometerRmsReader(BaseAudiometer audiometer)
        {
            m_audiometer = audiometer;

            m_isActive        = false;
            m_frequency = 0;

            m_inputProducer   = null;
            m_pixAudioReader  = null;
            m_rmsFilter       = null;
            m_iirFilter       = null;

            // Rms starts at this value, and its setter raises PropertyChanged only on a change.
            // Setting Rms to -120 before any other value therefore raises no event.
            m_rms             = -120;
        }

        /// <summary>
        /// Any event from the audiometer routed here switches the reader off through Deactivate.
        /// </summary>
        private void Audiometer_EventOccurred()
        {
            Deactivate();
        }

        #endregion

        #region Properties

        public bool IsActive
        {
            get { return m_isActive; }
        }

        public virtual SignalType SignalType
        {
            get
            {
                return m_signalType;
            }
            set
            {
                // Comparing first means assigning the current value again sends no notification.
                if (m_signalType != value)
                {
                    m_signalType = value;
                    OnPropertyChanged("SignalType");
                }
            }
        }

        /// <summary>
        /// Has no setter in the code here, so it reads 0 from the constructor unless m_frequency is
        /// assigned elsewhere in the class.
        /// </summary>
        public virtual int Frequency
        {
            get { return m_frequency; }

        }


        public virtual double Rms
        {
            get
            {
                return m_rms;
            }
            // Private, so only the reader itself publishes new RMS values; listeners learn of them
            // through PropertyChanged("Rms").
            private set
            {
                if (m_rms != value)
                {
                    m_rms = value;
                    OnPropertyChanged("Rms");
                }
            }
        }


        #endregion

        #region System.ComponentModel.INotifyPropertyChanged

        public virtual event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        }

        #endregion

        #region System.IDisposable

        private void Audiometer_InputReset()
        {
            Deactivate();
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
        {
            // Both branches call Deactivate, so disposing with true or false tears down the same
            // way.
            if (disposing)
            {
                Deactivate();
            }
            else
            {
                //do not destroy the shared audiometer!
                Deactivate();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Tells the runtime that cleanup has already run, so it does not also finalize this
            // object.
            GC.SuppressFinalize(this);
        }

        #endregion

    }
}
#pragma warning restore 1591
