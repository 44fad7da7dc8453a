using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using StateChange = Common.Interfaces.Hardware.IBtStateMonitor.StateChange;

namespace Hardware.CommonHardware
{
    /// <summary>
    /// Rest of BaseBtStateMonitor: the Bluetooth I/O of each slot, polled by the dispatcher timer.
    /// Each poll decodes the status word of a module (BtDeviceState.Update); a newly connected
    /// module gets its first data page (sector 0, page 0: the serial) requested.
    /// </summary>
    public abstract unsafe partial class BaseBtStateMonitor
    {
        private readonly BtDeviceState[] m_states;

        /// <summary>
        /// One slot per Bluetooth controller; the monitor polls every updateTime ms while active.
        /// </summary>
        public BaseBtStateMonitor(int numberOfBtControllers, IBtHardwareDevice device, int updateTime)
        {
            m_device = device;
            m_btIo = new CBtIo*[numberOfBtControllers];
            m_states = new BtDeviceState[numberOfBtControllers];
            m_dispatcher = Dispatcher.CurrentDispatcher;
            m_onDataReadyDelegate = OnBtDataReady;
            m_onDataReadyHandle = GCHandle.Alloc(m_onDataReadyDelegate);
            m_dispatcherTimer = new DispatcherTimer(DispatcherPriority.Normal, m_dispatcher);
            m_dispatcherTimer.Interval = TimeSpan.FromMilliseconds(updateTime);
            m_dispatcherTimer.Tick += OnDispatcherTimerTick;
        }

        /// <summary>
        /// The state of a slot, created on first use with the Bluetooth index of the slot.
        /// </summary>
        public BtDeviceState GetBtDeviceState(int index)
        {
            lock (this)
            {
                if (m_states[index] == null)
                {
                    int btIndex;
                    byte statusAddress, address;
                    GetBtIoParams(index, &btIndex, &statusAddress, &address);
                    m_states[index] = CreateDeviceState(index, btIndex);
                }
                return m_states[index];
            }
        }

        /// <summary>
        /// Activating creates the I/O of every slot that has one and polls at once; the monitor is
        /// active only when at least one was created. Deactivating stops polling and forgets the
        /// states.
        /// </summary>
        private void SetActive(bool active)
        {
            lock (this)
            {
                if (active == m_isActive)
                    return;

                if (active)
                {
                    CModeSwitch* modeSwitch = m_device.ModeSwitch;
                    IntPtr onDataReady = Marshal.GetFunctionPointerForDelegate(m_onDataReadyDelegate);
                    for (int i = 0; modeSwitch != null && i < m_btIo.Length; i++)
                    {
                        int btIndex;
                        byte statusAddress, address;
                        if (m_btIo[i] == null && GetBtIoParams(i, &btIndex, &statusAddress, &address))
                        {
                            m_btIo[i] = CBtIo.Create(modeSwitch, btIndex, statusAddress, address, onDataReady, (void*)i);
                            m_isActive = true;
                        }
                    }
                    if (!m_isActive)
                        return;
                    Update();
                    m_dispatcherTimer?.Start();
                }
                else
                {
                    m_isActive = false;
                    m_dispatcherTimer?.Stop();
                    DestroyBtIo();
                    foreach (BtDeviceState state in m_states)
                        state?.Reset();
                }
            }
        }

        private void DestroyBtIo()
        {
            if (m_btIo == null)
                return;
            for (int i = 0; i < m_btIo.Length; i++)
            {
                if (m_btIo[i] != null)
                {
                    CBtIo.Destroy(m_btIo[i]);
                    m_btIo[i] = null;
                }
            }
        }

