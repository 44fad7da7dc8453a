/*
 * Adds Bluetooth handling to an Avant audiometer device: a bit mask of Bluetooth power switches,
 * product data read from and written to device memory with a CRC, and a delayed shutdown.
 * TurnBtPower and OnBtConnected set bits in m_btSwitches through TranslateBtPowerBits.
 * StartBTShutdownTimer collects bits in m_btCloseSwitches and starts a 30 second dispatcher timer;
 * its tick clears those bits through ShutdownBT and then stops the timer. ShutdownBT writes only
 * when the mask differs from m_prevBtSwitches, opening the device for the write. Product data is
 * read lazily through BtProductData and replaced with a fresh block when the size or CRC check
 * fails.
 */
using System;
using System.Runtime.InteropServices;
using Common.Interfaces.Hardware;
using Seldavex.MvvmTools;
using System.Windows.Threading;
using System.Runtime.CompilerServices;

namespace Hardware.CommonHardware
{
    /// <summary>
    /// AvantCommonHardware implementation of Audiometer devices such as Elvis or AIS.
    /// </summary>
    public abstract unsafe partial class BtAvantHardwareDevice : AvantHardwareDevice, IBtHardwareDevice
    {
        protected uint m_productDataAddress = uint.MaxValue;
        /// <summary>
        /// The wanted power mask; m_prevBtSwitches is the mask ShutdownBT compares against, and
        /// m_btCloseSwitches holds the bits waiting for the shutdown timer.
        /// </summary>
        protected int m_btSwitches = 0;
        protected int m_prevBtSwitches = 0;
        protected int m_btCloseSwitches = 0;
        protected bool m_btResetDone = false;
        protected DateTime m_lastPowerUpdate;
        protected CBtProductData* m_btProductData = null;
        /// <summary>
        /// Index 0 is read by IsFFPowered and index 2 by IsUSB3Powered.
        /// </summary>
        protected double[] m_power = new double[3];

        public byte m_btAddress = 0x48;
        public byte m_powerAddress = 0x47;

        public DispatcherTimer m_btShutdownTimer;


        protected abstract CBtProductData* CreateBtProductData();


        /// <summary>
        /// Derived classes must override this!
        /// </summary>
        protected virtual Byte TranslateBtPowerBits(int btIndex)
        {
            // Each index gets a bit two places above the previous one: index 0 gives 1, index 1
            // gives 4, index 3 gives 64. The byte result covers indexes 0 to 3.
            return (Byte)(1 << (btIndex * 2)); // i.e. 0b0001 or 0b0100
        }


        // We can check the power here!
        protected bool IsFFPowered
        {
            get 
            {
                // True only when UpdatePower succeeds and the first reading is above 1.0.
                if (UpdatePower(null))
                {
                    if (m_power[0] > 1.0)
                        return true;
                }

                return false;
            }
        }


        protected bool IsUSB3Powered
        {
            get
            {
                if (UpdatePower(null))
                {
                    // True only when UpdatePower succeeds and the third reading is below 1.0.
                    if (m_power[2] < 1.0)
                        return true;
                }

                return false;
            }
        }


        /// <summary>
        /// Returns null while the device is closed; otherwise the block is read once and then
        /// reused.
        /// </summary>
        protected virtual CBtProductData* BtProductData
        {
            get
            {
                if (!IsOpen)
                    return null;

                if (m_btProductData == null)
                    ReadBtProductData();

                return m_btProductData;
            }
        }


