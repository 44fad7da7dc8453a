/*
 * Extends the USB device base with three jobs. It decodes incoming messages into events that fire
 * only when a value changes. It wraps channel, gain, calibration and power commands. It runs a
 * polling timer. Setting Polling to true starts a System.Threading.Timer that calls TimerTask each
 * tick with the shared StateObjClass. Each tick reads the device status under the USB lock, can
 * compare it with the desired status, checks power every 2000 ms and fetches the board's last
 * error when needed. The state object carries the cancel flag, tick counter and latest BoardStatus
 * between callers and the timer thread. Plain data classes for docking, charger, buttons and
 * channel status follow.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using log4net;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.ComponentModel;

namespace WelvoVex
{
    /// <summary>
    /// Status machine that handle the connection and disconnection
    /// of the communication with the device
    /// </summary>
    public class DeviceManager : Device, AudManager.IDeviceManager
    {
        /// <summary>
        /// Tick period used when Polling is switched on; together with the tick counter it also
        /// sets the 2000 ms power-check schedule, which at 500 ms means every fourth tick.
        /// </summary>
        private const int POLLING_INTERVAL = 500; //500 ms
        /// <summary>
        /// Minimum gap between PropertyChanged notifications for each of Volt, Temperature and
        /// Current; values changing faster are stored but announced at most once per 10 s.
        /// </summary>
        private const int MAX_TRANSMISSION_TIMEOUT = 10000; //10 s

        private static readonly ILog m_log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// State shared between callers and the timer thread: cancel flag, tick counter, period,
        /// timer reference and the latest polled BoardStatus.
        /// </summary>
        private StateObjClass m_stateObj;

        private short[] m_Gains = new short[5];
        /// <summary>
        /// Knob values from before the last knob-status message, used so OnKnobStatusChanged fires
        /// only for the knob that moved.
        /// </summary>
        private int m_oldLeftKnobValue;
        private int m_oldRightKnobValue;
        /// <summary>
        /// Last supply reading as voltage/1000 with integer division, e.g. a raw 52000 becomes 52
        /// and 54999 becomes 54; compared against 55 and 42 in GetPowerState.
        /// </summary>
        private int m_lastVoltage;
        /// <summary>
        /// Power source recorded by the last GetPowerState call that did not warn;
        /// m_PowerTypeInitialized tells whether that value is valid yet, so the first reading after
        /// Polling starts only records a baseline.
        /// </summary>
        private bool m_LastIsPoweredOverUSB;
        private bool m_PowerTypeInitialized;
        private BoardStatus m_previousBoardStatus;

        private bool m_isUSBPowered;
        private double m_voltage;
        /// <summary>
        /// Time of the last Volt notification; RunTimer resets it to DateTime.MinValue so the next
        /// change is announced at once. The temperature and current timestamps work the same way.
        /// </summary>
        private DateTime m_lastVoltageTransmissionTime;
        private double m_temperature;
        private DateTime m_lastTemperatureTransmissionTime;
        private double m_current;
        private DateTime m_lastCurrentTransmissionTime;

        public DeviceManager()
            : base()
        {
            // Initialize must run before Polling, BoardStatus or Dispose are used, because all of
            // them dereference m_stateObj.
            this.Initialize();
        }

        /// <summary>
        /// Runs Dispose if the object was never disposed explicitly; Dispose calls
        /// GC.SuppressFinalize, so this does not run again after an explicit Dispose.
        /// </summary>
        ~DeviceManager()
        {
            this.Dispose();
        }

        /// <summary>
        /// Inizializza lo State Object in sostituzione del costruttore
        /// </summary>
        private void Initialize()
        {
            // Starts with TimerCanceled true so Polling reports false until RunTimer runs;
            // m_usb_lock is handed over so GetStatus reads the device under that same lock.
            this.m_stateObj = new StateObjClass(this, m_usb_lock)
            {
                TimerCanceled = true,
                IterationCounter = 0
            };
        }

        // Event on each transition of the TrianglePatientTrigger
        public event EventHandler<ErrorEventArgs> OnBoardError;
        /// <summary>
        /// OnInputsChanged carries index 0 for the first patient button and 1 for the second; it
        /// fires only when a bit differs from its cached value, so repeated identical input-state
        /// messages raise nothing.
        /// </summary>
        public event EventHandler<UsbPatientTriggerEventArgs> OnInputsChanged;
        public event EventHandler<PowerButtonEventArgs> OnPowerButtonChanged;
        public event EventHandler<ExtendedKeyboardKeyEventArgs> OnExtendedKeyboardKeyChanged;
        public event EventHandler<KnobEventArgs> OnKnobStatusChanged;
        public event EventHandler<LinearizationStatusEventArgs> OnLinearizationStatusUpdated;
        public event EventHandler<string> OnCurrentWordChanged;
        public event EventHandler OnConsistencyMismatch;
        public event EventHandler<PowerSupplyEventArgs> OnPowerSupplyError;
        public event EventHandler<PowerSupplyEventArgs> OnPowerTypeChanged;
        #region Virtual methods

        /// <summary>
        /// Decodes the message codes handled here into events and then passes the message to the
        /// base handler. The one exception is a timpani docking status that fails
        /// CheckCompatibility, which returns early without reaching the base.
        /// </summary>
        protected override void m_usb_OnNewMessageReceived(object sender, UsbMessageReceivedEventArgs e)
        {
            if (e.MessageCode == (ushort)USBConst.USBCommands.USB_COM_IMDP_GET_TIMPANIDOCKINGSTATUS)
            {
                if (!CheckCompatibility(e.MessageCode))
                {
                    m_log.Info(String.Format("Command {0} ignored because not compatible", e.MessageCode));
                    return;
                }
                this.ParseTimpaniDockingStatus(e.MessageData);                
            }
            else if (e.MessageCode == (ushort)USBConst.USBCommands.USB_CMD_INPUT_STATE)
            {
                // Button bits come from payload bytes 2 and 3; BitConverter uses host byte order,
                // so on a little-endian host byte 2 is the low byte holding the eight bits tested
                // below.
                ushort buttonStatus = BitConverter.ToUInt16(e.MessageData, 2);
                bool currentPowerKeyValue, currentT1KeyValue, currentT2KeyValue,
                    currentT3KeyValue, currentInterrupterKeyValue,
                    currentResetKeyValue;
                bool current_pat1_value, current_pat2_value;

                // 0x0001: Premuto tasto PATIENT 1 (1= premuto, 0= rilasciato)
                current_pat1_value = ((buttonStatus & 0x0001) != 0);

                // 0x0002: Premuto tasto PATIENT 2 (1= premuto, 0= rilasciato)
                current_pat2_value = ((buttonStatus & 0x0002) != 0);

                // 0x0004: Premuto tasto di accensione (1= premuto, 0= rilasciato)
                currentPowerKeyValue = ((buttonStatus & 0x0004) != 0);

                // 0x0008: Premuto tasto/footswitch T3 (1= premuto, 0= rilasciato)
                currentT3KeyValue = ((buttonStatus & 0x0008) != 0);

                // 0x0010: Premuto tasto/footswitch T2 (1= premuto, 0= rilasciato)
                currentT2KeyValue = ((buttonStatus & 0x0010) != 0);

                // 0x0020: Premuto tasto/footswitch T1 (1= premuto, 0= rilasciato)
                currentT1KeyValue = ((buttonStatus & 0x0020) != 0);

                // 0x0040: Premuto interruttore (1= premuto, 0= rilasciato)
                currentInterrupterKeyValue = ((buttonStatus & 0x0040) != 0);

                // 0x0080: Premuto reset (1= premuto, 0= rilasciato)
                currentResetKeyValue = ((buttonStatus & 0x0080) != 0);

                // Each input raises an event only on an edge, and the cached field is updated
                // before the event fires, so a handler that reads it sees the new state.
                if (m_oldPat1 != current_pat1_value)
                {
                    m_oldPat1 = current_pat1_value;
                    OnInputsChanged?.Invoke(sender,
                        new UsbPatientTriggerEventArgs(0, current_pat1_value));
                }

                if (m_oldPat2 != current_pat2_value)
                {
                    m_oldPat2 = current_pat2_value;
                    OnInputsChanged?.Invoke(sender,
                        new UsbPatientTriggerEventArgs(1, current_pat2_value));
                }

                if (m_oldPower != currentPowerKeyValue)
                {
                    m_oldPower = currentPowerKeyValue;
                    OnPowerButtonChanged?.Invoke(sender,
                        new PowerButtonEventArgs(currentPowerKeyValue));
                }

                // 0x0008: Premuto tasto/footswitch T3 (1= premuto, 0= rilasciato)
                if (m_oldT3Key != currentT3KeyValue)
                {
                    m_oldT3Key = currentT3KeyValue;
                    OnExtendedKeyboardKeyChanged?.Invoke(sender,
                        new ExtendedKeyboardKeyEventArgs(EXTENDED_KEYBOARD_KEY.T3, currentT3KeyValue));
                }


                // 0x0010: Premuto tasto/footswitch T2 (1= premuto, 0= rilasciato)
                if (m_oldT2Key != currentT2KeyValue)
                {
                    m_oldT2Key = currentT2KeyValue;
                    OnExtendedKeyboardKeyChanged?.Invoke(sender,
                        new ExtendedKeyboardKeyEventArgs(EXTENDED_KEYBOARD_KEY.T2, currentT2KeyValue));
                }

                // 0x0020: Premuto tasto/footswitch T1 (1= premuto, 0= rilasciato)
                if (m_oldT1Key != currentT1KeyValue)
                {
                    m_oldT1Key = currentT1KeyValue;
                    OnExtendedKeyboardKeyChanged?.Invoke(sender,
                        new ExtendedKeyboardKeyEventArgs(EXTENDED_KEYBOARD_KEY.T1, currentT1KeyValue));
                }

                // Interrupter and reset go through OnExtendedKeyboardKeyChanged like T1 to T3,
                // while the power key has its own OnPowerButtonChanged event.
                if (m_oldInterrupter != currentInterrupterKeyValue)
                {
                    m_oldInterrupter = currentInterrupterKeyValue;
                    OnExtendedKeyboardKeyChanged?.Invoke(sender,
                        new ExtendedKeyboardKeyEventArgs(EXTENDED_KEYBOARD_KEY.INTERRUPTER, currentInterrupterKeyValue));
                }

                if (m_oldReset != currentResetKeyValue)
                {
                    m_oldReset = currentResetKeyValue;
                    OnExtendedKeyboardKeyChanged?.Invoke(sender,
                        new ExtendedKeyboardKeyEventArgs(EXTENDED_KEYBOARD_KEY.RESET, currentResetKeyValue));
                }
            }
            else if (e.MessageCode == (ushort)USBConst.USBCommands.USB_CMD_WORD)
            {
                string word = String.Empty;
                GetUSBString(e.MessageData, 0, ref word);
                // Line feeds are trimmed before carriage returns, so "WORD\r\n" comes out as
                // "WORD", while a word ending in "\n\r" keeps its "\n".
                word = word.Trim('\n');
                word = word.Trim('\r');

                OnCurrentWordChanged?.Invoke(sender, word);
            }
            else if(e.MessageCode == (ushort)USBConst.USBCommands.USB_COM_GET_KNOBSTATUS)
            {
                // Old values are taken from TriangleStatus before ParseKnobStatus overwrites it,
                // so the comparisons after parsing detect which knob moved; index 0 is the left
                // knob, 1 the right.
                m_oldLeftKnobValue = this.TriangleStatus.LeftKnobValue;
                m_oldRightKnobValue = this.TriangleStatus.RightKnobValue;
                this.ParseKnobStatus(e.MessageData);
                if (m_oldLeftKnobValue != this.TriangleStatus.LeftKnobValue)
                {
                    m_oldLeftKnobValue = this.TriangleStatus.LeftKnobValue;
                    OnKnobStatusChanged?.Invoke(sender, new KnobEventArgs(0, this.TriangleStatus.LeftKnobValue));
                }
                if (m_oldRightKnobValue != this.TriangleStatus.RightKnobValue)
                {
                    m_oldRightKnobValue = this.TriangleStatus.RightKnobValue;
                    OnKnobStatusChanged?.Invoke(sender, new KnobEventArgs(1, this.TriangleStatus.RightKnobValue));
                }
            }
            else if (e.MessageCode == (ushort)USBConst.USBCommands.USB_CMD_LINEARIZATION_STATUS)
            {
                bool errorStatus;
                LINE line;
                // Either byte 2 or byte 3 equal to 0xFF marks an error report; line becomes
                // NOT_DEFINED, but percentage is still read from byte 3, so it arrives as 255 when
                // that byte holds the marker.
                if (e.MessageData[2] == 0xFF || e.MessageData[3] == 0xFF)
                {
                    errorStatus = true;                
                    line = LINE.NOT_DEFINED;
                }
                else
                {
                    errorStatus = false;
                    line = (LINE)e.MessageData[2];
                }
                byte percentage = e.MessageData[3];
                // The array puts byte 5 first, so on a little-endian host bytes 4 and 5 are read
                // big-endian: byte 4 = 0x01 and byte 5 = 0x02 give 0x0102, which is 258.
                short code = BitConverter.ToInt16(new byte[]{ e.MessageData[5], e.MessageData[4] }, 0);
                OnLinearizationStatusUpdated?.Invoke(sender, new LinearizationStatusEventArgs(line, percentage, code, errorStatus));
            }

            // Every code, including those decoded above, also reaches the base handler.
            base.m_usb_OnNewMessageReceived(sender, e);
        }
        #endregion

        #region IDeviceManager implementation

        /// <summary>
        /// Call it when you close the USB communication
        /// </summary>
        public override void Dispose()
        {
            // The timer is stopped first so no further ticks are queued while the base is being
            // disposed.
            this.StopTimer();
            base.Dispose();

            GC.SuppressFinalize(this);
        }

        public string GetErrorCodeDescription(uint errorCode)
        {
            return USBConst.GetErrorMessaggeFromCode(errorCode);
        }

        #region Status methods

        /// <summary>
        /// Maps the transducer to its output class; several transducers share one output, and the
        /// transducer itself is passed along with the output. Transducers not listed are sent with
        /// OUTPUT.NOT_DEFINED.
        /// </summary>
        public ERROR_MSG SetTransducerSide(byte channel, TRANSDUCERS transducer, SIDE side)
        {
            OUTPUT output = OUTPUT.NOT_DEFINED;

            switch (transducer)
            {
                case TRANSDUCERS.TDH39:
                    output = OUTPUT.AC;
                    break;
                case TRANSDUCERS.BONE_BC71:
                    output = OUTPUT.BC;
                    break;
                case TRANSDUCERS.FREE_FIELD:
                    output = OUTPUT.FF;
                    break;
                case TRANSDUCERS.EARTONE_EAR3:
                    output = OUTPUT.INS;
                    break;
                case TRANSDUCERS.EARTONE_EAR5:
                    output = OUTPUT.INS;
                    break;
                case TRANSDUCERS.SENNHEISER_HDA300:
                    output = OUTPUT.HF;
                    break;
                case TRANSDUCERS.SENNHEISER_HDA200:
                    output = OUTPUT.HF;
                    break;
                case TRANSDUCERS.SENNHEISER_HDA280:
                    output = OUTPUT.AC;
                    break;
                case TRANSDUCERS.INSERT_MASK:
                    output = OUTPUT.INSMASK;
                    break;
                case TRANSDUCERS.DD45:
                    output = OUTPUT.AC;
                    break;
                case TRANSDUCERS.DD65:
                    output = OUTPUT.AC;
                    break;
                case TRANSDUCERS.IPSI:
                    output = OUTPUT.IPSI;
                    break;
            }
            return USB_SetOutput(channel, output, side, transducer);
        }

        public ERROR_MSG SetSignal(byte channel, bool on)
        {
            // Turning the signal off blocks the caller so the tone can decay before the next
            // command; when switching off, the code of the status read is returned only if
            // USB_SetSignal succeeded.
            ERROR_MSG e = USB_SetSignal(channel, on);
            
            // EN ISO 8253-1:2010 - 5.7 Stimuli-start transients
            // The stimulus-setting specifications are with respect to the steady-state part of the stimulus signal,
            // after the transient has decayed.
            if (!on)
            {
                //5.2.4.2 tone attenuation-decay time
                BoardStatus bs = new BoardStatus();
                // The status read supplies the level that sets the wait below; its error is
                // returned only when switching the signal off succeeded, so the first failure is
                // the one reported.
                ERROR_MSG statusError = USB_GetDeviceStatus(ref bs);
                if (e == ERROR_MSG.NO_ERRORS)
                    e = statusError;
                // The wait in milliseconds is the channel's DB value clamped: 0 or below waits 30,
                // above 130 waits 130, and values from 1 to 130 are kept. For example 70 waits 70
                // ms and 200 waits 130 ms. Channel 0 reads DB_ch1 and every other channel DB_ch2.
                // The wait happens even if the status read failed.
                int decayTime = 0;
                if (channel == 0)
                {
                    decayTime = (int)bs.DB_ch1;
                }
                else
                {
                    decayTime = (int)bs.DB_ch2;
                }
                if (decayTime <= 0) // 0dBHL
                {
                    decayTime = 30;
                }
                else if (decayTime > 130) // 130dBHL
                    decayTime = 130;

                // Blocks the calling thread for the whole wait, so a caller on a UI thread stalls
                // for up to 130 ms.
                Thread.Sleep(decayTime);

            }
            return e;
        }

        /// <summary>
        /// Changes only the frequency; the level sent is the one currently in CurrentDesiredStatus
        /// for that channel, where 0 selects ch1 and any other value ch2.
        /// </summary>
        public ERROR_MSG SetFrequency(byte channel, int frequency, bool hfmode)
        {
            if (channel == 0)
                return USB_SetDbFrequency(channel, CurrentDesiredStatus.DBHL_ch1, frequency, hfmode);
            else
                return USB_SetDbFrequency(channel, CurrentDesiredStatus.DBHL_ch2, frequency, hfmode);
        }

        /// <summary>
        /// Changes only the level; the channel's desired frequency and HF flag are sent again
        /// unchanged, with channel 0 meaning ch1 and any other value ch2.
        /// </summary>
        public ERROR_MSG SetDB(byte channel, int dbx10)
        {
            if (channel == 0)
                return USB_SetDbFrequency(channel, dbx10, CurrentDesiredStatus.Freq_ch1, CurrentDesiredStatus.HF_ch1);
            else
                return USB_SetDbFrequency(channel, dbx10, CurrentDesiredStatus.Freq_ch2, CurrentDesiredStatus.HF_ch2);
        }

        /// <summary>
        /// On boards other than TRIANGLE, choosing a line input mutes the microphone gain, and
        /// choosing microphone or talk-forward mutes both line gains. These follow-ups run only
        /// after USB_SetInput succeeds and stop at the first failure. Other inputs change no gains.
        /// </summary>
        public ERROR_MSG SetInput(byte channel, INPUT input)
        {
            ERROR_MSG e = USB_SetInput(channel, input);
            if (BoardModel != BOARDMODEL.TRIANGLE)
            {
                if ((e == ERROR_MSG.NO_ERRORS) && ((input == INPUT.LINE1) || (input == INPUT.LINE2)))
                {
                    e = SetGain(INPUT.MIC, USBConst.GAIN_OFF);
                }
                else if ((e == ERROR_MSG.NO_ERRORS) && ((input == INPUT.TALKFORWARD) || (input == INPUT.MIC)))
                {
                    e = SetGain(INPUT.LINE1, USBConst.GAIN_OFF);
                    if (e == ERROR_MSG.NO_ERRORS)
                        e = SetGain(INPUT.LINE2, USBConst.GAIN_OFF);
                }
            }
            return e;
        }

        /// <summary>
        /// Maps the input to gain port 1 to 5; any other input is rejected with
        /// USB_COM_BAD_PARAMETERS before the device is contacted.
        /// </summary>
        public ERROR_MSG SetGain(INPUT input, int gainx10)
        {
            byte typePort = 0;
            switch (input)
            {
                case INPUT.LINE1:
                    typePort = 1;
                    break;
                case INPUT.LINE2:
                    typePort = 2;
                    break;
                case INPUT.MIC:
                case INPUT.TALKFORWARD:
                    typePort = 3;
                    break;
                case INPUT.USB1:
                case INPUT.DIGITALLEFT:
                case INPUT.USB_TALKFORWARD:
                case INPUT.MIC_USB:
                    typePort = 4;
                    break;
                case INPUT.USB2:
                case INPUT.DIGITALRIGHT:
                    typePort = 5;
                    break;
                default:
                    return ERROR_MSG.USB_COM_BAD_PARAMETERS;
            }

            // GAIN_OFF is sent unchanged. Other gains get EXT_GAIN_OFFSET on line ports 1 and 2,
            // INT_GAIN_OFFSET on ports 4 and 5, and no offset on microphone port 3. The short cast
            // wraps sums outside the Int16 range.
            if (gainx10 !=  USBConst.GAIN_OFF)
            {
                if ((typePort == 1) || (typePort == 2))
                    gainx10 = (short)(gainx10 + USBConst.EXT_GAIN_OFFSET);
                else if ((typePort == 4) | (typePort == 5))
                    gainx10 = (short)(gainx10 + USBConst.INT_GAIN_OFFSET);
            }

            m_log.Debug("SetGain: TYPE = " + typePort.ToString() + ", GAIN = " + gainx10.ToString());
            return USB_SetInputGain(typePort, (short)gainx10);
        }

        /// <summary>
        /// Queries the device on every read instead of using the polled status; any read error
        /// yields false.
        /// </summary>
        public bool IsSDPresent
        {
            get
            {
                BoardStatus stat = new BoardStatus();
                if (USB_GetDeviceStatus(ref stat) == ERROR_MSG.NO_ERRORS)
                    return stat.IsSDPresent;
                else
                    return false;

            }
        }

        public ERROR_MSG GetCalibrationPassword(out string calibrationPwd)
        {
            calibrationPwd = string.Empty;
            return USB_GetCalibPwd(ref calibrationPwd);
        }
        
        public ERROR_MSG SetCalibrationPassword(string calibrationPwd)
        {
            return USB_SetCalibPwd(calibrationPwd);
        }

        /// <summary>
        /// calibration stays null unless the read succeeds, so callers must check the returned code
        /// before using it; the HF variant below follows the same rule.
        /// </summary>
        public ERROR_MSG ReadCalibration(ROUTING_STANDARD routing, out CalibrationTable calibration)
        {
            calibration = null;
            Calibration_Typedef calibDev;
            ERROR_MSG e = USB_ReadCalibration(routing, out calibDev);
            if (e == ERROR_MSG.NO_ERRORS)
                calibration = new CalibrationTable(calibDev);
            return e;
        }

        public ERROR_MSG ReadCalibrationHF(ROUTING_HF routing, out CalibrationTableHF calibration)
        {
            calibration = null;
            CalibrationHF_Typedef calibDev;
            ERROR_MSG e = USB_ReadCalibrationHF(routing, out calibDev);
            if (e == ERROR_MSG.NO_ERRORS)
                calibration = new CalibrationTableHF(calibDev);
            return e;
        }

        /// <summary>
        /// calibration must not be null, since ToDeviceFormat is called on it before anything is
        /// sent.
        /// </summary>
        public ERROR_MSG WriteCalibration(ROUTING_STANDARD routing, CalibrationTable calibration)
        {
            Calibration_Typedef calibDev = calibration.ToDeviceFormat();
            return USB_WriteCalibration(routing, calibDev);
        }

        public ERROR_MSG WriteCalibrationHF(ROUTING_HF routing, CalibrationTableHF calibration)
        {
            CalibrationHF_Typedef calibDev = calibration.ToDeviceFormat();
            return USB_WriteCalibrationHF(routing, calibDev);
        }

        /// <summary>
        /// Splits a routing into output and side; left and right variants differ only in side. BC,
        /// INSMSK and HFL get Left, and unlisted routings leave both values NOT_DEFINED.
        /// </summary>
        private void FromRoutingToOutput(ROUTING_STANDARD route, out OUTPUT o, out SIDE s) 
        {           
            o = OUTPUT.NOT_DEFINED;
            s = SIDE.NOT_DEFINED;

            switch (route)
            {
                case ROUTING_STANDARD.ACL:
                    o = OUTPUT.AC;
                    s = SIDE.Left;
                    break;
                case ROUTING_STANDARD.ACR:
                    o = OUTPUT.AC;
                    s = SIDE.Right;
                    break;
                case ROUTING_STANDARD.INSL:
                    o = OUTPUT.INS;
                    s = SIDE.Left;
                    break;
                case ROUTING_STANDARD.INSR:
                    o = OUTPUT.INS;
                    s = SIDE.Right;
                    break;
                case ROUTING_STANDARD.FFL:
                    o = OUTPUT.FF;
                    s = SIDE.Left;
                    break;
                case ROUTING_STANDARD.FFR:
                    o = OUTPUT.FF;
                    s = SIDE.Right;
                    break;
                case ROUTING_STANDARD.BC:
                    o = OUTPUT.BC;
                    s = SIDE.Left;
                    break;
                case ROUTING_STANDARD.INSMSK:
                    o = OUTPUT.INSMASK;
                    s = SIDE.Left;
                    break;
                case ROUTING_STANDARD.HFL:
                    o = OUTPUT.HF;
                    s = SIDE.Left;
                    break;
                case ROUTING_STANDARD.HFR:
                    o = OUTPUT.HF;
                    s = SIDE.Right;
                    break;
            }
        }
        #endregion

        #region Public Properties
        
        /// <summary>
        /// Raw readings are scaled into the properties as voltage/10000 volts, temperature/10 and
        /// current/10000, so a raw voltage of 52000 sets Volt to 5.2; the out parameters keep the
        /// raw values.
        /// </summary>
        public ERROR_MSG GetPowerState(out int voltage, out int temperature, out int current, out bool warning)
        {
            voltage = 0;
            temperature = 0;
            current = 0;
            warning = false;

            ERROR_MSG e = USB_GetADCT(ref voltage, ref temperature, ref current);

            if (e == ERROR_MSG.NO_ERRORS)
            {
                Volt = voltage / 10000.0;
                Temperature = temperature / 10.0;
                Current = current / 10000.0;

                if (m_lastVoltage != voltage / 1000)
                {
                    m_lastVoltage = voltage / 1000;
                }

                // For audiometer names that pass this Contains check, a reading below 55 counts as
                // USB power and below 42 sets warning. So 41000 is USB-powered with a warning,
                // 50000 is USB-powered without one, and 60000 is not USB-powered. A warning skips
                // the power-type check on that call.
                if (CurrentAudiometerName.Contains("PICCOLO"))
                {
                    if (m_lastVoltage < 55)
                        IsPoweredOverUSB = true;
                    else
                        IsPoweredOverUSB = false;

                    if (m_lastVoltage < 42)
                    {
                        warning = true; // Error: Voltage < 4.2 V
                    }
                    else if ((!this.m_PowerTypeInitialized) || (m_LastIsPoweredOverUSB != this.IsPoweredOverUSB))
                    {
                        // The first reading after Polling starts only records the source; later
                        // calls raise OnPowerTypeChanged when it differs from the recorded one.
                        m_LastIsPoweredOverUSB = IsPoweredOverUSB;
                        if (this.m_PowerTypeInitialized)
                            OnPowerTypeChanged?.Invoke(this, new PowerSupplyEventArgs(Volt, Temperature, Current));
                        this.m_PowerTypeInitialized = true;
                    }
                }
                else
                {
                    // Names that fail the check never update IsPoweredOverUSB and only warn below
                    // 55, e.g. a raw 54000.
                    if (m_lastVoltage < 55)
                        warning = true; // Error: Voltage < 5.5 V
                }
            }
            return e;
        }

        /// <summary>
        /// Same as GetPowerState with its outputs discarded; its effect is refreshing the power
        /// properties and the power-type tracking.
        /// </summary>
        public ERROR_MSG UpdatePowerState()
        {
            int voltage, temperature, current;
            bool warning;
            return GetPowerState(out voltage, out temperature, out current, out warning);
        }

        /// <summary>
        /// Read by the state object before each consistency check; a mismatch sets it back to
        /// false, so checking stops until a caller turns it on again.
        /// </summary>
        public bool EnableConsistencyCheck { get; set; }

        /// <summary>
        /// Returns the status object held by the state object, as last read by polling, not a copy.
        /// </summary>
        public BoardStatus BoardStatus
        {
            get
            {
                return this.m_stateObj.CurrentBoardStatus;
            }
        }
        #endregion

        #region Polling
        /// <summary>
        /// This method start the timer
        /// </summary>
        private void RunTimer(int period)
        {
            // A running timer is stopped first so two timers never tick on the same state object.
            if (!this.m_stateObj.TimerCanceled)
                this.StopTimer();

            // Resetting the transmission times lets the first changes of Volt, Temperature and
            // Current after a restart be announced at once.
            this.m_lastVoltageTransmissionTime = DateTime.MinValue;
            this.m_lastTemperatureTransmissionTime = DateTime.MinValue;
            this.m_lastCurrentTransmissionTime = DateTime.MinValue;

            // With the counter back at zero and the default period, the first power check falls on
            // the fourth tick.
            this.m_stateObj.IterationCounter = 0;
            this.m_stateObj.Period = period;
            this.m_stateObj.TimerCanceled = false;

            // A due time of 0 runs the first tick right away on a thread-pool thread, then every
            // period milliseconds.
            System.Threading.Timer stateTimer = new System.Threading.Timer(
                this.TimerTask, this.m_stateObj, 0, period);

            this.m_stateObj.TimerReference = stateTimer;
        }

        /// <summary>
        /// Stop the timer
        /// </summary>
        private void StopTimer()
        {
            // The flag is set before disposal, so a tick already queued sees it and returns. The
            // reference is kept, and calling Dispose again on the same Timer, as TimerTask does,
            // is allowed.
            this.m_stateObj.TimerCanceled = true;
            this.m_stateObj.IterationCounter = 0;
            if (this.m_stateObj.TimerReference != null)
            {
                this.m_stateObj.TimerReference.Dispose();
            }
        }
        public double Volt
        {
            get { return m_voltage; }
            private set
            {
                // Every new value is stored, but PropertyChanged is raised only if more than
                // MAX_TRANSMISSION_TIMEOUT has passed since the last one. Changes at 0 s, 4 s and
                // 11 s after RunTimer notify at 0 s and 11 s, and the 4 s value is only stored.
                // Temperature and Current follow the same rule with their own timestamps.
                if (m_voltage != value)
                {
                    this.m_voltage = value;
                    if (DateTime.Now - this.m_lastVoltageTransmissionTime > TimeSpan.FromMilliseconds(MAX_TRANSMISSION_TIMEOUT))
                    {
                        this.m_lastVoltageTransmissionTime = DateTime.Now;
                        RaisePropertyChanged("Volt", this.m_voltage);
                    }
                }
            }
        }

        public double Temperature
        {
            get { return m_temperature; }
            private set
            {
                if (m_temperature != value)
                {
                    this.m_temperature = value;
                    if (DateTime.Now - this.m_lastTemperatureTransmissionTime > TimeSpan.FromMilliseconds(MAX_TRANSMISSION_TIMEOUT))
                    {
                        this.m_lastTemperatureTransmissionTime = DateTime.Now;
                        RaisePropertyChanged("Temperature", this.m_temperature);
                    }
                }
            }
        }

        public double Current
        {
            get { return m_current; }
            private set
            {
                if (m_current != value)
                {
                    this.m_current = value;
                    if (DateTime.Now - this.m_lastCurrentTransmissionTime > TimeSpan.FromMilliseconds(MAX_TRANSMISSION_TIMEOUT))
                    {
                        m_lastCurrentTransmissionTime = DateTime.Now;
                        RaisePropertyChanged("Current", this.m_current);
                    }
                }
            }
        }
        public bool IsPoweredOverUSB
        {
            get { return m_isUSBPowered; }
            set
            {
                // Unlike Volt, this raises PropertyChanged on every change, without throttling.
                if (m_isUSBPowered != value)
                {
                    m_isUSBPowered = value;
                    RaisePropertyChanged("IsPoweredOverUSB", m_isUSBPowered);
                }
            }
        }
        /// <summary>
        /// Get Low level status of the board
        /// </summary>
        public bool Polling
        {
            get { return !this.m_stateObj.TimerCanceled; }
            // Setting true restarts the timer even if it is already running. It then clears the
            // power-type flag and reads power once, so that reading becomes the baseline without
            // raising OnPowerTypeChanged.
            set
            {
                if (value)
                {
                    this.RunTimer(POLLING_INTERVAL);
                    this.m_PowerTypeInitialized = false;
                    this.UpdatePowerState();
                }
                else
                {
                    this.StopTimer();
                }
            }
        }

        /// <summary>
        /// Serialises TimerTask calls, so a tick that outlasts the period holds up the next one
        /// instead of overlapping it; it is created on the first tick.
        /// </summary>
        internal object m_timerlock;

        /// <summary>
        /// Timer callback run on a thread-pool thread with the shared StateObjClass. It counts the
        /// tick and exits if polling was cancelled. Otherwise it checks power on the 2000 ms
        /// schedule, reads the status and stops polling on disconnection, then reports the board's
        /// last error when needed.
        /// </summary>
        internal void TimerTask(Object StateObj)
        {
            if (this.m_timerlock == null)
            {
                this.m_timerlock = new object();
            }
            lock (this.m_timerlock)
            {
                StateObjClass state = (StateObjClass)StateObj;

                //per default viene eseguito ogni POLLING_INTERVAL (500) ms
                Interlocked.Increment(ref state.IterationCounter);
                // A tick queued before StopTimer still arrives; it disposes the timer and returns
                // without reading the device.
                if (state.TimerCanceled)
                {
                    //Stop the timer
                    state.TimerReference.Dispose();
                    return;
                }

                int voltage, temperature, current;
                bool warning;
                
                // Power is read only when IterationCounter times Period is a multiple of 2000 ms:
                // at ticks 4, 8, 12 for 500 ms, or every 20th tick for a 300 ms period. Because &&
                // short-circuits, GetPowerState is not called on other ticks, and the event fires
                // only when the read succeeded and warned.
                if (((state.IterationCounter * state.Period) % 2000 == 0) &&
                    (state.m_deviceManager.GetPowerState(out voltage, out temperature, out current, out warning) ==
                     ERROR_MSG.NO_ERRORS) && warning)
                {
                    // The event values use the same scaling as Volt, Temperature and Current.
                    OnPowerSupplyError?.Invoke(this, new PowerSupplyEventArgs(voltage / 10000.0, temperature / 10.0, current / 10000.0));
                }

                // Disconnection ends polling from inside the tick: StopTimer disposes the timer
                // this callback runs on, and the error check below is skipped.
                if (state.GetStatus() == ERROR_MSG.DEVICE_NOT_CONNECTED)
                {
                    m_log.Debug("TimerTask: ERROR DEVICE DISCONNECTED: STOP POLLING");
                    StopTimer();
                    // Board disconnection has already been handled in USB_GetDeviceStatus subroutine
                    return;
                }

                // The last error is fetched only when docking is active or the polled status
                // reports errors; a failed read or a zero code raises nothing.
                if (this.IsTimpaniDockingOrEasyTympDocking || state.CurrentBoardStatus.HasErrors)
                {
                    uint lastError = 0;
                    ERROR_TYPE type = ERROR_TYPE.WARNING;
                    if ((state.GetLastError(ref lastError, ref type) == ERROR_MSG.NO_ERRORS) &&
                        (OnBoardError != null) && (lastError != 0))
                    {
                        OnBoardError?.Invoke(this, new ErrorEventArgs(lastError, type));                        
                    }
                }
            }
        }
        #endregion

        #region PrivateMethods
        /// <summary>
        /// Verify the enviroment status
        /// </summary>
        private bool VerifyStatus(BoardStatus board, BoardStatus desiredStatus)
        {
            // Compares each group of fields and clears ret on any difference without stopping
            // early; the result is true only if every compared field matches.
            bool ret = true;
            if (desiredStatus.PCMode != board.PCMode)
            {
                ret = false;
            }

            if (desiredStatus.ExamMode != board.ExamMode)
            {
                ret = false;
            }

            // Only the low byte of the desired input is compared, so bits above it in the desired
            // value never cause a mismatch, while the board value is compared whole.
            if ((desiredStatus.Input_ch1 & (INPUT)0xFF) != board.Input_ch1)
            {
                ret = false;
            }

            if ((desiredStatus.Input_ch2 & (INPUT)0xFF) != board.Input_ch2)
            {
                ret = false;
            }

            if (desiredStatus.Output_ch1 != board.Output_ch1 ||
                desiredStatus.Side_ch1 != board.Side_ch1 ||
                desiredStatus.Transducer_ch1 != board.Transducer_ch1)
            {
                ret = false;
            }

            if (desiredStatus.Output_ch2 != board.Output_ch2 ||
                desiredStatus.Side_ch2 != board.Side_ch2 ||
                desiredStatus.Transducer_ch2 != board.Transducer_ch2)
            {
                ret = false;
            }

            if (desiredStatus.Freq_ch1 != board.Freq_ch1 ||
                desiredStatus.DBHL_ch1 != board.DBHL_ch1 ||
                desiredStatus.HF_ch1 != board.HF_ch1)
            {
                ret = false;
            }

            if (desiredStatus.Freq_ch2 != board.Freq_ch2 ||
                desiredStatus.DBHL_ch2 != board.DBHL_ch2 ||
                desiredStatus.HF_ch2 != board.HF_ch2)
            {
                ret = false;
            }

            if (desiredStatus.MHA_ch1 != board.MHA_ch1)
            {
                ret = false;
            }

            if (desiredStatus.MHA_ch2 != board.MHA_ch2)
            {
                ret = false;
            }

            if (desiredStatus.Signal_ch1 != board.Signal_ch1)
            {
                ret = false;
            }

            if (desiredStatus.Signal_ch2 != board.Signal_ch2)
            {
                ret = false;
            }

            if (desiredStatus.Eq_ch1 != board.Eq_ch1)
            {
                ret = false;
            }

            if (desiredStatus.Eq_ch2 != board.Eq_ch2)
            {
                ret = false;
            }

            return ret;
        }

        public bool IsRemote
        {
            get
            {
                return false;
            }
        }

        public void StartCommandBuffering()
        {
        }

        public void ProcessCommandBuffer()
        {
        }
        #endregion

        #region StateObjClass
        /// <summary>
        /// Used to pass state information between the Timer and the enviroment
        /// </summary>
        internal class StateObjClass
        {
            /// <summary>
            /// Tick period in milliseconds, set by RunTimer and used in the power-check schedule.
            /// </summary>
            public int Period;
            /// <summary>
            /// Ticks since RunTimer or StopTimer last reset it; it is a field so
            /// Interlocked.Increment can take it by ref.
            /// </summary>
            public int IterationCounter;
            /// <summary>
            /// Reference to the timer, used to dispose it
            /// </summary>
            public System.Threading.Timer TimerReference;
            /// <summary>
            /// Read by TimerTask on every tick and by Polling; true from construction until
            /// RunTimer runs.
            /// </summary>
            public bool TimerCanceled;
            /// <summary>
            /// Filled by USB_GetDeviceStatus on each tick and returned by
            /// DeviceManager.BoardStatus.
            /// </summary>
            public BoardStatus CurrentBoardStatus;
            public DeviceManager m_deviceManager;
            /// <summary>
            /// The DeviceManager's m_usb_lock, held while the device status is read and both
            /// snapshots are taken.
            /// </summary>
            private object m_usbLock;

            private static readonly ILog m_log =
                LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);        

            internal StateObjClass(DeviceManager deviceManager, object usbLock)
            {
                this.m_usbLock = usbLock;
                this.m_deviceManager = deviceManager;
                // Starts with an empty BoardStatus, so BoardStatus has an object to return before
                // the first tick.
                this.CurrentBoardStatus = new BoardStatus();
                this.TimerReference = null;
            }

            internal ERROR_MSG GetStatus()
            {
                m_log.Debug("TimerTask running");

                BoardStatus board = null;
                BoardStatus desired = null;

                ERROR_MSG e = ERROR_MSG.GENERIC_ERROR;

                // The device read and both clones happen under one lock, so the snapshots compared
                // below cannot be changed by other threads while the check runs.
                lock (this.m_usbLock)
                {
                    e = m_deviceManager.USB_GetDeviceStatus(ref CurrentBoardStatus);
                    board = BoardStatus.DeepClone(this.CurrentBoardStatus);
                    desired = BoardStatus.DeepClone(this.m_deviceManager.CurrentDesiredStatus);
                }

                // Runs only when CheckConsistency and EnableConsistencyCheck are both true.
                if (this.m_deviceManager.CheckConsistency && m_deviceManager.EnableConsistencyCheck)
                {
                    // When the desired status is not in PC mode, the mismatch event is raised
                    // without comparing and EnableConsistencyCheck stays true, so it repeats on
                    // every tick while this holds.
                    if (!desired.PCMode)
                    {
                        // Handlers run on a thread-pool task with this state object as sender and
                        // null arguments, so the tick does not wait for them.
                        Task.Factory.StartNew(() => { m_deviceManager.OnConsistencyMismatch?.Invoke(this, null); });
                    }
                    else
                    {
                        if (!m_deviceManager.VerifyStatus(board, desired))
                        {
                            m_log.Error("Status consistency mismatch");
                            // Checking is switched off after a real mismatch, so one mismatch
                            // raises one event until EnableConsistencyCheck is set again.
                            this.m_deviceManager.EnableConsistencyCheck = false;
                            
                            // Logs every public property whose ToString text differs between the
                            // two snapshots.
                            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(board);

                            foreach(PropertyDescriptor pds in properties)
                            {
                                var propName = pds.Name;
                                var boardPropVal = pds.GetValue(board);
                                var desirePropVal = pds.GetValue(desired);
                                if(boardPropVal.ToString() != desirePropVal.ToString())
                                {
                                    m_log.Debug(propName + " Board(" + boardPropVal + ") Desired(" + desirePropVal + ")");
                                }
                            }

                            Task.Factory.StartNew(() => { m_deviceManager.OnConsistencyMismatch?.Invoke(this, null); });
                        }
                    }
                }
                // The status read's code is returned whatever the consistency outcome.
                return e;
            }

            internal ERROR_MSG GetLastError(ref uint lastError, ref ERROR_TYPE type)
            {
                uint code = 0;
                ERROR_MSG e;
                // Active docking selects the docking error query instead of the board's own.
                if (m_deviceManager.IsTimpaniDockingOrEasyTympDocking)
                {
                    e = m_deviceManager.USB_GetTimpaniDockingLastError(ref code);
                }
                else
                {
                    e = m_deviceManager.USB_GetLastError(ref code);
                }
                // The low 16 bits are the error code and the high 16 bits the type, so 0x00020005
                // gives lastError 5 and type (ERROR_TYPE)2. Both outputs are written even when the
                // read fails.
                lastError = code & 0xFFFF;
                type = (ERROR_TYPE)(code >> 16);
                return e;
            }
        }
        #endregion
        #endregion
    }

    public class TimpaniDockingInfo
    {
        /// <summary>
        /// Starts with TimpaniPresent true and a new Charger, so Charger is not null before being
        /// filled; the internal setters mean only this assembly fills it.
        /// </summary>
        public TimpaniDockingInfo()
        {
            this.TimpaniPresent = true;                        
            this.Charger = new Charger();
        }
        public String TimpaniSerialNumber { get; internal set; }
        public String TimpaniFirmwareRevision { get; internal set; }
        public int TimpaniHardwareRevision { get; internal set; }
        public bool TimpaniPresent { get; internal set; }
        public bool TimpaniCompatibilityError { get; internal set; }
        public String TimpaniProtocolRevision { get; internal set; }
        public TimpaniDockingPort DockingChargingPort { get; internal set; }
        public TimpaniDockingPort DockingCommunicationPort { get; internal set; }
        public bool DockingError { get; internal set; }
        public Charger Charger { get; internal set; }
    }

    public class Charger
    {
        public int MaxCurrent { get; internal set; }
        public ChargerType Type { get; internal set; }
    }


    public class TriangleInfo
    {
        /// <summary>
        /// Creates the button and both channel objects up front, so none of them is null on a new
        /// instance.
        /// </summary>
        public TriangleInfo()
        {
            this.ButtonsInfo = new ButtonsStatus();
            this.Channel1Status = new ChannelStatus();
            this.Channel2Status = new ChannelStatus();
        }
        public bool HasErrors { get; internal set; }
        public bool PCModeEnabled { get; internal set; }
        public bool TransferModeEnabled { get; internal set; }
        public bool USBCommunicationActive { get; internal set; }
        public LOCK_STATE DataProtectionStatus { get; internal set; }
        public ButtonsStatus ButtonsInfo { get; internal set; }
        public bool USBPowered { get; internal set; }
        public int LeftKnobValue { get; internal set; }
        public int RightKnobValue { get; internal set; }
        public ChannelStatus Channel1Status { get; internal set; }
        public ChannelStatus Channel2Status { get; internal set; }       
    }

    public class ButtonsStatus
    {
        public bool PowerButtonPressed { get; internal set; }
        public bool T1KeyPressed { get; internal set; }
        public bool T2KeyPressed { get; internal set; }
        public bool T3KeyPressed { get; internal set; }
        public bool InterrupterPressed { get; internal set; }
        public bool PatientResponseButtonPressed { get; internal set; }
        public bool ResetButtonPressed { get; internal set; }
    }

    public class ChannelStatus
    {
        public Int16 DB { get; internal set; }
        public Int16 Frequency { get; internal set; }
        public Int16 DBHL { get; internal set; }
        public INPUT Input { get; internal set; }
        public TRANSDUCERS Transducer { get; internal set; }
        public OUTPUT Output { get; internal set; }
        public byte VuMeter { get; internal set; }
        public bool SignalOn { get; internal set; }
        public PULSED_MODE PulseMode { get; internal set; }
        public bool SignalOnDuringPulseMode { get; internal set; }

    }
}
