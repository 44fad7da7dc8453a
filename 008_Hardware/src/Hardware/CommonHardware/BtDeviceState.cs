using System;

using TObject = System.Object;
using Int32 = System.Int32;
using UInt32 = System.UInt32;
using CHAR = System.SByte;
using BOOLEAN = System.Boolean;
using ULONG = System.UInt32;
using HANDLE = System.IntPtr;
using LONG = System.Int32;
using UOBJECT = System.Object;
using FLOAT = System.Double;
using BYTE = System.Byte;
using INT32 = System.Int32;
using INTVOID = System.Int32;
using TRUE = System.Boolean;
using FALSE = System.Boolean;
using INT16 = System.Int16;
using UINT16 = System.UInt16;
using UINT32 = System.UInt32;
using Short = System.Int16;
using UInt16 = System.UInt16;

namespace Hardware.CommonHardware
{
    /// <summary>
    /// Состояние устройства (тег или сеть) беспроводного радиомаяка
    /// </summary>
    public class BtDeviceState : IDisposable
    {
        /// <summary>
        /// Инициализация объекта
        /// </summary>
        /// <param name="index">Номер устройства в полной инициализации</param>
        /// <param name="btIndex">Номер устройства в порту</param>
        public BtDeviceState(int index, int btIndex)
        {
            m_isConnected = false;
            m_battery = 0;
            m_dataStatus = DataStates.Empty;
            m_connectTime = 0u;
            m_batteryTime = 0u;

            Index = index;
            BtIndex = btIndex;

            // Reset sets the battery to -1 and clears the serial, while the times set above stay
            // at zero. Reset is virtual, so a derived override runs here before that class's
            // constructor body.
            Reset();
        }

        /// <summary>
        /// Номер устройства в полной инициализации
        /// </summary>
        public Int32 Index;

        /// <summary>
        /// Номер устройства в порту
        /// </summary>
        public Int32 BtIndex;

        /// <summary>
        /// Состояния обработки данных по тэгу
        /// </summary>
        public enum DataStates
        {
            /// <summary>Данные не получены. Момент переключения DATAIND</summary>
            Empty = 0,
            /// <summary>Data requested from the device, not received yet</summary>
            Busy = 1,
            /// <summary>Данные разобраны фоновой задачей</summary>
            Parsed = 2,
            /// <summary>Некорректное значение</summary>
            Invalid = 3,
            /// <summary>Корректное значение</summary>
            Valid = 4,
            /// <summary>Изменены заводские установки датчика с помощью задачи</summary>
            Modified = 5
        };

        /// <summary>
        /// Доступ к состоянию соединения
        /// </summary>
        public BOOLEAN IsConnected
        {
            get
            {
                // All properties and Update lock this same object, so a read never sees Update
                // half done.
                lock (this)
                {
                    return m_isConnected;
                }
            }
            set
            {
                lock (this)
                {
                    m_isConnected = value;
                }
            }
        }
        BOOLEAN m_isConnected;
        /// <summary>
        /// Доступ к уровню заряда батареи
        /// </summary>
        public Int16 Battery
        {
            get
            {
                lock (this)
                {
                    return m_battery;
                }
            }
            set
            {
                lock (this)
                {
                    m_battery = value;
                }
            }
        }

        Int16 m_battery;

        /// <summary>
        /// Доступ к моменту получения данных о батарее
        /// </summary>
        public UInt32 BatteryTime
        {
            get
            {
                lock (this)
                {
                    return m_batteryTime;
                }
            }
            set
            {
                lock (this)
                {
                    m_batteryTime = value;
                }
            }
        }
        UInt32 m_batteryTime;

        /// <summary>
        /// Доступ к состоянию данных
        /// </summary>
        public DataStates DataStatus
        {
            get
            {
                lock (this)
                {
                    return m_dataStatus;
                }
            }
            set
            {
                lock (this)
                {
                    m_dataStatus = value;
                }
            }
        }
        DataStates m_dataStatus;
        /// <summary>
        /// Доступ к серийному номеру устройства
        /// </summary>
        public String Serial
        {
            get
            {
                lock (this)
                {
                    return m_serial;
                }
            }
            set
            {
                // Доступ к серийному номеру устройства
                lock (this)
                {
                    m_serial = value;
                }
            }
        }
        String m_serial;
        /// <summary>
        /// Доступ ко времени соединения
        /// </summary>
        public UInt32 ConnectTime
        {
            get
            {
                lock (this)
                {
                    return m_connectTime;
                }
            }
            set
            {
                lock (this)
                {
                    m_connectTime = value;
                }
            }
        }
        UInt32 m_connectTime;