        /// <summary>
        /// The expected size comes from a freshly created block, and m_size + 12 bytes are read
        /// from the product data address. The data counts as valid only if the stored size matches
        /// and the stored CRC equals the CRC32 of m_size bytes starting at m_connectedSerial, or 0
        /// when the size is 0. After a CRC or size mismatch a fresh block replaces the read one;
        /// after a failed read the new block is kept as it is.
        /// </summary>
        protected virtual bool ReadBtProductData()
        {
            if (!IsOpen)
                return false;

            CBtProductData* tmpBtData = CreateBtProductData();
            m_btProductData = tmpBtData;
            int size = tmpBtData->m_size;

            if (Toolset.ReadDeviceArray(m_modeSwitch, tmpBtData, tmpBtData->m_size + 12, (int)m_productDataAddress) == false)
            {
                GC.KeepAlive(this);
                return false;
            }

            if (m_btProductData->m_size == size && m_btProductData->m_crc == (m_btProductData->m_size == 0 ? 0 : Toolset.CalcCRC32(&m_btProductData->m_connectedSerial, m_btProductData->m_size, 0)))
                return true;

            CBtProductData.Destroy(m_btProductData);
            m_btProductData = CreateBtProductData();
            return false;
        }


        /// <summary>
        /// Requires an existing block. The CRC is recomputed the same way the read checks it, so a
        /// block written here passes the next ReadBtProductData.
        /// </summary>
        protected virtual bool WriteBtProductData()
        {
            int num = (int)(m_btProductData->m_size + 12);
            m_btProductData->m_crc = m_btProductData->m_size == 0 ? 0 : Toolset.CalcCRC32(&m_btProductData->m_connectedSerial, m_btProductData->m_size, 0);
            bool success = (bool)Toolset.WriteDeviceArray(m_modeSwitch, (void*)m_btProductData, num, (int)m_productDataAddress);
            GC.KeepAlive(this);
            return success;
        }


        /// <summary>
        /// Derived class ctor.
        /// </summary>
        public BtAvantHardwareDevice(IHardware hardware, ProductType productType) : base(hardware, productType)
        {
            m_btSwitches = 0;
            m_prevBtSwitches = 0;
            m_btCloseSwitches = 0;
        }


        public BtAvantHardwareDevice(IHardware hardware, params ProductType[] productTypes) : base(hardware, productTypes)
        {
            m_btSwitches = 0;
            m_prevBtSwitches = 0;
            m_btCloseSwitches = 0;
        }


        /// <summary>
        /// The pointer is cleared after Destroy, so a second call does not free the block again.
        /// </summary>
        private void DestroyThis()
        {
            CloseEx(true);
            if (m_btProductData != null)
            {
                CBtProductData.Destroy(m_btProductData);
                m_btProductData = null;
            }
        }


        public override CModeSwitch* CreateModeSwitch(string deviceId, DeviceChangeDelegate changeDelegate, DeviceErrorDelegate errorDelegate)
        {
            CModeSwitch* modeSwitch = base.CreateModeSwitch(deviceId, changeDelegate, errorDelegate);
            modeSwitch->m_btCount = 6;
            return modeSwitch;
        }


        /// <summary>
        /// Touches no hardware and always reports success; it only records the quick-open flag and
        /// resets the reset marker.
        /// </summary>
        public override bool Open([MarshalAs(UnmanagedType.I1)] bool quickOpen)
        {
            m_isQuickOpen = quickOpen;
            m_btResetDone = false;
            return true;
        }


        public override void Close()
        {
            m_btResetDone = false;
            CloseEx(false);
        }


        public double[] Power
        {
            get
            {
                return m_power;
            }
        }


        public void StartBTShutdownTimer(int btSwitches)
        {
            // Bits are ORed in, so repeated calls add to the pending set; an empty set does not
            // start the timer.
            m_btCloseSwitches |= btSwitches;

            if (m_btCloseSwitches != 0)
            {
                // Start the shutdown timer!
                if (m_btShutdownTimer == null)
                {
                    // The timer is created once and reused until StopBTShutdownTimer drops it.
                    m_btShutdownTimer = new DispatcherTimer();
                    m_btShutdownTimer.Interval = TimeSpan.FromSeconds(30);
                    m_btShutdownTimer.Tick += OnBTShutdownTimerTick;
                }

                m_btShutdownTimer.Start();
            }

            GC.KeepAlive(this);
        }


        public bool StopBTShutdownTimer()
        {
            return StopBTShutdownTimer(m_btCloseSwitches);
        }


