/*
 * Connects to one of several enumerated USB HID devices and runs a request/response protocol with
 * it. Device arrival and removal rebuild parallel arrays of names, serials, versions and product
 * IDs, and the current index is re-found from the stored serial. Commands use a single slot:
 * SendNewCommand fills it, sends at once and blocks, while a 50 ms timer resends on timeout, fails
 * after repeated attempts and sends command 0 when the link is idle. Incoming packets are
 * assembled on the HID callback and handed to a parsing thread. Each assembled message either
 * completes the pending command or is queued and delivered one at a time through
 * OnNewMessageReceived.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace WelvoVex
{
    /// <summary>
    /// Three locks split the shared state: m_devicesLock guards enumeration and connect/disconnect,
    /// m_commandLockObject guards the single command slot, and m_asyncMessaggesLock guards the
    /// unsolicited-message queue and its delivery flag. Two auto-reset events gate packet intake,
    /// so the HID callback thread and the parsing thread take turns on the receive buffers.
    /// </summary>
    internal class USBDeviceCom
    {
        #region Private Fields
        /// <summary>
        /// Built by GetDebugInfoString at connect time and cleared on disconnect; exposed through
        /// DeviceDebugInfo.
        /// </summary>
        private string m_debugInfo;
        /// <summary>
        /// When false, every debug trace guarded by it is skipped; the constructor sets it to
        /// false.
        /// </summary>
        private bool m_fastDebugLogging;
        private static readonly ILog m_log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Held by Initialize, ConnectAudiometerWithIdx, USBDeviceConnected and both device-change
        /// handlers, so the device arrays are never rebuilt while another of these reads them.
        /// </summary>
        private object m_devicesLock = new object();
        private bool m_disposed;
        private HidUsb.UsbHidPort m_usbHidPort;
        /// <summary>
        /// Hidden message window whose received messages are forwarded to
        /// m_usbHidPort.ParseMessages; see Initialize.
        /// </summary>
        private MessageEvents MessageClass;
        /// <summary>
        /// -1 means no device is connected; otherwise an index into the available-device arrays.
        /// </summary>
        private int m_currentAudiometerIdx = -1;
        /// <summary>
        /// Not cleared by DisconnectCurrentAudiometer, so the removal handler can still compare the
        /// last serial against a fresh enumeration.
        /// </summary>
        private string m_currentAudiometerSerial;
        private int m_availableAudiometersCount;
        /// <summary>
        /// This array and the next three are rebuilt together by UpdateAvailableAdiometers; the
        /// same index refers to the same device in each.
        /// </summary>
        private string[] m_availableAudiometersSerial;
        private string[] m_availableAudiometersName;
        private int[] m_availableAudiometersVersionNumber;
        private int[] m_availableProductID;
        #endregion
        #region Received Messages
        /// <summary>
        /// Milliseconds a rev 2 packet may wait for the previous packet's processing to finish
        /// before the message is marked as a packet error.
        /// </summary>
        private const int NEW_USB_PROTOCOLL_NEW_PACKET_TIMEOUT = 500;
        private DateTime m_asyncMessaggeDateTime;
        /// <summary>
        /// Index of the last accepted rev 2 extended packet; -1 means the next packet must have
        /// index 0.
        /// </summary>
        private int m_extProtRev2LastPacketIdx = -1;
        /// <summary>
        /// Packets accepted in the current rev 2 extended message; 0 makes the next accepted packet
        /// start a new message.
        /// </summary>
        private int m_extProtRev2PacketReadCount = 0;
        private NewUsbProtocollParsingStatus m_parsingStatus = NewUsbProtocollParsingStatus.Idle;
        private UsbMessaggeType m_currentMessaggeType = UsbMessaggeType.UsbNullType;             //only for rev.2
        private const ushort NULL_USB_MESSAGGE_CODE = 0xFFFF;
        /// <summary>
        /// Gate for rev 2 packet handling. It starts signalled so the first packet proceeds, and is
        /// set again after each non-final packet or by ResetUsbVariables.
        /// </summary>
        private AutoResetEvent m_newUsbAutolResetEvent = new AutoResetEvent(true);
        private int m_currentUsbPacketIdx;
        private int m_totalUsbPacketsToRead;
        private uint m_usbIndex;
        /// <summary>
        /// Assembly buffer for one message; its first two bytes are the big-endian message code
        /// read by ParseUsbMessagges.
        /// </summary>
        private byte[] m_usbDataReceived = new byte[15046];
        /// <summary>
        /// Accumulates the payloads of an extended (multi-message) transfer until its last packet.
        /// </summary>
        private byte[] m_Ext_UsbData = new byte[7864202];
        /// <summary>
        /// One reused 64-byte output report; only the command sending paths write it.
        /// </summary>
        private byte[] m_usbDataToSend = new byte[64];
        /// <summary>
        /// Points at either m_usbDataReceived or m_Ext_UsbData; ProcessUsbMessage copies
        /// m_usbDataToProcessLength bytes out of it.
        /// </summary>
        private byte[] m_usbDataToProcess;
        private Thread m_usbParsingThread;
        /// <summary>
        /// Set when a message is complete or broken, waking ParsingThreadMethod.
        /// </summary>
        private AutoResetEvent m_usbParsingEvent = new AutoResetEvent(false);
        /// <summary>
        /// Every HID data callback waits on this before touching the receive buffers. It starts set
        /// and is set again after a non-final packet or once the parsing thread has finished a
        /// message.
        /// </summary>
        private AutoResetEvent m_onDataArrivedSync = new AutoResetEvent(true);
        /// <summary>
        /// Cleared by StopMessageReceiving to end the parsing loop.
        /// </summary>
        private bool m_usbParsingThreadEnable = true;
        private uint m_usbDataToProcessLength;
        private uint m_extPacketBytesWritten;
        /// <summary>
        /// Unsolicited messages waiting for delivery; accessed only under m_asyncMessaggesLock.
        /// </summary>
        private Queue<UsbMessageReceivedEventArgs> m_asyncMessaggesQueue = new Queue<UsbMessageReceivedEventArgs>();

        private object m_asyncMessaggesLock = new object();
        /// <summary>
        /// True while a BeginInvoke delivery chain is running, so ProcessUsbMessage starts a new
        /// chain only when none is active.
        /// </summary>
        private bool m_isDequeingAsyncMessaging = false;
        #endregion
        #region Send Messages
        /// <summary>
        /// Updated by both SendCommand overloads; when more than EMPTY_COMMAND_TIMEOUT ms have
        /// passed, the timer sends an empty command.
        /// </summary>
        private DateTime m_lastMessaggeSendingTime = DateTime.Now;
        private const int EMPTY_COMMAND_TIMEOUT = 500;
        private const int PROCESS_TIMEOUT = 1000;
        /// <summary>
        /// Period in ms of the timer that drives ProcessCommandsObj.
        /// </summary>
        private const int COMMAND_SENDING_TIME_INTERVAL = 50;
        /// <summary>
        /// Used both as the resend limit in ProcessCommandsObj and as the multiplier for the wait
        /// in SendNewCommand.
        /// </summary>
        private const int COMMAND_SENDING_MAX_ATTEMPTS = 5;

        private System.Threading.Timer m_commandTimer;
        /// <summary>
        /// The only command slot; a new command is accepted only while its State is Idle.
        /// </summary>
        private USBCommandObject m_commandObjToProcess = new USBCommandObject();
        private object m_commandLockObject = new object();
        /// <summary>
        /// False between StopCommandSending and StartCommandSending; CreateNewCommand refuses
        /// commands and the timer disposes itself while it is false.
        /// </summary>
        private bool m_acceptNewCommand = true;
        private DateTime prova = DateTime.Now;
        #endregion
        #region Events
        internal event EventHandler OnDeviceListUpdated;
        internal event EventHandler OnCurrentDeviceRemoved;
        /// <summary>
        /// Raised synchronously on the parsing thread when an extended message overflows
        /// m_Ext_UsbData or a rev 2 packet arrives out of order.
        /// </summary>
        internal event EventHandler<string> OnMessageParseError;

        /// <summary>
        /// Raised through BeginInvoke for messages that do not answer the pending command, one
        /// message at a time in arrival order.
        /// </summary>
        internal event EventHandler<UsbMessageReceivedEventArgs> OnNewMessageReceived;
        /// <summary>
        /// Raised with a copy of the response when an asynchronous command is answered.
        /// </summary>
        internal event EventHandler<UsbMessageReceivedEventArgs> OnAsyncCommandProcessed;
        /// <summary>
        /// Raised when the first packet of a rev 2 extended message is accepted, before the
        /// remaining packets arrive.
        /// </summary>
        internal event EventHandler<UsbMessageReceivedEventArgs> OnStartingExtendedMsgReceiving;
        #endregion
        #region Public Properties
        /// <summary>
        /// Set to true when the timer sends an idle command 0; cleared by every synchronous command
        /// except 0x10A and by every asynchronous command.
        /// </summary>
        public bool CheckConsistency { get; private set; } = false;
        /// <summary>
        /// True only when the connected device reports version number 0x200; selects
        /// ProcessNewUsbPacket over ProcessUsbPacket.
        /// </summary>
        public bool NewUsbProtocoll { get; private set; } = false;

        /// <summary>
        /// The array is replaced on each enumeration; an index into it is what
        /// ConnectAudiometerWithIdx expects.
        /// </summary>
        public string[] AvailableAudiometers
        {
            get
            {
                return m_availableAudiometersName;
            }
        }

        public string[] AvailableAudiometersSerial
        {
            get
            {
                return m_availableAudiometersSerial;
            }

        }

        public int AvailableAudiometersCount
        {
            get
            {
                return m_availableAudiometersCount;
            }
        }

        public int[] AvailableProductIDs
        {
            get
            {
                return m_availableProductID;
            }
        }

        /// <summary>
        /// True only when the port has a specified device, an index is selected, and the stored
        /// serial is still among the enumerated serials; any exception while checking yields false.
        /// </summary>
        public bool DeviceConnected
        {
            get
            {
                try
                {
                    if (m_usbHidPort.SpecifiedDevice == null)
                    {
                        return false;
                    }
                    else if (m_currentAudiometerIdx != -1 && Array.IndexOf(m_availableAudiometersSerial, m_currentAudiometerSerial) != -1)
                        return true;
                    else
                        return false;
                }
                catch
                {
                    return false;
                }
            }
        }

        public int CurrentAudiometerIdx
        {
            get
            {
                return m_currentAudiometerIdx;
            }
        }
        /// <summary>
        /// Returns an empty string when nothing is connected; otherwise it reads the name array at
        /// the current index.
        /// </summary>
        public string CurrentAudiometerName
        {
            get
            {
                if (m_currentAudiometerIdx != -1)
                    return m_availableAudiometersName[m_currentAudiometerIdx];
                else
                    return "";
            }
        }
        /// <summary>
        /// Keeps the last connected serial even after disconnection.
        /// </summary>
        public string CurrentAudiometerSerial
        {
            get
            {
                return m_currentAudiometerSerial;
            }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Builds and enumerates the port but connects no device; ConnectAudiometerWithIdx does
        /// that.
        /// </summary>
        public USBDeviceCom()
        {
            m_fastDebugLogging = false;
            Initialize();
        }
        #endregion

        /// <summary>
        /// Hooks arrival, removal and data callbacks of the port; Initialize calls it once per port
        /// instance.
        /// </summary>
        internal void AddEvents()
        {
            m_usbHidPort.OnDeviceArrived += M_usbHidPort_OnDeviceArrived;
            m_usbHidPort.OnDeviceRemoved += M_usbHidPort_OnDeviceRemoved;
            m_usbHidPort.OnDataRecieved += m_usbHidPort_OnDataReceived;



        }
        /// <summary>
        /// Returns early when the port has already been released, so it can run after Dispose.
        /// </summary>
        internal void RemoveEvents()
        {
            if (m_usbHidPort == null) return;

            m_usbHidPort.OnDeviceArrived -= M_usbHidPort_OnDeviceArrived;
            m_usbHidPort.OnDeviceRemoved -= M_usbHidPort_OnDeviceRemoved;
            m_usbHidPort.OnDataRecieved -= m_usbHidPort_OnDataReceived;
        }

        /// <summary>
        /// Creates the HID port with five vendor/product ID pairs. It hooks the port's events and
        /// routes window messages to it. Under m_devicesLock it fills the device arrays. Connect
        /// calls it again if Dispose has cleared the port.
        /// </summary>
        private void Initialize()
        {
            NewUsbProtocoll = false;
            m_usbHidPort = new HidUsb.UsbHidPort() {
                VendorId = new int[] { 0x16C0,
                                    0x16C0,
                                    0x16C0,
                                    0x16C0,
                                    0x16C0 },

                ProductId = new int[] { 0x0824,
                                    0x082A,
                                    0x0832,
                                    0x0833,
                                    0x0838 },

                ProductName = string.Empty,
                ProductSerial = string.Empty
            };
            AddEvents();

            MessageClass = new MessageEvents();
            // Only the watched message number reaches the handler below, which hands it to the
            // port by reference.
            MessageClass.WatchMessage(0x0219);
            m_usbHidPort.RegisterHandle(MessageClass.WindowHandle);
            // The null check lets messages that arrive after Dispose has cleared the port be
            // ignored.
            MessageClass.MessageReceived += (sender, e) => { System.Windows.Forms.Message m = e.Message; if(m_usbHidPort!= null) m_usbHidPort.ParseMessages(ref m); };

            lock (m_devicesLock)
            {
                UpdateAvailableAdiometers();
            }
        }

        /// <summary>
        /// Returns false and does nothing when no device is selected. Otherwise it stops both
        /// communication directions, releases the port's device and clears the index and debug
        /// text.
        /// </summary>
        public bool DisconnectCurrentAudiometer()
        {
            m_log.Debug(String.Format("Current audiometer index is: {0}", m_currentAudiometerIdx));
            if (m_currentAudiometerIdx != -1)
            {
                // Sets both packet gates and resets parsing state first, so a data callback
                // blocked on a gate is released before the threads are stopped.
                ResetUsbVariables();
                StopAudiometerComunication();
                m_log.Debug("Disconnected current audiometer " + m_currentAudiometerSerial);

                if (m_usbHidPort != null)
                {
                    if (m_usbHidPort.SpecifiedDevice != null)
                    {
                        // The port is kept; only its opened device is disposed and cleared, so
                        // DeviceConnected reports false.
                        m_usbHidPort.SpecifiedDevice.Dispose();
                        m_usbHidPort.SpecifiedDevice = null;
                    }
                }

                // The serial is left as it was, so the removal handler can still recognise the
                // device.
                m_currentAudiometerIdx = -1;
                m_debugInfo = string.Empty;
                return true;
            }
            else
                return false;
        }

        public string DeviceDebugInfo
        {
            get { return m_debugInfo; }
        }

        /// <summary>
        /// Always disconnects first, so calling it with -1 or an out-of-range index leaves nothing
        /// connected. For a valid index it points the port at that device and picks the protocol
        /// from the version. Then it starts the sending timer and the parsing thread.
        /// </summary>
        public void ConnectAudiometerWithIdx(int selAudiometerIdx)
        {
            lock (m_devicesLock)
            {
                DisconnectCurrentAudiometer();

                if (selAudiometerIdx != -1 && selAudiometerIdx < m_availableAudiometersCount)
                {
                    // The port is null after Dispose; Initialize rebuilds it and re-enumerates
                    // before the arrays are read below.
                    if (m_usbHidPort == null)
                    {
                        Initialize();
                    }

                    m_currentAudiometerIdx = selAudiometerIdx;
                    // Name, serial and version from the same array index identify the device for
                    // CheckDevicePresent.
                    m_usbHidPort.ProductName = m_availableAudiometersName[m_currentAudiometerIdx];
                    m_usbHidPort.ProductSerial = m_currentAudiometerSerial = m_availableAudiometersSerial[m_currentAudiometerIdx];
                    m_usbHidPort.VersionNumber = m_availableAudiometersVersionNumber[m_currentAudiometerIdx];

                    m_usbHidPort.CheckDevicePresent();

                    switch (m_usbHidPort.VersionNumber)
                    {
                        case 0x100:
                            if (m_fastDebugLogging) m_log.Debug("USB protocoll rev 1");
                            NewUsbProtocoll = false;
                            break;
                        case 0x200:
                            if (m_fastDebugLogging) m_log.Debug("USB protocoll rev 2");
                            NewUsbProtocoll = true;
                            break;
                        default:
                            NewUsbProtocoll = false;
                            break;
                    }
                    // This comparison sets the flag's final value: only 0x200 selects the rev 2
                    // packet format.
                    NewUsbProtocoll = m_usbHidPort.VersionNumber == 0x200;

                    // Built before communication starts and read later through DeviceDebugInfo.
                    m_debugInfo = GetDebugInfoString();

                    StartAudiometerComunication();

                    if (m_fastDebugLogging) m_log.Debug("Connected to:" + m_availableAudiometersName[m_currentAudiometerIdx]);
                }
                else
                {
                    m_currentAudiometerSerial = string.Empty;
                    m_currentAudiometerIdx = -1;
                }
            }
        }

        /// <summary>
        /// Produces a multi-line text listing every supported vendor/product pair, the current
        /// device at the port's DeviceIdx, and each enumerated device with its name, version,
        /// serial and path. IDs are printed as four hex digits, for example 0x824 becomes "0824".
        /// </summary>
        private string GetDebugInfoString()
        {
            StringBuilder stringBuilder = new StringBuilder(255);

            stringBuilder.AppendLine("Supported devices:");
            for (int i = 0; i < m_usbHidPort.VendorId.Length; ++i)
            {
                stringBuilder.AppendLine("VendorID: [ " + m_usbHidPort.VendorId[i].ToString("X4") + " ] - ProductID: [ " + m_usbHidPort.ProductId[i].ToString("X4") + " ]");
            }
            stringBuilder.AppendLine().AppendLine("Current device:");

            // Indexes Devices with the port's DeviceIdx, so it relies on the port having selected
            // a device during connection.
            stringBuilder.AppendLine("VendorID: [ " + m_usbHidPort.Devices[(int)m_usbHidPort.DeviceIdx].VendorID.ToString("X4") + " ] - ProductID: [ " + m_usbHidPort.Devices[(int)m_usbHidPort.DeviceIdx].ProductID.ToString("X4") + " ]");
            stringBuilder.AppendLine("ProductName: [ " + m_usbHidPort.ProductName + " ]");
            stringBuilder.AppendLine(String.Format("VersionNumber: [ {0} ]", m_usbHidPort.VersionNumber));
            stringBuilder.AppendLine("ProductSerial: [ " + m_usbHidPort.ProductSerial + " ]");
            stringBuilder.AppendLine(String.Format("DeviceClass: [ {0} ]", m_usbHidPort.DeviceClass));
            stringBuilder.AppendLine(String.Format("DeviceIdx: [ {0} ]", m_usbHidPort.DeviceIdx));

            stringBuilder.AppendLine().AppendLine("Available Peldador devices:");
            stringBuilder.AppendLine("---------------------------");
            for (int i = 0; i < m_usbHidPort.Devices.Length; ++i)
            {
                stringBuilder.AppendLine(String.Format("Index: [ {0} ]", i));
                stringBuilder.AppendLine("VendorID: [ " + m_usbHidPort.Devices[i].VendorID.ToString("X4") + " ] ProductID: [ " + m_usbHidPort.Devices[i].ProductID.ToString("X4") + " ]");
                stringBuilder.AppendLine("ProductName: [ " + m_usbHidPort.Devices[i].ProductName + " ]");
                stringBuilder.AppendLine(String.Format("VersionNumber: [ {0} ]", m_usbHidPort.Devices[i].VersionNumber));
                stringBuilder.AppendLine("ProductSerial: [ " + m_usbHidPort.Devices[i].ProductSerial + " ]");
                stringBuilder.AppendLine("DevicePath: [ " + m_usbHidPort.Devices[i].DevicePath + " ]");
                stringBuilder.AppendLine("---------------------------");
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Re-enumerates devices and reports whether the stored serial is still present, updating
        /// the current index to its new position. The timer calls it before each idle command.
        /// </summary>
        private bool USBDeviceConnected()
        {
            lock (m_devicesLock)
            {
                string tmpAudSerial = m_currentAudiometerSerial;

                UpdateAvailableAdiometers();

                for (int i = 0; i < m_availableAudiometersSerial.Length; i++)
                {
                    if (tmpAudSerial == m_availableAudiometersSerial[i])
                    {
                        m_currentAudiometerIdx = Array.IndexOf(m_availableAudiometersSerial, m_currentAudiometerSerial);
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Static, so the count is shared by all instances; it only appears in the log line.
        /// </summary>
        static int countRemoved = 0;
        /// <summary>
        /// Re-enumerates and acts only if the device count changed. If the current serial is still
        /// present, it re-finds the index and announces a list update. Otherwise it disconnects and
        /// raises OnCurrentDeviceRemoved, which happens only if a device was selected. When no
        /// serial was stored, it announces a list update first.
        /// </summary>
        private void M_usbHidPort_OnDeviceRemoved(object sender, EventArgs e)
        {
            lock (m_devicesLock)
            {
                countRemoved++;
                m_log.Debug("USBDeviceCOM: m_usbHidPort_OnDeviceRemoved " + countRemoved.ToString() + " " + m_currentAudiometerSerial);
                string tmpAudSerial = m_currentAudiometerSerial;
                int countOld = m_usbHidPort.Devices.Length;

                UpdateAvailableAdiometers();

                int countNew = m_usbHidPort.Devices.Length;

                if (countOld != countNew)
                {
                    for (int i = 0; i < m_availableAudiometersSerial.Length; i++)
                    {
                        if (tmpAudSerial == m_availableAudiometersSerial[i])
                        {
                            m_currentAudiometerIdx = Array.IndexOf(m_availableAudiometersSerial, m_currentAudiometerSerial);
                            // BeginInvoke raises the event without waiting for subscribers, so
                            // they do not run while m_devicesLock is held by this thread.
                            OnDeviceListUpdated?.BeginInvoke(this, null, null, null);
                            return;
                        }
                    }

                    // No stored serial means the removed device was not the current one, so only
                    // the list change is announced.
                    if (String.IsNullOrEmpty(tmpAudSerial))
                    {
                        OnDeviceListUpdated?.BeginInvoke(this, null, null, null);
                    }

                    if (DisconnectCurrentAudiometer())
                    {
                        m_log.Debug("Current audiometer disconnected, serial is: " + tmpAudSerial);
                        OnCurrentDeviceRemoved?.BeginInvoke(this, null, null, null);
                    }
                }
            }
        }

        /// <summary>
        /// Re-enumerates and, when the count changed, re-finds the current device's index from its
        /// serial and announces the new list. Nothing happens if the count is unchanged.
        /// </summary>
        private void M_usbHidPort_OnDeviceArrived(object sender, EventArgs e)
        {
            lock (m_devicesLock)
            {
                int countOld = m_availableAudiometersCount;

                UpdateAvailableAdiometers();

                if (m_fastDebugLogging) m_log.Debug("M_usbHidPort_OnDeviceArrived");

                if (countOld != m_availableAudiometersCount)
                {
                    if (m_currentAudiometerIdx != -1)
                    {
                        // Array.IndexOf returns -1 if the serial is missing, which marks the
                        // device as not connected.
                        m_currentAudiometerIdx = Array.IndexOf(m_availableAudiometersSerial, m_currentAudiometerSerial);
                    }

                    if (OnDeviceListUpdated != null)
                    {
                        OnDeviceListUpdated.BeginInvoke(this, null, null, null);
                    }
                }
            }
        }

        /// <summary>
        /// Sends one command and blocks until it is answered, fails or times out; millisecond is
        /// the per-attempt timeout. Returns a busy error when another command occupies the slot,
        /// and maps the device's reply type to an ERROR_MSG code. On success response holds the
        /// reply bytes, otherwise it stays null.
        /// </summary>
        public ERROR_MSG SendNewCommand(ushort command, byte[] messagge, out byte[] response, int millisecond = 1000)
        {
            response = null;

            // A missing device is reported only while commands are accepted; when they are not,
            // CreateNewCommand below refuses and the caller gets the busy code instead.
            if (!DeviceConnected && m_acceptNewCommand)
            {
                return ERROR_MSG.USB_COM_ERR_NO_DEVICE;
            }

            if (command != 0x10A)
            {
                CheckConsistency = false;
            }

            if (m_fastDebugLogging) m_log.Debug(DateTime.Now.ToString("mm:ss fff") + " SendNewCommand " + command.ToString("X"));
            if (CreateNewCommand(command, messagge, false, millisecond))
            {
                DateTime m1 = DateTime.Now;
                // Sends the command immediately on the caller's thread instead of waiting for the
                // next timer tick; the timer then handles resends.
                ProcessCommandsObj(null);

                // The total wait is the per-attempt timeout times the attempt limit, for example
                // 1000 ms × 5 = 5000 ms. The event is set by VerifyResponseReceived on an answer,
                // or by the timer when the command fails.
                bool isTimeout = !m_commandObjToProcess.ManualResetEvent.Wait(m_commandObjToProcess.CommandTimeout * COMMAND_SENDING_MAX_ATTEMPTS);
                DateTime m3 = DateTime.Now;
                TimeSpan t = prova - m3;
                if (m_fastDebugLogging) m_log.Debug(DateTime.Now.ToString("mm:ss fff") + " COMMAND: " + m_commandObjToProcess.Command.ToString("X") + " TIME: " + t.TotalMilliseconds);


                // StopCommandSending sets the event while commands are refused, so a wake-up
                // during disconnection is reported as no device.
                if (!m_acceptNewCommand)
                {
                    m_commandObjToProcess.Reset();
                    return ERROR_MSG.USB_COM_ERR_NO_DEVICE;
                }

                if (!isTimeout && m_commandObjToProcess.State != USBCommandState.Failed)
                {
                    USBCommandState commandReturnedState = m_commandObjToProcess.State;
                    response = m_commandObjToProcess.Response;

                    // Freeing the slot before returning lets the next command be created even when
                    // the reply type is an error.
                    m_commandObjToProcess.Reset();

                    TimeSpan t2 = DateTime.Now - m1;
                    if (m_fastDebugLogging)
                    {
                        if (t2.TotalMilliseconds > 200)
                        {
                            m_log.Debug(DateTime.Now.ToString("mm:ss fff") + " COMMAND: " + m_commandObjToProcess.Command.ToString("X") + " TIME: " + t2.TotalMilliseconds);
                        }
                        else
                        {
                            m_log.Debug(DateTime.Now.ToString("mm:ss fff") + "COMMAND: " + m_commandObjToProcess.Command.ToString("X") + " TIME: " + t2.TotalMilliseconds);
                        }

                    }
                    // Each reply state set by VerifyResponseReceived maps to one error code;
                    // Processed falls through to NO_ERRORS.
                    if (commandReturnedState == USBCommandState.ReceivingError)
                    {
                        return ERROR_MSG.USB_COM_ASWER_ERROR;
                    }
                    if (commandReturnedState == USBCommandState.ReceivingBusy)
                    {
                        return ERROR_MSG.USB_COM_ERR_MSG_DEVICE_BUSY;
                    }
                    if (commandReturnedState == USBCommandState.ReceivingCommandUnknown)
                    {
                        return ERROR_MSG.USB_COM_UNSUPPORTED_COMMAND;
                    }
                    if (commandReturnedState == USBCommandState.ReceivingCommandBadParameters)
                    {
                        return ERROR_MSG.USB_COM_BAD_PARAMETERS;
                    }
                    if (commandReturnedState == USBCommandState.ReceivingCommandHardwareError)
                    {
                        return ERROR_MSG.USB_COM_HARDWARE_FAILURE;
                    }
                    if (commandReturnedState == USBCommandState.ReceivingCommandUnavailable)
                    {
                        return ERROR_MSG.COMMAND_UNAVAILABLE;
                    }
                    if (commandReturnedState == USBCommandState.ReceivingCommandNotCompatible)
                    {
                        return ERROR_MSG.COMMAND_NOT_COMPATIBLE;
                    }
                    if (commandReturnedState == USBCommandState.ReceivingCommandNoLicense)
                    {
                        return ERROR_MSG.NO_LICENSE;
                    }
                    if (commandReturnedState == USBCommandState.ReceivingCommandDataProtectionLocked)
                    {
                        return ERROR_MSG.LOCKED;
                    }

                    return ERROR_MSG.NO_ERRORS;
                }
                else
                {
                    // A timeout and a Failed state both free the slot and return the timeout code
                    // below.
                    m_commandObjToProcess.Reset();
                }

                return ERROR_MSG.USB_COM_ERR_MSG_TIMEOUT;
            }
            else
            {
                if (m_fastDebugLogging) m_log.Debug("Impossible to send the new command: " + m_commandObjToProcess.Command.ToString("X"));
                // CreateNewCommand refused because the slot was busy or commands are not accepted.
                return ERROR_MSG.USB_COM_ERR_MSG_DEVICE_BUSY;
            }
        }

        /// <summary>
        /// Queues a command that is sent immediately and not resent. Its answer arrives through
        /// OnAsyncCommandProcessed, and the slot stays occupied until that answer arrives or
        /// sending is stopped.
        /// </summary>
        public ERROR_MSG SendNewCommandAsync(ushort command, byte[] messagge)
        {
            if (!DeviceConnected)
            {
                return ERROR_MSG.USB_COM_ERR_NO_DEVICE;
            }
            CheckConsistency = false;
            if (CreateNewCommand(command, messagge, true, 0))
            {
                if (m_fastDebugLogging) m_log.Debug("ASYNCH COMMAND: " + m_commandObjToProcess.Command.ToString("X"));

                ProcessCommandsObj(null);
                return ERROR_MSG.NO_ERRORS;
            }
            else
            {
                if (m_fastDebugLogging) m_log.Debug("IMPOSSIBLE TO SEND A MESSAGE UNTIL THE PREVIUS ONE HAS NOT BEEN PROCESSED");
                return ERROR_MSG.USB_COM_ERR_MSG_DEVICE_BUSY;
            }
        }

        /// <summary>
        /// Asks the port to enumerate, then allocates four arrays sized to the device count and
        /// fills them in parallel. With no devices all arrays are empty and the count is 0.
        /// </summary>
        private void UpdateAvailableAdiometers()
        {
            m_usbHidPort.FindAllDevices();

            m_availableAudiometersSerial = new string[m_usbHidPort.Devices.Length];
            m_availableAudiometersName = new string[m_usbHidPort.Devices.Length];
            m_availableAudiometersVersionNumber = new int[m_usbHidPort.Devices.Length];
            m_availableProductID = new int[m_usbHidPort.Devices.Length];
            for (int i = 0; i < m_usbHidPort.Devices.Length; ++i)
            {
                m_availableAudiometersName[i] = m_usbHidPort.Devices[i].ProductName;
                m_availableAudiometersSerial[i] = m_usbHidPort.Devices[i].ProductSerial;
                m_availableAudiometersVersionNumber[i] = m_usbHidPort.Devices[i].VersionNumber;
                m_availableProductID[i] = m_usbHidPort.Devices[i].ProductID;
            }
            m_availableAudiometersCount = m_availableAudiometersSerial.Length;
        }

        /// <summary>
        /// Returns packet assembly to idle and sets both gates, so the next HID callback and the
        /// next rev 2 packet can proceed.
        /// </summary>
        private void ResetUsbVariables()
        {
            m_usbIndex = 0;
            m_currentUsbPacketIdx = 0;
            m_totalUsbPacketsToRead = 0;
            m_parsingStatus = NewUsbProtocollParsingStatus.Idle;
            m_currentMessaggeType = UsbMessaggeType.UsbNullType;

            m_newUsbAutolResetEvent.Set();
            m_onDataArrivedSync.Set();
        }

        /// <summary>
        /// Runs on the port's data callback for each packet. It blocks until the previous packet or
        /// the previous complete message has been handled, then dispatches by protocol revision.
        /// </summary>
        private void m_usbHidPort_OnDataReceived(object sender, HidUsb.DataRecievedEventArgs args)
        {
            m_onDataArrivedSync.WaitOne();

            if (NewUsbProtocoll)
            {
                ProcessNewUsbPacket(args.data);
            }
            else
            {
                ProcessUsbPacket(args.data);
            }
        }

        private void ClearAsyncMessaggeQueue()
        {
            lock (m_asyncMessaggesLock)
            {
                m_asyncMessaggesQueue.Clear();
            }
        }

        /// <summary>
        /// Clears the loop flag and signals the thread. It then joins for 100 ms at a time,
        /// re-signalling, for at most about a second, and drops the reference whether or not the
        /// thread ended.
        /// </summary>
        private void StopMessageReceiving()
        {
            if (m_usbParsingThread != null && m_usbParsingThread.IsAlive)
            {
                m_usbParsingThreadEnable = false;
                m_usbParsingEvent.Set();

                // The extra signals cover a thread that reached its wait after the first signal
                // was consumed.
                for (int i = 0; !m_usbParsingThread.Join(100) && i < 10; i++)
                {
                    m_usbParsingEvent.Set();
                }

                m_usbParsingThread = null;
            }
        }

        /// <summary>
        /// Stops any previous parsing thread and resets buffers and gates before starting a new
        /// one, so only one thread consumes m_usbParsingEvent.
        /// </summary>
        private void StartMessageReceiving()
        {
            StopMessageReceiving();

            ResetUsbVariables();

            m_usbParsingThreadEnable = true;

            m_usbParsingThread = new Thread(ParsingThreadMethod);
            m_usbParsingThread.Name = "Usb Parsing Thread";
            m_usbParsingThread.Start();
        }

        /// <summary>
        /// Each wake-up handles one complete message, or discards a broken one. The reset
        /// afterwards reopens the gates, so the data callback stays paused while a message is being
        /// parsed.
        /// </summary>
        private void ParsingThreadMethod()
        {
            while (m_usbParsingThreadEnable)
            {
                m_usbParsingEvent.WaitOne();

                if (!m_usbParsingThreadEnable)
                {
                    break;
                }
                if (m_parsingStatus == NewUsbProtocollParsingStatus.PacketError)
                {
                    if (m_fastDebugLogging) m_log.Debug("Usb packet timeout or packet is missing. " + m_commandObjToProcess.Command.ToString("X"));
                    ResetUsbVariables();
                }
                else
                {
                    ParseUsbMessagges();
                    ResetUsbVariables();
                }
            }
        }

        private void ParseUsbMessagges()
        {
            // The first two assembled bytes form the code big-endian, for example 0x01 and 0x0A
            // give 0x010A. 0xFF and 0xFE mark extended-transfer packets for the two protocol
            // revisions.
            ushort messaggeCode = (ushort)(m_usbDataReceived[0] * 256 + m_usbDataReceived[1]);

            if (m_parsingStatus != NewUsbProtocollParsingStatus.PacketError)
            {
                switch (messaggeCode)
                {
                    case 0xFF:
                        {
                            ParseExtDataRev1();
                            break;
                        }
                    case 0xFE:
                        {
                            ParseExtDataRev2();
                            break;
                        }
                    default:
                        {
                            // A normal message is processed directly from the assembly buffer,
                            // using the assembled byte count as its length.
                            m_usbDataToProcess = m_usbDataReceived;
                            m_usbDataToProcessLength = m_usbIndex;
                            ProcessUsbMessage(messaggeCode);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Rev 1 extended packet: byte 2 holds a 7-bit index and a last-packet flag in its top bit,
        /// and byte 3 holds the payload length, which starts at byte 4. For example, byte 2 = 0x83
        /// means index 3 and last packet. Index 0 starts a new transfer.
        /// </summary>
        private void ParseExtDataRev1()
        {
            int index = m_usbDataReceived[2] & 0x7F;
            bool isLastPacket = (((m_usbDataReceived[2] >> 7) & 0x01) == 1);
            uint numberOfBytesRead = m_usbDataReceived[3];

            if (index == 0)
            {
                m_extPacketBytesWritten = 0;
                ushort responseCommand = (ushort)(m_usbDataReceived[4] * 256 + m_usbDataReceived[5]);
                // The first payload starts with the command code, so the pending command can be
                // marked Processing before the whole transfer arrives.
                VerifyResponseReceived(responseCommand, null, false, out bool isResponseCommand);
            }

            // On overflow the written count is reset and the packet is dropped, and an error is
            // reported.
            if (m_extPacketBytesWritten + numberOfBytesRead > m_Ext_UsbData.Length)
            {
                OnMessageParseError?.Invoke(this, String.Format("ParseExtDataRev1 extended message exceeds {0} bytes", m_Ext_UsbData.Length));
                m_extPacketBytesWritten = 0;
                return;
            }

            Array.Copy(m_usbDataReceived, 4, m_Ext_UsbData, m_extPacketBytesWritten, numberOfBytesRead);
            m_extPacketBytesWritten += numberOfBytesRead;
            if (m_fastDebugLogging) m_log.Debug("Received extended packet n " + index.ToString() + " of  " + numberOfBytesRead.ToString() + " byte, total byte received: " + m_extPacketBytesWritten.ToString());
            if (isLastPacket)
            {

                m_usbDataToProcess = m_Ext_UsbData;
                m_usbDataToProcessLength = m_extPacketBytesWritten;
                // The accumulated data begins with the command code of the complete message, read
                // big-endian like a normal message.
                ushort messaggeCode = (ushort)(m_usbDataToProcess[0] * 256 + m_usbDataToProcess[1]);
                if (m_fastDebugLogging) m_log.Debug("Process extended messagge");
                ProcessUsbMessage(messaggeCode);

                if (m_fastDebugLogging) m_log.Debug("Length: " + m_usbDataToProcessLength.ToString());
            }
        }

        /// <summary>
        /// Rev 2 extended packet: byte 2 holds the index and last flag, byte 5 the payload length,
        /// and the payload starts at byte 6. Packets must arrive in index order; any gap discards
        /// the transfer and reports an error.
        /// </summary>
        private void ParseExtDataRev2()
        {
            if (m_fastDebugLogging) m_log.Debug("ParseExtDataRev2");
            int index = m_usbDataReceived[2] & 0x7F;
            bool isLastPacket = (((m_usbDataReceived[2] & 0x80) == 0x80));
            // The packet count grows with each index and lengthens the Processing timeout in
            // ProcessCommandsObj.
            m_commandObjToProcess.NumberOfPackages = index + 1;

            // Accepts the next index in sequence, or index 0 after 0x7F as a wrap-around. Because
            // the last index starts at -1, a transfer must begin with index 0.
            if (index - m_extProtRev2LastPacketIdx == 1 || m_extProtRev2LastPacketIdx == 0x7F && index == 0)
            {
                // A zero read count marks the start of a transfer even after a wrap-around, since
                // the count keeps growing past 0x7F.
                if (m_extProtRev2PacketReadCount == 0)
                {
                    m_extProtRev2PacketReadCount = 0;
                    m_extPacketBytesWritten = 0;
                    // The command code sits at the start of the first payload, bytes 6 and 7.
                    ushort responseCommand = (ushort)(m_usbDataReceived[6] * 256 + m_usbDataReceived[7]);
                    VerifyResponseReceived(responseCommand, null, false, out bool isResponseCommand);

                    if (OnStartingExtendedMsgReceiving != null)
                    {
                        if (m_fastDebugLogging) m_log.Debug("First extended packet");
                        UsbMessageReceivedEventArgs args = new UsbMessageReceivedEventArgs(responseCommand, null, m_currentMessaggeType);
                        OnStartingExtendedMsgReceiving.BeginInvoke(this, args, null, null);
                    }
                }

                m_extProtRev2LastPacketIdx = index;
                m_extProtRev2PacketReadCount++;

                uint numberOfBytesRead = m_usbDataReceived[5];

                // An overflow clears all transfer state so the next index-0 packet starts afresh.
                if (m_extPacketBytesWritten + numberOfBytesRead > m_Ext_UsbData.Length)
                {
                    m_extProtRev2LastPacketIdx = -1;
                    m_extProtRev2PacketReadCount = 0;
                    m_extPacketBytesWritten = 0;
                    OnMessageParseError?.Invoke(this, String.Format("ParseExtDataRev2 extended message exceeds {0} bytes", m_Ext_UsbData.Length));
                    return;
                }

                Array.Copy(m_usbDataReceived, 6, m_Ext_UsbData, m_extPacketBytesWritten, numberOfBytesRead);
                m_extPacketBytesWritten += numberOfBytesRead;
                if (m_fastDebugLogging) m_log.Debug("Received extended packet REV 2 n: " + index.ToString() + " of  " + numberOfBytesRead.ToString() + " byte, total byte received: " + m_extPacketBytesWritten.ToString());
                // On the last packet the sequence state is reset before processing, so the next
                // transfer must begin at index 0.
                if (isLastPacket)
                {
                    m_extProtRev2LastPacketIdx = -1;
                    m_extProtRev2PacketReadCount = 0;
                    m_usbDataToProcess = m_Ext_UsbData;
                    m_usbDataToProcessLength = m_extPacketBytesWritten;
                    ushort messaggeCode = (ushort)(m_usbDataToProcess[0] * 256 + m_usbDataToProcess[1]);
                    if (m_fastDebugLogging) m_log.Debug("Process extended messagge REV2");
                    ProcessUsbMessage(messaggeCode);
                }

            }
            else
            {
                OnMessageParseError?.Invoke(this, String.Format("ParseExtDataRev2 packet inconsistency: expected packet index = {0} received index = {1}", m_extProtRev2LastPacketIdx + 1, index));
                m_extProtRev2LastPacketIdx = -1;
                m_extProtRev2PacketReadCount = 0;
            }
        }

        /// <summary>
        /// Copies the message out of the shared buffer, since that buffer is reused, and offers it
        /// to VerifyResponseReceived as a complete response. If it is not the answer to the pending
        /// command, it is queued for OnNewMessageReceived. Messages are dropped when nobody
        /// subscribes or when they are empty.
        /// </summary>
        private void ProcessUsbMessage(ushort messageCode)
        {
            byte[] messaggeReceived = new byte[m_usbDataToProcessLength];

            Array.Copy(m_usbDataToProcess, messaggeReceived, m_usbDataToProcessLength);

            VerifyResponseReceived(messageCode, messaggeReceived, true, out bool isResponseCommand);

            if (!isResponseCommand && OnNewMessageReceived != null)
            {
                if (messaggeReceived.Length == 0)
                {
                    if (m_fastDebugLogging) m_log.Debug(String.Format("Message length == 0, it will be ignored"));
                    return;
                }


                if (m_fastDebugLogging) m_log.Debug("Received not requested message: " + messageCode.ToString("X"));

                // Enqueue and the delivery flag check happen under one lock, so exactly one
                // delivery chain runs at a time.
                lock (m_asyncMessaggesLock)
                {
                    m_asyncMessaggesQueue.Enqueue(new UsbMessageReceivedEventArgs(messageCode, messaggeReceived, UsbMessaggeType.UsbMessaggeFromBoard));

                    if (!m_isDequeingAsyncMessaging)
                    {
                        StartDequeueingAsyncMessagge();
                    }
                }
            }
        }

        /// <summary>
        /// Rev 2 packet: byte 1 is the 1-based packet index, byte 2 the total packet count. The
        /// first packet carries the command code at bytes 3–4 and the message type at byte 5, with
        /// payload from byte 6; later packets carry payload from byte 5. Out-of-order or oversized
        /// packets mark a packet error.
        /// </summary>
        private void ProcessNewUsbPacket(byte[] packetData)
        {
            if (m_fastDebugLogging)
            {
                UInt16 cmd = (UInt16)(packetData[3] * 256 + packetData[4]);
                m_log.Debug(DateTime.Now.ToString("ss.fff") + " Packet arrived: " + packetData.Length.ToString() + " cmd " + cmd.ToString("x4"));
            }

            // Waits for the previous packet's processing to finish. After 500 ms the message is
            // treated as broken.
            if (!m_newUsbAutolResetEvent.WaitOne(NEW_USB_PROTOCOLL_NEW_PACKET_TIMEOUT))
            {
                if (m_fastDebugLogging) m_log.Debug("Packet error per timeout");
                m_parsingStatus = NewUsbProtocollParsingStatus.PacketError;
            }
            else
            {
                int packetIndex = packetData.Length > 1 ? packetData[1] : 0;
                int totalPacketsToRead = packetData.Length > 2 ? packetData[2] : 0;

                // Checks the bounds before copying. The first packet writes from offset 0 and
                // advances 60 bytes; later ones advance 59. For example, with 64-byte packets the
                // second packet writes at offset 60 and the third at 119.
                uint writeStart = packetIndex == 1 ? 0 : m_usbIndex;
                int writeAdvance = packetIndex == 1 ? 60 : 59;
                int copyLength = packetIndex == 1 ? packetData.Length - 4 : packetData.Length - 5;

                // Each packet index must be one more than the last accepted one; the counter
                // starts at 0 after a reset, so a message must begin with index 1.
                if (packetIndex - m_currentUsbPacketIdx != 1)
                {
                    if (m_fastDebugLogging) m_log.Debug("Packet error per ID");
                    m_parsingStatus = NewUsbProtocollParsingStatus.PacketError;
                }
                else if (packetData.Length < 6 || writeStart + (uint)Math.Max(writeAdvance, copyLength) > m_usbDataReceived.Length)
                {
                    if (m_fastDebugLogging) m_log.Debug("Packet error per length");
                    m_parsingStatus = NewUsbProtocollParsingStatus.PacketError;
                }
                else
                {
                    m_currentUsbPacketIdx = packetIndex;
                    m_totalUsbPacketsToRead = totalPacketsToRead;

                    if (m_currentUsbPacketIdx == 1)
                    {
                        // The message type of the first packet decides how VerifyResponseReceived
                        // classifies the reply.
                        m_currentMessaggeType = (UsbMessaggeType)packetData[5];
                        if (m_fastDebugLogging) m_log.Debug(String.Format("New Protocol - {0}", m_currentMessaggeType));

                        // Copy command code
                        m_usbIndex = 0;
                        Array.Copy(packetData, 3, m_usbDataReceived, m_usbIndex, 2);
                        m_usbIndex += 2;

                        // Copy payload
                        Array.Copy(packetData, 6, m_usbDataReceived, m_usbIndex, packetData.Length - 6);

                        // Together with the 2 code bytes this puts the next write at offset 60.
                        m_usbIndex += 58;
                    }
                    else
                    {
                        // Copy payload
                        Array.Copy(packetData, 5, m_usbDataReceived, m_usbIndex, packetData.Length - 5);

                        m_usbIndex += 59;
                    }

                    // The message is complete when the current index equals the announced total.
                    m_parsingStatus = m_totalUsbPacketsToRead == m_currentUsbPacketIdx ? NewUsbProtocollParsingStatus.ReceivedLastPacket : NewUsbProtocollParsingStatus.Receiving;
                }
            }
            // A complete or broken message is handed to the parsing thread, and the gates stay
            // closed until it finishes. Otherwise both gates reopen for the next packet.
            if (m_parsingStatus == NewUsbProtocollParsingStatus.ReceivedLastPacket || m_parsingStatus == NewUsbProtocollParsingStatus.PacketError)
            {
                m_usbParsingEvent.Set();
            }
            else
            {
                m_newUsbAutolResetEvent.Set();
                m_onDataArrivedSync.Set();
            }
        }

        /// <summary>
        /// Rev 1 packet: byte 1 = 1 starts a message and 2 continues it. Bytes 2–62 (61 bytes) are
        /// appended, and byte 63 equal to 0x04 marks the last packet. Any other byte-1 value, a
        /// packet of 63 bytes or fewer, or a full buffer discards the partial message.
        /// </summary>
        private void ProcessUsbPacket(byte[] packetData)
        {
            switch (packetData[1])
            {
                case 1:
                    {
                        m_usbIndex = 0;
                        // Both start and continuation share the copy logic; a start only rewinds
                        // the write offset first.
                        goto case 2;
                    }
                case 2:
                    {
                        if (packetData.Length <= 0x3F || m_usbIndex + 61 > m_usbDataReceived.Length)
                        {
                            m_usbIndex = 0;
                            m_onDataArrivedSync.Set();
                            break;
                        }

                        Array.Copy(packetData, 2, m_usbDataReceived, m_usbIndex, 61);
                        m_usbIndex += 61;

                        // A complete message wakes the parsing thread, which reopens the gate when
                        // done; otherwise the gate reopens right away.
                        if (packetData[0x3F] == 0x04)
                        {
                            m_usbParsingEvent.Set();
                        }
                        else
                        {
                            m_onDataArrivedSync.Set();
                        }
                        break;
                    }
                default:
                    {
                        m_usbIndex = 0;
                        m_onDataArrivedSync.Set();
                        break;
                    }
            }
        }

        /// <summary>
        /// Runs when a subscriber call finishes. Under the lock it starts the next delivery if the
        /// queue is not empty, otherwise it ends the chain. Then it completes the finished
        /// BeginInvoke using the delegate passed as its state.
        /// </summary>
        private void DequeueAsyncMessaggeCallback(IAsyncResult ar)
        {
            lock (m_asyncMessaggesLock)
            {
                if (m_asyncMessaggesQueue.Count() > 0)
                {
                    if (m_fastDebugLogging) m_log.Debug("DequeueAsyncMessaggeCallback / DeliverFirstAsyncMessagge");
                    DeliverFirstAsyncMessagge();
                }
                else
                {
                    m_isDequeingAsyncMessaging = false;
                }
            }

            ((EventHandler<UsbMessageReceivedEventArgs>)ar.AsyncState).EndInvoke(ar);
        }

        /// <summary>
        /// Called under m_asyncMessaggesLock from ProcessUsbMessage, so the flag is set before the
        /// completion callback can take the lock.
        /// </summary>
        private void StartDequeueingAsyncMessagge()
        {
            DeliverFirstAsyncMessagge();
            m_isDequeingAsyncMessaging = true;
        }

        /// <summary>
        /// Expects a non-empty queue and the caller holding m_asyncMessaggesLock. The delegate
        /// itself is passed as the async state so the callback can call EndInvoke on it.
        /// </summary>
        private void DeliverFirstAsyncMessagge()
        {
            if (m_fastDebugLogging) m_log.Debug("DeliverFirstAsyncMessagge");
            UsbMessageReceivedEventArgs args = m_asyncMessaggesQueue.Dequeue();
            OnNewMessageReceived.BeginInvoke(this, args, DequeueAsyncMessaggeCallback, OnNewMessageReceived);

            m_asyncMessaggeDateTime = DateTime.Now;
        }

        /// <summary>
        /// Decides whether a message answers the pending command by comparing its code with the
        /// slot's command while the slot is Sended or Processing. A complete answer sets the reply
        /// state from the message type and stores the response. It then either raises
        /// OnAsyncCommandProcessed and frees the slot, or wakes the waiting caller. A partial
        /// answer only moves the slot to Processing.
        /// </summary>
        private void VerifyResponseReceived(ushort responseCommand, byte[] messaggeReceived, bool completeResponse, out bool responseToCommand)
        {
            lock (m_commandLockObject)
            {
                if (m_fastDebugLogging) m_log.Debug("VerifyResponseReceived");
                if (m_commandObjToProcess.State != USBCommandState.Idle)
                {
                    if (m_commandObjToProcess.State == USBCommandState.Sended || m_commandObjToProcess.State == USBCommandState.Processing)
                    {
                        if (m_commandObjToProcess.Command == responseCommand)
                        {
                            responseToCommand = true;

                            if (NewUsbProtocoll)
                            {
                                // On rev 2 a board-originated type on a matching code is cleared,
                                // so the switch below treats it as a normal Processed reply.
                                if (m_currentMessaggeType == UsbMessaggeType.UsbMessaggeFromBoard)
                                {
                                    m_currentMessaggeType = UsbMessaggeType.UsbNullType;
                                }
                            }
                            if (completeResponse)
                            {
                                TimeSpan delay = DateTime.Now - m_commandObjToProcess.SendingTime;
                                prova = DateTime.Now;

                                if (m_fastDebugLogging) m_log.Debug("Responde time [ms]: " + delay.TotalMilliseconds);

                                // The message type tracked by rev 2 packet parsing selects the
                                // error state. On rev 1 it remains UsbNullType after each reset,
                                // so such replies end in Processed.
                                switch (m_currentMessaggeType)
                                {
                                    case UsbMessaggeType.UsbCommandError:
                                        m_commandObjToProcess.State = USBCommandState.ReceivingError;
                                        break;
                                    case UsbMessaggeType.UsbCommandBusy:
                                        m_commandObjToProcess.State = USBCommandState.ReceivingBusy;
                                        break;
                                    case UsbMessaggeType.UsbCommandUnknowMessage:
                                        m_commandObjToProcess.State = USBCommandState.ReceivingCommandUnknown;
                                        break;
                                    case UsbMessaggeType.UsbCommandBadParameters:
                                        m_commandObjToProcess.State = USBCommandState.ReceivingCommandBadParameters;
                                        break;
                                    case UsbMessaggeType.UsbCommandHardwareError:
                                        m_commandObjToProcess.State = USBCommandState.ReceivingCommandHardwareError;
                                        break;
                                    case UsbMessaggeType.UsbCommandUnavailable:
                                        m_commandObjToProcess.State = USBCommandState.ReceivingCommandUnavailable;
                                        break;
                                    case UsbMessaggeType.UsbCommandNotCompatible:
                                        m_commandObjToProcess.State = USBCommandState.ReceivingCommandNotCompatible;
                                        break;
                                    case UsbMessaggeType.UsbCommandNoLicense:
                                        m_commandObjToProcess.State = USBCommandState.ReceivingCommandNoLicense;
                                        break;
                                    case UsbMessaggeType.UsbCommandDataProtectionLocked:
                                        m_commandObjToProcess.State = USBCommandState.ReceivingCommandDataProtectionLocked;
                                        break;
                                    default:
                                        m_commandObjToProcess.State = USBCommandState.Processed;
                                        break;
                                }

                                m_commandObjToProcess.Response = messaggeReceived;

                                // Asynchronous commands have no waiting caller, so the slot is
                                // freed here; synchronous ones are freed by SendNewCommand after
                                // it wakes.
                                if (m_commandObjToProcess.IsCommandAsync)
                                {
                                    if (OnAsyncCommandProcessed != null)
                                    {
                                        byte[] responseMessaggeCopy = new byte[messaggeReceived.Length];
                                        Array.Copy(messaggeReceived, responseMessaggeCopy, messaggeReceived.Length);
                                        OnAsyncCommandProcessed.BeginInvoke(this, new UsbMessageReceivedEventArgs(responseCommand, responseMessaggeCopy,
                                                                    ERROR_MSG.NO_ERRORS, m_currentMessaggeType), null, null);
                                    }

                                    m_commandObjToProcess.Reset();
                                }
                                else
                                {
                                    m_commandObjToProcess.ManualResetEvent.Set();
                                }
                            }
                            else
                            {
                                // Processing switches the timer to the longer timeout that scales
                                // with the number of extended packets.
                                m_commandObjToProcess.State = USBCommandState.Processing;
                                if (m_fastDebugLogging) m_log.Debug("Partial response to the sended command: " + responseCommand.ToString("X"));
                            }
                            return;
                        }
                    }

                    // && binds tighter than ||, so this holds for a mismatching code while a
                    // command is pending, for every message on rev 2, or for a board-originated
                    // type. In those cases the resend counter restarts from zero.
                    if ((m_commandObjToProcess.State == USBCommandState.Sended || m_commandObjToProcess.State == USBCommandState.Processing) &&
                        m_commandObjToProcess.Command != responseCommand ||
                        NewUsbProtocoll ||
                        m_currentMessaggeType == UsbMessaggeType.UsbMessaggeFromBoard)
                    {
                        m_commandObjToProcess.SendingCount = 0;
                        responseToCommand = false;
                        if (m_fastDebugLogging) m_log.Debug("Reset attempts number to send the message");
                        return;
                    }

                    if (m_fastDebugLogging) m_log.Debug("Response of a not sending message");
                    responseToCommand = false;
                }
                else
                {
                    responseToCommand = false;
                }
            }
        }

        /// <summary>
        /// Stops any previous timer and frees the slot, then re-enables commands and starts a timer
        /// that first fires immediately and then every 50 ms.
        /// </summary>
        private void StartCommandSending()
        {
            StopCommandSending();
            m_acceptNewCommand = true;

            if (m_commandTimer != null)
            {
                m_commandTimer.Dispose();
            }

            TimerCallback tcb = ProcessCommandsObj;

            m_commandTimer = new System.Threading.Timer(tcb, null, 0, COMMAND_SENDING_TIME_INTERVAL);
        }

        /// <summary>
        /// Refuses new commands and disposes the timer. While a synchronous command is still
        /// occupying the slot, it sets the slot's event up to 10 times, 100 ms apart, so the
        /// blocked SendNewCommand can return. Then it resets the slot.
        /// </summary>
        private void StopCommandSending()
        {
            m_acceptNewCommand = false;
            int MAX_WAITING_TIME = 10;
            int countWaitning = 0;

            if (m_commandTimer != null)
            {
                m_commandTimer.Dispose();
            }

            while (!m_commandObjToProcess.IsCommandAsync && m_commandObjToProcess.State != USBCommandState.Idle && countWaitning < MAX_WAITING_TIME)
            {
                m_commandObjToProcess.ManualResetEvent.Set();
                countWaitning++;
                Thread.Sleep(100);
            }
            m_commandObjToProcess.Reset();
        }

        /// <summary>
        /// Timer callback, also called directly by the send methods, so it runs under the command
        /// lock. In order it: sends a newly created command; for synchronous commands fails or
        /// resends on timeout; otherwise sends command 0 if nothing was sent for 500 ms, after
        /// checking that the device is still enumerated.
        /// </summary>
        private void ProcessCommandsObj(object o)
        {
            lock (m_commandLockObject)
            {
                //IF SYSTEM IS CLOSING DISPOSE THE TIMER
                if (!m_acceptNewCommand)
                {
                    if (m_fastDebugLogging) m_log.Debug("Dispose Timer ProcessCommand");
                    m_commandTimer.Dispose();
                    return;
                }
                try
                {


                    // A freshly created command is sent on the first call that sees it, usually
                    // the direct call from the send method.
                    if (m_commandObjToProcess.State == USBCommandState.ToBeProcessed)
                    {
                        if (m_fastDebugLogging) m_log.Debug("Command to be processed: " + m_commandObjToProcess.Command.ToString("X"));
                        ProcessCommand(m_commandObjToProcess);
                        return;
                    }

                    // Asynchronous commands skip all timeout handling; they are never resent or
                    // failed here.
                    if (!m_commandObjToProcess.IsCommandAsync)
                    {
                        //CHECK IF THE SEND COMMANDS HAS TIMEOUT EXPIRED
                        if (m_commandObjToProcess.State == USBCommandState.Sended || m_commandObjToProcess.State == USBCommandState.Processing)
                        {
                            // SendingCount counts every transmission including the first, so the
                            // command fails on the first tick after the sixth send.
                            if (m_commandObjToProcess.SendingCount > COMMAND_SENDING_MAX_ATTEMPTS)
                            {
                                m_commandObjToProcess.State = USBCommandState.Failed;
                                if (m_fastDebugLogging) m_log.Debug(DateTime.Now.ToString("mm:ss fff") + " Max sending attempts. Failed command: " + m_commandObjToProcess.Command.ToString("X"));
                                m_commandObjToProcess.ManualResetEvent.Set();
                                return;
                            }

                            // Sended uses the plain timeout, Processing the timeout times the
                            // extended packet count. For example, 1000 ms with packet index 4 (5
                            // packets) allows 5000 ms. A waiting command that has not timed out
                            // falls through to the idle check below.
                            TimeSpan delay = DateTime.Now - m_commandObjToProcess.SendingTime;

                            if (m_commandObjToProcess.State == USBCommandState.Sended && delay.TotalMilliseconds > m_commandObjToProcess.CommandTimeout)
                            {
                                if (m_fastDebugLogging) m_log.Debug(DateTime.Now.ToString("mm:ss fff") + " STANDARD TIMEOUT ELAPSED: (" + delay.TotalMilliseconds + ") SEND THE COMMAND AGAIN: " + m_commandObjToProcess.Command.ToString("X"));
                                ProcessCommand(m_commandObjToProcess);
                                return;
                            }
                            else if (m_commandObjToProcess.State == USBCommandState.Processing && delay.TotalMilliseconds > (m_commandObjToProcess.CommandTimeout * m_commandObjToProcess.NumberOfPackages))
                            {
                                if (m_fastDebugLogging) m_log.Debug(DateTime.Now.ToString("mm:ss fff") + " EXTENDED TIMEOUT ELAPSED: SEND THE COMMAND AGAIN: " + m_commandObjToProcess.Command.ToString("X"));
                                ProcessCommand(m_commandObjToProcess);
                                return;
                            }
                        }
                        else if (m_commandObjToProcess.State == USBCommandState.Failed)
                        {
                            // Wakes the waiting caller again in case it has not yet consumed the
                            // failure.
                            if (m_fastDebugLogging) m_log.Debug(DateTime.Now.ToString("mm:ss fff") + " COMMAND FAILED");
                            m_commandObjToProcess.ManualResetEvent.Set();
                            return;
                        }
                    }

                    TimeSpan lastMessaggeDelay = DateTime.Now - m_lastMessaggeSendingTime;
                    if (lastMessaggeDelay.TotalMilliseconds > EMPTY_COMMAND_TIMEOUT)
                    {
                        // USBDeviceConnected re-enumerates, so this happens at most once per idle
                        // interval, since each send restarts the interval.
                        if (!USBDeviceConnected())
                        {
                            if (m_fastDebugLogging) m_log.Debug("DEVICE HAS BEEN DISCONNECTED: TIMER ELAPSED");
                            return;
                        }
                        else
                        {
                            // Command 0 carries only the header and updates the last-send time.
                            SendCommand(0);
                            CheckConsistency = true;
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Any exception is logged and the timer keeps running.
                    m_log.Error("ProcessCommandsObj error", ex);
                }
            }
        }

        /// <summary>
        /// Fills the slot only if commands are accepted and the slot is Idle; otherwise returns
        /// false and the caller reports busy. The command starts in ToBeProcessed, and milliseconds
        /// becomes the per-attempt timeout, 0 for asynchronous commands.
        /// </summary>
        private bool CreateNewCommand(UInt16 command, byte[] message, bool async, int milliseconds)
        {
            lock (m_commandLockObject)
            {
                if (!m_acceptNewCommand)
                {
                    return false;
                }

                if (m_commandObjToProcess.State == USBCommandState.Idle)
                {
                    m_commandObjToProcess.Reset();
                    m_commandObjToProcess.Command = command;
                    m_commandObjToProcess.State = USBCommandState.ToBeProcessed;
                    m_commandObjToProcess.Message = message;
                    m_commandObjToProcess.IsCommandAsync = async;
                    m_commandObjToProcess.CommandTimeout = milliseconds;
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Sends the slot's command with or without its payload, then marks it Sended, stamps the
        /// time used for the timeout and counts the attempt. The state changes even when the port
        /// has no open device.
        /// </summary>
        private void ProcessCommand(USBCommandObject commandObject)
        {
            if (commandObject.Message != null)
            {
                SendCommand(commandObject.Command, commandObject.Message);
            }
            else
            {
                SendCommand(commandObject.Command);
            }

            commandObject.State = USBCommandState.Sended;
            commandObject.SendingTime = DateTime.Now;
            commandObject.SendingCount++;
            if (m_fastDebugLogging) m_log.Debug(DateTime.Now.ToString("mm:ss fff") + " SEND COMMAND: " + m_commandObjToProcess.Command.ToString("X") + "count: " + commandObject.SendingCount);
        }

        /// <summary>
        /// Writes a header-only report. Byte 0 is 0 and bytes 1–2 hold the code big-endian; for
        /// example 0x010A gives 00 01 0A followed by zeros. Without an open device it only updates
        /// the last-send time.
        /// </summary>
        private void SendCommand(ushort commandCode)
        {
            m_lastMessaggeSendingTime = DateTime.Now;

            if (m_usbHidPort.SpecifiedDevice == null)
            {
                return;
            }

            // The buffer is shared, so it is zeroed to keep bytes of an earlier, longer payload
            // from being sent again.
            Array.Clear(m_usbDataToSend, 0, m_usbDataToSend.Length);
            m_usbDataToSend[0] = 0x00;
            m_usbDataToSend[1] = (byte)(commandCode >> 8);
            m_usbDataToSend[2] = (byte)(commandCode);
            m_usbHidPort.SpecifiedDevice.SendData(m_usbDataToSend);
        }

        /// <summary>
        /// Same as the header-only overload, but the payload is copied from byte 3 onward.
        /// </summary>
        private void SendCommand(ushort commandCode, byte[] message)
        {
            m_lastMessaggeSendingTime = DateTime.Now;

            if (m_usbHidPort.SpecifiedDevice == null)
            {
                return;
            }

            Array.Clear(m_usbDataToSend, 0, m_usbDataToSend.Length);
            m_usbDataToSend[0] = 0x00;
            m_usbDataToSend[1] = (byte)(commandCode >> 8);
            m_usbDataToSend[2] = (byte)(commandCode);
            // The payload may be at most 61 bytes, the space left after the 3 header bytes; a
            // longer array makes Array.Copy throw.
            Array.Copy(message, 0, m_usbDataToSend, 3, message.Length);
            m_usbHidPort.SpecifiedDevice.SendData(m_usbDataToSend);
        }

        /// <summary>
        /// Commands are enabled before the parsing thread starts; both must run for SendNewCommand
        /// to get answers.
        /// </summary>
        private void StartAudiometerComunication()
        {
            StartCommandSending();
            StartMessageReceiving();
        }

        /// <summary>
        /// Stops sending first, which releases any blocked caller. It then stops parsing and drops
        /// undelivered unsolicited messages.
        /// </summary>
        private void StopAudiometerComunication()
        {
            StopCommandSending();
            StopMessageReceiving();
            ClearAsyncMessaggeQueue();
        }

        #region IDisposable pattern implementation. http://msdn.microsoft.com/en-us/library/b1yfkh5e(v=vs.110).aspx
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// m_disposed makes repeated calls harmless. Managed cleanup stops communication,
        /// disconnects, unhooks events and releases the port, leaving it null.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    StopAudiometerComunication();
                    DisconnectCurrentAudiometer();

                    RemoveEvents();
                    m_usbHidPort.Dispose();
                    m_usbHidPort = null;
                    GC.Collect();
                }
                m_disposed = true;
            }
        }
        #endregion
    }
}