        /// <summary>
        /// Polls the status word of every slot. A change of connection is handled by
        /// OnConnectionChanged, a change of battery level is reported as Battery. A failed read
        /// counts as an error of the module.
        /// </summary>
        protected virtual void Update()
        {
            lock (this)
            {
                if (!m_isActive)
                    return;

                for (int i = 0; i < m_btIo.Length; i++)
                {
                    CBtIo* io = m_btIo[i];
                    if (io == null)
                        continue;

                    ushort status;
                    if (!io->ReadStatus(&status))
                    {
                        ProcessBtDeviceError(i, null);
                        continue;
                    }

                    BtDeviceState state = GetBtDeviceState(i);
                    bool wasConnected = state.IsConnected;
                    if (state.Update(status))
                    {
                        if (wasConnected != state.IsConnected)
                            OnConnectionChanged(i);
                        else
                            InvokeStateChanged(StateChange.Battery, i, GetEarside(i), this);
                    }

                    // A module's data is read once it connects, and again after its serial was set.
                    BtDeviceState.DataStates dataStatus = state.DataStatus;
                    if (state.IsConnected && (dataStatus == BtDeviceState.DataStates.Empty || dataStatus == BtDeviceState.DataStates.Modified))
                    {
                        CBtRequest request = new CBtRequest { sector = 0, page = 0, write = REQ_READ ? 1 : 0 };
                        state.DataStatus = BtDeviceState.DataStates.Busy;
                        if (io->Request(request, null))
                            ProcessBtRequestSent(i, &request);
                        else
                            state.DataStatus = dataStatus;
                    }
                }
            }
        }

        /// <summary>
        /// Answer of the Bluetooth I/O of slot (int)userData. Page 0 of sector 0 holds the serial,
        /// zero-terminated; a module without one has invalid data.
        /// </summary>
        private void OnBtDataReady(int btIndex, int response, CBtRequest request, aj* data, void* userData)
        {
            int index = (int)userData;
            lock (this)
            {
                if (response != 0)
                {
                    ProcessBtDeviceError(index, &request);
                    return;
                }
                if (request.write != 0)
                    return;

                BtDeviceState state = GetBtDeviceState(index);
                if (request.sector == 0 && request.page == 0)
                {
                    byte* page = (byte*)data;
                    int length = 0;
                    while (length < aj.Size && page[length] != 0)
                        length++;
                    state.Serial = length > 0 ? Encoding.ASCII.GetString(page, length) : null;
                    state.DataStatus = length > 0 ? BtDeviceState.DataStates.Valid : BtDeviceState.DataStates.Invalid;
                }

                ProcessBtDeviceSector(index, &request, (byte*)data);

                if (state.DataStatus == BtDeviceState.DataStates.Valid)
                {
                    UpdatePollTiming();
                    InvokeStateChanged(StateChange.IsReady, index, GetEarside(index), this);
                }
            }
        }

        protected bool IsResponsePending()
        {
            for (int i = 0; i < m_btIo.Length; i++)
            {
                if (m_btIo[i] != null && m_btIo[i]->PendingRequests > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Waits until the I/O of the slot (every slot for -1) has no request pending; false after
        /// timeout ms.
        /// </summary>
        protected bool WaitUntilNoRequests(int index, int timeout)
        {
            uint start = Module1.timeGetTime();
            while (true)
            {
                bool pending;
                lock (this)
                    pending = index < 0 ? IsResponsePending() : m_btIo[index] != null && m_btIo[index]->PendingRequests > 0;
                if (!pending)
                    return true;
                if (Module1.timeGetTime() - start > (uint)timeout)
                    return false;
                Thread.Sleep(10);
            }
        }

        protected void raise_StateChanged(StateChange state, int index, Earside? earside, IBtStateMonitor monitor)
        {
            m_stateChanged?.Invoke(state, index, earside, monitor);
        }

        /// <summary>
        /// Pairing is not supported here (see IsPairingSupported); a vendor layer that supports it
        /// overrides this.
        /// </summary>
        public virtual bool EnablePairing(int btIndexBitMask, bool enable)
        {
            return false;
        }

        public virtual void DebugCommand(string command, params object[] args)
        {
        }
    }
}
