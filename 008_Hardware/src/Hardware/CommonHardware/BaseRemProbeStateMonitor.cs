/*
 * Polls probe state on a dispatcher timer and gives default answers to every probe query. The
 * constructor captures the application's dispatcher and builds a timer whose ticks call the
 * overridable Update. Setting IsActive to true runs Update once and starts the timer, and setting
 * it to false stops the timer. Derived monitors override the queries and Update, and report
 * changes through InvokeStateChanged, which moves the event onto the dispatcher thread when it is
 * called from another thread. Dispose stops and drops the timer, after which UpdateTime reads 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Threading;

using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;

namespace Hardware.CommonHardware
{
    public partial class BaseRemProbeStateMonitor : IRemProbeStateMonitor, IDisposable
    {
        /// <summary>
        /// updateTimeMs is the tick interval in milliseconds, so 3000 gives a three-second poll;
        /// the timer is created stopped and starts only when IsActive becomes true.
        /// </summary>
        public BaseRemProbeStateMonitor(int updateTimeMs)
        {
            m_isActive = false;

            // Needs a running WPF Application; the dispatcher captured here later decides whether
            // InvokeStateChanged must queue the event.
            m_dispatcher = Application.Current.Dispatcher;
            m_dispatcherTimer = new DispatcherTimer();
            m_dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, updateTimeMs);
            m_dispatcherTimer.Tick += OnDispatcherTimerTick;
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Defaults to polling every 3000 ms.
        /// </summary>
        public BaseRemProbeStateMonitor()
            : this(3000)
        {
        }

        private void DestroyDispatcherTimer()
        {
            // The field is read once into a local so the null check and Stop act on the same
            // instance; clearing the field afterwards makes a second call do nothing.
            DispatcherTimer dispatcherTimer = m_dispatcherTimer;

            if (dispatcherTimer != null)
            {
                dispatcherTimer.Stop();
                (m_dispatcherTimer as IDisposable)?.Dispose();
                m_dispatcherTimer = null;
            }
        }

        private void DestroyInternals()
        {
            DestroyDispatcherTimer();
        }

        public int UpdateTime
        {
            get
            {
                // The getter returns the interval cut to whole milliseconds, or 0 once the timer
                // has been destroyed.
                DispatcherTimer timer = m_dispatcherTimer;
                int result = 0;
                if (timer != null)
                {
                    TimeSpan span = timer.Interval;
                    result = (int)span.TotalMilliseconds;
                }
                GC.KeepAlive(this);
                return result;
            }
            set
            {
                // The assignment is skipped when the value is unchanged or the timer is gone.
                if ((m_dispatcherTimer != null) && (UpdateTime != value))
                {
                    m_dispatcherTimer.Interval = TimeSpan.FromMilliseconds(value);
                }
                GC.KeepAlive(this);
            }
        }

        public virtual bool IsActive
        {
            get
            {
                return m_isActive;
            }

            set
            {
                // The instance lock serialises toggles, and the change check turns a repeated set
                // of the same value into a no-op, so the timer is not started or stopped twice.
                lock (this)
                {
                    if (m_isActive != value)
                    {
                        m_isActive = value;
                        if (value == true)
                        {
                            // Update runs at once so state is current without waiting a full
                            // interval for the first tick.
                            Update();
                            m_dispatcherTimer.Start();
                        }
                        else
                        {
                            m_dispatcherTimer.Stop();
                        }
                    }
                }
                GC.KeepAlive(this);
            }
        }

        public virtual bool IsConnected(Earside earside)
        {
            // By default nothing is connected or ready; derived monitors override these queries.
            return false;
        }

        public virtual bool IsReady(Earside earside)
        {
            return false;
        }

        public virtual bool? IsCalibrated(Earside earside)
        {
            // Calibration, serials and battery charge default to null, meaning no value until a
            // derived monitor supplies one.
            return null;
        }

        public virtual string GetSerial(Earside earside)
        {
            return null;
        }

        public virtual string GetLastConnectedSerial(Earside earside)
        {
            return null;
        }

        public virtual int? GetBatteryCharge(Earside earside)
        {
            return null;
        }

        public virtual event Action<IRemProbeStateMonitor.StateChange, Earside, IRemProbeStateMonitor> StateChanged
        {
            add
            {
                // Handlers are combined and removed under the same instance lock as IsActive, so
                // subscriptions from several threads are not lost.
                lock (this)
                {
                    m_StateChanged = (Action<IRemProbeStateMonitor.StateChange, Earside, IRemProbeStateMonitor>)Delegate.Combine(m_StateChanged, value);
                }
                GC.KeepAlive(this);
            }

            remove
            {
                lock (this)
                {
                    m_StateChanged = (Action<IRemProbeStateMonitor.StateChange, Earside, IRemProbeStateMonitor>)Delegate.Remove(m_StateChanged, value);
                }
                GC.KeepAlive(this);
            }
        }

        //from IRemProbeStateMonitor
        public virtual bool IsPairingSupported
        {
            get
            {
                // Pairing is unsupported by default: ShowPairing does nothing and EnablePairing
                // returns false.
                return false;
            }
        }

        //from IRemProbeStateMonitor
        public virtual void ShowPairing()
        {
        }

        //from IRemProbeStateMonitor
        public virtual bool EnablePairing(Earside earside, bool enable)
        {
            return false;
        }

        //from IRemProbeStateMonitor
        public virtual void DebugCommand(string command, params object[] args)
        {
        }

        protected void InvokeStateChanged(IRemProbeStateMonitor.StateChange state, Earside earside, IRemProbeStateMonitor monitor)
        {
            // The event always carries this instance as its monitor argument. Off the dispatcher
            // thread the raise is queued with BeginInvoke and the call returns before any handler
            // runs.
            if (InvokeRequired)
            {
                m_dispatcher.BeginInvoke(new Action<IRemProbeStateMonitor.StateChange, Earside, IRemProbeStateMonitor>(raise_StateChanged), state, earside, this);
            }
            else
            {
                raise_StateChanged(state, earside, this);
            }
        }

        protected virtual void Update()
        {
        }

        protected bool InvokeRequired
        {
            get
            {
                // True only when a dispatcher was captured and the caller is on another thread;
                // without a dispatcher, events are raised inline.
                bool result = (m_dispatcher != null) && (m_dispatcher.Thread != System.Threading.Thread.CurrentThread);
                GC.KeepAlive(this);
                return result;
            }
        }

        protected void OnDispatcherTimerTick(object sender, EventArgs eventArgs)
        {
            // Ticks arrive on the dispatcher thread, so overrides of Update run there.
            Update();
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            // Both branches run the same teardown, stopping and dropping the timer.
            if (disposing)
            {
                DestroyInternals();
            }
            else
            {
                DestroyInternals();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Finalization is suppressed because the timer has already been released.
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Backing delegate for StateChanged, changed only under the instance lock.
        /// </summary>
        private Action<IRemProbeStateMonitor.StateChange, Earside, IRemProbeStateMonitor> m_StateChanged;
        protected Dispatcher m_dispatcher;
        protected DispatcherTimer m_dispatcherTimer;

        protected bool m_isActive;
    }
}
