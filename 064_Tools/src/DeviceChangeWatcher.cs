/*
 * Watches for device arrival and removal and reports each change to subscribers on a timer. Start
 * records the interval and builds a control object through Init. The timer handler then reads the
 * arrival flag and the matching inserted or removed list from that object. It raises both the
 * plain and the extended event, then empties the list it reported. Stop, Dispose and the finalizer
 * all tear the control object down through Destroy. All timer-side work runs under a lock on the
 * control object.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Management;
using System.Timers;

namespace Tools
{
    public unsafe partial class DeviceChangeWatcher : global::System.IDisposable
    {
        /// <summary>
        /// The arrived flag comes from the control object's state: true reports the inserted list,
        /// false the removed list.
        /// </summary>
        public delegate void DeviceChangedDelegate(bool arrived);
        public delegate void DeviceChangedDelegateEx(bool arrived, IEnumerable<Device>  devices);

        /// <summary>
        /// Synchronized accessors lock on this instance, so concurrent subscribe and unsubscribe
        /// calls cannot lose a handler.
        /// </summary>
        public virtual event DeviceChangedDelegate DeviceChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_DeviceChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_DeviceChanged -= value;
            }
        }

        public virtual event DeviceChangedDelegateEx DeviceChangedEx
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_DeviceChangedEx += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_DeviceChangedEx -= value;
            }
        }

        public void Start()
        {
            Start(1000);
        }

        /// <summary>
        /// A non-null control object means the watcher is already running, so it is destroyed first
        /// and a restart never leaves two timers active. The interval is stored before Init runs.
        /// </summary>
        public void Start(int checkIntervalMs)
        {
            if (m_ctrl != null)
                Destroy();
            m_time = checkIntervalMs;
            Init(checkIntervalMs);
        }
        
        public void Stop()
        { 
            Destroy();
        }

        private void Destruct()
        {
            Destroy();
        }

        public class Device
        {
            public string Name;
            public string Id;
        }

        public DeviceChangeWatcher()
        {
            m_ctrl = null;
            m_time = 0;
        }

        /// <summary>
        /// The timer is disabled before the handlers run, so a slow handler does not receive
        /// overlapping Elapsed calls. The handlers run while the lock on ctrl is held, so any other
        /// code locking ctrl waits until they return.
        /// </summary>
        private void OnTimerEvent(object source, ElapsedEventArgs e)
        {  
            DeviceChangeCtrl ctrl = (DeviceChangeCtrl)m_ctrl;
            lock (ctrl)
            {
                ctrl.m_timer.Enabled = false;
                raise_DeviceChanged(ctrl.m_state);
                bool arrived = ctrl.m_state;
                // The same list instance passed to subscribers is cleared right after they return.
                // A handler that keeps the enumerable for later will find it empty.
                IEnumerable<Device> ev = arrived ? ctrl.m_inserted : ctrl.m_removed;
                raise_DeviceChangedEx(arrived, ev);

                if (ctrl.m_state)
                    ctrl.m_inserted.Clear();
                else
                    ctrl.m_removed.Clear();
            }
        }

        /// <summary>
        /// The delegate is copied to a local first, so an unsubscribe between the null check and
        /// the call cannot cause a null invocation.
        /// </summary>
        protected virtual void raise_DeviceChanged(Boolean arrived) 
        {
            DeviceChangedDelegate DeviceChanged = m_DeviceChanged;
            if (DeviceChanged != null)
                DeviceChanged(arrived);
        }

        protected virtual void raise_DeviceChangedEx(Boolean arrived, IEnumerable<DeviceChangeWatcher.Device> devices) 
        {
            DeviceChangedDelegateEx DeviceChangedEx = m_DeviceChangedEx;
            if (DeviceChangedEx != null)
                DeviceChangedEx(arrived, devices);
        }

        ~DeviceChangeWatcher()
        {
            Dispose(false);
        }

        /// <summary>
        /// Both branches end in Destroy, because Destruct only forwards to it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                Destruct();
            else
                Destroy();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private DeviceChangedDelegate m_DeviceChanged;
        private DeviceChangedDelegateEx m_DeviceChangedEx;
        /// <summary>
        /// Typed as object and cast to DeviceChangeCtrl in the timer handler. Null means not
        /// started, which Start checks before deciding to tear down.
        /// </summary>
        private Object m_ctrl;
        private Int32 m_time;
    }
}
