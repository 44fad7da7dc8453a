using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Windows.Threading;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using msclr;
using Common.SuiteTools;
using Common.Interfaces.Hardware;
using Common.Interfaces.Enums;
using StateChange = Common.Interfaces.Hardware.IBtStateMonitor.StateChange;

namespace Hardware.CommonHardware
{
    /// <summary>
    ///  Implements generic handling of bluetooth state monitor for vendor specific layers
    /// to inherit from.
    /// </summary>
    public abstract partial class BaseBtStateMonitor : IBtStateMonitor, IDisposable
    {
        /// <summary>
        /// Instances of this delegate are handed to native code, so they must stay referenced
        /// through m_onDataReadyHandle until Cleanup frees it.
        /// </summary>
        public unsafe delegate void OnBtDataReadyDelegate(int btIndex, int response, CBtRequest request, aj* data, void* userData);

        //
        // constructor and destructor
        //
        public BaseBtStateMonitor(int numberOfBtControllers, IBtHardwareDevice device) : this(numberOfBtControllers, device, 3000) { }

        private void Cleanup()
        {
            // dispatcher timer
            if (m_dispatcherTimer != null)
            {
                // The timer is stopped before the BtIo objects are destroyed, so a tick can no
                // longer call Update against them.
                m_dispatcherTimer.Stop();
                (m_dispatcherTimer as IDisposable)?.Dispose();
                m_dispatcherTimer = null;
            }

            // The data-ready handle is freed only after DestroyBtIo, so the delegate stays rooted
            // for as long as the BtIo objects exist.
            DestroyBtIo();

            // callbacks
            if (m_onDataReadyHandle.IsAllocated)
                m_onDataReadyHandle.Free();
            m_onDataReadyDelegate = null;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                Cleanup();
            else
                Cleanup();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        //
        // common IBtStateMonitor members
        //

        /// <summary>
        ///  Get hardware device associated with a state monitor
        /// </summary>
        public IBtHardwareDevice Device => m_device;

        public virtual BtDeviceState CreateDeviceState(int index, int btIndex) => new BtDeviceState(index, btIndex);
        public virtual Earside? GetEarside(int index) => null;

        /// <summary>
        ///  Gets or sets the state monitor update time, in ms.
        /// </summary>
        public int UpdateTime
        {
            get
            {
                // Reads 0 when there is no timer, for example after Cleanup. The setter then
                // ignores any value.
                int result = m_dispatcherTimer != null ? (int)m_dispatcherTimer.Interval.TotalMilliseconds : 0;

                GC.KeepAlive(this); return result;
            }
            set
            {
                // The equality check skips a needless write. Assigning Interval to a running
                // DispatcherTimer restarts its countdown, so repeated calls with the same value
                // would keep postponing the next tick.
                if (m_dispatcherTimer != null && UpdateTime != value)
                    m_dispatcherTimer.Interval = TimeSpan.FromMilliseconds(value);

                GC.KeepAlive(this);
            }
        }

        /// <summary>
        ///  Returns true if the denso bt hardware is initialized, active and ready.
        /// </summary>
        public virtual bool IsActive
        {
            [return: MarshalAs(UnmanagedType.U1)] get => m_isActive;
            set => SetActive(value);
        }

        /// <summary>
        ///  Returns true if the state monitor is connected to hardware.
        ///   <para>Note this is the same value as barcode queue empty</para>
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool IsConnected(int index)
        {
            lock (this)
            {
                if (!IsActive)
                    return false;

                // A negative index means all devices. The result is true only if every one of the
                // BtIoNumber slots is connected, and it is true when BtIoNumber is 0 and the
                // monitor is active. The recursive call re-enters the same lock, which Monitor
                // allows.
                if (index < 0)
                {
                    for (int i = 0; i < BtIoNumber; ++i)
                    {
                        if (!IsConnected(i))
                            return false;
                    }

                    return true;
                }

                bool result = GetBtDeviceState(index).IsConnected;

                GC.KeepAlive(this); return result;
            }
        }

        /// <summary>
        ///  Returns ready state of Bluetooth IO.
        ///  <para>State monitor is ready when there is no pending requests from
        ///  bluetooth IO's to the hardware server. If the BtIo is sending a sector
        ///  request, then it is not marked ready until all the data is received.</para>
        /// </summary>
        /// <param name="index">
        ///  state monitor client slot 0 - 4
        /// </param>
        /// <returns>
        ///  true if bluetooth I/O is not waiting on any comm link I/O requests.
        /// </returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool IsReady(int index)
        {
            lock (this)
            {
                // check that a barcode reader is connected
                if (!IsConnected(index))
                    return false;

                // if we are not requesting using a specific bt client, then we can
                // make infer based on rest of bt clients
                if (index < 0)
                {
                    for (int i = 0; i < BtIoNumber; ++i)
                    {
                        if (!IsReady(i))
                            return false;
                    }
                    return true;
                }

                // Only data states ordered after Busy count as ready, so the order of the
                // DataStates values matters here. Reordering that enum changes which devices
                // report ready.
                bool result = GetBtDeviceState(index).DataStatus > BtDeviceState.DataStates.Busy;

                GC.KeepAlive(this); return result;
            }
        }

        /// <summary>
        ///  Get serial string associated with Bluetooth device.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual string GetSerial(int index)
        {
            string result = GetBtDeviceState(index).Serial;

            GC.KeepAlive(this); return result;
        }

       
        /// <summary>
        ///  Set serial string of Bluetooth device.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="serial"></param>
        /// <returns></returns>
        public virtual void SetSerial(int index, string serial)
        {
            BtDeviceState state = GetBtDeviceState(index);

            lock (state)
            {
                // Only a real change marks the state Modified, which makes the update cycle read
                // the serial back, and raises Modified. The last connected serial is stored
                // on the device even when the value is unchanged.
                if (!Object.Equals(state.Serial, serial))
                {
                    state.Serial = serial;
                    // mark serial changed in bt device state so that serial is read back again during update cycle
                    state.DataStatus = BtDeviceState.DataStates.Modified;
                    Earside? earside = GetEarside(index);

                    InvokeStateChanged(StateChange.Modified, index, earside, this);
                }
                m_device.SetLastConnectedSerial(index, serial);
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        ///  gets the last connected barcode reader serial number - persists across disconnection.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual string GetLastConnectedSerial(int index)
        {
            // Returns null once the device reference is gone instead of calling into it.
            string result;

            // Have to protect against calls after the device has been freed
            if (m_device != null)
                result = m_device.GetLastConnectedSerial(index);
            else
                result = null;

            GC.KeepAlive(this); return result;
        }

        /// <summary>
        ///  gets the current batter charge level from the barcode reader.
        /// </summary>
        /// <param name="index"></param>
        /// <returns>
        ///  returns the value in the range of 0 to 100 percent.
        /// </returns>
        public virtual int? GetBatteryCharge(int index)
        {
            lock (this)
            {
                BtDeviceState state = GetBtDeviceState(index);

                // Gives null unless the monitor is active and the device is connected with a
                // non-negative raw reading, so callers never see a negative percentage.
                if (!IsActive || !state.IsConnected || state.Battery < 0)
                    return null;


                GC.KeepAlive(this); return Math.Min(100, TranslateBatteryCharge(index, state.Battery));

            }
        }

        /// <summary>
        ///  Returns true if device is currently allowing pairing.
        /// </summary>
        public virtual bool IsPairingSupported
        {
            [return: MarshalAs(UnmanagedType.U1)] get => false;
        }

        /// <summary>
        ///  Endable/disables pairing on adapter.
        /// </summary>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool ShowPairing() => false;

        /// <summary>
        ///  Connected state change notification event.
        /// </summary>
        public virtual event Action<StateChange, int, Earside?, IBtStateMonitor> StateChanged
        {
            // Synchronized takes the lock on this, the same lock used by IsConnected, IsReady and
            // GetBatteryCharge.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_stateChanged = (Action<StateChange, int, Earside?, IBtStateMonitor>)Delegate.Combine(m_stateChanged, value);
                GC.KeepAlive(this);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_stateChanged = (Action<StateChange, int, Earside?, IBtStateMonitor>)Delegate.Remove(m_stateChanged, value);
                GC.KeepAlive(this);
            }
        }

        //
        // vendor specific driver interface
        //
        public abstract int BtIoNumber { get; }

        [return: MarshalAs(UnmanagedType.U1)]
        public abstract unsafe bool GetBtIoParams(int index, int* btIndex, byte* statusAddress, byte* address);

        public abstract int GetBtIndex(Earside earside);

        //
        // internals
        //
        protected void OnDispatcherTimerTick(object sender, EventArgs eventArgs) => Update();

        /// <summary>
        /// Waits on all devices (index -1) with a 500 argument.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool WaitUntilNoRequests() => WaitUntilNoRequests(-1, 500);

        //
        // OnConnectionChanged() - handles notification to state monitor client
        // and device on connection or disconnection
        // 
        protected virtual void OnConnectionChanged(int index)
        {
            // The state is reset before the poll timing is recomputed and listeners are told. That
            // way, both see a disconnected device as cleared.
            if (!IsConnected(index))
            {
                GetBtDeviceState(index).Reset();
            }

            UpdatePollTiming();

            Earside? earside = GetEarside(index);
            InvokeStateChanged(StateChange.IsConnected, index, earside, this);

            // The device is notified last, using the hardware bt index rather than the slot index.
            m_device.OnBtConnected(GetBtDeviceState(index).BtIndex, IsConnected(index));
        }

        /// <summary>
        /// Chooses the poll interval from the states of all devices. It is 100 ms while all are
        /// ready and a response is pending, 5000 ms while all are ready and idle, and 500 ms while
        /// any device is not ready.
        /// </summary>
        protected void UpdatePollTiming()
        {
            // update update-time
            if (IsReady(-1))
            {
                if (IsResponsePending())
                    UpdateTime = 100;
                else
                    UpdateTime = 5000;
            }
            else
                UpdateTime = 500;
        }

        protected void InvokeStateChanged(StateChange state, int index, Earside? earside, IBtStateMonitor monoitor)
        {
            // Calls from other threads are queued with BeginInvoke and return at once, so
            // listeners run later on the dispatcher thread. On the dispatcher thread, listeners
            // run synchronously inside the caller's lock.
            if (InvokeRequired)
                m_dispatcher.BeginInvoke(new Action<StateChange, int, Earside?, IBtStateMonitor>(this.raise_StateChanged), 
                    new object[] { state, index, earside, this });
            else
                raise_StateChanged(state, index, earside, this);
        }

        /// <summary>
        /// Scales the raw reading so that 85 maps to 100 percent. For example, 42 gives (int)(42 *
        /// 1.176...) = 49, and 90 gives 105, which GetBatteryCharge clamps to 100.
        /// </summary>
        protected virtual int TranslateBatteryCharge(int index, int battery) => (int)(battery * (100.0 / 85));

        protected virtual unsafe void ProcessBtRequestSent(int index, CBtRequest* request)
        {
            // Polling is retimed only when a response is outstanding, which selects the 100 ms
            // rate once all devices are ready.
            if (IsResponsePending())
                UpdatePollTiming();
        }

        protected virtual unsafe void ProcessBtDeviceSector(int index, CBtRequest* request, byte* readData)
        {
            // If the bt device got disconnected, mark it as inactive
            if (request->sector == 0 && request->page == 0)
            {
                BtDeviceState state = GetBtDeviceState(index);

                // the serial number is used to determine connection state of device, it can be
                // null if there is no serial number stored in scanner
                if (state.DataStatus == BtDeviceState.DataStates.Invalid)
                {
                    state.Serial = null;
                    UpdatePollTiming();
                    Earside? earside = GetEarside(index);
                    InvokeStateChanged(StateChange.IsReady, index, earside, this);
                }
            }
        }

        protected virtual unsafe void ProcessBtDeviceError(int index, CBtRequest* request)
        {
            // The connected flag is captured before Reset, because Reset clears it. Without this,
            // a device that dropped with an error would never raise IsConnected.
            bool wasConnected = GetBtDeviceState(index).IsConnected;
            GetBtDeviceState(index).Reset();

            // If bluetooth driver is in the middle of a communication and BTIo object is deleted,
            // the callback for the failed request will come back with comm err status.
            // There is a chance that the client might be using the Bluetooth I/Os after the
            // communication error callback, in this case we need to create new BtIo's in response.
            if (wasConnected)
                OnConnectionChanged(index);

            UpdatePollTiming();
        }

        protected bool InvokeRequired
        {
            // With no dispatcher this is always false, so events are raised on the calling thread.
            [return: MarshalAs(UnmanagedType.U1)] get => (m_dispatcher != null) && (m_dispatcher.Thread != Thread.CurrentThread);
        }

        private Action<StateChange, int, Earside?, IBtStateMonitor> m_stateChanged;
        public BaseBtStateMonitor.OnBtDataReadyDelegate m_onDataReadyDelegate;
        protected Dispatcher m_dispatcher;

        protected DispatcherTimer m_dispatcherTimer;
        protected IBtHardwareDevice m_device;
        protected bool m_isActive, m_debugMode;

        protected GCHandle m_onDataReadyHandle;
        public static bool REQ_WRITE = true, REQ_READ = false;

        unsafe protected CBtIo*[] m_btIo;
    }
}