        /// <summary>
        /// Проверить наличие устройства по номеру в маске
        /// </summary>
        /// <param name="mask">Маска</param>
        /// <returns>true - устройство найдено</returns>
        public Boolean IsIncluded(Int32 mask)
            // Проверить наличие устройства по номеру в маске
        {
            // Tests bit Index of the mask. Index 2 with mask 0x5 gives false, and with mask 0x4
            // gives true. C# takes the shift count modulo 32, so Index 32 tests bit 0 again.
            return ((1 << Index) & mask) != 0;
        }

        /// <summary>
        /// Обработать изменения состояния
        /// </summary>
        /// <param name="status">Код состояния беспроводного сенсора. 0xENSX, ENS - уровень батареи в гостевом режиме</param>
        /// <returns>true - состояние изменилось</returns>
        public virtual Boolean Update(UInt16 status)
        {
            // Обработать изменения состояния
            lock(this)
            {
                Boolean oldConnected = m_isConnected;
                Int16 oldBattery = m_battery;


                // Bit 3 of the status word is the connection flag and the high byte is the battery
                // level. For example, 0x5A08 gives connected with level 0x5A, which is 90.
                Byte conn = (Byte)((Int32)status >> 3 & 1);

                m_isConnected = conn != 0;
                // изменился статус
                if (conn != (oldConnected ? 1 : 0))
                {
                    // Any change in connection makes the battery level unknown (-1). On connect,
                    // both the connect time and the battery time restart from the current tick.
                    m_battery = -1;

                    if (conn != 0)
                    {
                        UInt32 p = Module1.timeGetTime();
                        m_connectTime = p;
                        m_batteryTime = p;
                    }
                }
                // После установки будем считать, что данные о батарее достоверные
                if (m_isConnected)
                {
                    UInt32 connectTime;
                    // Monitor locks are re-entrant, so taking the same lock again on this thread
                    // does not block.
                    lock (this)
                    {
                        connectTime = m_connectTime;
                    }

                    // The battery level is only trusted after more than 7000 ticks since
                    // connecting. Unsigned subtraction keeps the elapsed difference right even if
                    // the counter wraps past zero.
                    if (Module1.timeGetTime() - connectTime > 7000u)
                    {
                        // Only the high byte is taken, so a read level is 0..255, and -1 is never
                        // confused with a real reading.
                        m_battery = (Int16)((Int32)status >> 8);
                    }
                    else
                    {
                        m_battery = -1;
                    }
                }
                else
                {
                    m_battery = -1;
                }

                // Reports a change only in connection or battery level. Data status, serial and
                // times are not compared.
                return !((oldConnected == m_isConnected) && (oldBattery == m_battery));
            }
        }

        /// <summary>
        /// Сбросить состояние устройства
        /// </summary>
        public virtual void Reset()
        {
            lock (this)
            {
                // Connect time, battery time and Data are kept across a reset.
                m_isConnected = false;
                m_battery = -1;
                m_dataStatus = DataStates.Empty;
                m_serial = null;
            }
        }

        /// <summary>
        /// Сбросить состояние батареи
        /// </summary>
        public void ResetBattery()
        // Сбросить состояние батареи
        {
            lock (this)
            {
                m_battery = (Int16)(-1);
                // Only the battery time moves to now. The connect time is unchanged.
                m_batteryTime = Module1.timeGetTime();
            }

            GC.KeepAlive(this);
        }
        /// <summary>
        /// Доступ к пользовательским данным
        /// </summary>
        public TObject Data
        {
            get
            {
                return m_data;
            }
            set
            {
                m_data = value;
            }
        }
        object m_data;
        /// <summary>
        /// Освобождение выделенной динамической памяти.
        /// </summary>
        protected virtual void Dispose(BOOLEAN disposing)
        // Освобождение выделенной динамической памяти.
        {
        }

        /// <summary>
        /// Освобождение выделенной динамической памяти.
        /// </summary>
        public void Dispose()
        // Освобождение выделенной динамической памяти.
        {
            // This class holds nothing to release itself. An override of Dispose(bool) runs here.
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
