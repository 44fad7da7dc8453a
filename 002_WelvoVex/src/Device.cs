/*
 * Wraps one USB-connected measuring board behind a blocking command API. Each public operation
 * builds a small byte payload, sends it through sendMessage or sendMessageAsync to the
 * USBDeviceCom held in m_usb, and decodes fixed offsets of the reply, whose fields mostly start at
 * byte 2. ConnectTo(int) must run first: it guesses the board family from the USB product name,
 * then reads firmware, protocol, hardware, serial and bootloader data, and it creates ErrorList.
 * Those values then steer CheckCompatibility, which checks every command against a per-family
 * table before it goes out. Setters that succeed copy what they sent into CurrentDesiredStatus,
 * and identity properties raise DevicePropertyChanged. USB events are forwarded; docking, triangle
 * status and stored exam replies are decoded from versioned binary or JSON payloads.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Linq;
using log4net;
using System.Reflection;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace WelvoVex
{
    /// <summary>
    /// Owns the USBDeviceCom it creates in Initialize and disposes it on the explicit Dispose path.
    /// One instance follows one connected board at a time, the one chosen by ConnectTo, and all
    /// identity properties describe that board until the next connect.
    /// </summary>
    public class Device : IDisposable
    {
        /// <summary>
        /// Shared by all instances, including the static exam-trace parsers below, which log
        /// through it when a parameter revision cannot be decoded.
        /// </summary>
        private static readonly ILog m_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Created once in Initialize and never replaced, so the event subscriptions made there
        /// stay valid for the object's lifetime; released by Dispose(true).
        /// </summary>
        private USBDeviceCom m_usb;
        /// <summary>
        /// Serializes sendMessage and sendMessageAsync so only one command is in flight. Setters
        /// also take it around both the send and the CurrentDesiredStatus update; this nests with
        /// the lock inside sendMessage without deadlocking because a C# lock is reentrant on the
        /// same thread.
        /// </summary>
        protected readonly object m_usb_lock;

        /// <summary>
        /// Backing fields for properties whose private setters raise DevicePropertyChanged on every
        /// assignment, including assignments of an unchanged value such as the zeroing done at the
        /// start of each ConnectTo.
        /// </summary>
        private int m_protocolRevision;
        private string m_serialNumber;
        private BOARDMODEL m_boardModel;
        private int m_fwAU1Revision;
        private int m_fwAU1SubRevision;
        private int m_fwAU1BetaVersion;
        private string m_fwAU1Version;
        private byte m_boardRevision;
        private bool m_isEL002Present;
        private string m_bootloaderRev;
        private int m_bleFwRevision;
        private int m_bleFwSubRevision;
        private byte m_bleBoardRevision;
        private bool m_isVRAToysControlAvailable;
        private bool m_isAssistantMonitorAvailable;

        /// <summary>
        /// Written by ParseTriangleStatus with the button states from the latest decoded triangle
        /// status reply; protected, so derived types can read them.
        /// </summary>
        protected bool m_oldPat1;
        protected bool m_oldPat2;
        protected bool m_oldPower;
        protected bool m_oldT3Key;
        protected bool m_oldT2Key;
        protected bool m_oldT1Key;
        protected bool m_oldInterrupter;
        protected bool m_oldReset;


        /// <summary>
        /// Holds what the host last commanded with success, not what the board reports;
        /// USB_GetDeviceStatus returns the board's own view in a separate object.
        /// </summary>
        private BoardStatus m_desiredStatus ;

        /// <summary>
        /// Makes the cleanup in Dispose(bool) run once; later calls skip m_usb.Dispose.
        /// </summary>
        private bool disposed;

        #region Events

        /// <summary>
        /// Raised when USBDeviceCom reports that the current device is gone. The sender is the USB
        /// layer, not this Device, and the args always carry DeviceRemoval.USBDisconnected.
        /// </summary>
        public event EventHandler<DeviceRemovalEventArgs> OnCurrentDeviceRemoved;

        /// <summary>
        /// Forwarded from USBDeviceCom when its device list changes; GetDeviceList,
        /// GetUSBDeviceList and GetSNDeviceList read that list by index.
        /// </summary>
        public event EventHandler OnDeviceListUpdated;

        /// <summary>
        /// Raised only by sendMessageAsync, with the command code as lowercase hex, when
        /// CheckCompatibility rejects the code; sendMessage returns USB_COM_UNSUPPORTED_COMMAND
        /// without raising anything.
        /// </summary>
        public event EventHandler<string> OnUnsupportedCommand;

        /// <summary>
        /// Raised by sendMessageAsync when a command still fails after the busy retries;
        /// sendMessage has no equivalent event and reports only through its return value.
        /// </summary>
        public event EventHandler<string> OnErrorCommand;

        /// <summary>
        /// Forwarded unchanged from USBDeviceCom, keeping the USB layer as sender.
        /// </summary>
        public event EventHandler<string> OnMessageParseError;

        /// <summary>
        /// Forwarded unchanged from USBDeviceCom, keeping the USB layer as sender.
        /// </summary>
        public event EventHandler<UsbMessageReceivedEventArgs> OnAsyncCommandProcessed;

        /// <summary>
        /// Forwarded through the virtual m_usb_OnNewMessageReceived, so derived types can intercept
        /// messages before subscribers see them.
        /// </summary>
        public event EventHandler<UsbMessageReceivedEventArgs> OnNewMessageReceived;

        /// <summary>
        /// Forwarded unchanged from USBDeviceCom, keeping the USB layer as sender.
        /// </summary>
        public event EventHandler<UsbMessageReceivedEventArgs> OnStartingExtendedMsgReceiving;

        /// <summary>
        /// Raised by ParseTimpaniDockingStatus when the present flag goes from false to true
        /// between two decoded replies, with this Device as sender.
        /// </summary>
        public event EventHandler TimpaniDocked;

        /// <summary>
        /// Raised by ParseTimpaniDockingStatus when the present flag goes from true to false
        /// between two decoded replies.
        /// </summary>
        public event EventHandler TimpaniUndocked;

        /// <summary>
        /// Raised after each docking status reply that decodes without an exception, whether or not
        /// any field changed.
        /// </summary>
        public event EventHandler TimpaniDockingStatusChanged;

        /// <summary>
        /// Raised by the private setters of the identity properties and by RaisePropertyChanged,
        /// with this Device as sender and the property name and new value in the args.
        /// </summary>
        public event EventHandler<DevicePropertyChangedEventArgs> DevicePropertyChanged;

        /// <summary>
        /// Re-raises BoardStatusPropertyChanged from CurrentDesiredStatus with this Device as
        /// sender, so subscribers do not need a reference to the BoardStatus object.
        /// </summary>
        public event EventHandler<DevicePropertyChangedEventArgs> BoardStatusPropertyChanged;

        /// <summary>
        /// Lets derived types raise DevicePropertyChanged for their own properties with the same
        /// sender and args shape as the built-in setters.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName, object propertyValue)
        {
            this.DevicePropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs(propertyName, propertyValue));
        }

        #endregion

        #region Enums

        /// <summary>
        /// Model set tested by IsPiccolo; membership decides that CheckCompatibility uses the AU1P
        /// command table and that ConnectTo skips the EL002 firmware retry loop for these models.
        /// </summary>
        readonly BOARDMODEL[] m_piccoloModels = new BOARDMODEL[] { BOARDMODEL.PICCOLO_BASIC,
            BOARDMODEL.PICCOLO_BASIC_AERO,
            BOARDMODEL.PICCOLO_PLUS,
            BOARDMODEL.PICCOLO_PLUS_AERO,
            BOARDMODEL.PICCOLO_SPEECH,
            BOARDMODEL.PICCOLO_SPEECH_AERO };
        /// <summary>
        /// Used only through IsCello, whose models share the default command table but are excluded
        /// from the EL002 firmware retry loop in ConnectTo.
        /// </summary>
        readonly BOARDMODEL[] m_celloModels = new BOARDMODEL[] { BOARDMODEL.CELLO, BOARDMODEL.CELLO_AERO };

        #endregion

        /// <summary>
        /// Set true only at the end of a successful ConnectTo(int) and false by DisconnectCurrent;
        /// a failed or thrown connect leaves the previous value untouched.
        /// </summary>
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Reset to 0 by ConnectTo, set from the board's reply when the new USB protocol is in use,
        /// and possibly raised from 4 up to 8 by the compatibility probes at the end of ConnectTo.
        /// CheckCompatibility and the status decoders compare against it.
        /// </summary>
        public int ProtocolRevision
        {
            get
            {
                return m_protocolRevision;
            }
            private set
            {
                m_protocolRevision = value;
                DevicePropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs(nameof(ProtocolRevision), m_protocolRevision));
            }
        }

        /// <summary>
        /// Read from the board together with ProtocolRevision; CheckCompatibility does not consult
        /// it.
        /// </summary>
        public int ProtocolSubRevision { get; private set; }

        /// <summary>
        /// Major part of the firmware revision decoded by DecodeFirmware; together with
        /// FirmwareAU1SubRevision it gates commands in CheckCompatibility.
        /// </summary>
        public int FirmwareAU1Revision
        {
            get
            {
                return m_fwAU1Revision;
            }
            private set
            {
                m_fwAU1Revision = value;
                DevicePropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs(nameof(FirmwareAU1Revision), m_fwAU1Revision));
            }
        }

        /// <summary>
        /// Three-digit minor part. For a revision text such as 1.0723 the digits after the third go
        /// to FirmwareAU1BetaVersion, which becomes 3, and this property becomes 72.
        /// </summary>
        public int FirmwareAU1SubRevision
        {
            get
            {
                return m_fwAU1SubRevision;
            }
            private set
            {
                m_fwAU1SubRevision = value;
                DevicePropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs(nameof(FirmwareAU1SubRevision), m_fwAU1SubRevision));
            }
        }

        /// <summary>
        /// Set only when the minor part has more than three characters; otherwise it keeps the 0
        /// assigned at the start of ConnectTo.
        /// </summary>
        public int FirmwareAU1BetaVersion
        {
            get
            {
                return m_fwAU1BetaVersion;
            }
            private set
            {
                m_fwAU1BetaVersion = value;
                DevicePropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs(nameof(FirmwareAU1BetaVersion), m_fwAU1BetaVersion));
            }
        }

        /// <summary>
        /// Decoded from the text after the first eight characters of the firmware reply, in the
        /// same major.minor plus beta form as the main firmware.
        /// </summary>
        public int FirmwareAU1EL002Revision { get; private set; }
        public int FirmwareAU1EL002SubRevision { get; private set; }
        public int FirmwareAU1EL002BetaVersion { get; private set; }

        /// <summary>
        /// Third comma-separated field of the revision-and-date reply. It is empty when that reply
        /// fails or has fewer than three fields, and for docking models.
        /// </summary>
        public string FirmwareAU1Version
        {
            get
            {
                return m_fwAU1Version;
            }
            private set
            {
                m_fwAU1Version = value;
                DevicePropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs(nameof(FirmwareAU1Version), m_fwAU1Version));
            }
        }
        /// <summary>
        /// Fifth comma-separated field of the EL002 text when present; otherwise empty.
        /// </summary>
        public string FirmwareAU1EL002Version { get; private set; }

        /// <summary>
        /// Parsed as hexadecimal from the second, third and fourth comma fields of the EL002 text.
        /// A missing or malformed field ends the parse in an empty catch, keeping the values parsed
        /// before it.
        /// </summary>
        public int EL002BoardRevision { get; private set; }
        public int EL002DisplayRevision { get; private set; }
        public int KeyboardBoardRevision { get; private set; }

        /// <summary>
        /// Filled only for models whose display name contains AERO, from a major.minor reply;
        /// ConnectTo resets it to 0 just before each read.
        /// </summary>
        public int BLEFirmwareRevision
        {
            get
            {
                return m_bleFwRevision;
            }
            private set
            {
                m_bleFwRevision = value;
                DevicePropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs(nameof(BLEFirmwareRevision), m_bleFwRevision));
            }
        }

        /// <summary>
        /// Minor part of the BLE firmware reply; 2.5 sets this to 5 and BLEFirmwareRevision to 2.
        /// </summary>
        public int BLEFirmwareSubRevision
        {
            get
            {
                return m_bleFwSubRevision;
            }
            private set
            {
                m_bleFwSubRevision = value;
                DevicePropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs(nameof(BLEFirmwareSubRevision), m_bleFwSubRevision));
            }
        }

        /// <summary>
        /// Third byte of the hardware revision reply on the default path; docking and triangle
        /// models use other revision commands, so for them ConnectTo assigns 0.
        /// </summary>
        public byte BLEBoardRevision
        {
            get
            {
                return m_bleBoardRevision;
            }
            private set
            {
                m_bleBoardRevision = value;
                DevicePropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs(nameof(BLEBoardRevision), m_bleBoardRevision));
            }
        }

        /// <summary>
        /// Mirrors the last AE mode reply from USB_GetModeAE or USB_SetModeAE; a failed get forces
        /// it to false.
        /// </summary>
        public bool TypeAE { get; private set; }

        public string DeviceDebugInfo => m_usb.DeviceDebugInfo;

        /// <summary>
        /// Assigned by ConnectTo only when the serial read succeeds, so a failed read keeps the
        /// value of the previous board.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                return m_serialNumber;
            }
            private set
            {
                m_serialNumber = value;
                DevicePropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs(nameof(SerialNumber), m_serialNumber));
            }
        }

        /// <summary>
        /// Returns the serial number of the board or the serial number of the Timpani device it is attached to depending
        /// on the version (the Timpani device is the one that goes into the docking).
        /// </summary>
        public string LicensingSerialNumber
        {
            // For docking models the value follows the docked unit: its serial while
            // TimpaniDockingStatus reports one present, otherwise an empty string. Every other
            // model returns its own SerialNumber.
            get
            {
                if (BoardModel == BOARDMODEL.TIMPANI_DOCKING || BoardModel == BOARDMODEL.EASYTYMP_DOCKING)
                {
                    if (TimpaniDockingStatus.TimpaniPresent)
                        return TimpaniDockingStatus.TimpaniSerialNumber;
                    return string.Empty;
                }
                return SerialNumber;
            }
        }

        public string BootLoaderRevision
        {

            // Keeps only digits and punctuation from four reply bytes; ConnectTo sets it to empty
            // when the read fails, so it never shows a previous board's value.
            get
            {
                return m_bootloaderRev;
            }
            private set
            {
                m_bootloaderRev = value;
                DevicePropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs(nameof(BootLoaderRevision), m_bootloaderRev));
            }
        }

        public string CurrentAudiometerName => m_usb.CurrentAudiometerName;

        #region BoardSpecifications

        /// <summary>
        /// Set twice during ConnectTo: first guessed from the USB product name, then replaced by
        /// the model in the hardware revision reply when that read succeeds. It selects the command
        /// table in CheckCompatibility and the status layout in USB_GetDeviceStatus.
        /// </summary>
        public BOARDMODEL BoardModel
        {
            get
            {
                return m_boardModel;
            }
            private set
            {
                m_boardModel = value;
                DevicePropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs(nameof(BoardModel), m_boardModel));
            }
        }

        /// <summary>
        /// Looks the model up in MODELNAME.Name; ConnectTo searches this name for AERO to decide
        /// whether to read the BLE data.
        /// </summary>
        public string BoardModelName => MODELNAME.Name[BoardModel];

        /// <summary>
        /// ConnectTo assumes 4 until the hardware revision reply supplies the real value; the
        /// assumption stays, and is logged, if that read fails.
        /// </summary>
        public byte BoardRevision
        {
            get
            {
                return m_boardRevision;
            }
            private set
            {
                m_boardRevision = value;
                DevicePropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs(nameof(BoardRevision), m_boardRevision));
            }
        }

        /// <summary>
        /// Filled only for triangle models; the other paths assign the placeholder space character.
        /// </summary>
        public char BomRevision { get; private set; }

        /// <summary>
        /// Two bytes read during ConnectTo from a fixed address chosen by family and combined
        /// little-endian: bytes 0x00 and 0x04 give 1024. It stays 0 when the read fails.
        /// </summary>
        public int BoardFlashSize { get; private set; }

        public bool DeviceConnected => m_usb.DeviceConnected;

        /// <summary>
        /// True for every model whose display name contains AERO; it is set before the BLE revision
        /// read, so it stays true even when that read fails.
        /// </summary>
        public bool BLEPresent { get; private set; }

        /// <summary>
        /// Decided by DecodeFirmware from the model family, the firmware revision and the length of
        /// the revision text; USB_GetEL002Error returns at once while it is false.
        /// </summary>
        public bool EL002Present
        {
            get
            {
                return m_isEL002Present;
            }
            private set
            {
                m_isEL002Present = value;
                DevicePropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs(nameof(EL002Present), m_isEL002Present));
            }
        }

        /// <summary>
        /// Updated by every USB_ActivateMicTalkOver reply; a failed call sets UNDEFINED.
        /// </summary>
        public MICSTATUS MicTalkOver { get; private set; }

        /// <summary>
        /// Created once in Initialize and changed field by field by the setters after each
        /// successful command. Replacing the object would drop the BoardStatusPropertyChanged
        /// subscription made in Initialize.
        /// </summary>
        public BoardStatus CurrentDesiredStatus
        {
            get
            {
                return m_desiredStatus;
            }
            private set
            {
                m_desiredStatus = value;
            }
        }

        public bool CheckConsistency => m_usb.CheckConsistency;

        /// <summary>
        /// Compares the current entry of AvailableProductIDs with 2090, the same test
        /// GetUSBDeviceList applies to each listed device.
        /// </summary>
        public bool HasAudioUSB => m_usb.AvailableProductIDs[m_usb.CurrentAudiometerIdx] == 2090;

        /// <summary>
        /// Stays false unless the board accepts and answers the availability query during
        /// ConnectTo.
        /// </summary>
        public bool IsVRAToysControlAvailable
        {
            get
            {
                return m_isVRAToysControlAvailable;
            }
            private set
            {
                m_isVRAToysControlAvailable = value;
                DevicePropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs(nameof(IsVRAToysControlAvailable), m_isVRAToysControlAvailable));
            }
        }

        /// <summary>
        /// Stays false unless the board accepts and answers the assistant monitor query during
        /// ConnectTo.
        /// </summary>
        public bool IsAssistantMonitorAvailable
        {
            get
            {
                return m_isAssistantMonitorAvailable;
            }
            private set
            {
                m_isAssistantMonitorAvailable = value;
                DevicePropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs(nameof(IsAssistantMonitorAvailable), m_isAssistantMonitorAvailable));
            }
        }

        /// <summary>
        /// One instance for the object's lifetime, updated in place by ParseTimpaniDockingStatus,
        /// so references handed out earlier see later updates.
        /// </summary>
        public TimpaniDockingInfo TimpaniDockingStatus { get; private set; }

        /// <summary>
        /// One instance for the object's lifetime, updated in place by ParseTriangleStatus and
        /// ParseKnobStatus.
        /// </summary>
        public TriangleInfo TriangleStatus { get; private set; }

        /// <summary>
        /// Created by each successful ConnectTo(int) and null before that, so the last-error
        /// readers that consult it need a completed connect. Codes stay in it for the whole
        /// session, and that is how repeated codes are suppressed.
        /// </summary>
        public List<uint> ErrorList { get; private set; }

        /// <summary>
        /// Builds the USB layer and subscribes to its events; it does not connect, so ConnectTo
        /// must follow before any command can reach a board.
        /// </summary>
        public Device()
        {
            m_usb_lock = new object();
            Initialize();
        }

        ~Device()
        {
            Dispose();
        }

        /// <summary>
        /// Disposes the USB layer only on the explicit path; the flag is set on both paths, so
        /// later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    m_usb.Dispose();
                }
            }
            disposed = true;
        }

        /// <summary>
        /// Runs the managed cleanup, then tells the garbage collector the finalizer is no longer
        /// needed.
        /// </summary>
        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// m_usb and CurrentDesiredStatus must exist before their events are hooked. EL002Present
        /// is assigned through its setter, so DevicePropertyChanged fires here while no one can
        /// have subscribed yet.
        /// </summary>
        private void Initialize()
        {
            TimpaniDockingStatus = new TimpaniDockingInfo();
            TriangleStatus = new TriangleInfo();
            m_usb = new USBDeviceCom();
            CurrentDesiredStatus = new BoardStatus();
            CurrentDesiredStatus.BoardStatusPropertyChanged += OnBoardStatusPropertyChanged;
            EL002Present = false;
            m_usb.OnAsyncCommandProcessed += m_usb_OnAsyncCommandProcessed;
            m_usb.OnCurrentDeviceRemoved += m_usb_OnCurrentDeviceRemoved;
            m_usb.OnDeviceListUpdated += m_usb_OnDeviceListUpdated;
            m_usb.OnNewMessageReceived += m_usb_OnNewMessageReceived;
            m_usb.OnStartingExtendedMsgReceiving += m_usb_OnStartingExtendedMsgReceiving;
            m_usb.OnMessageParseError += m_usb_OnMessageParseError;
        }

        /// <summary>
        /// Re-raises with this Device as sender and a fresh args object carrying the same name and
        /// value.
        /// </summary>
        private void OnBoardStatusPropertyChanged(object sender, DevicePropertyChangedEventArgs e)
        {
            BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs(e.PropertyName, e.PropertyValue));
        }

        #endregion

        #region Board specific features

        /// <summary>
        /// Called from CheckCompatibility, so it runs for every command sent; a linear scan of six
        /// entries.
        /// </summary>
        public bool IsPiccolo => m_piccoloModels.Any(element => element == BoardModel);

        public bool IsCello => m_celloModels.Any(element => element == BoardModel);

        public bool IsTimpani => BoardModel.Equals(BOARDMODEL.TIMPANI);

        public bool IsTimpaniDocking => BoardModel.Equals(BOARDMODEL.TIMPANI_DOCKING);

        public bool IsEasyTymp => BoardModel.Equals(BOARDMODEL.EASYTYMP);

        public bool IsEasyTympDocking => BoardModel.Equals(BOARDMODEL.EASYTYMP_DOCKING);

        /// <summary>
        /// Covers the two handheld tympanometer models; used together with the docking check to
        /// skip EL002 and choose the IM1PA command table.
        /// </summary>
        public bool IsTimpaniOrEasyTymp => IsTimpani || IsEasyTymp;

        /// <summary>
        /// Covers both docking models, which use separate serial, firmware, bootloader and hardware
        /// commands during ConnectTo.
        /// </summary>
        public bool IsTimpaniDockingOrEasyTympDocking => IsTimpaniDocking || IsEasyTympDocking;

        public bool IsTriangle => BoardModel.Equals(BOARDMODEL.TRIANGLE);

        #endregion

        #region Common Commands

        /// <summary>
        /// Reads the firmware revision text and splits it into the AU1 and EL002 revision
        /// properties. Docking models use their own command and never have EL002. For the other
        /// families the first eight characters hold major.minor plus beta, and any text after eight
        /// characters is treated as EL002 data shaped major.minor,board,keyboard,display with an
        /// optional version. Parse errors on that path become GENERIC_ERROR; command failures are
        /// returned unchanged.
        /// </summary>
        private ERROR_MSG DecodeFirmware()
        {
            ERROR_MSG err;
            if (IsTimpaniDockingOrEasyTympDocking)
            {
                // Docking models never carry the EL002 board, whatever their firmware reports.
                EL002Present = false;
                var firmwareRev = string.Empty;
                err = USB_GetTimpaniDockingFirmwareRevisionAndDate(ref firmwareRev);
                if (err != ERROR_MSG.NO_ERRORS)
                    return err;
                // Only the first eight characters carry the revision; splitting on the dot yields
                // the major part and the minor part with its optional beta tail.
                var rev = firmwareRev.Substring(0, 8).Split('.');
                if (rev.Length > 1)
                {
                    FirmwareAU1Revision = Convert.ToInt32(rev[0]);

                    rev[1] = rev[1].Trim();
                    // A minor part longer than three digits carries the beta number in its tail:
                    // 0723 gives beta 3 and minor 72.
                    if (rev[1].Length > 3)
                    {
                        FirmwareAU1BetaVersion = Convert.ToInt32(rev[1].Substring(3));
                        rev[1] = rev[1].Substring(0, 3);
                    }

                    FirmwareAU1SubRevision = Convert.ToInt32(rev[1]);

                    FirmwareAU1Version = string.Empty;
                }

                return err;
            }
            else
            {
                string els = string.Empty;
                err = USB_GetFirmwareRevision(ref els);
                m_log.Debug("Firmware rev :" + els + " ErrorMessage " + err.ToString());
                if (err != ERROR_MSG.NO_ERRORS)
                    return err;

                try
                {
                    // Starting guess: tympanometer-family and triangle models have no EL002, every
                    // other model is assumed to have one until the checks below decide otherwise.
                    if (IsTimpaniOrEasyTymp || IsTriangle)
                        EL002Present = false;
                    else
                        EL002Present = true;

                    // Caps the length at eight so a short reply such as 1.072 is used whole
                    // instead of making Substring throw.
                    var l = (els.Length < 8) ? els.Length : 8;
                    var firm = els.Substring(0, l).Split('.');
                    if (firm.Length > 1)
                    {
                        FirmwareAU1Revision = Convert.ToInt32(firm[0]);

                        firm[1] = firm[1].Trim();
                        if (firm[1].Length > 3)
                        {
                            FirmwareAU1BetaVersion = Convert.ToInt32(firm[1].Substring(3));
                            firm[1] = firm[1].Substring(0, 3);
                        }

                        FirmwareAU1SubRevision = Convert.ToInt32(firm[1]);
                        // Second query for the version label; its failure only leaves
                        // FirmwareAU1Version empty and does not fail the decode.
                        string fwRevAndDate = string.Empty;
                        err = USB_GetFirmwareRevisionAndDate(ref fwRevAndDate);
                        FirmwareAU1Version = string.Empty;
                        if (err == ERROR_MSG.NO_ERRORS)
                        {
                            var s = fwRevAndDate.Split(',');
                            if (s.Length > 2)
                                FirmwareAU1Version = s[2];
                        }

                        // When the firmware is above major 2, or at minor 72 or later under any
                        // major, a reply of eight characters or fewer clears EL002Present; older
                        // firmware keeps the starting guess.
                        if ((FirmwareAU1Revision > 2) || (FirmwareAU1SubRevision >= 72))
                        {
                            if (els.Length <= 8)
                                EL002Present = false;
                        }

                        // Text beyond eight characters is parsed as EL002 data, and fewer than
                        // four characters there counts as absent. Example: 3.0152,0A,01,02 gives
                        // revision 3, beta 2, minor 15, board 10, keyboard 1 and display 2.
                        if ((els.Length > 8) && EL002Present)
                        {
                            var el002Firm = els.Substring(8);
                            if (el002Firm.Length < 4)
                            {
                                EL002Present = false;
                            }
                            else
                            {
                                EL002Present = true;

                                FirmwareAU1EL002Version = string.Empty;

                                var fwrev = el002Firm.Split(',');
                                if (fwrev.Length > 0)
                                {
                                    var fwel = fwrev[0].Split('.');
                                    FirmwareAU1EL002Revision = Convert.ToInt32(fwel[0]);
                                    fwel[1] = fwel[1].Trim();
                                    if (fwel[1].Length > 3)
                                    {
                                        FirmwareAU1EL002BetaVersion = Convert.ToInt32(fwel[1].Substring(3));
                                        fwel[1] = fwel[1].Substring(0, 3);
                                    }

                                    FirmwareAU1EL002SubRevision = Convert.ToInt32(fwel[1]);

                                    // The hardware fields are optional: a shorter list throws on
                                    // the missing index, and the empty catch keeps what was parsed
                                    // before it.
                                    try
                                    {
                                        EL002BoardRevision = Convert.ToInt32(fwrev[1], 16);
                                        KeyboardBoardRevision = Convert.ToInt32(fwrev[2], 16);
                                        EL002DisplayRevision = Convert.ToInt32(fwrev[3], 16);
                                        if (fwrev.Length > 4)
                                            FirmwareAU1EL002Version = fwrev[4];
                                    }
                                    catch { }
                                }
                            }
                        }

                        return ERROR_MSG.NO_ERRORS;
                    }
                    else
                    {
                        // Reached when the revision text has no dot; err still holds the
                        // successful result of the revision read, so the decode counts as
                        // successful with the revision fields unchanged.
                        m_log.Debug("DecodeFirmware: err = " + err.ToString());
                        return err;
                    }
                }
                catch (Exception ex)
                {
                    // Conversion failures, such as a non-numeric revision part, arrive here and
                    // are reported as GENERIC_ERROR.
                    m_log.Debug("Decode Firmware Catch exception: "+ ex.Message);
                    return ERROR_MSG.GENERIC_ERROR;
                }
            }
        }

        /// <summary>
        /// Connects to the device at index and runs the identification sequence, where each step
        /// depends on the ones before. BoardModel from the product name selects the command table
        /// that vets the next queries. The firmware and protocol revisions then widen what
        /// CheckCompatibility allows, and the model from the hardware reply refines all later
        /// decisions. Only the connect, the firmware decode or a supported protocol query can abort
        /// with UNABLE_TO_CONNECT; the other reads fall back to defaults. Any exception is logged
        /// and also returns UNABLE_TO_CONNECT.
        /// </summary>
        public ERROR_MSG ConnectTo(int index)
        {
            try
            {

                // The index must be below the USB layer's device count; otherwise the method
                // returns DEVICE_NOT_CONNECTED without touching any state.
                if (index < m_usb.AvailableAudiometersCount)
                {
                    m_log.Debug("TRY TO CONNECT");

                    // Cleared before connecting so the previous board's EL002 state cannot carry
                    // over into this session.
                    EL002Present = false;
                    m_usb.ConnectAudiometerWithIdx(index);

                    //aspetta massimo un secondo
                    int retry = 0;

                    // Sleeps in 100 ms steps while the USB layer reports no connection; retry
                    // counts the polls.
                    while (!m_usb.DeviceConnected && (retry++ < 10))
                    {
                        m_log.Debug("WAIT TO CONNECT");
                        System.Threading.Thread.Sleep(100);
                    }

                    if (retry == 10) //non è connesso
                    {
                        return ERROR_MSG.UNABLE_TO_CONNECT;
                    }

                    m_log.Debug("DEVICE CONNECTED");

                    // Zeroing the revisions before any command means CheckCompatibility checks the
                    // identification queries below against revision 0 and against the table picked
                    // for the name-based model.
                    FirmwareAU1Revision = 0;
                    FirmwareAU1SubRevision = 0;
                    FirmwareAU1BetaVersion = 0;
                    FirmwareAU1EL002Revision = 0;
                    FirmwareAU1EL002SubRevision = 0;
                    FirmwareAU1EL002BetaVersion = 0;
                    ProtocolRevision = 0;
                    ProtocolSubRevision = 0;
                    // First guess from the product name. It must be set before DecodeFirmware,
                    // because the docking checks and CheckCompatibility read it.
                    BoardModel = GetHardwareRevisionFromUSB();
                    // Default revision, kept if the hardware revision read below fails.
                    BoardRevision = 4;

                    ERROR_MSG err = DecodeFirmware();
                    if (err != ERROR_MSG.NO_ERRORS)
                    {
                        m_log.Debug("CONNECTION FAILED: BAD FIRMWARE COMMAND");
                        return ERROR_MSG.UNABLE_TO_CONNECT;  //errore!! qualche problema....
                    }

                    // Boards on the new USB protocol start at 1.0. An UNSUPPORTED reply keeps that
                    // default, any other failure aborts the connect, and a reply such as 4.2 sets
                    // revision 4 and sub-revision 2.
                    if (m_usb.NewUsbProtocoll)
                    {
                        ProtocolRevision = 1;
                        ProtocolSubRevision = 0;
                        string protRev = string.Empty;
                        err = USB_GetProtocolRevision(ref protRev);
                        if (err == ERROR_MSG.NO_ERRORS)
                        {
                            var rev = protRev.Split('.');
                            if (rev.Length > 1)
                            {
                                ProtocolRevision = Convert.ToInt32(rev[0]);
                                ProtocolSubRevision = Convert.ToInt32(rev[1]);
                            }
                        }
                        else if (err != ERROR_MSG.USB_COM_UNSUPPORTED_COMMAND)
                        {
                            m_log.Debug("CONNECTION FAILED: BAD PROTOCOL COMMAND");
                            return ERROR_MSG.UNABLE_TO_CONNECT;  //errore!! qualche problema....
                        }
                    }

                    BOARDMODEL model = BOARDMODEL.NOT_DEFINED;
                    byte hwRev = 0;
                    byte bleHwRev = 0;
                    char bomRev = ' ';

                    // Each family answers a different hardware revision command; only the triangle
                    // path yields a BOM revision and only the default path a BLE board revision.
                    switch (BoardModel)
                    {
                        case BOARDMODEL.TIMPANI_DOCKING:
                        case BOARDMODEL.EASYTYMP_DOCKING:
                            err = USB_GetTimpaniDockingHardwareRevision(ref model, ref hwRev);
                            break;
                        case BOARDMODEL.TRIANGLE:
                            err = USB_GetBomHWRevision(out model, out hwRev, out bomRev);
                            break;
                        default:
                            err = USB_GetHardwareRevision(ref model, ref hwRev, ref bleHwRev);
                            break;
                    }

                    // On success the reply's model replaces the name-based guess, including when
                    // the reply carries an undefined model byte and so gives NOT_DEFINED.
                    if (err == ERROR_MSG.NO_ERRORS)
                    {
                        BoardRevision = hwRev;
                        BomRevision = bomRev;
                        BLEBoardRevision = bleHwRev;
                        BoardModel = model;
                        // A FLUTE reply becomes FLUTE_PLUS when the USB product name contains
                        // FLUTE PLUS.
                        if (BoardModel == BOARDMODEL.FLUTE)
                        {
                            if (this.CurrentAudiometerName.Contains("FLUTE PLUS"))
                                BoardModel = BOARDMODEL.FLUTE_PLUS;
                        }
                        m_log.Info($"{BoardModel} HW info: board revision is: {BoardRevision}, bom revision is: {BomRevision}, BTLE board revision is: {BLEBoardRevision}");
                    }
                    else
                    {
                        m_log.Error($"Error reading HW info from device. Assuming the following: {BoardModel}, board revision {BoardRevision}, bom revision {BomRevision}, BTLE board revision {BLEBoardRevision}");
                    }

                    BLEPresent = false;

                    // BLE data is read only for models whose display name contains AERO; the
                    // revision reply is major.minor, so 2.5 gives 2 and 5, and a failed read
                    // leaves both at 0.
                    if (this.BoardModelName.Contains("AERO"))
                    {
                        string btRev = string.Empty;
                        BLEPresent = true;
                        BLEFirmwareRevision = 0;
                        BLEFirmwareSubRevision = 0;
                        err = USB_GetBluetoothRevision(ref btRev);
                        if (err == ERROR_MSG.NO_ERRORS)
                        {
                            var rev = btRev.Split('.');
                            if (rev.Length > 1)
                            {
                                BLEFirmwareRevision = Convert.ToInt32(rev[0]);
                                BLEFirmwareSubRevision = Convert.ToInt32(rev[1]);
                            }
                        }
                    }

                    // Families outside the listed ones re-run DecodeFirmware until EL002Present
                    // turns true: at most six tries, each followed by a one-second pause, so a
                    // board that never reports EL002 adds about six seconds to the connect.
                    if (!(IsCello || IsPiccolo || IsTimpaniOrEasyTymp || IsTimpaniDockingOrEasyTympDocking || IsTriangle))
                    {
                        for (int i = 5; (!EL002Present) && i >= 0; i--)
                        {
                            //old devices
                            err = DecodeFirmware();
                            System.Threading.Thread.Sleep(1000);
                        }
                    }

                    // DA LEGGERE SEMPRE AD OGNI INIZIALIZZAZIONE
                    string serial = string.Empty;
                    // Docking models report their own serial through a separate command; a failed
                    // read keeps the previous SerialNumber.
                    if (IsTimpaniDockingOrEasyTympDocking)
                    {
                        err = USB_GetTimpaniDockingSerialNumber(ref serial);
                    }
                    else
                    {
                        err = USB_GetSerialNumber(ref serial);
                    }

                    if (err == ERROR_MSG.NO_ERRORS)
                    {
                        SerialNumber = serial; 
                    }

                    // The bootloader revision comes from a docking-specific command or from the
                    // DFU command; a failure sets it empty rather than leaving a stale value.
                    string boot = string.Empty;
                    if (IsTimpaniDockingOrEasyTympDocking)
                    {
                        err = USB_GetTimpaniDockingBootloaderRevsion(out boot);
                    }
                    else
                    {
                        err = USB_GetDfuRevision(out boot);
                    }

                    if (err == ERROR_MSG.NO_ERRORS)
                    {
                        BootLoaderRevision = boot;
                    }
                    else
                    {
                        BootLoaderRevision = string.Empty;
                    }

                    byte[] readdata = new byte[2];

                    // The two bytes are read from a fixed address that differs between the
                    // tympanometer and triangle families and all other models.
                    uint add;
                    if (IsTimpaniOrEasyTymp || IsTimpaniDockingOrEasyTympDocking || IsTriangle)
                    {
                        add = 0x1FFF7A22;
                    }
                    else
                    {
                        add = 0x1FFFF7E0;
                    }

                    err = ReadFlash(add, 2, ref readdata);

                    BoardFlashSize = 0;
                    if (err == ERROR_MSG.NO_ERRORS)
                    {
                        BoardFlashSize = readdata[0];
                        BoardFlashSize |= (readdata[1] << 8);
                    }

                    // Only the other families are asked for AE mode and mic talk-over state. The
                    // calls matter for their effect on TypeAE and MicTalkOver, and their error
                    // results are not checked.
                    if (!(IsTimpaniOrEasyTymp || IsTimpaniDockingOrEasyTympDocking || IsTriangle))
                    {
                        bool modeAE;
                        err = USB_GetModeAE(out modeAE);

                        bool mic = false;
                        err = USB_ActivateMicTalkOver(ref mic, true);
                    }

                    //normalize protocol to mass production partial fix
                    if (ProtocolRevision == 4)
                    {
                        // Boards reporting revision 4 are promoted by probing commands. Each probe
                        // calls CheckCompatibility with the value the previous probe may already
                        // have raised, so the order of the checks matters, and the last passing
                        // step wins. Codes not defined in USBConst.USBCommands pass
                        // CheckCompatibility unconditionally.
                        if (CheckCompatibility(0xFF91))
                        {
                            ProtocolRevision = 5;
                        }
                        if (CheckCompatibility(0xF228))
                        {
                            ProtocolRevision = 6;
                        }
                        if (CheckCompatibility(0xF229))
                        {
                            ProtocolRevision = 7;
                        }
                        if (CheckCompatibility(0xF22A) && CheckCompatibility(0xF22B))
                        {
                            ProtocolRevision = 8;
                        }
                    }

                    // Each feature query runs only when its command passes CheckCompatibility; a
                    // rejected command or a failed query reports the feature as unavailable.
                    bool vraToysControlAvailable = false;
                    if (CheckCompatibility((ushort)USBConst.USBCommands.USB_COM_IS_VRA_TOYS_CONTROL_AVAILABLE))
                    {
                        Tuple<ERROR_MSG, bool> operationResult = USB_AreVRAToysControllable();
                        if (operationResult.Item1 == ERROR_MSG.NO_ERRORS)
                            vraToysControlAvailable = operationResult.Item2;
                        else
                            m_log.Error("Error checking if VRA toys control is available");
                    }
                    IsVRAToysControlAvailable = vraToysControlAvailable;

                    bool assistantMonitorAvailable = false;
                    if (CheckCompatibility((ushort)USBConst.USBCommands.USB_COM_IS_ASSISTANT_MONITOR_AVAILABLE))
                    {
                        Tuple<ERROR_MSG, bool> operationResult = USB_IsAssistantMonitorAvailable();
                        if (operationResult.Item1 == ERROR_MSG.NO_ERRORS)
                            assistantMonitorAvailable = operationResult.Item2;
                        else
                            m_log.Error("Error checking if assistant monitor is available");
                    }
                    IsAssistantMonitorAvailable = assistantMonitorAvailable;

                    //Get status
                    if (this.IsTimpaniDockingOrEasyTympDocking)
                        this.USB_GetTimpaniDockingStatus();
                    if (this.IsTriangle)
                        this.USB_GetTriangleStatus();

                    //Reset last error
                    ErrorList = new List<uint>();

                    // Set only after every step above, so an exception anywhere in the sequence
                    // leaves it unchanged.
                    IsInitialized = true;

                    m_log.Debug("Connected");

                    return ERROR_MSG.NO_ERRORS;
                }
                else
                    return ERROR_MSG.DEVICE_NOT_CONNECTED;
            }
            catch (Exception ex)
            {
                m_log.Debug("CONNECTION EXCEPTION: " + ex?.ToString());
                return ERROR_MSG.UNABLE_TO_CONNECT;
            }
        }

        /// <summary>
        /// Returns success without looking at sn whenever some device is already connected.
        /// Otherwise it connects to the first listed device whose serial equals sn exactly, or
        /// returns DEVICE_NOT_FOUND when none matches.
        /// </summary>
        public ERROR_MSG ConnectTo(string sn)
        {
            if (m_usb.DeviceConnected)
            {
                return ERROR_MSG.NO_ERRORS;
            }

            ERROR_MSG ret = ERROR_MSG.DEVICE_NOT_FOUND;
            for (int i = 0; i < m_usb.AvailableAudiometersSerial.Length; i++)
            {
                if (m_usb.AvailableAudiometersSerial[i] == sn)
                {
                    ret = ConnectTo(i);
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Replaces the caller's list with a new list of display names in the USB layer's index
        /// order, the order ConnectTo(int) expects; any exception becomes
        /// UNABLE_TO_GET_DEVICE_LIST.
        /// </summary>
        public ERROR_MSG GetDeviceList(ref List<string> lstDevices)
        {
            try
            {
                lstDevices = new List<string>();
                for (int i = 0; i < m_usb.AvailableAudiometersCount; i++)
                {
                    lstDevices.Add(m_usb.AvailableAudiometers[i]);
                }
            }
            catch
            {
                return ERROR_MSG.UNABLE_TO_GET_DEVICE_LIST;
            }

            return ERROR_MSG.NO_ERRORS;
        }

        /// <summary>
        /// Pairs name, serial and an audio flag for each index, the flag using the same product ID
        /// test as HasAudioUSB. If the three source arrays differ in length, the loop throws and
        /// the method returns UNABLE_TO_GET_DEVICE_LIST.
        /// </summary>
        public ERROR_MSG GetUSBDeviceList(ref List<USBDevice> lstUSBDevices)
        {
            try
            {
                lstUSBDevices = new List<USBDevice>();
                for (int i = 0; i < m_usb.AvailableAudiometersCount; i++)
                {
                    USBDevice device = new USBDevice(m_usb.AvailableAudiometers[i], m_usb.AvailableAudiometersSerial[i], m_usb.AvailableProductIDs[i] == 2090);
                    lstUSBDevices.Add(device);
                }
            }
            catch
            {
                return ERROR_MSG.UNABLE_TO_GET_DEVICE_LIST;
            }

            return ERROR_MSG.NO_ERRORS;
        }

        /// <summary>
        /// Lists serial numbers in index order; ConnectTo(string) searches the same array.
        /// </summary>
        public ERROR_MSG GetSNDeviceList(ref List<string> lstSNs)
        {
            try
            {
                lstSNs = new List<string>();
                for (int i = 0; i < m_usb.AvailableAudiometersCount; i++)
                {
                    lstSNs.Add(m_usb.AvailableAudiometersSerial[i]);
                }
            }
            catch
            {
                return ERROR_MSG.UNABLE_TO_GET_DEVICE_LIST;
            }

            return ERROR_MSG.NO_ERRORS;
        }

        /// <summary>
        /// Clears IsInitialized before disconnecting; the identity properties keep their last
        /// values until the next connect overwrites them.
        /// </summary>
        public ERROR_MSG DisconnectCurrent()
        {
            try
            {
                IsInitialized = false;
                m_usb.DisconnectCurrentAudiometer();
                m_log.Debug("DEVICE DISCONNECTED");
            }
            catch
            {
                return ERROR_MSG.GENERIC_ERROR;
            }

            return ERROR_MSG.NO_ERRORS;
        }

        #endregion

        #region Internal Methods & Converters

        /// <summary>
        /// Maps the USB product name to a model by substring tests in a fixed order, so a longer
        /// name must be tested before its prefix, as FLUTE HF before FLUTE. The first group is
        /// case-sensitive. The tympanometer and triangle tests ignore case and check the DOCKING
        /// variant inside the broader match. An unknown name gives NOT_DEFINED.
        /// </summary>
        private BOARDMODEL GetHardwareRevisionFromUSB()
        {
            BOARDMODEL bmod = BOARDMODEL.NOT_DEFINED;
            var productName = m_usb.CurrentAudiometerName;

            if (productName.Contains("BELL BASIC"))
            {
                bmod = BOARDMODEL.BELL_BASIC;
            }
            else if (productName.Contains("BELL PLUS"))
            {
                bmod = BOARDMODEL.BELL_PLUS;
            }
            else if (productName.Contains("HARP BASIC"))
            {
                bmod = BOARDMODEL.HARP_BASIC;
            }
            else if (productName.Contains("HARP PLUS"))
            {
                bmod = BOARDMODEL.HARP_PLUS;
            }
            else if (productName.Contains("PIANO BASIC"))
            {
                bmod = BOARDMODEL.PIANO_BASIC;
            }
            else if (productName.Contains("PIANO PLUS"))
            {
                bmod = BOARDMODEL.PIANO_PLUS;
            }
            else if (productName.Contains("PIANO VRAP"))
            {
                bmod = BOARDMODEL.PIANO_VRA_PLUS;
            }
            else if (productName.Contains("PICCOLO BASIC"))
            {
                bmod = BOARDMODEL.PICCOLO_BASIC;
            }
            else if (productName.Contains("PICCOLO PLUS"))
            {
                bmod = BOARDMODEL.PICCOLO_PLUS;
            }
            else if (productName.Contains("PICCOLO SPEECH"))
            {
                bmod = BOARDMODEL.PICCOLO_SPEECH;
            }
            else if (productName.Contains("FLUTE HF"))
            {
                bmod = BOARDMODEL.FLUTE_HF;
            }
            else if (productName.Contains("FLUTE"))
            {
                bmod = BOARDMODEL.FLUTE;
            }
            else if (productName.Contains("VIOLA BASIC"))
            {
                bmod = BOARDMODEL.VIOLA_BASIC;
            }
            else if (productName.Contains("VIOLA PLUS"))
            {
                bmod = BOARDMODEL.VIOLA_PLUS;
            }
            else if (productName.IndexOf("TIMPANI", StringComparison.OrdinalIgnoreCase) >= 0) // it cannot be IsTimpani() because in TIMPANI DOCKING there's TIMPANI in the name
            {
                if (productName.IndexOf("TIMPANI DOCKING", StringComparison.OrdinalIgnoreCase) >= 0)
                    bmod = BOARDMODEL.TIMPANI_DOCKING;
                else
                    bmod = BOARDMODEL.TIMPANI;
            }
            else if (productName.IndexOf("EASYTYMP", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                if (productName.IndexOf("EASYTYMP DOCKING", StringComparison.OrdinalIgnoreCase) >= 0)
                    bmod = BOARDMODEL.EASYTYMP_DOCKING;
                else
                    bmod = BOARDMODEL.EASYTYMP;
            }
            else if (productName.IndexOf("TRIANGLE", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                bmod = BOARDMODEL.TRIANGLE;
            }
            else
            {
                bmod = BOARDMODEL.NOT_DEFINED;
            }

            return bmod;
        }

        /// <summary>
        /// Decodes a docking status reply in place into TimpaniDockingStatus. From byte 3 it reads:
        /// 13 bytes of serial, 8 bytes of firmware text, a hardware byte, a flag byte, 6 bytes of
        /// protocol text and a port byte. A 16-bit current follows at offset 31 and a charger type
        /// byte at offset 33. A short buffer throws into the empty catch, keeping the fields set so
        /// far and skipping TimpaniDockingStatusChanged.
        /// </summary>
        protected void ParseTimpaniDockingStatus(byte[] data)
        {
            try
            {
                // A nonzero status byte means the method returns before changing anything, so no
                // events fire.
                if (data[2] != 0)
                    return;

                int pos = 3;
                // Text fields are fixed width and NUL-padded, and the firmware field may also be
                // space-padded; trimming happens only at the end.
                TimpaniDockingStatus.TimpaniSerialNumber = Encoding.ASCII.GetString(data, pos, 13).TrimEnd('\0');
                TimpaniDockingStatus.TimpaniFirmwareRevision = Encoding.ASCII.GetString(data, pos + 13, 8).TrimEnd('\0', ' ');
                TimpaniDockingStatus.TimpaniHardwareRevision = data[pos + 21];
                // Comparing the old and new present flags makes the docked and undocked events
                // fire only on transitions, never on repeated identical replies.
                var oldPresent = TimpaniDockingStatus.TimpaniPresent;
                TimpaniDockingStatus.TimpaniPresent = Convert.ToBoolean(data[pos + 22] & 0x01);
                if (!oldPresent && TimpaniDockingStatus.TimpaniPresent)
                    TimpaniDocked?.Invoke(this, EventArgs.Empty);
                if (oldPresent && !TimpaniDockingStatus.TimpaniPresent)
                    TimpaniUndocked?.Invoke(this, EventArgs.Empty);
                TimpaniDockingStatus.TimpaniCompatibilityError = Convert.ToBoolean(data[pos + 22] & 0x02);
                TimpaniDockingStatus.TimpaniProtocolRevision = Encoding.ASCII.GetString(data, pos + 23, 6).TrimEnd('\0');
                // Port byte: bits 0-1 charging port, bits 2-3 communication port, bit 4 docking
                // error. For 0x16 the charging port is 2, the communication port 1 and the error
                // flag is set.
                TimpaniDockingStatus.DockingChargingPort = (TimpaniDockingPort)(data[pos + 29] & 0x03);
                TimpaniDockingStatus.DockingCommunicationPort = (TimpaniDockingPort)((data[pos + 29] & 0x0C) >> 2);
                TimpaniDockingStatus.DockingError = Convert.ToBoolean(data[pos + 29] & 0x10);
                // Little-endian 16-bit value at offset 31 from byte 3; offset 30 is not read.
                TimpaniDockingStatus.Charger.MaxCurrent = BitConverter.ToInt16(data, pos + 31);
                // Only the three low bits are tested, and each case is a single bit; a combination
                // such as 0x03 maps to UNKNOWN.
                switch (data[pos + 33] & 0x07)
                {
                    case 0x01:
                        TimpaniDockingStatus.Charger.Type = ChargerType.DCP;
                        break;
                    case 0x02:
                        TimpaniDockingStatus.Charger.Type = ChargerType.CDP;
                        break;
                    case 0x04:
                        TimpaniDockingStatus.Charger.Type = ChargerType.SDP;
                        break;
                    default:
                        TimpaniDockingStatus.Charger.Type = ChargerType.UNKNOWN;
                        break;
                }
                TimpaniDockingStatusChanged?.Invoke(this, EventArgs.Empty);
            }
            catch { }
        }

        // =======================================================

        public string GetErrorMessage(uint err)
        {
            return USBConst.GetErrorMessaggeFromCode(err);
        }

        /// <summary>
        /// Copies Marshal.SizeOf(obj) bytes starting at offset into unmanaged memory and marshals
        /// them into a new instance of obj's type; obj only supplies the type and the size. A
        /// buffer shorter than offset plus that size makes Marshal.Copy throw, which callers catch
        /// where they expect short replies.
        /// </summary>
        internal object ByteArrayToStructure(Byte[] bytearray, int offset, object obj)
        {
            int len = Marshal.SizeOf(obj);
            IntPtr i = Marshal.AllocHGlobal(len);
            Marshal.Copy(bytearray, offset, i, len);
            obj = Marshal.PtrToStructure(i, obj.GetType());
            Marshal.FreeHGlobal(i);
            return obj;
        }

        /// <summary>
        /// Inverse of ByteArrayToStructure: produces exactly Marshal.SizeOf bytes in the marshalled
        /// layout; the calibration writes use it to build their payloads.
        /// </summary>
        internal byte[] StructureToByteArray(Object structure)
        {
            int len = Marshal.SizeOf(structure);
            byte[] byteArray = new byte[len];
            IntPtr pointer = Marshal.AllocHGlobal(len);
            Marshal.StructureToPtr(structure, pointer, true);
            Marshal.Copy(pointer, byteArray, 0, len);
            Marshal.FreeHGlobal(pointer);

            return byteArray;
        }

        /// <summary>
        /// Skips the two leading reply bytes plus start more, then decodes the rest up to the first
        /// zero byte. Callers pass 1 where the reply has one extra byte before the text, such as a
        /// length, and 3 where it has three.
        /// </summary>
        internal void GetUSBString(byte[] usbData, int start, ref string str)
        {
            byte[] ret = new byte[usbData.Length - 2 - start];
            Array.Copy(usbData, 2 + start, ret, 0, usbData.Length - 2 - start);
            str = ReadStringFromUsbAnswer(ret);
        }

        /// <summary>
        /// Takes bytes up to the first zero and decodes them with code page 1252. When len is still
        /// 0 after the scan, all bytes but the last are used: a reply ABC without a terminator
        /// gives AB.
        /// </summary>
        internal string ReadStringFromUsbAnswer(byte[] DataToRead)
        {
            int len = 0;
            for (int i = 0; i < DataToRead.Length; i++)
            {
                if (DataToRead[i] == 0)
                {
                    len = i;
                    break;
                }
            }

            if (len == 0)
                len = DataToRead.Length - 1;

            byte[] ret = new byte[len];
            Encoding enc = System.Text.Encoding.GetEncoding(1252);
            Array.Copy(DataToRead, 0, ret, 0, len);
            return enc.GetString(ret);
        }

        /// <summary>
        /// Reads three little-endian 32-bit values at bytes 2, 6 and 10 as voltage, current and
        /// temperature; the order differs from the parameter list. Bytes 10 27 00 00 give 10000.
        /// </summary>
        internal ERROR_MSG ParseADCT(byte[] usbData, ref int voltage, ref int temperature, ref int ampere)
        {
            ERROR_MSG err = ERROR_MSG.GENERIC_ERROR;

            if (usbData == null)
                return err;

            voltage = usbData[2] + (usbData[3] << 8) + (usbData[4] << 16) + (usbData[5] << 24);
            ampere = usbData[6] + (usbData[7] << 8) + (usbData[8] << 16) + (usbData[9] << 24);
            temperature = usbData[10] + (usbData[11] << 8) + (usbData[12] << 16) + (usbData[13] << 24);

            return ERROR_MSG.NO_ERRORS;
        }

        /// <summary>
        /// Decodes the serial as a zero-terminated string from byte 2; a null reply leaves
        /// serialNumber unchanged.
        /// </summary>
        internal void ParseSerialNumber(byte[] usbData, ref string serialNumber)
        {
            if (usbData == null)
                return;

            GetUSBString(usbData, 0, ref serialNumber);
        }

        /// <summary>
        /// Model, hardware revision and BLE revision are the single bytes 2, 3 and 4; the model
        /// byte is cast without checking that the enum defines it.
        /// </summary>
        internal ERROR_MSG ParseHWRevision(byte[] usbData, ref BOARDMODEL model, ref string hardwareRevision, ref string bluetoothRevision)
        {
            if (usbData == null)
                return ERROR_MSG.GENERIC_ERROR;

            model = (BOARDMODEL)usbData[2];
            hardwareRevision = usbData[3].ToString();
            bluetoothRevision = usbData[4].ToString();

            return ERROR_MSG.NO_ERRORS;
        }

        /// <summary>
        /// Code page 1252 matches ReadStringFromUsbAnswer, so all text replies decode the same way.
        /// </summary>
        internal string GetEncodedString(byte[] array)
        {
            return Encoding.GetEncoding(1252).GetString(array);
        }

        internal string GetEncodedString(byte[] array, int index, int count)
        {
            return Encoding.GetEncoding(1252).GetString(array, index, count);
        }

        /// <summary>
        /// Byte 2 holds an ASCII digit: '1' standard headphone, '2' insert, '3' HF headphone; any
        /// other value leaves kind as passed in. Byte 3 is the transducer enum value.
        /// </summary>
        internal ERROR_MSG ParseDefaultTransducer(byte[] usbData, ref AC_TRANSDUCER_KIND kind, ref TRANSDUCERS transducer)
        {
            ERROR_MSG err = ERROR_MSG.GENERIC_ERROR;

            if (usbData == null)
                return err;

            if (usbData[2] == (byte)'1')
                kind = AC_TRANSDUCER_KIND.HEARPHONE_STANDARD;
            else if (usbData[2] == (byte)'2')
                kind = AC_TRANSDUCER_KIND.INSERT;
            else if (usbData[2] == (byte)'3')
                kind = AC_TRANSDUCER_KIND.HEARPHONE_HF;

            transducer = (TRANSDUCERS)usbData[3];

            return ERROR_MSG.NO_ERRORS;
        }

        #endregion

        #region USB events handlers

        private void m_usb_OnStartingExtendedMsgReceiving(object sender, UsbMessageReceivedEventArgs e)
        {
            OnStartingExtendedMsgReceiving?.Invoke(sender, e);
        }

        /// <summary>
        /// Virtual so derived types can look at incoming messages first; an override that does not
        /// call this stops OnNewMessageReceived from firing.
        /// </summary>
        protected virtual void m_usb_OnNewMessageReceived(object sender, UsbMessageReceivedEventArgs e)
        {
            OnNewMessageReceived?.Invoke(sender, e);
        }

        private void m_usb_OnDeviceListUpdated(object sender, EventArgs e)
        {
            OnDeviceListUpdated?.Invoke(sender, e);
        }

        /// <summary>
        /// Only logs and raises the event; IsInitialized and the identity properties stay as they
        /// were.
        /// </summary>
        private void m_usb_OnCurrentDeviceRemoved(object sender, EventArgs e)
        {
            m_log.Debug("m_usb_OnCurrentDeviceRemoved");
            OnCurrentDeviceRemoved?.Invoke(sender, new DeviceRemovalEventArgs(DeviceRemoval.USBDisconnected));
        }

        private void m_usb_OnAsyncCommandProcessed(object sender, UsbMessageReceivedEventArgs e)
        {
            OnAsyncCommandProcessed?.Invoke(sender, e);
        }

        private void m_usb_OnMessageParseError(object sender, string eventArgs)
        {
            OnMessageParseError?.Invoke(sender, eventArgs);
        }

        #endregion

        /// <summary>
        /// Decides whether code may be sent to the current board. Codes outside
        /// USBConst.USBCommands pass unchecked. A defined code must appear in the family's table,
        /// its protocol revision must not exceed ProtocolRevision, and the firmware must be at
        /// least fw_rev.fw_subrev. An entry needing 2.70 rejects 2.65 and 1.99 and accepts 2.70 and
        /// 3.00. Any exception counts as incompatible.
        /// </summary>
        internal bool CheckCompatibility(ushort code)
        {
            try
            {
                if (Enum.IsDefined(typeof(USBConst.USBCommands), code))
                {
                    USBConst.CompProt cp;
                    // Each board uses exactly one table, chosen in this order; ValidCommands is
                    // the fallback for every other model, including the cello models.
                    if (IsPiccolo)
                    {
                        if (USBConst.AU1PValidCommands.TryGetValue((USBConst.USBCommands)code, out cp) == false)
                            return false;
                    }
                    else if (IsTimpaniOrEasyTymp)
                    {
                        if (USBConst.IM1PAValidCommands.TryGetValue((USBConst.USBCommands)code, out cp) == false)
                            return false;
                    }
                    else if (IsTimpaniDockingOrEasyTympDocking)
                    {
                        if (USBConst.IM1PBValidCommands.TryGetValue((USBConst.USBCommands)code, out cp) == false)
                            return false;
                    }
                    else if (IsTriangle)
                    {
                        if (USBConst.AU1SAValidCommands.TryGetValue((USBConst.USBCommands)code, out cp) == false)
                            return false;
                    }
                    else if (USBConst.ValidCommands.TryGetValue((USBConst.USBCommands)code, out cp) == false)
                        return false;

                    if (cp.rev > ProtocolRevision)
                        return false;
                    if (FirmwareAU1Revision < cp.fw_rev)
                        return false;
                    if ((FirmwareAU1Revision == cp.fw_rev) && (FirmwareAU1SubRevision < cp.fw_subrev))
                        return false;
                }
            }
            catch { return false; }

            return true;
        }

        /// <summary>
        /// Sends one command and waits for its reply while holding m_usb_lock, so only one command
        /// is on the wire at a time. Incompatible codes return USB_COM_UNSUPPORTED_COMMAND without
        /// touching the USB layer. A busy result is retried, 100 ms apart, for at most 20 attempts;
        /// any other result ends the loop. A timeout of 0 means 1000 ms. response stays null unless
        /// the USB layer fills it, so callers test it.
        /// </summary>
        public ERROR_MSG sendMessage(ushort code, byte[]message, out byte[] response, int milliseconds = 0)
        {
            lock (m_usb_lock)
            {
                ERROR_MSG err = ERROR_MSG.USB_COM_ERR_MSG_DEVICE_BUSY;
                int retry = 0;
                response = null;

                if (CheckCompatibility(code) == false)
                {
                    return ERROR_MSG.USB_COM_UNSUPPORTED_COMMAND;
                }

                // Two codes are left out of the debug log; every other command is logged with its
                // hex code and enum name.
                if ((code != 0xF009)&&(code != 0x010A))
                    m_log.Debug("SEND COMMAND: " + code.ToString("X") + " " + ((USBConst.USBCommands)code).ToString());
                do
                {
                    if (milliseconds == 0)
                        err = m_usb.SendNewCommand(code, message, out response, 1000);
                    else
                        err = m_usb.SendNewCommand(code, message, out response, milliseconds);
                    if (err == ERROR_MSG.USB_COM_ERR_MSG_DEVICE_BUSY)
                    {
                        retry++;
                        m_log.Debug("SEND MESSAGE: USB BUSY [" + retry.ToString() + "]:" + code.ToString("X"));
                        System.Threading.Thread.Sleep(100);
                    }

                } while (err == ERROR_MSG.USB_COM_ERR_MSG_DEVICE_BUSY && retry < 20);

                return err;
            }
        }

        /// <summary>
        /// Same lock, compatibility filter and busy retry as sendMessage, but the command is handed
        /// to the USB layer without waiting for a reply. Unlike sendMessage it also reports a
        /// rejected code through OnUnsupportedCommand and a final failure through OnErrorCommand.
        /// </summary>
        public ERROR_MSG sendMessageAsync(ushort code, byte[] message)
        {
            lock (m_usb_lock)
            {
                ERROR_MSG err = ERROR_MSG.USB_COM_ERR_MSG_DEVICE_BUSY;
                int retry = 0;

                if (CheckCompatibility(code) == false)
                {
                    OnUnsupportedCommand?.Invoke(this, code.ToString("x"));

                    return ERROR_MSG.USB_COM_UNSUPPORTED_COMMAND;
                }

                m_log.Debug("SEND COMMAND AYNC: " + code.ToString("X"));
                do
                {
                    err = m_usb.SendNewCommandAsync(code, message);
                    if (err == ERROR_MSG.USB_COM_ERR_MSG_DEVICE_BUSY)
                    {
                        retry++;
                        m_log.Debug("SEND MESSAGE ASYNCH: USB BUSY [" + retry.ToString() + "]:" + code.ToString("X"));
                        System.Threading.Thread.Sleep(100);
                    }

                } while ((err == ERROR_MSG.USB_COM_ERR_MSG_DEVICE_BUSY) && (retry < 20));

                if (err != ERROR_MSG.NO_ERRORS)
                    OnErrorCommand?.Invoke(this, code.ToString("x"));

                return err;
            }
        }

        // Dummy command 
        public ERROR_MSG USB_DummyCommand()
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            err = sendMessageAsync(0x0000, null);
            return err;
        }

        /// <summary>
        /// A successful command with a null reply still returns NO_ERRORS and leaves serialNumber
        /// as passed in.
        /// </summary>
        public ERROR_MSG USB_GetSerialNumber(ref string serialNumber)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            // Serial number
            byte[] getSerial;
            err = sendMessage((ushort)USBConst.USBCommands.USB_COM_GET_SERIAL_INFORMATION, null, out getSerial);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                string sn = string.Empty;
                if (getSerial != null)
                {
                    ParseSerialNumber(getSerial, ref serialNumber);
                }
            }
            return err;
        }

        /// <summary>
        /// The outputs are zeroed only after the command succeeds; on failure they keep the
        /// caller's values.
        /// </summary>
        public ERROR_MSG USB_GetADCT(ref int voltage, ref int temperature, ref int ampere)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] getDC;
            err = sendMessage((ushort)USBConst.USBCommands.Command_DC, null, out getDC);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                voltage = 0;
                temperature = 0;
                ampere = 0;
                if (getDC != null)
                    err = ParseADCT(getDC, ref voltage, ref temperature, ref ampere);
            }

            return err;
        }

        /// <summary>
        /// Sends the ASCII digit '0' on the default transducer command and decodes the reply with
        /// ParseDefaultTransducer.
        /// </summary>
        public ERROR_MSG USB_GetDefaultACTransducer(ref AC_TRANSDUCER_KIND kind, ref TRANSDUCERS transducer)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] data = new byte[1];
            data[0] = (byte)'0';
            byte[] answer;
            err = sendMessage((ushort)USBConst.USBCommands.Command_TRDEF, data, out answer);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (answer != null)
                    err = ParseDefaultTransducer(answer, ref kind, ref transducer);
            }
            return err;
        }

        /// <summary>
        /// Sends '1', '2' or '3' for the three known kinds; any other defined kind leaves the
        /// payload byte at 0. transducer receives what the board reports back.
        /// </summary>
        public ERROR_MSG USB_SetDefaultACTransducer(AC_TRANSDUCER_KIND kind, out TRANSDUCERS transducer)
        {
            transducer = TRANSDUCERS.NOT_DEFINED;
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            if (kind == AC_TRANSDUCER_KIND.NOT_DEFINED)
                return ERROR_MSG.COMMAND_NOT_VALID;

            ERROR_MSG err;
            byte[] data = new byte[1];

            if (kind == AC_TRANSDUCER_KIND.HEARPHONE_STANDARD)
                data[0] = (byte)'1';

            if (kind == AC_TRANSDUCER_KIND.INSERT)
                data[0] = (byte)'2';
            if (kind == AC_TRANSDUCER_KIND.HEARPHONE_HF)
                data[0] = (byte)'3';

            byte[] setACDefTrans;
            err = sendMessage((ushort)USBConst.USBCommands.Command_TRDEF, data, out setACDefTrans);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (setACDefTrans != null)
                {
                    AC_TRANSDUCER_KIND newKind = AC_TRANSDUCER_KIND.NOT_DEFINED;
                    err = ParseDefaultTransducer(setACDefTrans, ref newKind, ref transducer);
                    if (err != ERROR_MSG.NO_ERRORS)
                    {
                        if (kind != newKind)
                            return ERROR_MSG.GENERIC_ERROR;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Channel is masked to two bits. Channel 0 updates Signal_ch1 and every other value
        /// Signal_ch2, and only after the board accepts the command.
        /// </summary>
        public ERROR_MSG USB_SetSignal(byte channel, bool on)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err; byte[] data = new byte[2];
            data[0] = (byte)((channel & 0x3));
            data[1] = (byte)(on ? 1 : 0);

            lock (m_usb_lock)
            {
                byte[] SetSignalAns;
                err = sendMessage((ushort)USBConst.USBCommands.Command_SS, data, out SetSignalAns);

                if (err == ERROR_MSG.NO_ERRORS)
                {
                    if (channel == 0)
                        CurrentDesiredStatus.Signal_ch1 = (byte)(on ? 1 : 0);
                    else
                        CurrentDesiredStatus.Signal_ch2 = (byte)((on) ? Convert.ToByte(1) : Convert.ToByte(0));
                }
            }
            return err;
        }

        /// <summary>
        /// Frequency and level in tenths of dB go out as big-endian 16-bit values: 1000 Hz and 65.5
        /// dB become 03 E8 and 02 8F. Channel 0 updates the ch1 mirror fields, any other channel
        /// the ch2 fields.
        /// </summary>
        public ERROR_MSG USB_SetDbFrequency(byte channel, int dbx10, int frequency, bool hfmode)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;

            byte[] data = new byte[6];

            data[0] = (byte)(channel & 0x3);

            data[1] = (byte)((frequency >> 8) & 0xFF);
            data[2] = (byte)((frequency) & 0xFF);

            data[3] = (byte)((dbx10 >> 8) & 0xFF);
            data[4] = (byte)((dbx10) & 0xFF);

            lock (m_usb_lock)
            {
                data[5] = (byte)(hfmode ? 1 : 0);
                byte[] SetSignalAns;
                err = sendMessage((ushort)USBConst.USBCommands.Command_FRQ, data, out SetSignalAns);

                if (err == ERROR_MSG.NO_ERRORS)
                {
                    if (channel == 0)
                    {
                        CurrentDesiredStatus.DBHL_ch1 = (short)dbx10;
                        CurrentDesiredStatus.Freq_ch1 = (short)frequency;
                        CurrentDesiredStatus.HF_ch1 = hfmode;
                    }
                    else
                    {
                        CurrentDesiredStatus.DBHL_ch2 = (short)dbx10;
                        CurrentDesiredStatus.Freq_ch2 = (short)frequency;
                        CurrentDesiredStatus.HF_ch2 = hfmode;
                    }
                }
            }
            return err;
        }

        /// <summary>
        /// Unlike USB_SetSignal the channel byte is sent unmasked; channel 0 updates the ch1 mirror
        /// fields and any other value the ch2 fields.
        /// </summary>
        public ERROR_MSG USB_SetOutput(byte channel, OUTPUT output, SIDE side, TRANSDUCERS transducer)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;

            byte[] data = new byte[4];

            data[0] = channel;
            data[1] = (byte)output;
            data[2] = (byte)side;
            data[3] = (byte)transducer;
            lock (m_usb_lock)
            {
                byte[] SetOutputAns;
                err = sendMessage((ushort)USBConst.USBCommands.Command_OU, data, out SetOutputAns);

                if (err == ERROR_MSG.NO_ERRORS)
                {
                    if (channel == 0)
                    {
                        CurrentDesiredStatus.Output_ch1 = output;
                        CurrentDesiredStatus.Transducer_ch1 = transducer;
                        CurrentDesiredStatus.Side_ch1 = side;
                    }
                    else
                    {
                        CurrentDesiredStatus.Output_ch2 = output;
                        CurrentDesiredStatus.Transducer_ch2 = transducer;
                        CurrentDesiredStatus.Side_ch2 = side;
                    }
                }
            }
            return err;
        }

        /// <summary>
        /// Only channels 0 and 1 are accepted; larger values return COMMAND_NOT_VALID before
        /// anything is sent. The input enum is sent as its low byte.
        /// </summary>
        public ERROR_MSG USB_SetInput(byte channel, INPUT input)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] data = new byte[2];

            if (channel > 1)
                return ERROR_MSG.COMMAND_NOT_VALID;

            data[0] = channel;
            data[1] = (byte)((int)input & 0xFF);

            lock (m_usb_lock)
            {
                byte[] SetInputAns;
                err = sendMessage((ushort)USBConst.USBCommands.Command_IN, data, out SetInputAns);

                if (err == ERROR_MSG.NO_ERRORS)
                {
                    if (channel == 0)
                        CurrentDesiredStatus.Input_ch1 = input;
                    else
                        CurrentDesiredStatus.Input_ch2 = input;
                }
            }
            return err;
        }

        /// <summary>
        /// gainx10 goes out as a big-endian 16-bit value after the type byte; the reply is not
        /// decoded and the mirror is not updated.
        /// </summary>
        public ERROR_MSG USB_SetInputGain(byte type, int gainx10)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] data = new byte[3];

            data[0] = type;

            data[1] = (byte)((gainx10 >> 8) & 0xFF);
            data[2] = (byte)((gainx10) & 0xFF);

            byte[] message;
            return sendMessage((ushort)USBConst.USBCommands.Command_INGAIN_SET, data, out message);
        }

        /// <summary>
        /// Reuses the set command with a single zero byte and decodes five big-endian 16-bit values
        /// from byte 2 in the order EXT2, EXT1, MIC, INT2, INT1. The external and internal values
        /// have their USBConst offsets subtracted, MIC is raw; bytes 01 2C give 300 before the
        /// offset.
        /// </summary>
        public ERROR_MSG USB_GetInputGain(ref short gainEXT2, ref short gainEXT1, ref short gainMIC, ref short gainINT2, ref short gainINT1)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] data = new byte[1];
            data[0] = 0x00;
            byte[] message;

            ERROR_MSG err = sendMessage((ushort)USBConst.USBCommands.Command_INGAIN_SET, data, out message);

            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (message != null)
                {
                    gainEXT2 = (short)(message[3] + (message[2] << 8) - USBConst.EXT_GAIN_OFFSET);
                    gainEXT1 = (short)(message[5] + (message[4] << 8) - USBConst.EXT_GAIN_OFFSET);
                    gainMIC = (short)(message[7] + (message[6] << 8));
                    gainINT2 = (short)(message[9] + (message[8] << 8) - USBConst.INT_GAIN_OFFSET);
                    gainINT1 = (short)(message[11] + (message[10] << 8) - USBConst.INT_GAIN_OFFSET);
                }
            }

            return err;
        }

        /// <summary>
        /// A successful standard pulse mode also clears IsCustomPulsed, cancelling what
        /// USB_SetPulseCustom recorded in the mirror.
        /// </summary>
        public ERROR_MSG USB_SetPulsedMode(byte channel, PULSED_MODE pulse)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;

            byte[] data = new byte[2];

            data[0] = channel;
            data[1] = (byte)pulse;

            lock (m_usb_lock)
            {
                byte[] SetPulseModeAns;
                err = sendMessage((ushort)USBConst.USBCommands.Command_PM, data, out SetPulseModeAns);

                if (err == ERROR_MSG.NO_ERRORS)
                {
                    if (channel == 0)
                        CurrentDesiredStatus.Pulsato_ch1 = pulse;
                    else
                        CurrentDesiredStatus.Pulsato_ch2 = pulse;

                    CurrentDesiredStatus.IsCustomPulsed = false;
                }
            }

            return err;
        }

        /// <summary>
        /// The second byte is 2 for SISI and 0 for any other exam; the mirror stores the enum's
        /// byte value.
        /// </summary>
        public ERROR_MSG USB_SetExamMode(EXAM_KIND exam)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] data = new byte[2];

            data[0] = (byte)exam;
            if (exam == EXAM_KIND.SISI)
                data[1] = 2;
            else
                data[1] = 0;
            lock (m_usb_lock)
            {
                byte[] SetExamModeAns;
                err = sendMessage((ushort)USBConst.USBCommands.Command_EM, data, out SetExamModeAns);

                if (err == ERROR_MSG.NO_ERRORS)
                {
                    CurrentDesiredStatus.ExamMode = (byte)exam;
                }
            }

            return err;
        }

        /// <summary>
        /// Byte 0 carries the mode as 1 or 0 and byte 1 the months. The reply's months byte is
        /// written back, with 0xFF read as 12.
        /// </summary>
        public ERROR_MSG USB_CalibrationExpiryDate(bool mode, ref byte months)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] data = new byte[2];
            data[0] = (byte)(mode ? 1 : 0);
            data[1] = months;
            byte[] message;
            ERROR_MSG err = sendMessage((ushort)USBConst.USBCommands.Command_DATE_CALIBRATION, data, out message);

            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (message != null)
                    if (message.Length > 2)
                    {
                        months = message[2];
                        if (months == 0xFF)
                            months = 12;
                    }
            }
            return err;
        }

        /// <summary>
        /// Channel 0 updates Eq_ch1 and any other value Eq_ch2, as 1 or 0.
        /// </summary>
        public ERROR_MSG USB_SetEQFilter(byte channel, bool enabled)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;

            byte[] data = new byte[2];

            data[0] = channel;
            data[1] = (byte)(enabled ? 1 : 0);

            lock (m_usb_lock)
            {
                byte[] SetEQAns;
                err = sendMessage((ushort)USBConst.USBCommands.Command_EQ, data, out SetEQAns);
                if (err == ERROR_MSG.NO_ERRORS)
                {
                    if (channel == 0)
                        CurrentDesiredStatus.Eq_ch1 = (byte)(enabled ? 1 : 0);
                    else
                        CurrentDesiredStatus.Eq_ch2 = (byte)(enabled ? 1 : 0);

                }
            }

            return err;
        }

        /// <summary>
        /// Sends 2 as the second EQ byte, where USB_SetEQFilter sends 0 or 1 and
        /// USB_SetCustomEQFilter sends 3; the mirror is not updated.
        /// </summary>
        public ERROR_MSG USB_ApplyCustomEQFilter(byte channel)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;

            byte[] data = new byte[2];

            data[0] = channel;
            data[1] = 0x02;

            byte[] message;

            err = sendMessage((ushort)USBConst.USBCommands.Command_EQ, data, out message);

            return err;
        }

        /// <summary>
        /// Fills one custom band: channel byte 0, selector 3, the band index, then frequency, boost
        /// and Q in tenths as big-endian 16-bit values; 1000.0 Hz is 10000, sent as 27 10.
        /// </summary>
        public ERROR_MSG USB_SetCustomEQFilter(int index, int freqx10, int boostx10, int qx10)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;

            byte[] data = new byte[9];
            data[0] = 0x00;
            data[1] = 0x03;

            data[2] = (byte)index;

            data[3] = (byte)(freqx10 >> 8);
            data[4] = (byte)(freqx10 & 0xFF);

            data[5] = (byte)(boostx10 >> 8);
            data[6] = (byte)(boostx10 & 0xFF);

            data[7] = (byte)(qx10 >> 8);
            data[8] = (byte)(qx10 & 0xFF);

            byte[] message;

            err = sendMessage((ushort)USBConst.USBCommands.Command_EQ, data, out message);

            return err;
        }

        /// <summary>
        /// Sends on and off times as big-endian 32-bit values after the channel, so 250 becomes 00
        /// 00 00 FA. The board's confirmed values are read back little-endian from bytes 2-5 and
        /// 6-9 into the same ref parameters. The mirror stores the requested values, not the echoed
        /// ones.
        /// </summary>
        public ERROR_MSG USB_SetPulseCustom(byte channel, ref int ontime, ref int offtime)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;

            byte[] setpulse = new byte[9];

            setpulse[0] = channel;

            setpulse[1] = (byte)((ontime >> 24) & 0xFF);
            setpulse[2] = (byte)((ontime >> 16) & 0xFF);
            setpulse[3] = (byte)((ontime >> 8) & 0xFF);
            setpulse[4] = (byte)(ontime & 0xFF);

            setpulse[5] = (byte)((offtime >> 24) & 0xFF);
            setpulse[6] = (byte)((offtime >> 16) & 0xFF);
            setpulse[7] = (byte)((offtime >> 8) & 0xFF);
            setpulse[8] = (byte)(offtime & 0xFF);

            byte[] data;

            lock (m_usb_lock)
            {
                err = sendMessage((ushort)USBConst.USBCommands.Command_PT, setpulse, out data);

                if (err == ERROR_MSG.NO_ERRORS)
                {
                    CurrentDesiredStatus.IsCustomPulsed = true;
                    CurrentDesiredStatus.CustomPulseOnTime = ontime;
                    CurrentDesiredStatus.CustomPulseOffTime = offtime;
                }
            }

            if (data != null)
            {
                ontime = data[5] << 24;
                ontime |= data[4] << 16;
                ontime |= data[3] << 8;
                ontime |= data[2];

                offtime = data[9] << 24;
                offtime |= data[8] << 16;
                offtime |= data[7] << 8;
                offtime |= data[6];
            }

            return err;
        }

        /// <summary>
        /// Trims NUL, LF and CR at the ends in that order, so text ending in LF then CR keeps the
        /// LF. info is empty when the read fails.
        /// </summary>
        public ERROR_MSG USB_GetSDListDescription(int index, ref string info)
        {
            info = string.Empty;

            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;

            byte[] data = new byte[1];
            data[0] = (byte)index;

            byte[] resp;
            err = sendMessage((ushort)USBConst.USBCommands.Command_SD_LIST_DESCRIPTION, data, out resp);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (resp != null)
                    GetUSBString(resp, 0, ref info);
            }

            info = info.Trim('\0');
            info = info.Trim('\n');
            info = info.Trim('\r');

            return err;
        }

        public ERROR_MSG USB_GetSDInfo(out string info)
        {

            info = string.Empty;

            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;

            byte[] resp;
            err = sendMessage((ushort)USBConst.USBCommands.Command_SD_INFO, null, out resp);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (resp != null)
                    GetUSBString(resp, 0, ref info);
            }
            return err;
        }

        /// <summary>
        /// Two requests on the SD command. Selector 0x0C returns identification bytes: byte 2 picks
        /// a maker name from a fixed table or is printed as hex, bytes 3-4 and 5-9 are shown as
        /// characters, byte 10 as nibble.nibble, and bytes 11-14 as a little-endian hex serial.
        /// After a 100 ms pause, selector 1 returns the highest block number.
        /// </summary>
        public ERROR_MSG USB_GetSDDiskIOctl(out string info)
        {
            info = string.Empty;

            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;

            byte[] data = new byte[1];
            data[0] = 0x0C;

            byte[] resp;
            err = sendMessage((ushort)USBConst.USBCommands.Command_SD_MUSIC, data, out resp, 1000);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (resp != null)
                {
                    switch (resp[2])
                    {
                        case 0x27: info = "VERBATIM"; break;
                        case 0x02: info = "KINGSTON"; break;
                        case 0x03: info = "SANDISK"; break;
                        case 0x28: info = "LEXAR"; break;
                        case 0x74: info = "TRANSCEND"; break;
                        default: info = "PRODUCER: [" + resp[2].ToString("X2") + "]"; break;
                    }

                    info += ", OEM ID [" + ((char)resp[3]).ToString() + ((char)resp[4]).ToString() + "]";
                    info += ", PRN [" + ((char)resp[5]).ToString() + ((char)resp[6]).ToString() + ((char)resp[7]).ToString() + ((char)resp[8]).ToString() + ((char)resp[9]).ToString() + "]";

                    info += ", SD FW REV: " + ((resp[10] & 0xF0) >> 4).ToString() + "." + ((resp[10] & 0x0F)).ToString();

                    info += ", SN: " + BitConverter.ToUInt32(resp, 11).ToString("X8");

                    int x, y;
                    // The year offset from 2000 spans the low nibble of byte 15 and the high
                    // nibble of byte 16; the month is the low nibble of byte 16, printed with two
                    // digits.
                    x = (((resp[15] & 0x0F) << 4) + ((resp[16] & 0xF0) >> 4) + 2000);
                    y = resp[16] & 0x0F;
                    info += ", MAN. DATE: " + x.ToString() + "/" + y.ToString("00");

                    System.Threading.Thread.Sleep(100);
                    resp = null;
                    data[0] = 1;
                    err = sendMessage((ushort)USBConst.USBCommands.Command_SD_MUSIC, data, out resp, 1000);
                    if (err == ERROR_MSG.NO_ERRORS && resp != null)
                    {
                        UInt32 maxlba = BitConverter.ToUInt32(resp, 2);
                        // Block count times 512 bytes, shown in units of 1024^3 bytes with two
                        // decimals: 2097152 blocks give 1.00.
                        UInt64 bytes = (UInt64)maxlba * 512;

                        info += ", SIZE: " + (bytes / (1024 * 1024 * 1024.0)).ToString("0.00") + " GBytes";
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Selector 3 on the SD control command returns the directory count in byte 2.
        /// </summary>
        public ERROR_MSG USB_GetSDDirectoryNumber(ref int number)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] data = new byte[1];
            data[0] = 3;
            byte[] resp;
            err = sendMessage((ushort)USBConst.USBCommands.Command_SD_CTRL, data, out resp);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (resp != null)
                    number = resp[2];
            }

            return err;
        }

        /// <summary>
        /// Selector 0 reads the current material name, decoded from byte 3 onward and trimmed of
        /// trailing line breaks.
        /// </summary>
        public ERROR_MSG USB_GetCurrentMaterial(ref string material)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] data = new byte[1];
            data[0] = 0;
            byte[] resp;
            err = sendMessage((ushort)USBConst.USBCommands.Command_SD_CTRL, data, out resp);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (resp != null)
                {
                    material = string.Empty;
                    GetUSBString(resp, 1, ref material);
                    material = material.Trim('\n');
                    material = material.Trim('\r');
                }
            }

            return err;
        }

        /// <summary>
        /// Selector 2 moves to the previous material directory, 1 to the next. Byte 2 gives the
        /// name length, and the text from byte 3 is cut to that length.
        /// </summary>
        public ERROR_MSG USB_SetPreviousNextMaterialDirectory(ref string material, bool previous)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] data = new byte[1];
            data[0] = previous ? (byte)2 : (byte)1;
            byte[] resp;
            err = sendMessage((ushort)USBConst.USBCommands.Command_SD_CTRL, data, out resp);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (resp != null)
                {
                    int len = resp[2];

                    material = string.Empty;
                    GetUSBString(resp, 1, ref material);
                    material = material.Substring(0, len);
                    material = material.Trim('\n');
                    material = material.Trim('\r');

                }
            }

            return err;
        }

        /// <summary>
        /// Copies up to four reply bytes from byte 2 into infos, skipped for PLAY_CALIBRATION;
        /// infos must be non-null whenever a reply arrives.
        /// </summary>
        public ERROR_MSG USB_SetSDPlayMode(SD_MODE mode, byte pauseloop, ref byte[] infos)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] data = new byte[2];
            data[0] = (byte)mode;
            data[1] = pauseloop;
            byte[] resp;
            err = sendMessage((ushort)USBConst.USBCommands.Command_SD, data, out resp);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (resp != null)
                    for (int i = 0; (i < infos.Length) && (i < 4); i++)
                    {
                        if (mode != SD_MODE.PLAY_CALIBRATION)
                            infos[i] = resp[2 + i];
                    }
            }

            return err;
        }

        /// <summary>
        /// The name is decoded from byte 3 and trimmed of trailing line breaks; on failure name
        /// keeps the caller's value.
        /// </summary>
        public ERROR_MSG USB_GetSDDirectoryName(byte idx, ref string name)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] data = new byte[1];
            data[0] = idx;
            byte[] resp;
            err = sendMessage((ushort)USBConst.USBCommands.Command_SD_LIST_NAME, data, out resp);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (resp != null)
                {
                    name = string.Empty;
                    GetUSBString(resp, 1, ref name);
                    name = name.Trim('\n');
                    name = name.Trim('\r');
                }
            }

            return err;
        }

        /// <summary>
        /// Reads the count, then each name by index. A failed name read leaves an empty string in
        /// its slot and does not change the returned code. A count of 0 returns NO_ERRORS with list
        /// null.
        /// </summary>
        public ERROR_MSG USB_GetSDDirectoryList(ref string[] list)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            int num = 0;
            err = USB_GetSDDirectoryNumber(ref num);
            list = null;
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (num > 0)
                {
                    list = new string[num];
                }
                else
                {
                    return err;
                }

                string name;
                for (int i = 0; i < num; i++)
                {
                    name = string.Empty;
                    USB_GetSDDirectoryName((byte)i, ref name);
                    list[i] = name;
                }
            }

            return err;
        }

        /// <summary>
        /// A zero at byte 2 means there are no more words and yields an empty string; otherwise the
        /// text from byte 2 is read.
        /// </summary>
        public ERROR_MSG USB_ReadWordListItem(byte command, ref string wordname)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] data = new byte[1];
            data[0] = command;
            byte[] resp;
            err = sendMessage((ushort)USBConst.USBCommands.Command_SD_READ_NEXT, data, out resp);
            wordname = string.Empty;
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (resp != null)
                    if (resp[2] != 0)
                    {
                        GetUSBString(resp, 0, ref wordname);
                        wordname = wordname.Trim('\n');
                        wordname = wordname.Trim('\r');
                    }
            }

            return err;
        }

        /// <summary>
        /// Command 0 fetches the first word, then command 1 repeats until a word comes back empty,
        /// so an empty first word gives an empty list. A failure part-way returns that error, with
        /// the words read so far in lst.
        /// </summary>
        public ERROR_MSG USB_GetWords(ref List<string> lst)
        {
            string wordname = string.Empty;
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            lst = new List<string>();
            ERROR_MSG err = USB_ReadWordListItem(0, ref wordname);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (!string.IsNullOrEmpty(wordname))
                    lst.Add(wordname);
                while (!string.IsNullOrEmpty(wordname))
                {
                    wordname = string.Empty;
                    err = USB_ReadWordListItem(1, ref wordname);
                    if (err != ERROR_MSG.NO_ERRORS)
                        return err;

                    if (!string.IsNullOrEmpty(wordname))
                    {

                        wordname = wordname.Trim('\n');
                        wordname = wordname.Trim('\r');

                        lst.Add(wordname);
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Shared by the list navigation wrappers: mode 0 current, 1 next, 2 previous, each
        /// returning the list name decoded from byte 3.
        /// </summary>
        private ERROR_MSG SetList(byte mode, ref string list)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] data = new byte[1];
            data[0] = mode;
            byte[] resp;
            err = sendMessage((ushort)USBConst.USBCommands.Command_SD_TESTS, data, out resp);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (resp != null)
                {
                    list = string.Empty;
                    GetUSBString(resp, 1, ref list);
                    list = list.Trim('\n');
                    list = list.Trim('\r');
                }
            }

            return err;
        }

        public ERROR_MSG USB_SetNextList(ref string list)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            return SetList(1, ref list);
        }

        public ERROR_MSG USB_SetPreviousList(ref string list)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            return SetList(2, ref list);
        }

        public ERROR_MSG USB_GetCurrentList(ref string list)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            return SetList(0, ref list);
        }

        /// <summary>
        /// Mode 3 on the same command returns the number of lists in byte 2.
        /// </summary>
        public ERROR_MSG USB_GetListsNumber(ref int number)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] data = new byte[1];
            data[0] = 3;
            byte[] resp;
            err = sendMessage((ushort)USBConst.USBCommands.Command_SD_TESTS, data, out resp);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                    if (resp != null)
                    number = resp[2];
            }

            return err;
        }

        /// <summary>
        /// The index is cast to one byte, so only values 0 to 255 are sent as given.
        /// </summary>
        public ERROR_MSG USB_GoToWordIndex(int index)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] data = new byte[1];
            data[0] = (byte)index;
            byte[] resp;
            err = sendMessage((ushort)USBConst.USBCommands.Command_SD_WORD, data, out resp);

            return err;
        }

        /// <summary>
        /// current sends 0, otherwise 1. The position is a signed big-endian value at bytes 4-5, so
        /// FF 38 gives -200; milliseconds is -1 before the command and stays -1 on failure.
        /// </summary>
        public ERROR_MSG USB_GetWordPositionInfo(bool current, ref int milliseconds)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] data = new byte[1];
            if (current)
                data[0] = 0;
            else
                data[0] = 1;
            byte[] resp;
            milliseconds = -1;
            err = sendMessage((ushort)USBConst.USBCommands.Command_SD_W_INFO, data, out resp);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (resp != null)
                    milliseconds = (short)((resp[4] << 8) + resp[5]);
            }

            return err;
        }


        /// <summary>
        /// Sent as a signed big-endian 16-bit value: -200 goes out as FF 38.
        /// </summary>
        public ERROR_MSG USB_SkipPosition(short milliseconds)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] data = new byte[2];

            data[0] = (byte)(milliseconds >> 8);
            data[1] = (byte)(milliseconds);
            byte[] resp;
            err = sendMessage((ushort)USBConst.USBCommands.Command_SD_W_SKIP, data, out resp);

            return err;
        }

        /// <summary>
        /// Both indices are cast to one byte each.
        /// </summary>
        public ERROR_MSG USB_GoToMaterialList(int material, int list)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;

            byte[] data = new byte[2];
            data[0] = (byte)material;
            data[1] = (byte)list;

            byte[] resp;

            err = sendMessage((ushort)USBConst.USBCommands.Command_SD_MAT, data, out resp);
            return err;
        }

        /// <summary>
        /// Channel 0 updates MHA_ch1 and any other value MHA_ch2.
        /// </summary>
        public ERROR_MSG USB_SetMHAFilter(byte ch, byte filter)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;

            byte[] data = new byte[2];

            data[0] = ch;
            data[1] = filter;

            lock (m_usb_lock)
            {
                byte[] setMHAAns;
                err = sendMessage((ushort)USBConst.USBCommands.Command_MHA, data, out setMHAAns);

                if (err == ERROR_MSG.NO_ERRORS)
                {
                    if (ch == 0)
                        CurrentDesiredStatus.MHA_ch1 = filter;
                    else
                        CurrentDesiredStatus.MHA_ch2 = filter;
                }
            }

            return err;
        }

        /// <summary>
        /// Maps each supported output to a routing code for the query; outputs without a routing
        /// return COMMAND_NOT_VALID without sending. Byte 2 of the reply is cast to TRANSDUCERS.
        /// </summary>
        public ERROR_MSG USB_GetTransducerFromOutput(OUTPUT output, ref TRANSDUCERS transducer)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;

            ROUTING_STANDARD rout;
            switch (output)
            {
                case OUTPUT.AC:
                    rout = ROUTING_STANDARD.ACR;

                    break;
                case OUTPUT.BC:
                    rout = ROUTING_STANDARD.BC;

                    break;
                case OUTPUT.INS:
                    rout = ROUTING_STANDARD.INSR;

                    break;
                case OUTPUT.HF:
                    rout = ROUTING_STANDARD.HFR;

                    break;
                case OUTPUT.FF:
                    rout = ROUTING_STANDARD.FFR;

                    break;
                case OUTPUT.INSMASK:
                    rout = ROUTING_STANDARD.INSMSK;

                    break;
                default:
                    return ERROR_MSG.COMMAND_NOT_VALID;
            }

            byte[] param = new byte[1];
            param[0] = (byte)rout;
            byte[] answer;
            err = sendMessage((ushort)USBConst.USBCommands.Command_GET_TRANSDUCER, param, out answer);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (answer != null)
                {
                    try
                    {
                        transducer = (TRANSDUCERS)answer[2];
                    }
                    catch { }
                }
            }

            return err;
        }

        /// <summary>
        /// Uses the exam mode command with bytes 3 and 0, followed by the increment and the pulse
        /// rate; StopSISI sends 3 and 2. Neither updates CurrentDesiredStatus.
        /// </summary>
        public ERROR_MSG StartSISI(byte increment, byte pulseRate)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;
            byte[] data = new byte[4];

            data[0] = 3;
            data[1] = 0;

            data[2] = increment;
            data[3] = pulseRate;

            byte[] message;
            ERROR_MSG err = sendMessage((ushort)USBConst.USBCommands.Command_EM, data, out message);

            return err;
        }

        public ERROR_MSG StopSISI()
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] data = new byte[2];
            data[0] = 3;
            data[1] = 2;

            byte[] message;
            ERROR_MSG err = sendMessage((ushort)USBConst.USBCommands.Command_EM, data, out message);

            return err;
        }

        /// <summary>
        /// Started through the asynchronous path, so the call returns once the command is handed to
        /// the USB layer.
        /// </summary>
        public ERROR_MSG StartLinearizationCH1()
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err = sendMessageAsync((ushort)USBConst.USBCommands.Command_SC1, null);

            return err;
        }

        public ERROR_MSG StartLinearizationCH2()
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err = sendMessageAsync((ushort)USBConst.USBCommands.Command_SC2, null);

            return err;
        }

        /// <summary>
        /// Uses the default 1000 ms timeout; no payload.
        /// </summary>
        public ERROR_MSG StoreLinearization()
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] resp;
            ERROR_MSG err = sendMessage((ushort)USBConst.USBCommands.Command_SStore, null, out resp);

            return err;
        }

        public ERROR_MSG ResetLinearization()
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] resp;
            ERROR_MSG err = sendMessage((ushort)USBConst.USBCommands.Command_SReset, null, out resp);

            return err;
        }

        /// <summary>
        /// Always returns a new 64-element array. On success each value is little-endian from byte
        /// 2, so 34 12 gives 0x1234; a reply shorter than 130 bytes throws IndexOutOfRangeException
        /// to the caller.
        /// </summary>
        public ERROR_MSG ReadLinearizationCH1(ref short[] linearizationValues)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] resp;
            err = sendMessage((ushort)USBConst.USBCommands.Command_SR1, null, out resp);
            linearizationValues = new short[64];

            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (resp != null)
                {
                    for (int i = 0; i < linearizationValues.Length; i++)
                    {
                        linearizationValues[i] = (short)(resp[2 + i * 2 + 1] << 8);
                        linearizationValues[i] |= resp[2 + i * 2];
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Same layout as ReadLinearizationCH1, on the channel 2 command.
        /// </summary>
        public ERROR_MSG ReadLinearizationCH2(ref short[] linearizationValues)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] resp;
            err = sendMessage((ushort)USBConst.USBCommands.Command_SR2, null, out resp);
            linearizationValues = new short[64];
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (resp != null)
                {
                    for (int i = 0; i < linearizationValues.Length; i++)
                    {
                        linearizationValues[i] = (short)(resp[2 + i * 2 + 1] << 8);
                        linearizationValues[i] |= resp[2 + i * 2];
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Keeps only the digits and punctuation of bytes 2-5: '1', '.', '2', 0 gives 1.2.
        /// </summary>
        public ERROR_MSG USB_GetDfuRevision(out string bootrev)
        {
            ERROR_MSG err;
            bootrev = string.Empty;
            byte[] data;
            err = sendMessage((ushort)USBConst.USBCommands.USB_COM_GET_BOOT_VERSION, null, out data);

            if (err == ERROR_MSG.NO_ERRORS)
            {
                for (int i = 0; i < 4; i++)
                {
                    char c = (char)data[i + 2];
                    if (char.IsNumber(c) || char.IsPunctuation(c))
                        bootrev += c.ToString();
                }
            }

            return err;
        }

        /// <summary>
        /// The command code is the base read code plus the routing value. cal is prefilled with
        /// 12-element arrays, so callers get arrays even on failure; a reply too short for the
        /// structure becomes GENERIC_ERROR.
        /// </summary>
        public ERROR_MSG USB_ReadCalibration(ROUTING_STANDARD routing, out Calibration_Typedef cal)
        {
            cal = new Calibration_Typedef();
            cal.tono = new short[12];
            cal.nbn = new short[12];
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] data;
            ERROR_MSG err;
            ushort command = (ushort)((ushort)USBConst.USBCommands.USB_COM_READ_CALIBRATION + (ushort)routing);
            err = sendMessage(command, null, out data);

            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (data != null)
                {
                    try
                    {
                        cal = (Calibration_Typedef)ByteArrayToStructure(data, 2, cal);
                    }
                    catch
                    {
                        err = ERROR_MSG.GENERIC_ERROR;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Same as USB_ReadCalibration with the HF base code and 9-element arrays.
        /// </summary>
        public ERROR_MSG USB_ReadCalibrationHF(ROUTING_HF routing, out CalibrationHF_Typedef cal)
        {
            cal = new CalibrationHF_Typedef();
            cal.tono = new short[9];
            cal.nbn = new short[9];
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] data;
            ERROR_MSG err;
            ushort command = (ushort)((ushort)USBConst.USBCommands.USB_COM_READ_CALIBRATIONHF + (ushort)routing);
            err = sendMessage(command, null, out data);

            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (data != null)
                {
                    try
                    {
                        cal = (CalibrationHF_Typedef)ByteArrayToStructure(data, 2, cal);
                    }
                    catch
                    {
                        err = ERROR_MSG.GENERIC_ERROR;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// The code is the routing plus the base write code; the payload is the structure
        /// marshalled by StructureToByteArray.
        /// </summary>
        public ERROR_MSG USB_WriteCalibration(ROUTING_STANDARD routing, Calibration_Typedef cal)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ushort command = (ushort)((ushort)routing + (ushort)USBConst.USBCommands.USB_COM_WRITE_CALIBRATION);
            byte[] param = StructureToByteArray(cal);
            byte[] data;
            return sendMessage(command, param, out data);
        }

        public ERROR_MSG USB_WriteCalibrationHF(ROUTING_HF routing, CalibrationHF_Typedef cal)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ushort command = (ushort)((ushort)routing + (ushort)USBConst.USBCommands.USB_COM_WRITE_CALIBRATIONHF);
            byte[] param = StructureToByteArray(cal);
            byte[] data;
            return sendMessage(command, param, out data);
        }

        /// <summary>
        /// The date must be exactly eight characters, each sent as one byte after the mode byte;
        /// the default mode is ASCII T. A 2000 ms timeout replaces the default 1000 ms.
        /// </summary>
        public ERROR_MSG USB_StoreCalibration(string calibrationDate, byte mode = (byte)'T')
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            if (calibrationDate.Length != 8)
                return ERROR_MSG.CALIBRATION_DATE_NOT_VALID;

            ushort command = (ushort)USBConst.USBCommands.USB_COM_STORE_CALIBRATION;
            byte[] data = new byte[9];
            data[0] = mode;
            byte[] ret;
            for (int i = 0; i < 8; i++)
                data[1 + i] = (byte)calibrationDate[i];

            return sendMessage(command, data, out ret, 2000);
        }

        /// <summary>
        /// The mirror's PCMode changes only after the board accepts the command.
        /// </summary>
        public ERROR_MSG USB_SetPCMode(bool mode)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] data = new byte[1];
            data[0] = (byte)(mode ? 1 : 0);

            lock (m_usb_lock)
            {
                byte[] SetPCAns;
                err = sendMessage((ushort)USBConst.USBCommands.Command_TR, data, out SetPCAns);

                if (err == ERROR_MSG.NO_ERRORS)
                {
                    CurrentDesiredStatus.PCMode = mode;
                }
            }
            return err;
        }

        /// <summary>
        /// Reads a little-endian 32-bit code from byte 2. A code not yet in ErrorList is added and
        /// returned, and a repeated one is returned as 0. Before ConnectTo has created ErrorList
        /// the lookup throws and the catch returns GENERIC_ERROR.
        /// </summary>
        public ERROR_MSG USB_GetLastError(ref uint err)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG ret;

            byte[] ans;
            ret = sendMessage((ushort)USBConst.USBCommands.Command_DSP_ERROR, null, out ans);
            if (ret == ERROR_MSG.NO_ERRORS)
            {
                if (ans != null)
                {
                    try
                    {
                        err = BitConverter.ToUInt32(ans, 2);

                        if (!ErrorList.Contains(err))
                            ErrorList.Add(err);
                        else
                            err = 0;
                    }
                    catch
                    {
                        return ERROR_MSG.GENERIC_ERROR;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Formats the little-endian 32-bit value from byte 2 with at least six digits: 42 gives
        /// 000042.
        /// </summary>
        public ERROR_MSG USB_GetCalibPwd(ref string pwd)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG ret;
            byte[] ans;
            ret = sendMessage((ushort)USBConst.USBCommands.Command_GET_CAL_PASS, null, out ans);
            pwd = string.Empty;
            if (ret == ERROR_MSG.NO_ERRORS)
            {
                if (ans != null)
                {

                    try
                    {
                        UInt32 err = BitConverter.ToUInt32(ans, 2);

                        pwd = err.ToString("000000");
                    }
                    catch
                    {
                        return ERROR_MSG.GENERIC_ERROR;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Parses pwd as an int and sends its four bytes in host order; non-numeric text throws
        /// FormatException to the caller.
        /// </summary>
        public ERROR_MSG USB_SetCalibPwd(string pwd)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] data = BitConverter.GetBytes(int.Parse(pwd));

            byte[] retAns;
            return sendMessage((ushort)USBConst.USBCommands.Command_SET_CAL_PASS, data, out retAns);
        }

        /// <summary>
        /// Mode 'S' reads 12 values and any other mode 9, each a little-endian 16-bit value from
        /// byte 2. The array is allocated even when the command fails and then stays zero.
        /// </summary>
        private ERROR_MSG RetrieveRetSPL(TRANSDUCERS transducer, ref int[] retSPL, char mode = 'S')
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] data = new byte[2];

            data[0] = (byte)mode;
            data[1] = (byte)transducer;

            byte[] ret;
            err = sendMessage((ushort)USBConst.USBCommands.USB_COM_GET_RETSPL, data, out ret);
            if (mode == 'S')
                retSPL = new int[12];
            else
                retSPL = new int[9];

            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (ret != null)
                {
                    try
                    {
                        for (int i = 0; i < retSPL.Length; i++)
                            retSPL[i] = BitConverter.ToInt16(ret, 2 + (2 * i));
                    }
                    catch
                    {
                        return ERROR_MSG.GENERIC_ERROR;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Reads the tone values for t and, unless t is FREE_FIELD, adds the NBN_HF offsets element
        /// by element: tone 75 with offset 4 gives 79. For FREE_FIELD nbn copies the tones. values
        /// is replaced only after the first read succeeds.
        /// </summary>
        public ERROR_MSG USB_GetRetSPLHF(TRANSDUCERS t, ref CalibrationValues values)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            int[] tono = new int[9];
            err = RetrieveRetSPL(t, ref tono, 'H');
            if (err != ERROR_MSG.NO_ERRORS)
                return err;

            values = new CalibrationValues();
            values.tono = tono;
            values.nbn = new int[values.tono.Length];

            if (t == TRANSDUCERS.FREE_FIELD)
            {
                for (int i = 0; i < values.nbn.Length; i++)
                {
                    values.nbn[i] = values.tono[i];
                }
            }
            else
            {
                int[] temp = null;
                err = RetrieveRetSPL(TRANSDUCERS.NBN_HF, ref temp, 'H');
                if (err != ERROR_MSG.NO_ERRORS)
                {
                    return err;
                }

                for (int i = 0; i < values.nbn.Length; i++)
                {
                    values.nbn[i] = values.tono[i] + temp[i];
                }
            }

            return ERROR_MSG.NO_ERRORS;
        }

        /// <summary>
        /// Same as USB_GetRetSPLHF with mode 'S' and NBN_STANDARD, so RetrieveRetSPL replaces the
        /// 9-element starting array with 12 values.
        /// </summary>
        public ERROR_MSG USB_GetRetSPL(TRANSDUCERS t, ref CalibrationValues values)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            int[] tono = new int[9];
            err = RetrieveRetSPL(t, ref tono);
            if (err != ERROR_MSG.NO_ERRORS)
                return err;

            values = new CalibrationValues();
            values.tono = tono;
            values.nbn = new int[values.tono.Length];

            if (t == TRANSDUCERS.FREE_FIELD)
            {
                for (int i = 0; i < values.nbn.Length; i++)
                {
                    values.nbn[i] = values.tono[i];
                }
            }
            else
            {
                int[] temp = null;
                err = RetrieveRetSPL(TRANSDUCERS.NBN_STANDARD, ref temp);
                if (err != ERROR_MSG.NO_ERRORS)
                {
                    return err;
                }

                for (int i = 0; i < values.nbn.Length; i++)
                {
                    values.nbn[i] = values.tono[i] + temp[i];
                }
            }

            return ERROR_MSG.NO_ERRORS;
        }

        public ERROR_MSG USB_SetTemporaryFeature(byte index, byte value)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] data = new byte[2];
            data[0] = index;
            data[1] = value;

            byte[] res;
            return sendMessage((ushort)USBConst.USBCommands.Command_ATEMP, data, out res);
        }

        /// <summary>
        /// Sends a fixed ASCII payload through the asynchronous path.
        /// </summary>
        public ERROR_MSG ResetEEPROM()
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] data = Encoding.ASCII.GetBytes("26122010");
            return sendMessageAsync((ushort)USBConst.USBCommands.Command_LF, data);
        }

        public ERROR_MSG USB_SetTestMode(bool mode)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] data = new byte[1];
            data[0] = (byte)(mode ? 1 : 0);

            byte[] ignore;
            return sendMessage((ushort)USBConst.USBCommands.Command_TESTMODE, data, out ignore);
        }

        public ERROR_MSG USB_SetLeds(byte led1, byte led2)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] data = new byte[2];
            data[0] = led1;
            data[1] = led2;

            byte[] ignore;
            return sendMessage((ushort)USBConst.USBCommands.Command_SETLED, data, out ignore);
        }

        /// <summary>
        /// Copies 65 bytes, 32*2+1, from byte 2; a shorter reply throws inside the try and returns
        /// GENERIC_ERROR.
        /// </summary>
        public ERROR_MSG USB_GetLicense(ref byte[] licenses)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] ans;
            err = sendMessage((ushort)USBConst.USBCommands.Command_GET_LICENSE, null, out ans);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (ans != null)
                {
                    try
                    {
                        licenses = new byte[32 * 2 + 1];
                        Array.Copy(ans, 2, licenses, 0, (32 * 2 + 1));
                    }
                    catch
                    {
                        return ERROR_MSG.GENERIC_ERROR;
                    }
                }
            }

            return err;
        }

        public ERROR_MSG USB_SetLicense(byte[] licarray)
        {
            ERROR_MSG err;

            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] ans;
            err = sendMessage((ushort)USBConst.USBCommands.Command_SET_LICENSE, licarray, out ans);

            return err;
        }

        /// <summary>
        /// Longer serials are cut to 13 characters and encoded as ASCII, with no terminator added.
        /// </summary>
        public ERROR_MSG USB_SetSerialNumber(string serial)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            if (serial.Length > 13)
                serial = serial.Substring(0, 13);
            byte[] param = Encoding.ASCII.GetBytes(serial);


            byte[] data;
            return sendMessage((ushort)USBConst.USBCommands.Command_SERIAL, param, out data);
        }

        /// <summary>
        /// The outputs are reset before decoding, so a failure never leaves a previous value; an
        /// undefined model byte maps to NOT_DEFINED.
        /// </summary>
        public ERROR_MSG USB_GetHardwareRevision(ref BOARDMODEL model, ref byte hwrev, ref byte btrev)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] ans;
            err = sendMessage((ushort)USBConst.USBCommands.Command_GET_HW_REVISION, null, out ans);
            model = BOARDMODEL.NOT_DEFINED;
            hwrev = 0;
            btrev = 0;
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (ans != null)
                {
                    try
                    {
                        if (Enum.IsDefined(typeof(BOARDMODEL), (int)ans[2]))
                            model = (BOARDMODEL)ans[2];
                        else
                            model = BOARDMODEL.NOT_DEFINED;

                        hwrev = ans[3];
                        btrev = ans[4];

                    }
                    catch
                    {
                        return ERROR_MSG.GENERIC_ERROR;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Bit 0 of byte 2 gives availability; the tuple pairs it with the command result and holds
        /// false on any failure.
        /// </summary>
        public Tuple<ERROR_MSG, bool> USB_AreVRAToysControllable()
        {
            bool isAvailable = false;
            if (m_usb.DeviceConnected == false)
                return new Tuple<ERROR_MSG, bool>(ERROR_MSG.DEVICE_NOT_CONNECTED, isAvailable);

            byte[] ans;
            ERROR_MSG result = sendMessage((ushort)USBConst.USBCommands.USB_COM_IS_VRA_TOYS_CONTROL_AVAILABLE, null, out ans);
            if (result == ERROR_MSG.NO_ERRORS)
            {
                if (ans != null)
                {
                    isAvailable = Convert.ToBoolean(ans[2] & 0x01);
                }
            }

            return new Tuple<ERROR_MSG, bool>(result, isAvailable);
        }

        /// <summary>
        /// NOT_DEFINED for the toy or the light mode returns USB_COM_BAD_PARAMETERS before anything
        /// is sent.
        /// </summary>
        public ERROR_MSG USB_SwitchOnVRAToy(VRAToy vraToy, VRAToyLightMode vraToyLightMode)
        {
            if (!m_usb.DeviceConnected) return ERROR_MSG.DEVICE_NOT_CONNECTED;
            if (vraToy == VRAToy.NOT_DEFINED || vraToyLightMode == VRAToyLightMode.NOT_DEFINED) return ERROR_MSG.USB_COM_BAD_PARAMETERS;

            byte[] param = new byte[2];
            param[0] = (byte)vraToy;
            param[1] = (byte)vraToyLightMode;

            byte[] ans;
            return sendMessage((ushort)USBConst.USBCommands.USB_COM_SWITCHON_VRA_TOY, param, out ans);
        }

        public ERROR_MSG USB_SwitchOffVRAToy(VRAToy vraToy)
        {
            if (!m_usb.DeviceConnected) return ERROR_MSG.DEVICE_NOT_CONNECTED;
            if (vraToy == VRAToy.NOT_DEFINED) return ERROR_MSG.USB_COM_BAD_PARAMETERS;

            byte[] param = new byte[1];
            param[0] = (byte)vraToy;

            byte[] ans;
            return sendMessage((ushort)USBConst.USBCommands.USB_COM_SWITCHOFF_VRA_TOY, param, out ans);
        }

        /// <summary>
        /// Reads text from byte 2 of the module info reply; GetBTModuleInfo decodes the same
        /// command's reply as binary fields.
        /// </summary>
        public ERROR_MSG USB_GetBluetoothRevision(ref string fw)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] res;
            ERROR_MSG err = sendMessage((ushort)USBConst.USBCommands.USB_COM_GET_BT_MODULE_INFO, null, out res);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (res != null)
                {
                    GetUSBString(res, 0, ref fw);
                }
            }

            return err;
        }

        /// <summary>
        /// Signed little-endian 16-bit value at byte 2.
        /// </summary>
        public ERROR_MSG USB_GetMaxSPLScheda(ref int max)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] res;
            ERROR_MSG err = sendMessage((ushort)USBConst.USBCommands.USB_COM_MAX_SPL, null, out res);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (res != null)
                {
                    max = BitConverter.ToInt16(res, 2);

                }
            }

            return err;
        }

        public ERROR_MSG USB_SetBeepTrigger(bool enable)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param = new byte[1];
            param[0] = (byte)(enable ? 1 : 0);

            byte[] res;
            return sendMessage((ushort)USBConst.USBCommands.USB_COM_BEEPTRIGGER, param, out res);
        }

        /// <summary>
        /// Only the low 16 bits of milliseconds are sent, big-endian: 1500 goes out as 05 DC.
        /// </summary>
        public ERROR_MSG USB_SetBuzzer(Int32 milliseconds)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param = new byte[2];
            param[0] = (byte)(milliseconds >> 8);
            param[1] = (byte)(milliseconds);

            byte[] res;
            return sendMessage((ushort)USBConst.USBCommands.USB_COM_SET_BUZZER, param, out res);
        }

        /// <summary>
        /// A volume above -1000 tenths goes out as flag 1 plus a big-endian 16-bit value; -1000 or
        /// below sends three zero bytes.
        /// </summary>
        public ERROR_MSG USB_SetVolumeTalkBack(Int32 volumex10)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param = new byte[3];
            if (volumex10 > -1000)
            {
                param[0] = 1;
                param[1] = (byte)(volumex10 >> 8);
                param[2] = (byte)(volumex10);
            }
            byte[] res;
            return sendMessage((ushort)USBConst.USBCommands.USB_COM_VOLUME_TALKBACK, param, out res);
        }

        /// <summary>
        /// The mirror's MonitorType changes only after the board accepts the command.
        /// </summary>
        public ERROR_MSG USB_SelectMonitor(MONITOR_TYPE type)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] data = new byte[1];

            data[0] = (byte)type;

            lock (m_usb_lock)
            {
                byte[] select_monitor_ans;
                err = sendMessage((ushort)USBConst.USBCommands.USB_COM_SELECT_MONITORING, data, out select_monitor_ans);

                if (err == ERROR_MSG.NO_ERRORS)
                {
                    CurrentDesiredStatus.MonitorType = type;
                }

            }
            return err;
        }

        /// <summary>
        /// If either channel is above -1000, flag 1 and both values are sent big-endian, including
        /// one at or below -1000; otherwise all five bytes are zero.
        /// </summary>
        public ERROR_MSG USB_SetVolumeMonitor(Int32 volumeCH1x10, Int32 volumeCH2x10)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param = new byte[5];
            if ((volumeCH1x10 > -1000) || (volumeCH2x10 > -1000))
            {
                param[0] = 1;
                param[1] = (byte)(volumeCH1x10 >> 8);
                param[2] = (byte)(volumeCH1x10);
                param[3] = (byte)(volumeCH2x10 >> 8);
                param[4] = (byte)(volumeCH2x10);
            }
            byte[] res;
            return sendMessage((ushort)USBConst.USBCommands.USB_COM_VOLUME_MONITORING, param, out res);
        }

        public Tuple<ERROR_MSG, bool> USB_IsAssistantMonitorAvailable()
        {
            bool isAvailable = false;
            if (m_usb.DeviceConnected == false)
                return new Tuple<ERROR_MSG, bool>(ERROR_MSG.DEVICE_NOT_CONNECTED, isAvailable);

            byte[] ans;
            ERROR_MSG result = sendMessage((ushort)USBConst.USBCommands.USB_COM_IS_ASSISTANT_MONITOR_AVAILABLE, null, out ans);
            if (result == ERROR_MSG.NO_ERRORS)
            {
                if (ans != null)
                {
                    isAvailable = Convert.ToBoolean(ans[2] & 0x01);
                }
            }

            return new Tuple<ERROR_MSG, bool>(result, isAvailable);
        }

        /// <summary>
        /// talkoverOutput is None unless a reply arrives, and then holds byte 2 cast to the enum.
        /// </summary>
        public ERROR_MSG USB_GetTalkoverOutputStatus(out TalkoverOutput talkoverOutput)
        {
            talkoverOutput = TalkoverOutput.None;

            if (m_usb.DeviceConnected == false)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] ans;
            ERROR_MSG result = sendMessage((ushort)USBConst.USBCommands.USB_COM_GET_TALKOVER_OUTPUT_STATUS, null, out ans);
            if (result == ERROR_MSG.NO_ERRORS)
            {
                if (ans != null)
                {
                    talkoverOutput = (TalkoverOutput)ans[2];
                }
            }

            return result;
        }

        /// <summary>
        /// None returns USB_COM_BAD_PARAMETERS before sending.
        /// </summary>
        public ERROR_MSG USB_SetTalkoverOutputStatus(TalkoverOutput talkoverOutput)
        {
            if (m_usb.DeviceConnected == false)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            if (talkoverOutput == TalkoverOutput.None)
                return ERROR_MSG.USB_COM_BAD_PARAMETERS;

            byte[] param = new byte[1] { (byte)talkoverOutput };
            byte[] ans;
            return sendMessage((ushort)USBConst.USBCommands.USB_COM_SET_TALKOVER_OUTPUT_STATUS, param, out ans);
        }

        /// <summary>
        /// Same layout as USB_SetVolumeMonitor, on the auxiliary monitoring command.
        /// </summary>
        public ERROR_MSG USB_SetVolumeMonitorAux(Int32 volumeCH1x10, Int32 volumeCH2x10)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param = new byte[5];
            if ((volumeCH1x10 > -1000) || (volumeCH2x10 > -1000))
            {
                param[0] = 1;
                param[1] = (byte)(volumeCH1x10 >> 8);
                param[2] = (byte)(volumeCH1x10);
                param[3] = (byte)(volumeCH2x10 >> 8);
                param[4] = (byte)(volumeCH2x10);
            }
            byte[] res;
            return sendMessage((ushort)USBConst.USBCommands.USB_COM_VOLUME_MONITORING_AUX, param, out res);
        }

        /// <summary>
        /// askstatus sends 2 instead of 1 or 0; ConnectTo calls it that way. Reply byte 2 equal to
        /// 1 means talk-over on, and mode and MicTalkOver are updated from it.
        /// </summary>
        public ERROR_MSG USB_ActivateMicTalkOver(ref bool mode, bool askstatus = false)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] set = new byte[1];
            set[0] = (byte)(mode ? 1 : 0);

            if (askstatus)
                set[0] = 2;

            byte[] res;
            ERROR_MSG err = sendMessage((ushort)USBConst.USBCommands.USB_COM_SET_MIC_TALKOVER_SPEECH, set, out res);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                mode = (res[2] == 1);
                if (mode)
                    MicTalkOver = MICSTATUS.MICTALKOVER;
                else
                    MicTalkOver = MICSTATUS.MIC;

                return err;
            }
            else
            {
                MicTalkOver = MICSTATUS.UNDEFINED;
                return err;
            }

        }

        /// <summary>
        /// upperLimit starts at 0xFF and keeps it when the read fails.
        /// </summary>
        public ERROR_MSG USB_GetSpeechUpperLimit(TRANSDUCERS transducer, out byte upperLimit)
        {
            upperLimit = 0xFF;
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param = new byte[1];
            param[0] = (byte)transducer;

            byte[] res;
            ERROR_MSG err = sendMessage((ushort)USBConst.USBCommands.USB_COM_GET_SPEECH_UPPER_LIMIT, param, out res);

            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (res != null)
                {
                    upperLimit = res[2];
                }
            }

            return err;
        }

        public ERROR_MSG USB_SetSpeechUpperLimit(TRANSDUCERS transducer, byte upperLimit)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param = new byte[2];
            param[0] = (byte)transducer;
            param[1] = upperLimit;

            byte[] res;
            return sendMessage((ushort)USBConst.USBCommands.USB_COM_SET_SPEECH_UPPER_LIMIT, param, out res);
        }

        /// <summary>
        /// Marked obsolete as an error, so any code calling it fails to compile. It decodes like
        /// USB_GetTimpaniDockingStatus but accepts only TIMPANI_DOCKING.
        /// </summary>
        [Obsolete("This method is obsolete. Call the method USB_GetTimpaniDockingStatus() instead.", true)]
        public ERROR_MSG USB_GetBaseStatus(out TimpaniDockingInfo status)
        {
            status = null;
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            if (this.IsTimpaniDocking == false)
                return ERROR_MSG.COMMAND_NOT_VALID;

            byte[] data;
            ERROR_MSG err;

            err = sendMessage((ushort)USBConst.USBCommands.USB_COM_IMDP_GET_TIMPANIDOCKINGSTATUS, null, out data);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (data != null)
                {
                    ParseTimpaniDockingStatus(data);
                    status = this.TimpaniDockingStatus;
                }
            }

            return err;
        }

        /// <summary>
        /// Picks the status command and structure layout from BoardModel; the remaining families
        /// also use ProtocolRevision, with 4 and later taking the Rev4 layout. status is replaced
        /// only when a reply arrives, and CurrentDesiredStatus is not touched.
        /// </summary>
        public ERROR_MSG USB_GetDeviceStatus(ref BoardStatus status)
        {
            ERROR_MSG ret = ERROR_MSG.GENERIC_ERROR;
            byte[] mbyte;

            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            switch (this.BoardModel)
            {
                case BOARDMODEL.TIMPANI:
                case BOARDMODEL.TIMPANI_DOCKING:
                case BOARDMODEL.EASYTYMP:
                case BOARDMODEL.EASYTYMP_DOCKING:
                    ret = sendMessage((ushort)USBConst.USBCommands.USB_COM_IM1PA_GET_STATUS, null, out mbyte);
                    if (ret == ERROR_MSG.NO_ERRORS)
                    {
                        if (mbyte != null)
                        {
                            BoardAudiometerStatus_Timpani status_struct = new BoardAudiometerStatus_Timpani();
                            status_struct = (BoardAudiometerStatus_Timpani)this.ByteArrayToStructure(mbyte, 2, status_struct);
                            status = new BoardStatus(status_struct);
                        }
                    }
                    break;
                case BOARDMODEL.TRIANGLE:
                    ret = sendMessage((ushort)USBConst.USBCommands.USB_COM_AU1SA_GET_STATUS, null, out mbyte);
                    if (ret == ERROR_MSG.NO_ERRORS)
                    {
                        if (mbyte != null)
                        {
                            BoardAudiometerStatus_Triangle status_struct = new BoardAudiometerStatus_Triangle();
                            status_struct = (BoardAudiometerStatus_Triangle)this.ByteArrayToStructure(mbyte, 2, status_struct);
                            status = new BoardStatus(status_struct);
                        }
                    }
                    break;
                default:
                    ret = sendMessage((ushort)USBConst.USBCommands.Command_GetStatus, null, out mbyte);
                    if (ret == ERROR_MSG.NO_ERRORS)
                    {
                        if (mbyte != null)
                        {
                            if (ProtocolRevision >= 4)
                            {
                                BoardAudiometerStatus_Rev4 status_struct = new BoardAudiometerStatus_Rev4();
                                status_struct = (BoardAudiometerStatus_Rev4)this.ByteArrayToStructure(mbyte, 2, status_struct);
                                status = new BoardStatus(status_struct);
                            }
                            else
                            {
                                BoardAudiometerStatus status_struct = new BoardAudiometerStatus();
                                status_struct = (BoardAudiometerStatus)this.ByteArrayToStructure(mbyte, 2, status_struct);
                                status = new BoardStatus(status_struct);
                            }
                        }
                    }
                    break;


            }

            return ret;
        }

        /// <summary>
        /// Channel 0 uses the CH1 command and any other value CH2; the layout follows
        /// ProtocolRevision as in USB_GetDeviceStatus.
        /// </summary>
        public ERROR_MSG USB_GetInfoCanale(byte ch, ref BoardInfoCanale status)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] mbyte;
            if (ch == 0)
                err = sendMessage((ushort)USBConst.USBCommands.Command_GetStatusCH1, null, out mbyte);
            else
                err = sendMessage((ushort)USBConst.USBCommands.Command_GetStatusCH2, null, out mbyte);

            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (mbyte != null)
                {
                    if (ProtocolRevision >= 4)
                    {
                        BoardAudiometerInfoChannel_rev4 comm = new BoardAudiometerInfoChannel_rev4();
                        comm = (BoardAudiometerInfoChannel_rev4)this.ByteArrayToStructure(mbyte, 2, comm);
                        status = new BoardInfoCanale(comm);
                    }
                    else
                    {
                        BoardAudiometerInfoChannel comm = new BoardAudiometerInfoChannel();
                        comm = (BoardAudiometerInfoChannel)this.ByteArrayToStructure(mbyte, 2, comm);
                        status = new BoardInfoCanale(comm);
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// The structure is marshalled from byte 2 and wrapped in BoardInfoTonale.
        /// </summary>
        public ERROR_MSG USB_GetInfoStatoTonale(ref BoardInfoTonale status)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] mbyte;
            ERROR_MSG err;
            err = sendMessage((ushort)USBConst.USBCommands.Command_GetStatusA, null, out mbyte);

            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (mbyte != null)
                {
                    BoardAudiometerInfoTonale comm = new BoardAudiometerInfoTonale();
                    comm = (BoardAudiometerInfoTonale)this.ByteArrayToStructure(mbyte, 2, comm);
                    status = new BoardInfoTonale(comm);
                }
            }

            return err;

        }

        /// <summary>
        /// The structure is marshalled from byte 2 and wrapped in BoardInfoVocale.
        /// </summary>
        public ERROR_MSG USB_GetInfoStatoVocale(ref BoardInfoVocale status)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] mbyte;
            ERROR_MSG err;
            err = sendMessage((ushort)USBConst.USBCommands.Command_GetStatusB, null, out mbyte);

            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (mbyte != null)
                {
                    BoardAudiometerInfoVocale comm = new BoardAudiometerInfoVocale();
                    comm = (BoardAudiometerInfoVocale)this.ByteArrayToStructure(mbyte, 2, comm);
                    status = new BoardInfoVocale(comm);
                }
            }

            return err;
        }

        /// <summary>
        /// Sends 2 on the AE command and reads byte 2 as the mode; a failure or a null reply sets
        /// TypeAE to false.
        /// </summary>
        public ERROR_MSG USB_GetModeAE(out bool mode)
        {
            mode = false;
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;
            byte[] answer;
            byte[] params1 = new byte[1];
            params1[0] = 0x02;
            ERROR_MSG ret = sendMessage((ushort)USBConst.USBCommands.Command_AB, params1, out answer);
            if (ret == ERROR_MSG.NO_ERRORS && answer != null)
            {
                mode = answer[2] == 1 ? true : false;
                TypeAE = mode;
                return ret;
            }
            else
            {
                TypeAE = false;
                return ret;
            }
        }

        /// <summary>
        /// Sends 1 or 0 and writes the board's confirmed mode back into mode and TypeAE.
        /// </summary>
        public ERROR_MSG USB_SetModeAE(ref bool mode)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] params1 = new byte[1];
            params1[0] = (byte)(mode ? 1 : 0);
            byte[] answer;

            ERROR_MSG ret = sendMessage((ushort)USBConst.USBCommands.Command_AB, params1, out answer);
            if (ret == ERROR_MSG.NO_ERRORS && answer != null)
            {
                mode = answer[2] == 1 ? true : false;
                TypeAE = mode;
            }

            return ret;
        }

        public ERROR_MSG USB_GetCalibrationdate(ref string calibdate)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] data;
            ERROR_MSG ret = sendMessage((ushort)USBConst.USBCommands.Command_GET_DATE_CALIBRATION, null, out data);
            calibdate = string.Empty;

            if (ret == ERROR_MSG.NO_ERRORS)
            {
                if (data != null)
                {
                    GetUSBString(data, 0, ref calibdate);
                }
            }

            return ret;
        }

        /// <summary>
        /// Text from byte 2; DecodeFirmware parses its first eight characters and anything after
        /// them.
        /// </summary>
        public ERROR_MSG USB_GetFirmwareRevision(ref string fwrev)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] data;
            ERROR_MSG ret = sendMessage((ushort)USBConst.USBCommands.Command_GET_REVISION, null, out data);
            fwrev = string.Empty;

            if (ret == ERROR_MSG.NO_ERRORS)
            {
                if (data != null)
                {
                    GetUSBString(data, 0, ref fwrev);
                }
            }

            return ret;
        }

        /// <summary>
        /// NULs are trimmed at the ends; DecodeFirmware takes the third comma field as the version
        /// label.
        /// </summary>
        public ERROR_MSG USB_GetFirmwareRevisionAndDate(ref string fwrev)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] data;
            ERROR_MSG ret = sendMessage((ushort)USBConst.USBCommands.USB_COM_GET_VERSIONE, null, out data);
            fwrev = string.Empty;

            if (ret == ERROR_MSG.NO_ERRORS)
            {
                if (data != null)
                {
                    GetUSBString(data, 0, ref fwrev);
                    fwrev = fwrev.Trim('\0');

                }
            }

            return ret;
        }

        /// <summary>
        /// With doSet, datetime must have at least six dot-separated fields: year, month, day,
        /// hour, minute, second. The year goes out as two little-endian bytes and the rest as
        /// single bytes. The reply is decoded the same way, and datetime becomes the six fields
        /// each followed by a dot, or an empty string on failure.
        /// </summary>
        public ERROR_MSG GetSetDateTime(ref string datetime, bool doSet = false)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param = new byte[8];
            param[0] = (byte)(doSet ? 1 : 0);

            byte[] resp;
            if (doSet)
            {
                var dt = datetime.Split('.');
                if (dt.Length < 6)
                    return ERROR_MSG.USB_COM_BAD_PARAMETERS;

                byte[] yRaw = BitConverter.GetBytes(Convert.ToInt16(dt[0]));

                // The branch keeps the wire order little-endian whatever the host order is.
                if (BitConverter.IsLittleEndian)
                {
                    param[1] = yRaw[0];
                    param[2] = yRaw[1];
                }
                else
                {
                    param[1] = yRaw[1];
                    param[2] = yRaw[0];
                }
                param[3] = (byte)Convert.ToInt16(dt[1]);
                param[4] = (byte)Convert.ToInt16(dt[2]);
                param[5] = (byte)Convert.ToInt16(dt[3]);
                param[6] = (byte)Convert.ToInt16(dt[4]);
                param[7] = (byte)Convert.ToInt16(dt[5]);
            }

            ERROR_MSG ret = sendMessage((ushort)USBConst.USBCommands.Command_GET_SETDATETIME, param, out resp);
            datetime = string.Empty;

            if (ret == ERROR_MSG.NO_ERRORS)
            {
                if (resp != null)
                {
                    byte[] year;
                    if (BitConverter.IsLittleEndian)
                    {
                        year = new byte[] { resp[2], resp[3] };
                    }
                    else
                    {
                        year = new byte[] { resp[3], resp[2] };
                    }
                    string yearstr = BitConverter.ToInt16(year, 0).ToString();
                    datetime = yearstr + "." + resp[4].ToString() + "." + resp[5].ToString() + ".";
                    datetime += resp[6].ToString() + "." + resp[7].ToString() + "." + resp[8].ToString() + ".";

                }
            }

            return ret;
        }

        /// <summary>
        /// Sends a fixed ASCII payload through the asynchronous path; the same bytes are used by
        /// UnlockFlash.
        /// </summary>
        public ERROR_MSG SetBootMode()
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] data = Encoding.ASCII.GetBytes("PROGRAMMA26122010");
            return sendMessageAsync((ushort)USBConst.USBCommands.USB_COM_ENTER_BOOT, data);
        }

        public ERROR_MSG SetMassStorageMode()
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            return sendMessageAsync((ushort)USBConst.USBCommands.Command_MASSSTORAGE, null);
        }

        /// <summary>
        /// Only bit 0 of mode is sent.
        /// </summary>
        public ERROR_MSG USB_InitExternalIO(byte io, byte mode, byte type)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param = new byte[3];
            param[0] = io;
            param[1] = (byte)(mode & 0x1);
            param[2] = type;

            byte[] message;
            return sendMessage((ushort)USBConst.USBCommands.USB_COM_INIO_INIT, param, out message);
        }

        /// <summary>
        /// The IO index is sent as an ASCII digit, so 2 becomes 0x32; indices above 9 give
        /// characters that are not digits.
        /// </summary>
        public ERROR_MSG USB_SetExternalIO(byte io, bool onoff)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param = new byte[2];
            param[0] = (byte)(io + '0');
            param[1] = (byte)(onoff ? 1 : 0);

            byte[] message;
            return sendMessage((ushort)USBConst.USBCommands.USB_COM_INIO_SET, param, out message);
        }

        /// <summary>
        /// Same ASCII index encoding as USB_SetExternalIO; any nonzero byte 2 reads as on, and
        /// onoff is false on failure.
        /// </summary>
        public ERROR_MSG USB_GetExternalIO(byte io, ref bool onoff)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param = new byte[1];
            param[0] = (byte)(io + '0');

            byte[] message;
            ERROR_MSG err = sendMessage((ushort)USBConst.USBCommands.USB_COM_INIO_GET, param, out message);

            onoff = false;
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (message != null)
                {
                    if (message[2] != 0)
                        onoff = true;
                }
            }

            return err;

        }

        /// <summary>
        /// Returns NO_ERRORS without sending while EL002Present is false. Otherwise it repeats the
        /// fail query with a 100 ms timeout: byte 2 must be 0, byte 3 gives the count and
        /// little-endian 32-bit codes follow from byte 4. A batch of fewer than 16 ends the loop.
        /// New codes go into ErrorList and into lstErrors, which must be non-null.
        /// </summary>
        public ERROR_MSG USB_GetEL002Error(ref List<int> lstErrors)
        {
            uint i;
            bool test = true;
            ERROR_MSG err = ERROR_MSG.GENERIC_ERROR;
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            if (!EL002Present)
                return ERROR_MSG.NO_ERRORS;

            while (test)
            {
                byte[] data;

                err = sendMessage((ushort)USBConst.USBCommands.Command_SPI_CMD_EL002_FAIL, null, out data, 100);
                if (err == ERROR_MSG.NO_ERRORS && data != null)
                {
                    byte maxnum = 0;
                    if (data[2] == 0)
                    {
                        maxnum = data[3];
                        if (maxnum < 16)
                            test = false; //finosolo a max 16

                        for (i = 0; i < maxnum; i++)
                        {
                            int ret;
                            ret = BitConverter.ToInt32(data, 4 + (int)i * 4);
                            if (!ErrorList.Contains((uint)ret))
                            {
                                ErrorList.Add((uint)ret);
                                lstErrors.Add(ret);
                            }
                        }
                    }
                    else
                    {
                        test = false;
                        return err;
                    }
                }
                else
                    return err;

            }

            return err;
        }

        /// <summary>
        /// Text from byte 2, such as 4.2, which ConnectTo splits into revision and sub-revision.
        /// </summary>
        public ERROR_MSG USB_GetProtocolRevision(ref string rev)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] data;
            ERROR_MSG ret = sendMessage((ushort)USBConst.USBCommands.USBPackageGetProtocolVersion, null, out data);
            rev = string.Empty;

            if (data != null)
                if (ret == ERROR_MSG.NO_ERRORS)
            {
                GetUSBString(data, 0, ref rev);
            }

            return ret;
        }

        public ERROR_MSG USB_GetSoftwareCompatibilityRevision(ref string rev)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] data;
            ERROR_MSG ret = sendMessage((ushort)USBConst.USBCommands.USB_COM_GET_COMPATIBILITYREVISION, null, out data);
            rev = string.Empty;
            if (data != null)
                if (ret == ERROR_MSG.NO_ERRORS)
                {
                    GetUSBString(data, 0, ref rev);
                }

            return ret;
        }

        /// <summary>
        /// Sends the same fixed ASCII payload as SetBootMode, waiting for a reply.
        /// </summary>
        public ERROR_MSG UnlockFlash()
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] data = Encoding.ASCII.GetBytes("PROGRAMMA26122010");

            byte[] ans;
            return sendMessage((ushort)USBConst.USBCommands.Command_FlashUnlock, data, out ans);
        }

        public ERROR_MSG LockFlash()
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] ans;
            return sendMessage((ushort)USBConst.USBCommands.Command_FlashLock, null, out ans);
        }

        /// <summary>
        /// len is capped at 128, and the address goes out big-endian, so 0x08001000 is sent as 08
        /// 00 10 00. data is always a new array of len bytes, left zero on failure; a reply shorter
        /// than len plus 2 throws.
        /// </summary>
        public ERROR_MSG ReadFlash(uint addr, byte len, ref byte[] data)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param = new byte[5];

            if (len > 128)
                len = 128;
            param[0] = (byte)(addr >> 24);
            param[1] = (byte)(addr >> 16);
            param[2] = (byte)(addr >> 8);
            param[3] = (byte)(addr);
            param[4] = len;

            byte[] ans;
            ERROR_MSG ret = sendMessage((ushort)USBConst.USBCommands.Command_FlashRead, param, out ans);

            data = new byte[len];

            if (ret == ERROR_MSG.NO_ERRORS)
            {
                if (ans != null)
                {
                    Array.Copy(ans, 2, data, 0, len);
                }
            }

            return ret;
        }

        /// <summary>
        /// Always sends 38 bytes: the big-endian address in bytes 0-3, the count in byte 4 (at most
        /// 32), byte 5 zero, and the data from byte 6, with bytes past the count left zero. Longer
        /// input is cut to 32 bytes.
        /// </summary>
        public ERROR_MSG WriteFlash(uint addr, byte[] data)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param = new byte[6 + 32];
            byte l;
            param[0] = (byte)(addr >> 24);
            param[1] = (byte)(addr >> 16);
            param[2] = (byte)(addr >> 8);
            param[3] = (byte)(addr);

            l = data.Length > 32 ? (byte)32 : (byte)data.Length;
            param[4] = l;
            Array.Copy(data, 0, param, 6, l);

            ERROR_MSG ret;
            byte[] message;
            ret = sendMessage((ushort)USBConst.USBCommands.Command_FlashWrite, param, out message);

            return ret;
        }

        /// <summary>
        /// Eight fixed ASCII bytes precede the big-endian block address.
        /// </summary>
        public ERROR_MSG EraseFlashBlock(uint addr)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param = new byte[] { (byte)'2', (byte)'6', (byte)'1', (byte)'2', (byte)'2', (byte)'0', (byte)'1', (byte)'0', 0, 0, 0, 0 };
            param[8] = (byte)(addr >> 24);
            param[9] = (byte)(addr >> 16);
            param[10] = (byte)(addr >> 8);
            param[11] = (byte)(addr);

            byte[] ans;
            return sendMessage((ushort)USBConst.USBCommands.Command_FlashErase, param, out ans);
        }

        /// <summary>
        /// Byte 1 selects set (1) or get (0); intensity is replaced by reply byte 3 in both cases.
        /// </summary>
        public ERROR_MSG GetSetBacklightIntensity(byte displayIndex, ref byte intensity, bool doSet = false)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param = new byte[3];
            param[0] = displayIndex;
            param[1] = (byte)(doSet ? 1 : 0);
            if (doSet)
                param[2] = intensity;

            byte[] resp;
            ERROR_MSG err = sendMessage((ushort)USBConst.USBCommands.USB_COM_BKLGHT, param, out resp);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (resp != null)
                    intensity = resp[3];
            }

            return err;
        }

        /// <summary>
        /// Same get/set selector as the backlight call; the colour is read back from bytes 3-5 in
        /// both cases.
        /// </summary>
        public ERROR_MSG GetSetLedColor(byte ledIndex, ref byte red, ref byte green, ref byte blue, bool doSet = false)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param = new byte[5];
            param[0] = ledIndex;
            param[1] = (byte)(doSet ? 1 : 0);
            if (doSet)
            {
                param[2] = red;
                param[3] = green;
                param[4] = blue;
            }

            byte[] resp;
            ERROR_MSG err = sendMessage((ushort)USBConst.USBCommands.USB_COM_LEDCOL, param, out resp);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (resp != null)
                {
                    red = resp[3];
                    green = resp[4];
                    blue = resp[5];
                }
            }

            return err;
        }

        /// <summary>
        /// Needs more than two reply bytes before decoding text from byte 2.
        /// </summary>
        public ERROR_MSG GetBTInfo(out string btInfo)
        {
            btInfo = string.Empty;

            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] resp;
            ERROR_MSG ret = sendMessage((ushort)USBConst.USBCommands.USB_COM_BT_INFO, null, out resp);
            if (ret == ERROR_MSG.NO_ERRORS)
            {
                if ((resp != null) && (resp.Length > 2))
                {
                    GetUSBString(resp, 0, ref btInfo);
                }
            }

            return ret;
        }

        /// <summary>
        /// Chip ID is little-endian at bytes 2-3, HCI version byte 4, HCI revision little-endian at
        /// bytes 5-6, and the name is decoded from byte 7.
        /// </summary>
        public ERROR_MSG GetBTModuleInfo(out UInt16 chipID, out byte hciVersion, out UInt16 hciRevision, out string localName)
        {
            chipID = 0;
            hciVersion = 0;
            hciRevision = 0;
            localName = string.Empty;

            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] resp;
            ERROR_MSG ret = sendMessage((ushort)USBConst.USBCommands.USB_COM_GET_BT_MODULE_INFO, null, out resp);
            if (ret == ERROR_MSG.NO_ERRORS)
            {
                if (resp != null)
                {
                    chipID = BitConverter.ToUInt16(resp, 2);
                    hciVersion = resp[4];
                    hciRevision = BitConverter.ToUInt16(resp, 5);

                    GetUSBString(resp, 5, ref localName);
                }
            }

            return ret;
        }

        /// <summary>
        /// Byte 2 is the revision and byte 3 holds eight status flags, from bit 0 pump enabled to
        /// bit 7 power on. Five signed 16-bit values follow at bytes 5 to 14, little-endian on the
        /// wire and byte-swapped on big-endian hosts. Byte 4 is not read.
        /// </summary>
        public ERROR_MSG GetEL030PumpParams(out EL030PumpType pumpParameter)
        {
            pumpParameter = null;
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] data;
            ERROR_MSG err = sendMessage((ushort)USBConst.USBCommands.USB_COM_IMDP_GET_PUMPPARAMS, null, out data);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (data != null)
                {
                    pumpParameter = new EL030PumpType();
                    pumpParameter.Revision = data[2];
                    byte statusByte = data[3];
                    pumpParameter.PumpEnabled = (statusByte & 0x01) != 0;
                    pumpParameter.CtrlPressure = (statusByte >> 1 & 0x01) != 0;
                    pumpParameter.CtrlPressureHold = (statusByte >> 2 & 0x01) != 0;
                    pumpParameter.OverCurrent = (statusByte >> 3 & 0x01) != 0;
                    pumpParameter.DumpValveClosed = (statusByte >> 4 & 0x01) != 0;
                    pumpParameter.ReferenceFound = (statusByte >> 5 & 0x01) != 0;
                    pumpParameter.MechLimit = (statusByte >> 6 & 0x01) != 0;
                    pumpParameter.PowerOn = (statusByte >> 7 & 0x01) != 0;

                    if (!BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(data, 5, 2);
                        Array.Reverse(data, 7, 2);
                        Array.Reverse(data, 9, 2);
                        Array.Reverse(data, 11, 2);
                        Array.Reverse(data, 13, 2);
                    }
                    pumpParameter.CurrentPressure = BitConverter.ToInt16(data, 5);
                    pumpParameter.CurrentTargetPressure = BitConverter.ToInt16(data, 7);
                    pumpParameter.FinalTargetPressure = BitConverter.ToInt16(data, 9);
                    pumpParameter.PressureRate = BitConverter.ToInt16(data, 11);
                    pumpParameter.MotorPower = BitConverter.ToInt16(data, 13);
                }
            }

            return err;
        }

        /// <summary>
        /// Byte 0 is 0, byte 1 the flags (0x01 enabled, 0x02 pressure control, 0x04 hold), then
        /// target pressure and rate as little-endian 16-bit values whatever the host order; enabled
        /// with control gives 0x03.
        /// </summary>
        public ERROR_MSG SetEL030PumpParams(EL030PumpParams pump)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            var param = new byte[6];
            param[0] = 0;
            var pe = pump.PumpEnabled ? 0x01 : 0x00;
            var cp = pump.CtrlPressure ? 0x02 : 0x00;
            var cph = pump.CtrlPressureHold ? 0x04 : 0x00;
            param[1] = (byte)(pe | cp | cph);
            byte[] targetPressure = BitConverter.GetBytes(pump.TargetPressure);
            byte[] pressureRate = BitConverter.GetBytes(pump.PressureRate);
            if (BitConverter.IsLittleEndian)
            {
                param[2] = targetPressure[0];
                param[3] = targetPressure[1];

                param[4] = pressureRate[0];
                param[5] = pressureRate[1];
            }
            else
            {
                param[2] = targetPressure[1];
                param[3] = targetPressure[0];

                param[4] = pressureRate[1];
                param[5] = pressureRate[0];
            }

            byte[] ignored;
            return sendMessage((ushort)USBConst.USBCommands.USB_COM_IMDP_SET_PUMPPARAMS, param, out ignored);
        }

        public ERROR_MSG SetEL030DumpValve(bool closed)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            var param = new byte[] { (byte)(closed ? 0x01 : 0x00) };

            byte[] ignored;
            return sendMessage((ushort)USBConst.USBCommands.USB_COM_IMDP_SET_DUMPVALVE, param, out ignored);
        }

        public ERROR_MSG SetPumpCircuitSupply(bool on)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            var param = new byte[] { (byte)(on ? 0x01 : 0x00) };

            byte[] ignored;
            return sendMessage((ushort)USBConst.USBCommands.USB_COM_IMDP_SET_PUMPCIRCUIT, param, out ignored);
        }

        /// <summary>
        /// Byte 2 revision, then five signed little-endian 16-bit values from byte 3, supply type
        /// at byte 13, charging status at 14, and the battery flag in bit 0 of byte 15.
        /// </summary>
        public ERROR_MSG GetPowerSupplyInfo(out PowerSupplyInfo powerSupplyInfo)
        {
            powerSupplyInfo = null;
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] data;
            ERROR_MSG err = sendMessage((ushort)USBConst.USBCommands.USB_COM_MASS_STORAGE_GET_POWER_INFO, null, out data);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (data != null)
                {
                    powerSupplyInfo = new PowerSupplyInfo();
                    powerSupplyInfo.Revision = data[2];
                    if (!BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(data, 3, 2);
                        Array.Reverse(data, 5, 2);
                        Array.Reverse(data, 7, 2);
                        Array.Reverse(data, 9, 2);
                        Array.Reverse(data, 11, 2);
                    }
                    powerSupplyInfo.BackupBatteryVoltage = BitConverter.ToInt16(data, 3);
                    powerSupplyInfo.BatteryVoltage = BitConverter.ToInt16(data, 5);
                    powerSupplyInfo.BusVoltage = BitConverter.ToInt16(data, 7);
                    powerSupplyInfo.ActualCurrent = BitConverter.ToInt16(data, 9);
                    powerSupplyInfo.CurrentLimit = BitConverter.ToInt16(data, 11);
                    powerSupplyInfo.PowerSupplyType = (PowerSupplyType)data[13];
                    powerSupplyInfo.ChargingStatus = (ChargingStatus)data[14];
                    powerSupplyInfo.BatteryPluggedIn = (data[15] & 0x01) != 0;
                }
            }

            return err;
        }

        /// <summary>
        /// Bit 0 of byte 3 means charging and byte 4 is the level; byte 2 is not read.
        /// </summary>
        public ERROR_MSG GetBatteryStatus(byte batteryIndex, out bool charging, out Int16 chargeLevel)
        {
            charging = false;
            chargeLevel = 0;
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            var param = new byte[] { batteryIndex };

            byte[] data;
            ERROR_MSG err = sendMessage((ushort)USBConst.USBCommands.USB_COM_GET_BATTERIY_STATUS, param, out data);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (data != null)
                {
                    charging = ((data[3] & 0x01) != 0);
                    chargeLevel = System.Convert.ToInt16(data[4]);
                }
            }
            return err;
        }

        /// <summary>
        /// Bits 0-2 of byte 3 are the control, output and stimulus flags and bits 6-7 the
        /// compliance calibration; admittance is little-endian at bytes 4-5.
        /// </summary>
        public ERROR_MSG GetEL030ProbeParams(out EL030ProbeStatus probeStatus)
        {
            probeStatus = null;

            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] data;
            ERROR_MSG err = sendMessage((ushort)USBConst.USBCommands.USB_COM_IMDP_GET_PROBEPARAMS, null, out data);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (data != null)
                {
                    if (!BitConverter.IsLittleEndian)
                        Array.Reverse(data, 4, 2);
                    probeStatus = new EL030ProbeStatus()
                    {
                        Revision = data[2],
                        AdmittanceModule = BitConverter.ToInt16(data, 4),
                        CtrlEnabled = (data[3] & 0x01) != 0,
                        OutputEnabled = ((data[3] >> 1) & 0x01) != 0,
                        StimulusActive = ((data[3] >> 2) & 0x01) != 0,
                        ComplianceCalibration = (ComplianceCalibration)(data[3] >> 6)
                    };
                }
            }

            return err;
        }

        /// <summary>
        /// Preset selector 1 returns four little-endian 16-bit values in the order lower, upper,
        /// pressure minimum, pressure maximum; the constructor takes them as upper, lower, maximum,
        /// minimum.
        /// </summary>
        public ERROR_MSG USB_GetEL030NormalityRange(out TympanometryNormalityRange normalityRange)
        {
            normalityRange = null;

            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param = new byte[1] { 0x01 };

            byte[] data;
            ERROR_MSG err = sendMessage((ushort)USBConst.USBCommands.USB_COM_IMDP_GET_PROBE_PRESETS, param, out data);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (data != null)
                {
                    int index = 2;
                    short lowerBound = BitConverter.ToInt16(data, index);
                    index += 2;
                    short upperBound = BitConverter.ToInt16(data, index);
                    index += 2;
                    short pressureMin = BitConverter.ToInt16(data, index);
                    index += 2;
                    short pressureMax = BitConverter.ToInt16(data, index);
                    normalityRange = new TympanometryNormalityRange(upperBound, lowerBound, pressureMax, pressureMin);
                }
            }

            return err;
        }

        /// <summary>
        /// Preset selector 2; byte 2 equal to 1 means show pass/fail.
        /// </summary>
        public ERROR_MSG USB_GetEL030TympanometryShowPassFailSetting(out bool showPassFail)
        {
            showPassFail = false;

            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param = new byte[1] { 0x02 };

            byte[] data;
            ERROR_MSG err = sendMessage((ushort)USBConst.USBCommands.USB_COM_IMDP_GET_PROBE_PRESETS, param, out data);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (data != null)
                {
                    showPassFail = (data[2] == (byte)1);
                }
            }

            return err;
        }

        public ERROR_MSG SetTransferMode(bool transferModeOn)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param = new byte[1];
            param[0] = (byte)(transferModeOn ? 1 : 0);

            byte[] res;
            return sendMessage((ushort)USBConst.USBCommands.USB_COM_MASS_STORAGE_TRANSFER_MODE, param, out res);

        }

        /// <summary>
        /// A 100 ms reply timeout replaces the default, while the busy retries still apply.
        /// </summary>
        public ERROR_MSG RestartDevice()
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] res;
            return sendMessage((ushort)USBConst.USBCommands.USB_COM_MASS_STORAGE_RESTART, null, out res, 100);
        }

        /// <summary>
        /// The address goes out big-endian regardless of host, so 0x120 is sent as 00 00 01 20,
        /// followed by the count. bytes stays null on failure and holds nBytes bytes from byte 2 on
        /// success.
        /// </summary>
        public ERROR_MSG ReadDataFromEEPROM(Int32 address, byte nBytes, out byte[] bytes)
        {
            bytes = null;
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param = new byte[5];
            byte[] addr = BitConverter.GetBytes(address);
            if (BitConverter.IsLittleEndian)
            {
                for (int i = 0; i < 4; i++)
                {
                    param[i] = addr[3 - i];
                }
            }
            else
            {
                for (int i = 0; i < 4; i++)
                {
                    param[i] = addr[i];
                }
            }
            param[4] = nBytes;


            byte[] res;
            ERROR_MSG err = sendMessage((ushort)USBConst.USBCommands.USB_COM_READ_EEPROM_BUFFER, param, out res);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (res != null)
                {
                    bytes = new byte[nBytes];
                    Array.Copy(res, 2, bytes, 0, nBytes);
                }
            }

            return err;
        }

        /// <summary>
        /// More than 32 bytes is rejected before the connection check; bytes must hold at least
        /// nBytes or Array.Copy throws. The layout is that of ReadDataFromEEPROM followed by the
        /// data.
        /// </summary>
        public ERROR_MSG WriteDataToEEPROM(Int32 address, byte nBytes, byte[] bytes)
        {
            if (nBytes > 32)
                return ERROR_MSG.USB_COM_BAD_PARAMETERS;

            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param = new byte[nBytes + 5];
            byte[] addr = BitConverter.GetBytes(address);
            if (BitConverter.IsLittleEndian)
            {
                for (int i = 0; i < 4; i++)
                {
                    param[i] = addr[3 - i];
                }
            }
            else
            {
                for (int i = 0; i < 4; i++)
                {
                    param[i] = addr[i];
                }
            }
            param[4] = nBytes;
            Array.Copy(bytes, 0, param, 5, nBytes);


            byte[] res;
            return sendMessage((ushort)USBConst.USBCommands.USB_COM_WRITE_EEPROM_BUFFER, param, out res);
        }

        public ERROR_MSG StartBluetoothTest(BluetoothTestType type)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param = new byte[1];
            param[0] = (byte)type;

            byte[] res;
            return sendMessage((ushort)USBConst.USBCommands.USB_COM_BT_TEST, param, out res);
        }

        /// <summary>
        /// Flags are in byte 3, from bit 0 enabled to bit 7 paper almost missing. The local and
        /// remote addresses are six bytes each, formatted as hyphen-separated hex such as
        /// 00-1A-2B-3C-4D-5E.
        /// </summary>
        public ERROR_MSG GetBluetoothPrinterStatus(out BluetoothPrinterStatus status)
        {
            status = null;
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] res;
            ERROR_MSG err = sendMessage((ushort)USBConst.USBCommands.USB_COM_GET_BT_PRINTER_STATUS, null, out res);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (res != null)
                {
                    status = new BluetoothPrinterStatus();
                    var specificationRevision = res[2];
                    var statusByte = res[3];
                    status.Enabled = (statusByte & 0x01) != 0;
                    status.ChipWorking = (statusByte >> 1 & 0x01) != 0;
                    status.StackActive = (statusByte >> 2 & 0x01) != 0;
                    status.DeviceFound = (statusByte >> 3 & 0x01) != 0;
                    status.PrinterFound = (statusByte >> 4 & 0x01) != 0;
                    status.PrinterConnected = (statusByte >> 5 & 0x01) != 0;
                    status.PaperMissing = (statusByte >> 6 & 0x01) != 0;
                    status.PaperAlmostMissing = (statusByte >> 7 & 0x01) != 0;
                    status.LocalAddress = BitConverter.ToString(res, 4, 6);
                    status.RemoteAddress = BitConverter.ToString(res, 10, 6);
                    if (!BitConverter.IsLittleEndian)
                        Array.Reverse(res, 16, 2);
                    status.RemoteDeviceCOD = BitConverter.ToInt32(res, 16);
                }
            }

            return err;
        }

        /// <summary>
        /// Ten-byte request: the set flag, the mode (default ASCII T), then eight date characters
        /// when setting, so the caller's string needs at least eight characters in that case. The
        /// reply's text replaces calibrationDate.
        /// </summary>
        public ERROR_MSG GetSetCalibrationDate(ref string calibrationDate, bool doSet = false, byte mode = (byte)'T')
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param = new byte[10];
            byte[] resp;

            param[0] = (byte)(doSet ? 1 : 0);
            param[1] = mode;
            if (doSet)
                for (int i = 0; i < 8; i++)
                    param[2 + i] = (byte)calibrationDate[i];

            ERROR_MSG err = sendMessage((ushort)USBConst.USBCommands.USB_COM_GET_SET_CALIB_DATE, param, out resp);
            calibrationDate = string.Empty;

            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (resp != null)
                    GetUSBString(resp, 0, ref calibrationDate);
            }

            return err;
        }

        /// <summary>
        /// Set requests carry flag 1, output, side, length and the characters; get requests only
        /// flag 0, output and side. Left maps to 0, Right to 1 and anything else to 2, and the
        /// serial is decoded from byte 3 of the reply. A serial longer than 255 characters makes
        /// Convert.ToByte throw.
        /// </summary>
        public ERROR_MSG GetSetTransducerSerialNumberEEPROM(ref string serialNumber, byte output, SIDE side, bool doSet = false)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param;
            byte[] resp;

            if (doSet)
            {
                param = new byte[4 + serialNumber.Length];
                param[0] = 1;
                param[3] = Convert.ToByte(serialNumber.Length);
                for (int i = 0; i < serialNumber.Length; i++)
                    param[4 + i] = (byte)serialNumber[i];
            }
            else
            {
                param = new byte[3];
                param[0] = 0;
            }
            param[1] = output;
            switch (side)
            {
                case SIDE.Left: param[2] = 0; break;
                case SIDE.Right: param[2] = 1; break;
                default: param[2] = 2; break;
            }

            ERROR_MSG err = sendMessage((ushort)USBConst.USBCommands.USB_COM_GET_SET_TRANSDUCER_SN_E, param, out resp);
            serialNumber = string.Empty;

            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (resp != null)
                    GetUSBString(resp, 1, ref serialNumber);
            }

            return err;
        }

        /// <summary>
        /// Same layout as the EEPROM variant, on the RAM command.
        /// </summary>
        public ERROR_MSG GetSetTransducerSerialNumberRAM(ref string serialNumber, byte output, SIDE side, bool doSet = false)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param;
            byte[] resp;

            if (doSet)
            {
                param = new byte[4 + serialNumber.Length];
                param[0] = 1;
                param[3] = Convert.ToByte(serialNumber.Length);
                for (int i = 0; i < serialNumber.Length; i++)
                    param[4 + i] = (byte)serialNumber[i];
            }
            else
            {
                param = new byte[3];
                param[0] = 0;
            }
            param[1] = output;
            switch (side)
            {
                case SIDE.Left: param[2] = 0; break;
                case SIDE.Right: param[2] = 1; break;
                default: param[2] = 2; break;
            }

            ERROR_MSG err = sendMessage((ushort)USBConst.USBCommands.USB_COM_GET_SET_TRANSDUCER_SN_RAM, param, out resp);
            serialNumber = string.Empty;

            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (resp != null)
                    GetUSBString(resp, 1, ref serialNumber);
            }

            return err;
        }

        public ERROR_MSG USB_RetrieveCalibration(byte mode = (byte)'T')
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] par = new byte[1];
            byte[] ret;
            par[0] = mode;
            return sendMessage((ushort)USBConst.USBCommands.USB_COM_RETRIEVE_CALIBRATION, par, out ret);
        }

        public ERROR_MSG GetPumpHardwareRevision(out Int16 pumpHw)
        {
            pumpHw = 0;
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] data;
            ERROR_MSG err = sendMessage((ushort)USBConst.USBCommands.USB_COM_IMDP_GET_PUMP_HW_REVISION, null, out data);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (data != null)
                {
                    pumpHw = data[2];
                }
            }

            return err;
        }

        /// <summary>
        /// Like USB_GetLastError, but a zero code is not added to ErrorList.
        /// </summary>
        public ERROR_MSG USB_GetTimpaniDockingLastError(ref uint err)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG ret;

            byte[] ans;
            ret = sendMessage((ushort)USBConst.USBCommands.USB_COM_IMDP_GET_LASTERROR, null, out ans);
            if (ret == ERROR_MSG.NO_ERRORS)
            {
                if (ans != null)
                {
                    try
                    {
                        err = BitConverter.ToUInt32(ans, 2);

                        if (err != 0 && !ErrorList.Contains(err))
                            ErrorList.Add(err);
                        else
                            err = 0;
                    }
                    catch
                    {
                        return ERROR_MSG.GENERIC_ERROR;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Same decoding as USB_GetSerialNumber, on the docking serial command.
        /// </summary>
        public ERROR_MSG USB_GetTimpaniDockingSerialNumber(ref string serialNumber)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            // Serial number
            byte[] getSerial;
            err = sendMessage((ushort)USBConst.USBCommands.USB_COM_IMDP_GET_TIMPANIDOCKINGSERIAL, null, out getSerial);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                string sn = string.Empty;
                if (getSerial != null)
                {
                    ParseSerialNumber(getSerial, ref serialNumber);
                }
            }
            return err;
        }

        /// <summary>
        /// NULs are trimmed at the ends; DecodeFirmware reads the revision from its first eight
        /// characters.
        /// </summary>
        public ERROR_MSG USB_GetTimpaniDockingFirmwareRevisionAndDate(ref string fwrev)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG ret;
            byte[] data;
            ret = sendMessage((ushort)USBConst.USBCommands.USB_COM_IMDP_GET_TIMPANIDOCKINGFW, null, out data);
            fwrev = string.Empty;

            if (ret == ERROR_MSG.NO_ERRORS)
            {
                if (data != null)
                {
                    GetUSBString(data, 0, ref fwrev);
                    fwrev = fwrev.Trim('\0');
                }
            }

            return ret;
        }

        /// <summary>
        /// Model and hardware revision from bytes 2 and 3; an undefined model byte gives
        /// NOT_DEFINED.
        /// </summary>
        public ERROR_MSG USB_GetTimpaniDockingHardwareRevision(ref BOARDMODEL model, ref byte hwrev)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] ans;
            err = sendMessage((ushort)USBConst.USBCommands.USB_COM_IMDP_GET_TIMPANIDOCKINGHW, null, out ans);
            model = BOARDMODEL.NOT_DEFINED;
            hwrev = 0;
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (ans != null)
                {
                    try
                    {
                        if (Enum.IsDefined(typeof(BOARDMODEL), (int)ans[2]))
                            model = (BOARDMODEL)ans[2];
                        else
                            model = BOARDMODEL.NOT_DEFINED;

                        hwrev = ans[3];
                    }
                    catch
                    {
                        return ERROR_MSG.GENERIC_ERROR;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Returns NO_ERRORS without sending for non-docking models; a successful reply goes to
        /// ParseTimpaniDockingStatus, so the docking events fire from inside this call.
        /// </summary>
        public ERROR_MSG USB_GetTimpaniDockingStatus()
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            if (!this.IsTimpaniDockingOrEasyTympDocking)
                return ERROR_MSG.NO_ERRORS;

            byte[] data;
            ERROR_MSG err;

            err = sendMessage((ushort)USBConst.USBCommands.USB_COM_IMDP_GET_TIMPANIDOCKINGSTATUS, null, out data);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                ParseTimpaniDockingStatus(data);
            }

            return err;
        }

        /// <summary>
        /// Returns 0 with NO_ERRORS for non-docking models; otherwise a little-endian 32-bit value
        /// from byte 2.
        /// </summary>
        public ERROR_MSG USB_GetTimpaniDockingTimpaniCurrentConsumption(out uint currentConsumption)
        {
            currentConsumption = 0;
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            if (!this.IsTimpaniDockingOrEasyTympDocking)
                return ERROR_MSG.NO_ERRORS;

            byte[] data;
            ERROR_MSG err;

            err = sendMessage((ushort)USBConst.USBCommands.USB_COM_IMDP_GET_TIMPANICURRENTCONSUMPTION, null, out data);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                currentConsumption = BitConverter.ToUInt32(data, 2);
            }

            return err;
        }

        /// <summary>
        /// Same digit and punctuation filter as USB_GetDfuRevision, on the docking bootloader
        /// command.
        /// </summary>
        public ERROR_MSG USB_GetTimpaniDockingBootloaderRevsion(out string bootrev)
        {
            ERROR_MSG err;
            bootrev = string.Empty;
            byte[] data;
            err = sendMessage((ushort)USBConst.USBCommands.USB_COM_IMDP_GET_TIMPANIDOCKINGBOOT, null, out data);

            if (err == ERROR_MSG.NO_ERRORS)
            {
                for (int i = 0; i < 4; i++)
                {
                    char c = (char)data[i + 2];
                    if (char.IsNumber(c) || char.IsPunctuation(c))
                        bootrev += c.ToString();
                }
            }

            return err;
        }

        /// <summary>
        /// The mirror's PCMode changes only after the board accepts the command.
        /// </summary>
        public ERROR_MSG USB_SetTimpaniDockingPCMode(bool mode)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] data = new byte[1];
            data[0] = (byte)(mode ? 1 : 0);

            lock (m_usb_lock)
            {
                byte[] ans;
                err = sendMessage((ushort)USBConst.USBCommands.USB_COM_IMDP_SET_PCMODE, data, out ans);

                if (err == ERROR_MSG.NO_ERRORS)
                {
                    CurrentDesiredStatus.PCMode = mode;
                }
            }
            return err;
        }

        /// <summary>
        /// Two chargers are decoded from one reply: the first at byte 2, the second at byte 6, four
        /// bytes each.
        /// </summary>
        public ERROR_MSG USB_GetTimpaniDockingChargersInfo(out Charger chargerInfo_FS, out Charger chargerInfo_HS)
        {
            chargerInfo_FS = null;
            chargerInfo_HS = null;
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            if (!this.IsTimpaniDockingOrEasyTympDocking)
                return ERROR_MSG.COMMAND_NOT_VALID;

            byte[] data;
            ERROR_MSG err;

            err = sendMessage((ushort)USBConst.USBCommands.USB_COM_IMDP_GET_CHARGERINFO, null, out data);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (data != null)
                {
                    ParseChargerInfo(out chargerInfo_FS, data, 2);
                    ParseChargerInfo(out chargerInfo_HS, data, 6);
                }
            }

            return err;
        }

        /// <summary>
        /// Reads a little-endian 16-bit maximum current, then picks the type from the low nibble of
        /// the next byte. Values 1, 2 and 4 map directly. 8 is refined by bits 3-4 of the following
        /// byte, 0x10 and 0x18 giving the two car kit types. 0 is refined by the low three bits
        /// into the 1000, 2000 and 2400 mA types, so 00 then 02 gives the 2000 mA type.
        /// </summary>
        private void ParseChargerInfo(out Charger charger, byte[] response, int startPosition)
        {
            charger = new Charger();
            charger.MaxCurrent = BitConverter.ToInt16(response, startPosition);
            int i = response[startPosition + 2] & 0x0F;
            switch (i)
            {
                case 0x01:
                    charger.Type = ChargerType.DCP;
                    break;
                case 0x02:
                    charger.Type = ChargerType.CDP;
                    break;
                case 0x04:
                    charger.Type = ChargerType.SDP;
                    break;
                case 0x08:
                    switch (response[startPosition + 3] & 0x18)
                    {
                        case 0x10:
                            charger.Type = ChargerType.CarKit_Type1;
                            break;
                        case 0x18:
                            charger.Type = ChargerType.CarKit_Type2;
                            break;
                        default:
                            charger.Type = ChargerType.UNKNOWN;
                            break;
                    }
                    break;
                case 0x00:  //APPLE
                    switch (response[startPosition + 3] & 0x07)
                    {
                        case 0x01:
                            charger.Type = ChargerType.Apple_1000mA;
                            break;
                        case 0x02:
                            charger.Type = ChargerType.Apple_2000mA;
                            break;
                        case 0x04:
                            charger.Type = ChargerType.Apple_2400mA;
                            break;
                        default:
                            charger.Type = ChargerType.UNKNOWN;
                            break;
                    }
                    break;
                default:
                    charger.Type = ChargerType.UNKNOWN;
                    break;
            }
        }

        /// <summary>
        /// Triangle-only reply: byte 2 is the model, byte 3 the hardware revision and byte 4 the
        /// BOM revision as a character, so 0x42 gives B.
        /// </summary>
        private ERROR_MSG USB_GetBomHWRevision(out BOARDMODEL model, out byte hwRev, out char bomRev)
        {
            model = BOARDMODEL.NOT_DEFINED;
            hwRev = 0;
            bomRev = ' ';
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] bomHwRevision;
            err = sendMessage((ushort)USBConst.USBCommands.USB_COM_GET_AU1SA_BOM_HWREVISION, null, out bomHwRevision);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (bomHwRevision != null)
                {
                    try
                    {
                        if (Enum.IsDefined(typeof(BOARDMODEL), (int)bomHwRevision[2]))
                            model = (BOARDMODEL)bomHwRevision[2];
                        else
                            model = BOARDMODEL.NOT_DEFINED;

                        hwRev = bomHwRevision[3];
                        bomRev = Convert.ToChar(bomHwRevision[4]);
                    }
                    catch
                    {
                        return ERROR_MSG.GENERIC_ERROR;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Non-triangle models get USB_COM_UNSUPPORTED_COMMAND without sending; a successful reply
        /// is decoded into TriangleStatus.
        /// </summary>
        public ERROR_MSG USB_GetTriangleStatus()
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            if (!this.IsTriangle)
                return ERROR_MSG.USB_COM_UNSUPPORTED_COMMAND;

            byte[] data;
            ERROR_MSG err;

            err = sendMessage((ushort)USBConst.USBCommands.USB_COM_AU1SA_GET_STATUS, null, out data);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                ParseTriangleStatus(data);
            }

            return err;
        }

        /// <summary>
        /// Byte 2 gives the count, then one little-endian 32-bit value per knob from byte 3; a
        /// reply shorter than announced returns GENERIC_ERROR.
        /// </summary>
        public ERROR_MSG USB_GetKnobsStatus(out int numKnobs, out int[] knobValue)
        {
            numKnobs = 0;
            knobValue = null;
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] data;

            err = sendMessage((ushort)USBConst.USBCommands.USB_COM_GET_KNOBSTATUS, null, out data);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (data != null)
                {
                    try
                    {
                        numKnobs = data[2];
                        knobValue = new int[numKnobs];
                        int pos = 3;
                        for(int i = 0; i < numKnobs; i++)
                        {
                            knobValue[i] = BitConverter.ToInt32(data, pos);
                            pos += 4;
                        }                        
                    }
                    catch
                    {
                        m_log.Error("Error getting knobs status");
                        return ERROR_MSG.GENERIC_ERROR;
                    }
                }
            }
            return err;
        }

        /// <summary>
        /// NOT_DEFINED is rejected before the connection check; the line goes out as one byte
        /// through the asynchronous path.
        /// </summary>
        public ERROR_MSG StartLinearization(LINE line)
        {
            if (line == LINE.NOT_DEFINED)
                return ERROR_MSG.USB_COM_BAD_PARAMETERS;

            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param = new byte[1];
            param[0] = (byte)line;
            return sendMessageAsync((ushort)USBConst.USBCommands.USB_COM_START_LINEARIZATION, param);
        }

        /// <summary>
        /// Byte 2 gives the count, then little-endian 16-bit values follow from byte 3.
        /// </summary>
        public ERROR_MSG USB_GetLinearizationValues(LINE line, out int numLinearizationValues, out short[] linearizationValues)
        {
            numLinearizationValues = 0;
            linearizationValues = null;

            if (line == LINE.NOT_DEFINED)
                return ERROR_MSG.USB_COM_BAD_PARAMETERS;

            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] param = new byte[1];
            param[0] = (byte)line;
            byte[] data;

            err = sendMessage((ushort)USBConst.USBCommands.USB_COM_GET_LINEARIZATIONVALUES, param, out data);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                numLinearizationValues = data[2];
                linearizationValues = new short[numLinearizationValues];
                int pos = 3;
                for (int i = 0; i < numLinearizationValues; i++)
                {
                    linearizationValues[i] = BitConverter.ToInt16(data, pos);
                    pos += 2;
                }
            }

            return err;
        }

        /// <summary>
        /// Accepted only for the triangle and tympanometer families; the pin is sent
        /// length-prefixed in ASCII, so 1234 becomes 04 31 32 33 34.
        /// </summary>
        public ERROR_MSG USB_UnlockDevice(string pin)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            if (!this.IsTriangle && !this.IsTimpaniOrEasyTymp && !this.IsTimpaniDockingOrEasyTympDocking)
                return ERROR_MSG.USB_COM_UNSUPPORTED_COMMAND;
            
            byte[] data = Encoding.ASCII.GetBytes(pin);
            byte[] param = new byte[] { (byte)data.Length }.Concat(data).ToArray();
            byte[] answer;
            return sendMessage((ushort)USBConst.USBCommands.USB_COM_IM1PDK_SET_PASSWORD, param, out answer);
        }

        /// <summary>
        /// The reply must echo index in byte 2, or the call returns GENERIC_ERROR; the value is
        /// byte 3.
        /// </summary>
        public ERROR_MSG USB_GetCustomizationParameter(byte index, out byte value)
        {
            value = 0;
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param = new byte[1];
            param[0] = index;
            ERROR_MSG err;
            byte[] data;
            err = sendMessage((ushort)USBConst.USBCommands.USB_COM_IM1PDK_GET_CUSTOMIZATION, param, out data);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (data[2] != index)
                {
                    err = ERROR_MSG.GENERIC_ERROR;
                }
                else
                {
                    value = data[3];
                }                
            }            
            return err;         
        }

        public ERROR_MSG USB_SetCustomizationParameter(byte index, byte value)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param = new byte[2];
            param[0] = index;
            param[1] = value;
            byte[] answer;
            return sendMessage((ushort)USBConst.USBCommands.USB_COM_IM1PDK_SET_CUSTOMIZATION, param, out answer);            
        }

        /// <summary>
        /// Sets the left knob from bytes 3-6 and, when the count allows, the right knob from bytes
        /// 7-10. It throws when more than two knobs are announced, after both values are stored.
        /// </summary>
        protected void ParseKnobStatus(byte[] data)
        {
            byte numKnobs = data[2];
            int pos = 3;
            this.TriangleStatus.LeftKnobValue = BitConverter.ToInt32(data, pos);
            if(numKnobs > 1)
                this.TriangleStatus.RightKnobValue = BitConverter.ToInt32(data, pos + 4);
            if(numKnobs > 2)
                throw new ArgumentOutOfRangeException("Only two knobs supported");
        }

        /// <summary>
        /// Byte 2 must be 0. From byte 3: a flag byte (bits 0-3 errors, PC mode, transfer mode, USB
        /// activity; the high nibble is the lock state, kept unshifted as 0x10, 0x20 and so on), a
        /// button byte at offset 2, two 32-bit knob values, then two 14-byte channel blocks at
        /// offsets 12 and 26. A short reply is swallowed, leaving the fields already written.
        /// </summary>
        protected void ParseTriangleStatus(byte[] data)
        {
            try
            {
                if (data[2] != 0)
                    return;

                int pos = 3;
                this.TriangleStatus.HasErrors = Convert.ToBoolean((int)data[pos] & 0x01);
                this.TriangleStatus.PCModeEnabled = Convert.ToBoolean((int)data[pos] & 0x02);
                this.TriangleStatus.TransferModeEnabled = Convert.ToBoolean((int)data[pos] & 0x04);
                this.TriangleStatus.USBCommunicationActive = Convert.ToBoolean((int)data[pos] & 0x08);
                this.TriangleStatus.DataProtectionStatus = (LOCK_STATE)Convert.ToInt32((int)data[pos] & 0xF0);
                this.TriangleStatus.ButtonsInfo.T1KeyPressed = Convert.ToBoolean((int)data[pos + 2] & 0x01);
                this.TriangleStatus.ButtonsInfo.T2KeyPressed = Convert.ToBoolean((int)data[pos + 2] & 0x02);
                this.TriangleStatus.ButtonsInfo.T3KeyPressed = Convert.ToBoolean((int)data[pos + 2] & 0x04);
                this.TriangleStatus.ButtonsInfo.InterrupterPressed = Convert.ToBoolean((int)data[pos + 2] & 0x08);
                this.TriangleStatus.ButtonsInfo.PatientResponseButtonPressed = Convert.ToBoolean((int)data[pos + 2] & 0x10);
                this.TriangleStatus.ButtonsInfo.PowerButtonPressed = Convert.ToBoolean((int)data[pos + 2] & 0x20);
                this.TriangleStatus.ButtonsInfo.ResetButtonPressed = Convert.ToBoolean((int)data[pos + 2] & 0x40);
                this.TriangleStatus.USBPowered = Convert.ToBoolean((int)data[pos + 2] & 0x80);

                // Copies the decoded button states into the protected m_old fields, which then
                // always match the last decoded reply.
                m_oldT1Key = this.TriangleStatus.ButtonsInfo.T1KeyPressed;
                m_oldT2Key = this.TriangleStatus.ButtonsInfo.T2KeyPressed;
                m_oldT3Key = this.TriangleStatus.ButtonsInfo.T3KeyPressed;
                m_oldInterrupter = this.TriangleStatus.ButtonsInfo.InterrupterPressed;
                m_oldPat1 = this.TriangleStatus.ButtonsInfo.PatientResponseButtonPressed;
                m_oldPower = this.TriangleStatus.ButtonsInfo.PowerButtonPressed;
                m_oldReset = this.TriangleStatus.ButtonsInfo.ResetButtonPressed;

                this.TriangleStatus.LeftKnobValue = BitConverter.ToInt32(data, pos + 4);
                this.TriangleStatus.RightKnobValue = BitConverter.ToInt32(data, pos + 8);
                this.TriangleStatus.Channel1Status.DB = BitConverter.ToInt16(data, pos + 12);
                this.TriangleStatus.Channel1Status.Frequency = BitConverter.ToInt16(data, pos + 14);
                this.TriangleStatus.Channel1Status.DBHL = BitConverter.ToInt16(data, pos + 16);
                this.TriangleStatus.Channel1Status.Input = (INPUT)data[pos + 18];
                this.TriangleStatus.Channel1Status.Transducer = (TRANSDUCERS)data[pos + 19];
                this.TriangleStatus.Channel1Status.Output = (OUTPUT)data[pos + 20];
                this.TriangleStatus.Channel1Status.VuMeter = data[pos + 21];
                this.TriangleStatus.Channel1Status.SignalOn = Convert.ToBoolean((int)data[pos + 22] & 0x01);
                // The pulse mode sits in bits 1-3 of the channel flag byte: 0x05 gives signal on
                // with pulse mode 2.
                this.TriangleStatus.Channel1Status.PulseMode = (PULSED_MODE)((int)(data[pos + 22] >> 1) & 0x07);
                this.TriangleStatus.Channel1Status.SignalOnDuringPulseMode = Convert.ToBoolean((int)data[pos + 22] & 0x80);
                this.TriangleStatus.Channel2Status.DB = BitConverter.ToInt16(data, pos + 26);
                this.TriangleStatus.Channel2Status.Frequency = BitConverter.ToInt16(data, pos + 28);
                this.TriangleStatus.Channel2Status.DBHL = BitConverter.ToInt16(data, pos + 30);
                this.TriangleStatus.Channel2Status.Input = (INPUT)data[pos + 32];
                this.TriangleStatus.Channel2Status.Transducer = (TRANSDUCERS)data[pos + 33];
                this.TriangleStatus.Channel2Status.Output = (OUTPUT)data[pos + 34];
                this.TriangleStatus.Channel2Status.VuMeter = data[pos + 35];
                this.TriangleStatus.Channel2Status.SignalOn = Convert.ToBoolean((int)data[pos + 36] & 0x01);
                this.TriangleStatus.Channel2Status.PulseMode = (PULSED_MODE)((int)(data[pos + 36] >> 1) & 0x07);
                this.TriangleStatus.Channel2Status.SignalOnDuringPulseMode = Convert.ToBoolean((int)data[pos + 36] & 0x80);
            }
            catch { }
        }

        /// <summary>
        /// The reply must echo inputIndex in byte 2; the voltage is a little-endian 16-bit value at
        /// byte 3.
        /// </summary>
        public ERROR_MSG USB_GetAnalogInputReading(byte inputIndex, out UInt16 analogVoltage)
        {
            analogVoltage = 0;
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] param = new byte[1];
            param[0] = inputIndex;
            
            byte[] data;
            err = sendMessage((ushort)USBConst.USBCommands.USB_COM_GETANALOGINPUT, param, out data);
            if (err == ERROR_MSG.NO_ERRORS && data != null)
            {
                if (data[2] != inputIndex)
                {
                    return ERROR_MSG.GENERIC_ERROR;
                }

                analogVoltage = BitConverter.ToUInt16(data, 3);
            }
            return err;
        }

        /// <summary>
        /// When setting, the threshold follows flag 1 in host byte order. The reply echoes the
        /// index and returns the threshold now in force, which replaces analogThreshold.
        /// </summary>
        public ERROR_MSG USB_GetSetAnalogInputThreshold(byte inputIndex, ref UInt16 analogThreshold, bool doSet = false)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;
            
            ERROR_MSG err;
            byte[] param;
            if (doSet)
            {
                param = new byte[4];
                param[0] = inputIndex;
                param[1] = 1;
                byte[] threshold = BitConverter.GetBytes(analogThreshold);
                param[2] = threshold[0];
                param[3] = threshold[1];
            }
            else
            {
                param = new byte[2];
                param[0] = inputIndex;
                param[1] = 0;
            }
            byte[] data;
            err = sendMessage((ushort)USBConst.USBCommands.USB_COM_ANALOGINPUTTHRESHOLD, param, out data);
            if (err == ERROR_MSG.NO_ERRORS && data != null)
            {
                if (data[2] != inputIndex)
                {
                    return ERROR_MSG.GENERIC_ERROR;
                }

                analogThreshold = BitConverter.ToUInt16(data, 3);
            }
            return err;
        }

        /// <summary>
        /// Single byte from byte 2.
        /// </summary>
        public ERROR_MSG GetCurrentSessionId(out Int32 currentSessionId)
        {
            currentSessionId = 0;
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] data;
            ERROR_MSG err = sendMessage((ushort)USBConst.USBCommands.USB_COM_IM1PDK_GET_CURRENTSESSIONID, null, out data);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (data != null)
                {
                    currentSessionId = data[2];
                }
            }

            return err;
        }

        /// <summary>
        /// Byte 2 gives the count, then one little-endian 16-bit ID per patient from byte 3.
        /// </summary>
        public ERROR_MSG GetPatientIdList(out Int32[] patientIds)
        {
            patientIds = null;
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;

            byte[] data;
            err = sendMessage((ushort)USBConst.USBCommands.USB_COM_IM1PDK_GET_PATIENTIDLIST, null, out data);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (data != null)
                {
                    var numberOfPatients = data[2];
                    patientIds = new Int32[numberOfPatients];
                    for (int i = 0; i < numberOfPatients; i++)
                    {
                        patientIds[i] = BitConverter.ToUInt16(data, 3 + (i * 2));
                    }
                }
            }
            return err;
        }

        /// <summary>
        /// patientId must fit in 16 bits, or Convert.ToUInt16 throws OverflowException. Byte 2 is a
        /// format version: version 0 is decoded directly, and other versions the same way inside a
        /// try that turns failures into GENERIC_ERROR. The JSON text starts at byte 5, after a
        /// 16-bit length, and ends at the first zero byte.
        /// </summary>
        public ERROR_MSG GetPatientData(Int32 patientId, out PatientData patientData)
        {
            patientData = null;
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] param = BitConverter.GetBytes(Convert.ToUInt16(patientId));
            byte[] data;

            err = sendMessage((ushort)USBConst.USBCommands.USB_COM_IM1PDK_GET_PATIENTDATA, param, out data);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (data != null)
                {
                    if (data[2] == 0)
                    {
                        string serializedPatientData = string.Empty;
                        var len = BitConverter.ToInt16(data, 3);
                        GetUSBString(data, 3, ref serializedPatientData);

                        DataContractJsonSerializerSettings dataContractJsonSerializerSettings = new DataContractJsonSerializerSettings();
                        dataContractJsonSerializerSettings.DateTimeFormat = new DateTimeFormat("yyyy-MM-ddTHH:mm:ss");

                        // The text is re-encoded as UTF-16 because DataContractJsonSerializer
                        // detects the stream's encoding; dates must match the yyyy-MM-ddTHH:mm:ss
                        // pattern.
                        using (var stream = new MemoryStream(Encoding.Unicode.GetBytes(serializedPatientData)))
                        {
                            DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(PatientData), dataContractJsonSerializerSettings);
                            patientData = (PatientData)deserializer.ReadObject(stream);
                        }
                    }
                    else
                    {
                        m_log.Warn("Received patient metadata with version higher than 0, attempting to decode it");
                        try
                        {
                            string serializedPatientData = string.Empty;
                            var len = BitConverter.ToInt16(data, 3);
                            GetUSBString(data, 3, ref serializedPatientData);

                            DataContractJsonSerializerSettings dataContractJsonSerializerSettings = new DataContractJsonSerializerSettings();
                            dataContractJsonSerializerSettings.DateTimeFormat = new DateTimeFormat("yyyy-MM-ddTHH:mm:ss");

                            using (var stream = new MemoryStream(Encoding.Unicode.GetBytes(serializedPatientData)))
                            {
                                DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(PatientData), dataContractJsonSerializerSettings);
                                patientData = (PatientData)deserializer.ReadObject(stream);
                            }
                        }
                        catch(Exception ex)
                        {
                            m_log.Error("Received patient metadata with version higher than 0, could not decode it", ex);
                            err = ERROR_MSG.GENERIC_ERROR;
                        }
                    }
                }
            }
            return err;
        }

        /// <summary>
        /// Same version handling as GetPatientData, but exactly as many bytes as the little-endian
        /// 16-bit length at byte 3 are decoded from byte 5 with code page 1252.
        /// </summary>
        public ERROR_MSG GetExamMetadataForPatient(Int32 patientId, out ExamMetadataList examList)
        {
            examList = null;
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] param = BitConverter.GetBytes(Convert.ToUInt16(patientId));
            byte[] data;

            err = sendMessage((ushort)USBConst.USBCommands.USB_COM_IM1PDK_GET_EXAMSFORPATIENT, param, out data);

            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (data != null)
                {
                    if (data[2] == 0)
                    {
                        var len = BitConverter.ToInt16(data, 3);
                        string serializedExamData = GetEncodedString(data, 5, len);

                        DataContractJsonSerializerSettings dataContractJsonSerializerSettings = new DataContractJsonSerializerSettings();
                        dataContractJsonSerializerSettings.DateTimeFormat = new DateTimeFormat("yyyy-MM-ddTHH:mm:ss");

                        using (var stream = new MemoryStream(Encoding.Unicode.GetBytes(serializedExamData)))
                        {
                            DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(ExamMetadataList), dataContractJsonSerializerSettings);
                            examList = (ExamMetadataList)deserializer.ReadObject(stream);
                        }
                    }
                    else
                    {
                        m_log.Warn("Received exam metadata with version higher than 0, attempting to decode it");
                        try
                        {
                            var len = BitConverter.ToInt16(data, 3);
                            string serializedExamData = GetEncodedString(data, 5, len);

                            DataContractJsonSerializerSettings dataContractJsonSerializerSettings = new DataContractJsonSerializerSettings();
                            dataContractJsonSerializerSettings.DateTimeFormat = new DateTimeFormat("yyyy-MM-ddTHH:mm:ss");

                            using (var stream = new MemoryStream(Encoding.Unicode.GetBytes(serializedExamData)))
                            {
                                DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(ExamMetadataList), dataContractJsonSerializerSettings);
                                examList = (ExamMetadataList)deserializer.ReadObject(stream);
                            }
                        }
                        catch (Exception ex)
                        {
                            m_log.Error("Received exam metadata with version higher than 0, could not decode it", ex);
                            err = ERROR_MSG.GENERIC_ERROR;
                        }
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Patient ID as two bytes in host order, exam ID as one byte (values above 255 throw),
        /// then the flag.
        /// </summary>
        public ERROR_MSG SetTransferredFlagForExam(Int32 patientId, Int32 examId, bool transferred)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param = new byte[4];
            var patientIdBytes = BitConverter.GetBytes(Convert.ToUInt16(patientId));
            param[0] = patientIdBytes[0];
            param[1] = patientIdBytes[1];
            param[2] = Convert.ToByte(examId);
            param[3] = (byte)(transferred ? 1 : 0);
            byte[] data;
            return sendMessage((ushort)USBConst.USBCommands.USB_COM_IM1PDK_SET_EXAMTRANSFERRED, param, out data);
        }

        /// <summary>
        /// Same patient and exam encoding as SetTransferredFlagForExam.
        /// </summary>
        public ERROR_MSG DeleteExam(Int32 patientId, Int32 examId)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param = new byte[3];
            var patientIdBytes = BitConverter.GetBytes(Convert.ToUInt16(patientId));
            param[0] = patientIdBytes[0];
            param[1] = patientIdBytes[1];
            param[2] = Convert.ToByte(examId);
            byte[] data;
            return sendMessage((ushort)USBConst.USBCommands.USB_COM_IM1PDK_DELETEEXAM, param, out data);
        }

        public ERROR_MSG DeletePatient(Int32 patientId)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param = BitConverter.GetBytes(Convert.ToUInt16(patientId));
            byte[] data;
            return sendMessage((ushort)USBConst.USBCommands.USB_COM_IM1PDK_DELETEPATIENT, param, out data);
        }

        /// <summary>
        /// Little-endian 32-bit value from byte 2; 0 on failure.
        /// </summary>
        public ERROR_MSG GetCRCForPatient(Int32 patientId, out UInt32 crc)
        {
            crc = 0;
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param = BitConverter.GetBytes(Convert.ToUInt16(patientId));
            byte[] data;
            ERROR_MSG err = sendMessage((ushort)USBConst.USBCommands.USB_COM_IM1PDK_GETPATIENTCRC, param, out data);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (data != null)
                {
                    crc = BitConverter.ToUInt32(data, 2);
                }
            }
            return err;
        }

        /// <summary>
        /// Header: revision in the low nibble of byte 2, where only 0 is accepted, then day, month,
        /// year minus 2000, hour and minute. An invalid date falls back to the local current time.
        /// From byte 8 come a big-endian 16-bit trace count and the traces back to back. A trace
        /// that cannot be decoded stops the loop with GENERIC_ERROR, keeping the traces already
        /// added.
        /// </summary>
        public ERROR_MSG GetTympanometryExam(Int32 patientId, Int32 examId, out TympanometryExam tymp)
        {
            tymp = null;
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] param = new byte[3];
            var patientIdBytes = BitConverter.GetBytes(Convert.ToUInt16(patientId));
            param[0] = patientIdBytes[0];
            param[1] = patientIdBytes[1];
            param[2] = Convert.ToByte(examId);
            byte[] data;
            err = sendMessage((ushort)USBConst.USBCommands.USB_COM_IM1PDK_GET_TYMPEXAM, param, out data);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (data != null)
                {
                    Int32 readBytes = 0;
                    int startPosition = 2;
                    tymp = new TympanometryExam();
                    tymp.Revision = data[startPosition] & 0x0F;

                    if(tymp.Revision != 0)
                    {
                        m_log.Error("Received tympanometry exam with version higher than 0, could not decode it");
                        err = ERROR_MSG.GENERIC_ERROR;
                    }
                    else
                    {
                        DateTime examDateTime;
                        try
                        {
                            var day = data[startPosition + 1];
                            var month = data[startPosition + 2];
                            var year = data[startPosition + 3];
                            var hour = data[startPosition + 4];
                            var minute = data[startPosition + 5];
                            examDateTime = new DateTime(year + 2000, month, day, hour, minute, 0);
                        }
                        catch
                        {
                            examDateTime = DateTime.Now;
                        }

                        tymp.DateTime = examDateTime;

                        startPosition += 6;
                        // Big-endian count: 00 03 gives 3 traces.
                        Int32 numTraces = (256 * data[startPosition] + data[startPosition + 1]);
                        startPosition += 2;

                        for (int i = 0; i < numTraces; i++)
                        {
                            TympanometryTrace trace = ReadTympanometryTrace(data, startPosition, out readBytes);
                            if (trace != null)
                            {
                                startPosition += readBytes;
                                tymp.Traces.Add(trace);
                            }
                            else
                            {
                                err = ERROR_MSG.GENERIC_ERROR;
                                break;
                            }
                        }
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// A trace is its parameter block, a big-endian 16-bit point count and 6 bytes per point:
        /// pressure, admittance module and phase, each little-endian. traceDataLength returns the
        /// bytes consumed so the caller can step to the next trace; a revision 2 block of 29 bytes
        /// with 10 points consumes 29 + 2 + 60 = 91.
        /// </summary>
        private static TympanometryTrace ReadTympanometryTrace(byte[] traceData, Int32 startPosition, out Int32 traceDataLength)
        {
            TympanometryTrace trace;
            
            Int32 bytesRead = 0;
            TympanometryTraceParameters parameters = ReadTympanometryTraceParameters(traceData, startPosition, out bytesRead);
            if (parameters == null)
            {
                traceDataLength = 0;
                trace = null;
            }
            else
            {
                trace = new TympanometryTrace();
                trace.Parameters = parameters;
                startPosition += bytesRead;
                traceDataLength = bytesRead;

                Int32 numberOfPoints = (256 * traceData[startPosition] + traceData[startPosition + 1]);
                startPosition += 2;
                traceDataLength += 2;

                if (trace.Parameters.Revision == 1 || trace.Parameters.Revision == 2 || trace.Parameters.Revision == 3)
                {
                    //Read data points
                    for (int i = 0; i < (numberOfPoints * 6); i += 6)
                    {
                        TympanometryPoint point = new TympanometryPoint();
                        point.Pressure = BitConverter.ToInt16(traceData, startPosition);
                        point.AdmittanceModule = BitConverter.ToUInt16(traceData, startPosition + 2);
                        point.AdmittancePhase = BitConverter.ToInt16(traceData, startPosition + 4);
                        startPosition += 6;
                        traceDataLength += 6;
                        if (point != null)
                        {
                            trace.Points.Add(point);
                        }
                    }
                }
                else
                {
                    trace = null;
                }
            }

            return trace;

        }

        /// <summary>
        /// Dispatches on the low nibble of the first byte; unknown revisions return null with zero
        /// bytes read, and ReadTympanometryTrace passes that on as null.
        /// </summary>
        private static TympanometryTraceParameters ReadTympanometryTraceParameters(byte[] data, Int32 startPosition, out Int32 bytesRead)
        {
            TympanometryTraceParameters parameters;
            Int16 revision = (Int16)((Int16)data[0 + startPosition] & 0x0F);
            if (revision == 1)
            {
                Int32 bytesReadRev1;
                parameters = ReadTympanometryTraceParametersRev1(data, startPosition, out bytesReadRev1);
                bytesRead = bytesReadRev1;
            }
            else if (revision == 2)
            {
                Int32 bytesReadRev2;
                parameters = ReadTympanometryTraceParametersRev2(data, startPosition, out bytesReadRev2);
                bytesRead = bytesReadRev2;
            }
            else if(revision == 3)
            {
                Int32 bytesReadRev3;
                parameters = ReadTympanometryTraceParametersRev3(data, startPosition, out bytesReadRev3);
                bytesRead = bytesReadRev3;
            }
            else
            {
                m_log.Error("Received patient metadata with version higher than 0, could not decode it");
                parameters = null;
                bytesRead = 0;
            }

            if (parameters != null)
                parameters.Revision = revision;

            return parameters;
        }

        /// <summary>
        /// 27-byte block. The top three bits of byte 0 choose the probe frequency: 0 is 226, 1 is
        /// 678, 2 is 800 and 3 is 1000 Hz, and other values leave the default. Byte 1 holds
        /// gradient type, side, manual flag and index; byte 2 unit, compensation, display and sweep
        /// flags. Eleven little-endian 16-bit fields follow from byte 3, with TW at byte 25.
        /// </summary>
        private static TympanometryTraceParameters ReadTympanometryTraceParametersRev1(byte[] data, Int32 startPosition, out Int32 bytesRead)
        {
            TympanometryTraceParameters parameters = new TympanometryTraceParameters();
            // frequency
            Byte freqIndex = (Byte)((data[startPosition] >> 5) & 0x07);
            switch (freqIndex)
            {
                case 0:
                    parameters.ProbeFrequency = 226;
                    break;
                case 1:
                    parameters.ProbeFrequency = 678;
                    break;
                case 2:
                    parameters.ProbeFrequency = 800;
                    break;
                case 3:
                    parameters.ProbeFrequency = 1000;
                    break;
            }

            // Gradient fields are read only at 226 Hz; other frequencies get a gradient of
            // UInt16.MaxValue and keep the default gradient type.
            if (parameters.ProbeFrequency == 226)
            {
                parameters.GradientType = (TympanometryGradientType)(data[startPosition + 1] & 0x01);
            }

            parameters.Side = (SIDE)((data[startPosition + 1] >> 1) & 0x01);
            parameters.IsManual = ((data[startPosition + 1] >> 3) & 0x01) == 1;
            parameters.Index = (data[startPosition + 1] >> 4) & 0x03;
            // Revision 1 carries no admittance mode bits, so MODULE is assigned.
            parameters.AdmittanceMode = AdmittanceVisualizationMode.MODULE;
            parameters.AdmittanceUnitOfMeasurement = (AdmittanceUnitOfMeasurement)((data[startPosition + 2] >> 3) & 0x03);
            parameters.AdmittanceCompensatedValue = ((data[startPosition + 2] >> 5) & 0x01) == 1;
            parameters.DisplayData = ((data[startPosition + 2] >> 6) & 0x01) == 1;
            parameters.PressureSweepDirection = ((data[startPosition + 2] >> 7) & 0x01) == 1;
            parameters.PressureMinValue = BitConverter.ToInt16(data, startPosition + 3);
            parameters.PressureMaxValue = BitConverter.ToInt16(data, startPosition + 5);
            parameters.PressureRate = BitConverter.ToUInt16(data, startPosition + 7);
            parameters.PressureAutoRateMinValue = BitConverter.ToUInt16(data, startPosition + 9);
            parameters.PressureAutoRateMaxValue = BitConverter.ToUInt16(data, startPosition + 11);
            parameters.AdmittanceMinValue = BitConverter.ToInt16(data, startPosition + 13);
            parameters.AdmittanceMaxValue = BitConverter.ToInt16(data, startPosition + 15);
            parameters.PressurePeak = BitConverter.ToInt16(data, startPosition + 17);
            parameters.AdmittancePeak = BitConverter.ToUInt16(data, startPosition + 19);
            parameters.ECV = BitConverter.ToUInt16(data, startPosition + 21);
            if (parameters.ProbeFrequency == 226)
            {
                parameters.Gradient = BitConverter.ToUInt16(data, startPosition + 23);
            }
            else
            {
                parameters.Gradient = UInt16.MaxValue;
            }
            parameters.TW = BitConverter.ToUInt16(data, startPosition + 25);
            bytesRead = 27;

            return parameters;
        }

        /// <summary>
        /// 29 bytes: as revision 1, but with the admittance mode in bits 0-2 of byte 2, the
        /// gradient read at every frequency, and an ECV phase at byte 23 that moves the gradient to
        /// 25 and TW to 27.
        /// </summary>
        private static TympanometryTraceParameters ReadTympanometryTraceParametersRev2(byte[] data, Int32 startPosition, out Int32 bytesRead)
        {
            TympanometryTraceParameters parameters = new TympanometryTraceParameters();
            // frequency
            Byte freqIndex = (Byte)((data[startPosition] >> 5) & 0x07);
            switch (freqIndex)
            {
                case 0:
                    parameters.ProbeFrequency = 226;
                    break;
                case 1:
                    parameters.ProbeFrequency = 678;
                    break;
                case 2:
                    parameters.ProbeFrequency = 800;
                    break;
                case 3:
                    parameters.ProbeFrequency = 1000;
                    break;
            }
            parameters.GradientType = (TympanometryGradientType)(data[startPosition + 1] & 0x01);
            parameters.Side = (SIDE)((data[startPosition + 1] >> 1) & 0x01);
            parameters.IsManual = ((data[startPosition + 1] >> 3) & 0x01) == 1;
            parameters.Index = (data[startPosition + 1] >> 4) & 0x03;
            parameters.AdmittanceMode = (AdmittanceVisualizationMode)(data[startPosition + 2] & 0x07);
            parameters.AdmittanceUnitOfMeasurement = (AdmittanceUnitOfMeasurement)((data[startPosition + 2] >> 3) & 0x03);
            parameters.AdmittanceCompensatedValue = ((data[startPosition + 2] >> 5) & 0x01) == 1;
            parameters.DisplayData = ((data[startPosition + 2] >> 6) & 0x01) == 1;
            parameters.PressureSweepDirection = ((data[startPosition + 2] >> 7) & 0x01) == 1;
            parameters.PressureMinValue = BitConverter.ToInt16(data, startPosition + 3);
            parameters.PressureMaxValue = BitConverter.ToInt16(data, startPosition + 5);
            parameters.PressureRate = BitConverter.ToUInt16(data, startPosition + 7);
            parameters.PressureAutoRateMinValue = BitConverter.ToUInt16(data, startPosition + 9);
            parameters.PressureAutoRateMaxValue = BitConverter.ToUInt16(data, startPosition + 11);
            parameters.AdmittanceMinValue = BitConverter.ToInt16(data, startPosition + 13);
            parameters.AdmittanceMaxValue = BitConverter.ToInt16(data, startPosition + 15);
            parameters.PressurePeak = BitConverter.ToInt16(data, startPosition + 17);
            parameters.AdmittancePeak = BitConverter.ToUInt16(data, startPosition + 19);
            parameters.ECV = BitConverter.ToUInt16(data, startPosition + 21);
            parameters.ECVPhase = BitConverter.ToInt16(data, startPosition + 23);
            parameters.Gradient = BitConverter.ToUInt16(data, startPosition + 25);
            parameters.TW = BitConverter.ToUInt16(data, startPosition + 27);
            bytesRead = 29;

            return parameters;
        }

        /// <summary>
        /// 30 bytes: as revision 2 with an extra byte 2 of peak and ECV bound flags, which shifts
        /// every later field by one.
        /// </summary>
        private static TympanometryTraceParameters ReadTympanometryTraceParametersRev3(byte[] data, Int32 startPosition, out Int32 bytesRead)
        {
            TympanometryTraceParameters parameters = new TympanometryTraceParameters();
            // frequency
            Byte freqIndex = (Byte)((data[startPosition] >> 5) & 0x07);
            switch (freqIndex)
            {
                case 0:
                    parameters.ProbeFrequency = 226;
                    break;
                case 1:
                    parameters.ProbeFrequency = 678;
                    break;
                case 2:
                    parameters.ProbeFrequency = 800;
                    break;
                case 3:
                    parameters.ProbeFrequency = 1000;
                    break;
            }
            parameters.GradientType = (TympanometryGradientType)(data[startPosition + 1] & 0x01);
            parameters.Side = (SIDE)((data[startPosition + 1] >> 1) & 0x01);
            parameters.IsManual = ((data[startPosition + 1] >> 3) & 0x01) == 1;
            parameters.Index = (data[startPosition + 1] >> 4) & 0x03;
            parameters.PeakUnderMinBound = (data[startPosition + 2] & 0x01)==1;
            parameters.PeakOverMaxBound = ((data[startPosition + 2] >> 1) & 0x01) == 1;
            parameters.ECVUnderMinBound = ((data[startPosition + 2] >> 2) & 0x01) == 1;
            parameters.ECVOverMaxBound = ((data[startPosition + 2] >> 3) & 0x01) == 1;
            parameters.AdmittanceMode = (AdmittanceVisualizationMode)(data[startPosition + 3] & 0x07);
            parameters.AdmittanceUnitOfMeasurement = (AdmittanceUnitOfMeasurement)((data[startPosition + 3] >> 3) & 0x03);
            parameters.AdmittanceCompensatedValue = ((data[startPosition + 3] >> 5) & 0x01) == 1;
            parameters.DisplayData = ((data[startPosition + 3] >> 6) & 0x01) == 1;
            parameters.PressureSweepDirection = ((data[startPosition + 3] >> 7) & 0x01) == 1;
            parameters.PressureMinValue = BitConverter.ToInt16(data, startPosition + 4);
            parameters.PressureMaxValue = BitConverter.ToInt16(data, startPosition + 6);
            parameters.PressureRate = BitConverter.ToUInt16(data, startPosition + 8);
            parameters.PressureAutoRateMinValue = BitConverter.ToUInt16(data, startPosition + 10);
            parameters.PressureAutoRateMaxValue = BitConverter.ToUInt16(data, startPosition + 12);
            parameters.AdmittanceMinValue = BitConverter.ToInt16(data, startPosition + 14);
            parameters.AdmittanceMaxValue = BitConverter.ToInt16(data, startPosition + 16);
            parameters.PressurePeak = BitConverter.ToInt16(data, startPosition + 18);
            parameters.AdmittancePeak = BitConverter.ToUInt16(data, startPosition + 20);
            parameters.ECV = BitConverter.ToUInt16(data, startPosition + 22);
            parameters.ECVPhase = BitConverter.ToInt16(data, startPosition + 24);
            parameters.Gradient = BitConverter.ToUInt16(data, startPosition + 26);
            parameters.TW = BitConverter.ToUInt16(data, startPosition + 28);
            bytesRead = 30;

            return parameters;
        }

        /// <summary>
        /// Same header as GetTympanometryExam, but the trace count sits one byte later, at byte 9.
        /// Each trace's byte count is added before its result is checked.
        /// </summary>
        public ERROR_MSG GetReflexExam(Int32 patientId, Int32 examId, out ReflexExam reflex)
        {
            reflex = null;
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] param = new byte[3];
            var patientIdBytes = BitConverter.GetBytes(Convert.ToUInt16(patientId));
            param[0] = patientIdBytes[0];
            param[1] = patientIdBytes[1];
            param[2] = Convert.ToByte(examId);
            byte[] data;
            err = sendMessage((ushort)USBConst.USBCommands.USB_COM_IM1PDK_GET_REFLEXEXAM, param, out data);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (data != null)
                {
                    Int32 readBytes = 0;
                    int startPosition = 2;
                    reflex = new ReflexExam();
                    reflex.Revision = data[startPosition] & 0x0F;

                    if (reflex.Revision != 0)
                    {
                        m_log.Error("Received tympanometry exam with version higher than 0, could not decode it");
                        err = ERROR_MSG.GENERIC_ERROR;
                    }
                    else
                    {
                        DateTime examDateTime;
                        try
                        {
                            var day = data[startPosition + 1];
                            var month = data[startPosition + 2];
                            var year = data[startPosition + 3];
                            var hour = data[startPosition + 4];
                            var minute = data[startPosition + 5];
                            examDateTime = new DateTime(year + 2000, month, day, hour, minute, 0);
                        }
                        catch
                        {
                            examDateTime = DateTime.Now;
                        }

                        reflex.DateTime = examDateTime;

                        startPosition += 7;
                        Int32 numTraces = (256 * data[startPosition] + data[startPosition + 1]);
                        startPosition += 2;

                        for (int i = 0; i < numTraces; i++)
                        {
                            ReflexTrace trace = ReadReflexTrace(data, startPosition, out readBytes);
                            startPosition += readBytes;
                            if (trace != null)
                            {
                                reflex.Traces.Add(trace);
                            }
                            else
                            {
                                err = ERROR_MSG.GENERIC_ERROR;
                                break;
                            }
                        }
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// A 20-byte parameter block, a big-endian point count, then 4 bytes per point: admittance
        /// module and phase, little-endian. Unsupported parameter revisions are logged and return
        /// null with length 0. Revision 0 parameters decode but have no point layout here, so the
        /// trace is null while its length is still reported.
        /// </summary>
        private static ReflexTrace ReadReflexTrace(byte[] traceData, Int32 startPosition, out Int32 traceDataLength)
        {
            ReflexTrace trace = new ReflexTrace();
            Int32 length = 0;
            try
            {
                Int32 bytesRead;
                trace.Parameters = ReadReflexTraceParameters(traceData, startPosition, out bytesRead);
                startPosition += bytesRead;
                length += bytesRead;
            }
            catch (NotSupportedException ex)
            {
                m_log.Error("Could not decode trace parameters", ex);
                traceDataLength = 0;
                return null;
            }

            Int32 numberOfPoints = (256 * traceData[startPosition] + traceData[startPosition + 1]);
            startPosition += 2;
            length += 2;

            if (trace.Parameters.Revision == 1 || trace.Parameters.Revision==2)
            {
                //Read data points
                for (int i = 0; i < (numberOfPoints * 4); i += 4)
                {
                    ReflexPoint point = new ReflexPoint();
                    point.AdmittanceModule = BitConverter.ToUInt16(traceData, startPosition);
                    point.AdmittancePhase = BitConverter.ToInt16(traceData, startPosition + 2);
                    startPosition += 4;
                    length += 4;
                    if (point != null)
                    {
                        trace.Points.Add(point);
                    }
                }
            }
            else
            {
                trace = null;
            }

            traceDataLength = length;
            return trace;

        }

        /// <summary>
        /// Revisions 0 to 2 share one 20-byte layout; 3 and above throw NotSupportedException,
        /// which ReadReflexTrace catches.
        /// </summary>
        private static ReflexTraceParameters ReadReflexTraceParameters(byte[] data, Int32 startPosition, out Int32 bytesRead)
        {
            ReflexTraceParameters parameters;
            Int16 revision = (Int16)((Int16)data[0 + startPosition] & 0x0F);
            if (revision < 3)
            {
                Int32 bytesReadRev1;
                parameters = ReadReflexTraceParametersRev0(data, startPosition, out bytesReadRev1);
                bytesRead = bytesReadRev1;
            }
            else
            {
                throw new NotSupportedException(string.Format("Revision {0} is not supported", revision));
            }

            parameters.Revision = revision;

            return parameters;
        }

        /// <summary>
        /// Byte 1 packs side (bits 0-1), admittance mode (2-4), unit (5-6) and polarity (7). Byte
        /// 12 packs stimulus transducer and input. Byte 13 packs the stimulus frequency index,
        /// looked up in AudiologyConstants.FrequenciesStandard, with the mode, found and enable
        /// flags.
        /// </summary>
        private static ReflexTraceParameters ReadReflexTraceParametersRev0(byte[] data, Int32 startPosition, out Int32 bytesRead)
        {
            ReflexTraceParameters parameters = new ReflexTraceParameters();
            
            Byte freqIndex = (Byte)((data[startPosition] >> 5) & 0x07);
            switch (freqIndex)
            {
                case 0:
                    parameters.ProbeFrequency = 226;
                    break;
                case 1:
                    parameters.ProbeFrequency = 678;
                    break;
                case 2:
                    parameters.ProbeFrequency = 800;
                    break;
                case 3:
                    parameters.ProbeFrequency = 1000;
                    break;
            }

            parameters.Side = (SIDE)(data[startPosition + 1] & 0x03);
            parameters.AdmittanceMode = (AdmittanceVisualizationMode)((data[startPosition + 1] >> 2) & 0x07);
            parameters.AdmittanceUnitOfMeasurement = (AdmittanceUnitOfMeasurement)(data[startPosition + 1] >> 5 & 0x03);
            parameters.Polarity = (Int16)((data[startPosition + 1] >> 7) & 0x01);
            parameters.Threshold = Convert.ToUInt16(BitConverter.ToUInt16(data, startPosition + 2));
            parameters.TotalDuration = BitConverter.ToUInt16(data, startPosition + 4);
            parameters.StimulusDuration = BitConverter.ToUInt16(data, startPosition + 6);
            parameters.AdmittanceMinValue = BitConverter.ToInt16(data, startPosition + 8);
            parameters.AdmittanceMaxValue = BitConverter.ToInt16(data, startPosition + 10);
            parameters.StimulusTransducer = (TRANSDUCERS)(data[startPosition + 12] & 0x0F);
            parameters.StimulusInput = (INPUT)((data[startPosition + 12] >> 4) & 0x0F);
            parameters.StimulusFrequency = AudiologyConstants.FrequenciesStandard[data[startPosition + 13] & 0x0F];
            parameters.ExamMode = (ReflexMode)((data[startPosition + 13] >> 4) & 0x03);
            parameters.ReflexFound = ((data[startPosition + 13] >> 6) & 0x01)==1;
            parameters.Enable = ((data[startPosition + 13] >> 7) & 0x01) == 1;
            parameters.Index = (Int16)(data[startPosition + 14] & 0x0F);
            parameters.StimulusIntensity = data[startPosition + 15];
            parameters.PressureValue = BitConverter.ToInt16(data, startPosition + 16);
            parameters.SamplingStep = data[startPosition + 18];
            parameters.Delay = data[startPosition + 19];
            bytesRead = 20;

            return parameters;
        }

        /// <summary>
        /// The revision must be 0. The date fields start one byte later than in the tympanometry
        /// header, at byte 4, and the trace count is at byte 9.
        /// </summary>
        public ERROR_MSG GetPTAExam(Int32 patientId, Int32 examId, out PTAExam pta)
        {
            pta = null;
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] param = new byte[3];
            var patientIdBytes = BitConverter.GetBytes(Convert.ToUInt16(patientId));
            param[0] = patientIdBytes[0];
            param[1] = patientIdBytes[1];
            param[2] = Convert.ToByte(examId);
            byte[] data;
            err = sendMessage((ushort)USBConst.USBCommands.USB_COM_IM1PDK_GET_PTAEXAM, param, out data);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (data != null)
                {
                    Int32 readBytes = 0;
                    int startPosition = 2;
                    pta = new PTAExam();
                    pta.Revision = data[startPosition] & 0x0F;

                    if (pta.Revision != 0)
                    {
                        err = ERROR_MSG.GENERIC_ERROR;
                    }
                    else
                    { 
                    DateTime examDateTime;
                    try
                    {
                        var day = data[startPosition + 2];
                        var month = data[startPosition + 3];
                        var year = data[startPosition + 4];
                        var hour = data[startPosition + 5];
                        var minute = data[startPosition + 6];
                        examDateTime = new DateTime(year + 2000, month, day, hour, minute, 0);
                    }
                    catch
                    {
                        examDateTime = DateTime.Now;
                    }

                    pta.DateTime = examDateTime;

                    startPosition += 7;
                    Int32 numTraces = (256 * data[startPosition] + data[startPosition + 1]);
                    startPosition += 2;

                    for (int i = 0; i < numTraces; i++)
                    {
                        PTATrace trace = ReadPTATrace(data, startPosition, out readBytes);
                        startPosition += readBytes;
                        if (trace != null)
                        {
                            pta.Traces.Add(trace);
                        }
                        else
                        {
                            err = ERROR_MSG.GENERIC_ERROR;
                            break;
                        }
                    }
                }
            }
            }

            return err;
        }


        /// <summary>
        /// Only parameter revision 2: a 6-byte block, a big-endian slot count, then 3 bytes per
        /// slot. Slot n uses frequency FrequenciesStandard[n]; in its flag byte bit 0 marks a
        /// stored point, bit 1 masked and bit 2 no response. Empty slots still consume 3 bytes.
        /// Levels carry an offset of 30: stimulus byte 75 gives 45 and masking byte 0 gives -30.
        /// </summary>
        private static PTATrace ReadPTATrace(byte[] traceData, Int32 startPosition, out Int32 traceDataLength)
        {
            PTATrace trace = new PTATrace();
            Int32 length = 0;
            try
            {
                Int32 bytesRead;
                trace.Parameters = ReadPTATraceParameters(traceData, startPosition, out bytesRead);
                startPosition += bytesRead;
                length += bytesRead;
            }
            catch (NotSupportedException ex)
            {
                m_log.Error("Could not decode pta trace parameters", ex);
                traceDataLength = 0;
                return null;
            }

            Int32 numberOfPoints = (256 * traceData[startPosition] + traceData[startPosition + 1]);
            startPosition += 2;
            length += 2;

            if (trace.Parameters.Revision == 2)
            {
                //Read data points
                for (int i = 0; i < (numberOfPoints * 3); i += 3)
                {
                    if ((traceData[startPosition] & 0x01) == 1)
                    {
                        PTAPoint point = new PTAPoint();

                        point.NoResponse = (traceData[startPosition] & 0x04) == 4;
                        point.Masked = (traceData[startPosition] & 0x02) == 2;
                        point.MaskingDBLevel = (Int16)(traceData[startPosition + 2] - 30);
                        point.StimulusDBLevel = (Int16)(traceData[startPosition + 1] - 30);
                        point.StimulusFrequency = AudiologyConstants.FrequenciesStandard[(i/3)];

                        trace.Points.Add(point);
                    }

                    startPosition += 3;
                    length += 3;
                }
            }
            else
            {
                trace = null;
            }

            traceDataLength = length;
            return trace;

        }

        /// <summary>
        /// Only revision 2 is known; any other throws NotSupportedException for ReadPTATrace to
        /// catch.
        /// </summary>
        private static PTATraceParameters ReadPTATraceParameters(byte[] data, Int32 startPosition, out Int32 bytesRead)
        {
            PTATraceParameters parameters;
            Int16 revision = (Int16)((Int16)data[0 + startPosition] & 0x0F);
            if (revision == 2)
            {
                Int32 bytesReadRev2;
                parameters = ReadPTATraceParametersRev2(data, startPosition, out bytesReadRev2);
                bytesRead = bytesReadRev2;
            }
            else
            {
                throw new NotSupportedException(string.Format("Revision {0} is not supported", revision));
            }

            parameters.Revision = revision;

            return parameters;
        }


        /// <summary>
        /// Byte 1 holds the transducer in its low five bits, side in bits 5-6 and UCL in bit 7.
        /// Byte 4 packs the masking transducer and side the same way, and the low nibble of byte 5
        /// is the masking input.
        /// </summary>
        private static PTATraceParameters ReadPTATraceParametersRev2(byte[] data, Int32 startPosition, out Int32 bytesRead)
        {
            PTATraceParameters parameters = new PTATraceParameters();
            parameters.StimulusTransducer = (TRANSDUCERS)(data[startPosition + 1] & 0x1F);
            parameters.StimulusSide = (SIDE)((data[startPosition + 1] >> 5) & 0x03);
            parameters.IsUCL = ((data[startPosition + 1] >> 7) & 0x01) == 1;
            parameters.StimulusInput = (INPUT)(data[startPosition + 2] & 0x1F);
            parameters.StimulusPulsePeriod = data[startPosition + 3];
            parameters.MaskingTransducer = (TRANSDUCERS)(data[startPosition + 4] & 0x1F);
            parameters.MaskingSide = (SIDE)(data[startPosition + 4] >> 5 & 0x03);
            parameters.MaskingInput = (INPUT)(data[startPosition + 5] & 0x0F);
            bytesRead = 6;

            return parameters;
        }

        /// <summary>
        /// Flag byte: bit 0 control, bit 1 output, bits 6-7 compliance calibration, so compliance 2
        /// with both enabled gives 0x83. Byte 1 is the sample count.
        /// </summary>
        public ERROR_MSG IMP_SetProbeParameters(ProbeAveragingControlStatus status)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param = new byte[2];

            byte ctrl = (byte)(status.CtrllEnabled ? 0x01 : 0x00);
            byte basefreqout = (byte)(status.OutputEnabled ? 0x02 : 0x00);

            byte compcal = (byte)(((byte)status.ComplianceCalibration << 6) & 0xC0);

            param[0] = (byte)(ctrl | basefreqout | compcal);
            param[1] = status.NumberOfSamples;

            byte[] ignored;
            return sendMessage((ushort)USBConst.USBCommands.USB_COM_SETINOUTPARM, param, out ignored);
        }

        /// <summary>
        /// Same flag byte as IMP_SetProbeParameters, followed by the frequency in little-endian
        /// order whatever the host order: 226 goes out as E2 00.
        /// </summary>
        public ERROR_MSG IMP_InitProbe(ProbeControlStatus status)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param = new byte[3];

            byte ctrl = (byte)(status.CtrllEnabled ? 0x01 : 0x00);
            byte basefreqout = (byte)(status.OutputEnabled ? 0x02 : 0x00);

            byte compcal = (byte)(((byte)status.ComplianceCalibration << 6) & 0xC0);

            param[0] = (byte)(ctrl | basefreqout | compcal);
            byte[] freq = BitConverter.GetBytes(status.Frequency);
            if (BitConverter.IsLittleEndian)
            {
                param[1] = freq[0];
                param[2] = freq[1];
            }
            else
            {
                param[1] = freq[1];
                param[2] = freq[0];
            }

            byte[] ignored;

            return sendMessage((ushort)USBConst.USBCommands.USB_COM_INITINOUT, param, out ignored);
        }

        /// <summary>
        /// status is marshalled from byte 2 and stays default on failure.
        /// </summary>
        public ERROR_MSG IMP_GetProbeStatus(out ProbeStatus status)
        {
            status = new ProbeStatus();
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] data;
            ERROR_MSG err = sendMessage((ushort)USBConst.USBCommands.USB_COM_GETINOUTSTATUS, null, out data);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (data != null)
                {
                    status = (ProbeStatus)ByteArrayToStructure(data, 2, status);
                }
            }

            return err;
        }

        /// <summary>
        /// Needs at least 22 bytes; the 20 bytes after the header fill ten Int16 values in host
        /// byte order.
        /// </summary>
        public ERROR_MSG IMP_GetProbeStreamData(int index, out Int16[] sdata)
        {
            sdata = new Int16[10];
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] param = new byte[1];
            param[0] = (byte)index;
            byte[] data;

            err = sendMessage((ushort)USBConst.USBCommands.USB_COM_GETINOUTDATA, param, out data);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (data != null)
                {
                    if (data.Length < 22)
                        return ERROR_MSG.USB_COM_ERR_PCK_MISSED;
                    Buffer.BlockCopy(data, 2, sdata, 0, 20);
                }
            }

            return err;
        }

        /// <summary>
        /// Byte 2 of the reply; 0 on any failure.
        /// </summary>
        public ERROR_MSG IMP_InitPressure(ref byte status)
        {
            status = 0;
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] data;
            ERROR_MSG err = sendMessage((ushort)USBConst.USBCommands.USB_COM_INITPRESS, null, out data);

            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (data != null)
                {
                    status = data[2];
                }
            }

            return err;
        }

        /// <summary>
        /// Target and rate as little-endian 16-bit values, then the status byte; a target of -200
        /// goes out as 38 FF.
        /// </summary>
        public ERROR_MSG IMP_SetPumpParameters(byte pumpstatus, Int32 target, Int32 rate)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] param = new byte[5];

            param[0] = (byte)target;
            param[1] = (byte)(target >> 8);
            param[2] = (byte)rate;
            param[3] = (byte)(rate >> 8);
            param[4] = pumpstatus;
            byte[] ignored;

            return sendMessage((ushort)USBConst.USBCommands.USB_COM_SETPUMPPARM, param, out ignored);
        }

        /// <summary>
        /// One more byte follows the marshalled pump structure and is returned as pumpbits.
        /// </summary>
        public ERROR_MSG IMP_GetPumpParameters(ref PumpType pump, ref byte pumpbits)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] data;
            ERROR_MSG err = sendMessage((ushort)USBConst.USBCommands.USB_COM_GETPUMPPARM, null, out data);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (data != null)
                {
                    BoardPumpType pumpStruct = new BoardPumpType();
                    pumpStruct = (BoardPumpType)this.ByteArrayToStructure(data, 2, pumpStruct);
                    pump = new PumpType(pumpStruct);
                    pumpbits = (data[2 + Marshal.SizeOf(pumpStruct)]);
                }
            }

            return err;
        }

        public ERROR_MSG IMP_SetPumpCalib(byte param)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;
            byte[] par = new byte[1];
            par[0] = param;

            byte[] ret;
            return sendMessage((ushort)USBConst.USBCommands.USB_COM_SETPUMPCALIB, par, out ret);
        }

        public ERROR_MSG IMP_SetProbeLed(byte led, byte color, byte period)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] par = new byte[3];
            par[0] = led;
            par[1] = color;
            par[2] = period;

            byte[] ret;
            return sendMessage((ushort)USBConst.USBCommands.USB_COM_LEDPRBSET, par, out ret);
        }

        public ERROR_MSG IMP_GetProbeRevision(ref int revision)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] data;
            ERROR_MSG err = sendMessage((ushort)USBConst.USBCommands.USB_COM_GETPROBEREVISION, null, out data);

            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (data != null)
                {
                    revision = data[2];
                }
            }

            return err;
        }

        /// <summary>
        /// p1 as a little-endian 16-bit value, then the mode as one byte.
        /// </summary>
        public ERROR_MSG IMP_ActivateStimolus(System.Int32 modo, System.Int32 p1)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] par = new byte[3];

            par[0] = (byte)p1;
            par[1] = (byte)(p1 >> 8);
            par[2] = (byte)modo;

            byte[] ret;
            return sendMessage((ushort)USBConst.USBCommands.USB_COM_SETINOUTSTIMOLUS, par, out ret);
        }

        /// <summary>
        /// Byte 2 is the length and that many bytes follow from byte 3; param is null on failure.
        /// </summary>
        public ERROR_MSG IMP_GetParameter(int index, ref byte[] param)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] par = new byte[1];
            par[0] = (byte)index;

            byte[] ret;
            err = sendMessage((ushort)USBConst.USBCommands.USB_COM_GETPARAMETER, par, out ret);

            param = null;
            if (ret != null)
                if (err == ERROR_MSG.NO_ERRORS)
                {
                    param = new byte[(int)ret[2]];
                    Array.Copy(ret, 3, param, 0, param.Length);
                }

            return err;
        }

        /// <summary>
        /// The index byte precedes the raw parameter bytes.
        /// </summary>
        public ERROR_MSG IMP_SetParameter(int index, byte[] param)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] par = new byte[1 + param.Length];
            par[0] = (byte)index;

            Array.Copy(param, 0, par, 1, param.Length);

            byte[] ret;
            return sendMessage((ushort)USBConst.USBCommands.USB_COM_SETPARAMETER, par, out ret);
        }

        public ERROR_MSG IMP_StoreParameter(int index)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] par = new byte[1];
            par[0] = (byte)index;
            byte[] ret;
            return sendMessage((ushort)USBConst.USBCommands.USB_COM_STOREPARAMETER, par, out ret);
        }

        public ERROR_MSG IMP_RetrieveParameter(int index)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] par = new byte[1];
            par[0] = (byte)index;

            byte[] ret;
            return sendMessage((ushort)USBConst.USBCommands.USB_COM_RETRIEVEPARAMETER, par, out ret);
        }

        public ERROR_MSG IMP_DefaultParameter(int index)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] par = new byte[1];
            par[0] = (byte)index;

            byte[] ret;
            return sendMessage((ushort)USBConst.USBCommands.USB_COM_DEFAULTPARAMETER, par, out ret);
        }

        public ERROR_MSG IMP_ResetParameter(int index)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            byte[] par = new byte[1];
            par[0] = (byte)index;

            byte[] ret;
            return sendMessage((ushort)USBConst.USBCommands.USB_COM_RESETPARAMETER, par, out ret);
        }

        /// <summary>
        /// IPSI, CONTRA_TDH39 and CONTRA_INSERT map to ASCII S, C and D, and other transducers
        /// return COMMAND_NOT_VALID without sending. Eight little-endian 16-bit values follow from
        /// byte 2.
        /// </summary>
        public ERROR_MSG IMP_GetRetSPL(TRANSDUCERS transducer, out int[] retSPL)
        {
            retSPL = null;
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] param = new byte[1];

            switch (transducer)
            {
                case TRANSDUCERS.IPSI:
                    param[0] = (byte)'S';
                    break;
                case TRANSDUCERS.CONTRA_TDH39:
                    param[0] = (byte)'C';
                    break;
                case TRANSDUCERS.CONTRA_INSERT:
                    param[0] = (byte)'D';
                    break;
                default:
                    return ERROR_MSG.COMMAND_NOT_VALID;
            }

            byte[] ret;
            err = sendMessage((ushort)USBConst.USBCommands.USB_COM_IPSICONTRARETSPL, param, out ret);
            retSPL = new int[8];
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (ret != null)
                {
                    try
                    {
                        for (int i = 0; i < retSPL.Length; i++)
                            retSPL[i] = BitConverter.ToInt16(ret, 2 + (2 * i));
                    }
                    catch
                    {
                        return ERROR_MSG.GENERIC_ERROR;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Byte 0 selects get (0), set (1) or reset to default (2), and a set carries four 16-bit
        /// factors in host order. The reply's four values replace calibrationFactors, which must
        /// hold at least four entries when setting.
        /// </summary>
        public ERROR_MSG IMP_GetSetProbeToneCalibration(bool doSet, bool setToDefault, ref short[] calibrationFactors)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;

            ERROR_MSG err;
            byte[] param;
            if (!doSet)
                param = new byte[] { 0 };
            else
            {
                if (setToDefault)
                    param = new byte[] { 2 };
                else
                {
                    param = new byte[9];
                    param[0] = 1;
                    for (int i = 0; i < 4; i++)
                    {                       
                        byte[] calib = BitConverter.GetBytes(calibrationFactors[i]);
                        param[(2*i)+1] = calib[0];
                        param[(2*i)+2] = calib[1];
                    }
                }
            }

            byte[] ret;
            err = sendMessage((ushort)USBConst.USBCommands.USB_COM_IMP_PROBECALIBRATION, param, out ret);
            calibrationFactors = new short[4];
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (ret != null)
                {
                    try
                    {
                        for (int i = 0; i < calibrationFactors.Length; i++)
                            calibrationFactors[i] = BitConverter.ToInt16(ret, 2 + (2 * i));
                    }
                    catch
                    {
                        return ERROR_MSG.GENERIC_ERROR;
                    }
                }
            }

            return err;
        }

        public ERROR_MSG IMP_Set_Default_ComplianceCalibration()
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;
            byte[] ret;
            return sendMessage((ushort)USBConst.USBCommands.USB_COM_IMP_SET_DEFAULT_COMPLIANCECALIB, null, out ret);
        }

        /// <summary>
        /// Same get/set/default selector as the probe tone call, followed by the transducer letter.
        /// A set adds transducer, eight tones, BBN, LPN and HPN as 16-bit values in host order, 26
        /// bytes in all. calibration is replaced by a new object filled from the reply, and a short
        /// reply returns GENERIC_ERROR.
        /// </summary>
        public ERROR_MSG IMP_GetSetIpsiContraCalibration(bool doSet, bool setToDefault, TRANSDUCERS transducer, ref IpsiContraCalibration calibration)
        {
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;
            ERROR_MSG err;

            byte param2;
            switch(transducer)
            {
                case TRANSDUCERS.IPSI:
                    param2 = (byte)'S';
                    break;
                case TRANSDUCERS.CONTRA_TDH39:
                    param2 = (byte)'C';
                    break;
                case TRANSDUCERS.CONTRA_INSERT:
                    param2 = (byte)'D';
                    break;
                default:
                    return ERROR_MSG.COMMAND_NOT_VALID;
            }

            byte[] param;
            if (!doSet)
                param = new byte[] { 0, param2 };
            else
            {
                if (setToDefault)
                    param = new byte[] { 2, param2 };
                else
                {
                    param = new byte[26];
                    param[0] = 1;
                    param[1] = param2;
                    byte[] refCalib = BitConverter.GetBytes(calibration.Transducer);
                    param[2] = refCalib[0];
                    param[3] = refCalib[1];
                    for (int i = 0; i < 8; i++)
                    {
                        byte[] toneCalib = BitConverter.GetBytes(calibration.Tones[i]);
                        param[(2 * i) + 4] = toneCalib[0];
                        param[(2 * i) + 5] = toneCalib[1];
                    }
                    byte[] bbn = BitConverter.GetBytes(calibration.BBN);
                    param[20] = bbn[0];
                    param[21] = bbn[1];
                    byte[] lpn = BitConverter.GetBytes(calibration.LPN);
                    param[22] = lpn[0];
                    param[23] = lpn[1];
                    byte[] hpn = BitConverter.GetBytes(calibration.HPN);
                    param[24] = hpn[0];
                    param[25] = hpn[1];
                }
            }

            byte[] ret;            
            err = sendMessage((ushort)USBConst.USBCommands.USB_COM_IMP_IPSI_CONTRA_CALIBRATION, param, out ret);
            calibration = new IpsiContraCalibration();
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (ret != null)
                {
                    try
                    {
                        calibration.Transducer = BitConverter.ToInt16(ret, 3);
                        for (int i = 0; i < calibration.Tones.Length; i++)
                            calibration.Tones[i] = BitConverter.ToInt16(ret, 4 + (2 * i));
                        calibration.BBN = BitConverter.ToInt16(ret, 21);
                        calibration.LPN = BitConverter.ToInt16(ret, 23);
                        calibration.HPN = BitConverter.ToInt16(ret, 25);
                    }
                    catch
                    {
                        return ERROR_MSG.GENERIC_ERROR;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// The frequency is sent as two host-order bytes; conversionFactor is -1 unless a reply
        /// arrives.
        /// </summary>
        public ERROR_MSG GetAdmittanceConversionFactor(Int16 frequency, out Int16 conversionFactor)
        {
            conversionFactor = -1;
            if (!m_usb.DeviceConnected)
                return ERROR_MSG.DEVICE_NOT_CONNECTED;
                        
            ERROR_MSG err;
            var param = BitConverter.GetBytes(frequency);
            byte[] ret;
            err = sendMessage((ushort)USBConst.USBCommands.USB_COM_IM1PDK_GET_ADMITTANCECONVERSIONFACTOR, param, out ret);
            if (err == ERROR_MSG.NO_ERRORS)
            {
                if (ret != null)
                {
                    try
                    {
                        conversionFactor = BitConverter.ToInt16(ret, 2);
                    }
                    catch
                    {
                        return ERROR_MSG.GENERIC_ERROR;
                    }
                }
            }

            return err;
        }
    }
}