        /// <summary>
        /// Clears the given bits from the pending set and stops and drops the timer only when no
        /// pending bits remain. For example, with 0b0101 pending, stopping 0b0001 leaves 0b0100,
        /// keeps the timer running and returns false. It also returns false when no timer exists.
        /// </summary>
        public bool StopBTShutdownTimer(int btSwitches)
        {
            // Shares the lock with ShutdownBT so the pending mask is not changed halfway through a
            // shutdown.
            lock(this)
            {
                if (m_btShutdownTimer == null)
                    return false;

                m_btCloseSwitches &= ~btSwitches;

                if ((m_btCloseSwitches & ~btSwitches) == 0)
                {
                    m_btShutdownTimer.Stop();
                    m_btShutdownTimer = null;
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Force clears every switch; otherwise only the pending bits are cleared, so 0b0101 with
        /// 0b0100 pending becomes 0b0001. The pending set is emptied either way, and nothing is
        /// written when the result equals m_prevBtSwitches.
        /// </summary>
        public void ShutdownBT([MarshalAs(UnmanagedType.I1)] bool force)
        {
            lock (this)
            {
                if (force)
                    m_btSwitches = 0;
                else
                    m_btSwitches &= ~m_btCloseSwitches;

                m_btCloseSwitches = 0;

                // No need to write anything?
                if (m_btSwitches == m_prevBtSwitches)
                    return;

                // The device is opened only for this write, and the write is skipped if the helper
                // does not report it open.
                using (OpenDeviceHelper open = new OpenDeviceHelper(this))
                {
                    if (open.IsOpen)
                        UpdateBtSwitches();
                }
            }
        }


        /// <summary>
        /// Triggered when shutdown timer ticks
        /// </summary>
        public void OnBTShutdownTimerTick(object sender, EventArgs eventArgs)
        {
            // ShutdownBT empties m_btCloseSwitches, so the call below passes 0, finds nothing
            // pending, and stops and drops the timer.
            ShutdownBT(false);
            StopBTShutdownTimer(m_btCloseSwitches);
        }


        /// <summary>
        /// Switching off also cancels any pending shutdown for that slot. The mask is written
        /// straight away, without opening the device as ShutdownBT does.
        /// </summary>
        public virtual void TurnBtPower(int btIndex, [MarshalAs(UnmanagedType.I1)] Boolean powerOn)
        {
            Byte offBits = TranslateBtPowerBits(btIndex);

            if (powerOn)
                m_btSwitches |= offBits;
            else
            {
                m_btSwitches &= ~offBits;
                m_btCloseSwitches &= ~offBits;
            }

            UpdateBtSwitches();
        }


        /// <summary>
        /// Sets the bit in both the current and the previous mask, so connecting alone causes no
        /// write, while a later shutdown of that slot differs from the previous mask and is
        /// written. A disconnect changes nothing.
        /// </summary>
        public virtual void OnBtConnected(int btIndex, [MarshalAs(UnmanagedType.I1)] bool isConnected)
        {
            if (isConnected)
            {
                byte offBits = TranslateBtPowerBits(btIndex);
                m_btSwitches |= offBits;
                m_prevBtSwitches |= offBits;
            }
        }


        public override CModeSwitch* ModeSwitch
        {
            get { return m_modeSwitch; }
        }


        /// <summary>
        /// Serials sit in fixed 18-byte slots starting at m_connectedSerial, so index 2 starts at
        /// byte 36. A slot whose first byte is zero is empty and gives null; otherwise the bytes up
        /// to the null terminator become the string.
        /// </summary>
        public virtual string GetLastConnectedSerial(int btIndex)
        {
            if (!IsOpen)
                return null;

            byte* dev = (byte*)&(BtProductData->m_connectedSerial) + btIndex * 18;

            if (*dev != 0)
                return new string((SByte*)dev);

            return null;
        }


        /// <summary>
        /// DestroyThis runs inside try so the base Dispose still runs if closing or freeing throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                DestroyThis();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
