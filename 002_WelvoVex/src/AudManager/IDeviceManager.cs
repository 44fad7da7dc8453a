using System;
using System.Collections.Generic;

namespace WelvoVex.AudManager
{
    /// <summary>
    /// This is the Device Manager interface. 
    /// This interface implements the interface with the Audiometer and it should be used from any applications.
    /// Using the Device Manager Interface, you could get Device Events: device added, removed, inserted, disconnected, errors.
    /// From the Device Manager you can get all the Device Manager Information, like Voltage and Temperature, 
    /// Errors, Firmware Revision, Serial Number, Boot Loader Revision
    /// </summary>
    public interface IDeviceManager
    {
        #region Public Interface Properties

        /// <summary>
        /// Gets a value indicating whether the device is remote
        /// </summary>
        bool IsRemote { get; }

        /// <summary>
        /// Gets a value indicating whether the SD is present
        /// </summary>
        bool IsSDPresent { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the Consistency Check mechanism is enabled
        /// </summary>
        bool EnableConsistencyCheck { get; set; }

        /// <summary>
        /// Gets the current voltage of the device
        /// </summary>
        double Volt { get; }

        /// <summary>
        /// Gets the current temperature of the device
        /// </summary>
        double Temperature { get; }

        /// <summary>
        /// Gets the current consumed from the device
        /// </summary>
        double Current { get; }

        /// <summary>
        /// Gets a value indicating whether the device is powered over USB
        /// </summary>
        bool IsPoweredOverUSB { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the poling of the device is enabled
        /// </summary>
        bool Polling { get; set; }

        /// <summary>
        /// Gets the USB protocol revision
        /// </summary>
        int ProtocolRevision { get; }

        /// <summary>
        /// Gets the DFU firmware revision
        /// </summary>
        int FirmwareAU1Revision { get; }

        /// <summary>
        /// Gets the DFU firmware sub revision
        /// </summary>
        int FirmwareAU1SubRevision { get; }

        /// <summary>
        /// Gets the DFU firmware beta version
        /// </summary>
        int FirmwareAU1BetaVersion { get; }

        /// <summary>
        /// Gets the EL002 firmware revision
        /// </summary>
        int FirmwareAU1EL002Revision { get; }

        /// <summary>
        /// Gets the EL002 firmware sub revision
        /// </summary>
        int FirmwareAU1EL002SubRevision { get; }

        /// <summary>
        /// Gets the EL002 firmware beta version
        /// </summary>
        int FirmwareAU1EL002BetaVersion { get; }

        /// <summary>
        /// Gets the DFU firmware version 
        /// </summary>
        string FirmwareAU1Version { get; }

        /// <summary>
        /// Gets the EL002 firmware version 
        /// </summary>
        string FirmwareAU1EL002Version { get; }

        /// <summary>
        /// Gets the EL002 board revision
        /// </summary>
        int EL002BoardRevision { get; }

        /// <summary>
        /// Gets the BLE firmware revision
        /// </summary>
        int BLEFirmwareRevision { get; }

        /// <summary>
        /// Gets the BLE firmware sub revision
        /// </summary>
        int BLEFirmwareSubRevision { get; }

        /// <summary>
        /// Gets the BLE board revision
        /// </summary>
        byte BLEBoardRevision { get; }

        /// <summary>
        /// Gets a value indicating whether the device is TypeAE
        /// </summary>
        bool TypeAE { get; }

        /// <summary>
        /// Gets the device debug information
        /// </summary>
        string DeviceDebugInfo { get; }

        /// <summary>
        /// Gets the device serial number
        /// </summary>
        string SerialNumber { get; }

        /// <summary>
        /// Gets the device licensing serial number
        /// </summary>
        string LicensingSerialNumber { get; }

        /// <summary>
        /// Gets the Boot Loader revision
        /// </summary>
        string BootLoaderRevision { get; }

        /// <summary>
        /// Gets the board model
        /// </summary>
        BOARDMODEL BoardModel { get; }

        /// <summary>
        /// Gets the board model name
        /// </summary>
        string BoardModelName { get; }

        /// <summary>
        /// Gets the board revision
        /// </summary>
        byte BoardRevision { get; }

        /// <summary>
        /// Gets the BOM revision
        /// </summary>
        char BomRevision { get; }

        /// <summary>
        /// Gets a value indicating whether the device is connected
        /// </summary>
        bool DeviceConnected { get; }

        /// <summary>
        /// Gets a value indicating whether EL002 is present
        /// </summary>
        bool EL002Present { get; }

        /// <summary>
        /// Gets the current status of the microphone talkover
        /// </summary>
        MICSTATUS MicTalkOver { get; }

        /// <summary>
        /// Gets the board's current and desired status
        /// </summary>
        BoardStatus CurrentDesiredStatus { get; }

        /// <summary>
        /// Gets the Timpani Docking status, if AU1 implements the Timpani Docking feature
        /// </summary>
        TimpaniDockingInfo TimpaniDockingStatus { get; }

        /// <summary>
        /// Gets the Triangle status, if AU1 implements the Triangle feature
        /// </summary>
        TriangleInfo TriangleStatus { get; }

        /// <summary>
        /// Gets a wrapper of all error codes returned by the device
        /// </summary>
        List<uint> ErrorList { get; }

        /// <summary>
        /// Gets a value indicating whether the VRAToys are available
        /// </summary>
        bool IsVRAToysControlAvailable { get; }

        /// <summary>
        /// Gets a value indicating whether the Assistant Monitor is available
        /// </summary>
        bool IsAssistantMonitorAvailable { get; }

        #endregion

        #region Public Interface Events

        /// <summary>
        /// Fired when device has errors
        /// </summary>
        event EventHandler<ErrorEventArgs> OnBoardError;

        /// <summary>
        /// Fired when the Patient Response Button is pressed
        /// </summary>
        event EventHandler<UsbPatientTriggerEventArgs> OnInputsChanged;

        /// <summary>
        /// Fired when an Audiometer's push button is pressed
        /// </summary>
        event EventHandler<PowerButtonEventArgs> OnPowerButtonChanged;

        /// <summary>
        /// Fired when an Extended Keyboard's key is pressed (USB: EL002 / BLE: MAL014)
        /// </summary>
        event EventHandler<ExtendedKeyboardKeyEventArgs> OnExtendedKeyboardKeyChanged;

        /// <summary>
        /// Fired when Knob Status changes
        /// </summary>
        event EventHandler<KnobEventArgs> OnKnobStatusChanged;

        /// <summary>
        /// Fired when Current Word changes
        /// </summary>
        event EventHandler<string> OnCurrentWordChanged;

        /// <summary>
        /// Fired when there's a mismatch between "current" and "desired" status of the device for a certain amount of time
        /// </summary>
        event EventHandler OnConsistencyMismatch;

        /// <summary>
        /// Fired when an error in the power supply occurs
        /// </summary>
        event EventHandler<PowerSupplyEventArgs> OnPowerSupplyError;

        /// <summary>
        /// Fired when the power type changes (i.e. from NiMh to Adaptor)
        /// </summary>
        event EventHandler<PowerSupplyEventArgs> OnPowerTypeChanged;

        /// <summary>
        /// Fired when the current device has been removed
        /// </summary>
        event EventHandler<DeviceRemovalEventArgs> OnCurrentDeviceRemoved;

        /// <summary>
        /// Fired when the device list is updated
        /// </summary>
        event EventHandler OnDeviceListUpdated;

        /// <summary>
        /// Fired when an error occurs while parsing a message
        /// </summary>
        event EventHandler<string> OnMessageParseError;

        /// <summary>
        /// Fired when an async command is processed
        /// </summary>
        event EventHandler<UsbMessageReceivedEventArgs> OnAsyncCommandProcessed;

        /// <summary>
        /// Fired upon every USB message reception
        /// </summary>
        event EventHandler<UsbMessageReceivedEventArgs> OnNewMessageReceived;

        /// <summary>
        /// Fired when starting the reception of an Extended Message (the Extended Message length has been received)
        /// </summary>
        event EventHandler<UsbMessageReceivedEventArgs> OnStartingExtendedMsgReceiving;

        /// <summary>
        /// Fired when the Timpani is docked
        /// </summary>
        event EventHandler TimpaniDocked;

        /// <summary>
        /// Fired when the Timpani is undocked
        /// </summary>
        event EventHandler TimpaniUndocked;

        /// <summary>
        /// Fired when a device property has changed
        /// </summary>
        event EventHandler<DevicePropertyChangedEventArgs> DevicePropertyChanged;

        /// <summary>
        /// Fired when a board status property has changed
        /// </summary>
        event EventHandler<DevicePropertyChangedEventArgs> BoardStatusPropertyChanged;

        #endregion

        #region Public Interface Methods

        /// <summary>
        /// Starts buffering commands. Commands are sent in batches.
        /// </summary>
        void StartCommandBuffering();

        /// <summary>
        /// Processes command buffer.
        /// </summary>
        void ProcessCommandBuffer();

        /// <summary>
        /// Every object inherited by this interface should implement this method
        /// </summary>
        void Dispose();

        /// <summary>
        /// Sets transducer side
        /// </summary>
        ERROR_MSG SetTransducerSide(byte channel, TRANSDUCERS transducer, SIDE side);

        /// <summary>
        /// Gets the Error Code Description
        /// </summary>
        string GetErrorCodeDescription(uint errorCode);

        /// <summary>
        /// Sets signal
        /// </summary>
        ERROR_MSG SetSignal(byte channel, bool on);

        /// <summary>
        /// Sets frequency
        /// </summary>
        ERROR_MSG SetFrequency(byte channel, int frequency, bool hfmode);

        /// <summary>
        /// Sets dB
        /// </summary>
        ERROR_MSG SetDB(byte channel, int dbx10);

        /// <summary>
        /// Sets input
        /// </summary>
        ERROR_MSG SetInput(byte channel, INPUT input);

        /// <summary>
        /// Sets gain
        /// </summary>
        ERROR_MSG SetGain(INPUT input, int gainx10);

        /// <summary>
        /// Reads Calibration
        /// </summary>
        ERROR_MSG ReadCalibration(ROUTING_STANDARD routing, out CalibrationTable calibration);

        /// <summary>
        /// Reads Calibration High Freq
        /// </summary>
        ERROR_MSG ReadCalibrationHF(ROUTING_HF routing, out CalibrationTableHF calibration);

        /// <summary>
        /// Writes Calibration
        /// </summary>
        ERROR_MSG WriteCalibration(ROUTING_STANDARD routing, CalibrationTable calibration);

        /// <summary>
        /// Writes Calibration High Freq
        /// </summary>
        ERROR_MSG WriteCalibrationHF(ROUTING_HF routing, CalibrationTableHF calibration);

        /// <summary>
        /// Connects the specified Audiometer
        /// </summary>
        ERROR_MSG ConnectTo(string sn);

        /// <summary>
        /// Gets the USB device list
        /// </summary>
        ERROR_MSG GetUSBDeviceList(ref List<USBDevice> lstUSBDevices);

        /// <summary>
        /// Disconnects the current device
        /// </summary>
        ERROR_MSG DisconnectCurrent();

        /// <summary>
        /// Sends a command to the audiometer passing a byte array of arguments 
        /// </summary>
        ERROR_MSG sendMessage(ushort code, byte[] message, out byte[] response, int milliseconds = 0);

        /// <summary>
        /// Sends a command to the audiometer passing a byte array of arguments 
        /// </summary>
        ERROR_MSG sendMessageAsync(ushort code, byte[] message);

        /// <summary>
        /// Gets the default AC Transducer
        /// </summary>
        ERROR_MSG USB_GetDefaultACTransducer(ref AC_TRANSDUCER_KIND kind, ref TRANSDUCERS transducer);

        /// <summary>
        /// Sets the default AC Transducer
        /// </summary>
        ERROR_MSG USB_SetDefaultACTransducer(AC_TRANSDUCER_KIND kind, out TRANSDUCERS transducer);

        /// <summary>
        /// Gets the input gain
        /// </summary>
        ERROR_MSG USB_GetInputGain(ref short gainEXT2, ref short gainEXT1, ref short gainMIC, ref short gainINT2, ref short gainINT1);

        /// <summary>
        /// Sets pulsed mode
        /// </summary>
        ERROR_MSG USB_SetPulsedMode(byte channel, PULSED_MODE pulse);

        /// <summary>
        /// Sets exam mode
        /// </summary>
        ERROR_MSG USB_SetExamMode(EXAM_KIND exam);

        /// <summary>
        /// Gets the calibration expiry date
        /// </summary>
        ERROR_MSG USB_CalibrationExpiryDate(bool mode, ref byte months);

        /// <summary>
        /// Sets EQ filter
        /// </summary>
        ERROR_MSG USB_SetEQFilter(byte channel, bool enabled);

        /// <summary>
        /// Sets pulse, on and off time in ms
        /// </summary>
        ERROR_MSG USB_SetPulseCustom(byte channel, ref int ontime, ref int offtime);

        /// <summary>
        /// Gets the description of the SD device list
        /// </summary>
        ERROR_MSG USB_GetSDListDescription(int index, ref string info);

        /// <summary>
        /// Gets the SD device info (name, size, free space, label, version, manufacturer)
        /// </summary>
        ERROR_MSG USB_GetSDInfo(out string info);

        /// <summary>
        /// Gets the SD disk notification status (it exploits the DiskIOctl driver call)
        /// </summary>
        ERROR_MSG USB_GetSDDiskIOctl(out string info);

        /// <summary>
        /// Gets the count of the items in the directory tree structure
        /// </summary>
        ERROR_MSG USB_GetSDDirectoryNumber(ref int number);

        /// <summary>
        /// Sets the SD play mode (play current directory, etc) and range
        /// </summary>
        ERROR_MSG USB_SetSDPlayMode(SD_MODE mode, byte pauseloop, ref byte[] infos);

        /// <summary>
        /// Gets the SD directory name
        /// </summary>
        ERROR_MSG USB_GetSDDirectoryName(byte idx, ref string name);

        /// <summary>
        /// Gets the words
        /// </summary>
        ERROR_MSG USB_GetWords(ref List<string> lst);

        /// <summary>
        /// Gets the number of lists
        /// </summary>
        ERROR_MSG USB_GetListsNumber(ref int number);

        /// <summary>
        /// Goes to word index
        /// </summary>
        ERROR_MSG USB_GoToWordIndex(int index);

        /// <summary>
        /// Skips position in milliseconds
        /// </summary>
        ERROR_MSG USB_SkipPosition(short milliseconds);

        /// <summary>
        /// Goes to the specified material list
        /// </summary>
        ERROR_MSG USB_GoToMaterialList(int material, int list);

        /// <summary>
        /// Sets the MHA filter
        /// </summary>
        ERROR_MSG USB_SetMHAFilter(byte ch, byte filter);

        /// <summary>
        /// Gets the transducer from output (the channel)
        /// </summary>
        ERROR_MSG USB_GetTransducerFromOutput(OUTPUT output, ref TRANSDUCERS transducer);

        /// <summary>
        /// Starts SISI
        /// </summary>
        ERROR_MSG StartSISI(byte increment, byte pulseRate);

        /// <summary>
        /// Stops SISI
        /// </summary>
        ERROR_MSG StopSISI();

        /// <summary>
        /// Gets the DFU revision
        /// </summary>
        ERROR_MSG USB_GetDfuRevision(out string bootrev);

        /// <summary>
        /// Stores calibration value in the clipboard memory tied to the device
        /// </summary>
        ERROR_MSG USB_StoreCalibration(string calibrationDate, byte mode = (byte)'T');

        /// <summary>
        /// Sets PC Mode On/Off
        /// </summary>
        ERROR_MSG USB_SetPCMode(bool mode);

        /// <summary>
        /// Gets the calibration password
        /// </summary>
        ERROR_MSG USB_GetCalibPwd(ref string pwd);

        /// <summary>
        /// Sets the calibration password
        /// </summary>
        ERROR_MSG USB_SetCalibPwd(string pwd);

        /// <summary>
        /// Gets Return SPL HF
        /// </summary>
        ERROR_MSG USB_GetRetSPLHF(TRANSDUCERS t, ref CalibrationValues values);

        /// <summary>
        /// Gets Return SPL
        /// </summary>
        ERROR_MSG USB_GetRetSPL(TRANSDUCERS t, ref CalibrationValues values);

        /// <summary>
        /// Gets License
        /// </summary>
        ERROR_MSG USB_GetLicense(ref byte[] licenses);

        /// <summary>
        /// Sets the License
        /// </summary>
        ERROR_MSG USB_SetLicense(byte[] licarray);

        /// <summary>
        /// Gets Max SPL
        /// </summary>
        ERROR_MSG USB_GetMaxSPLScheda(ref int max);

        /// <summary>
        /// Sets Beep Trigger On/Off
        /// </summary>
        ERROR_MSG USB_SetBeepTrigger(bool enable);

        /// <summary>
        /// Sets the volume talk back
        /// </summary>
        ERROR_MSG USB_SetVolumeTalkBack(int volumex10);

        /// <summary>
        /// Sets the monitor type
        /// </summary>
        ERROR_MSG USB_SelectMonitor(MONITOR_TYPE type);

        /// <summary>
        /// Sets the volume monitor
        /// </summary>
        ERROR_MSG USB_SetVolumeMonitor(int volumeCH1x10, int volumeCH2x10);

        /// <summary>
        /// Activates Microphon Talk Over
        /// </summary>
        ERROR_MSG USB_ActivateMicTalkOver(ref bool mode, bool askstatus = false);

        /// <summary>
        /// Gets Device Status
        /// </summary>
        ERROR_MSG USB_GetDeviceStatus(ref BoardStatus status);

        /// <summary>
        /// Sets the Audiometer Mode to Tymapnometer or viceversa
        /// </summary>
        ERROR_MSG USB_SetModeAE(ref bool mode);

        /// <summary>
        /// Gets the calibration date
        /// </summary>
        ERROR_MSG USB_GetCalibrationdate(ref string calibdate);

        /// <summary>
        /// Gets the EL002 errors
        /// </summary>
        ERROR_MSG USB_GetEL002Error(ref List<int> lstErrors);

        /// <summary>
        /// Gets the software compatibility revision
        /// </summary>
        ERROR_MSG USB_GetSoftwareCompatibilityRevision(ref string rev);

        /// <summary>
        /// Gets or Sets display backlight intensity
        /// </summary>
        ERROR_MSG GetSetBacklightIntensity(byte displayIndex, ref byte intensity, bool doSet = false);

        /// <summary>
        /// Gets or Sets LED Color Intensity
        /// </summary>
        ERROR_MSG GetSetLedColor(byte ledIndex, ref byte red, ref byte green, ref byte blue, bool doSet = false);

        /// <summary>
        /// Gets Bluetooth info
        /// </summary>
        ERROR_MSG GetBTInfo(out string btInfo);

        /// <summary>
        /// Gets Bluetooth module info
        /// </summary>
        ERROR_MSG GetBTModuleInfo(out ushort chipID, out byte hciVersion, out ushort hciRevision, out string localName);

        /// <summary>
        /// Gets EL030 pump params
        /// </summary>
        ERROR_MSG GetEL030PumpParams(out EL030PumpType pumpParameter);

        /// <summary>
        /// Sets the EL030 pump params
        /// </summary>
        ERROR_MSG SetEL030PumpParams(EL030PumpParams pump);

        /// <summary>
        /// Sets the EL030 dump valve
        /// </summary>
        ERROR_MSG SetEL030DumpValve(bool closed);

        /// <summary>
        /// Sets the pump circuit supply
        /// </summary>
        ERROR_MSG SetPumpCircuitSupply(bool on);

        /// <summary>
        /// Gets the Power Supply info
        /// </summary>
        ERROR_MSG GetPowerSupplyInfo(out PowerSupplyInfo powerSupplyInfo);

        /// <summary>
        /// Gets Battery status
        /// </summary>
        ERROR_MSG GetBatteryStatus(byte batteryIndex, out bool charging, out Int16 chargeLevel);

        /// <summary>
        /// Gets EL030 probe params
        /// </summary>
        ERROR_MSG GetEL030ProbeParams(out EL030ProbeStatus probeStatus);

        /// <summary>
        /// Sets the transfer mode
        /// </summary>
        ERROR_MSG SetTransferMode(bool transferModeOn);

        /// <summary>
        /// Restarts the device
        /// </summary>
        ERROR_MSG RestartDevice();

        /// <summary>
        /// Reads data from the EEPROM
        /// </summary>
        ERROR_MSG ReadDataFromEEPROM(int address, byte nBytes, out byte[] bytes);

        /// <summary>
        /// Writes data to the EEPROM
        /// </summary>
        ERROR_MSG WriteDataToEEPROM(int address, byte nBytes, byte[] bytes);

        /// <summary>
        /// Begins the Bluetooth connection test
        /// </summary>
        ERROR_MSG StartBluetoothTest(BluetoothTestType type);

        /// <summary>
        /// Gets Bluetooth printer status
        /// </summary>
        ERROR_MSG GetBluetoothPrinterStatus(out BluetoothPrinterStatus status);

        /// <summary>
        /// Gets or Sets the calibration date
        /// </summary>
        ERROR_MSG GetSetCalibrationDate(ref string calibrationDate, bool doSet = false, byte mode = (byte)'T');

        /// <summary>
        /// Gets or Sets the transducer serial number (EEPROM)
        /// </summary>
        ERROR_MSG GetSetTransducerSerialNumberEEPROM(ref string serialNumber, byte output, SIDE side, bool doSet = false);

        /// <summary>
        /// Gets or Sets the transducer serial number (RAM)
        /// </summary>
        ERROR_MSG GetSetTransducerSerialNumberRAM(ref string serialNumber, byte output, SIDE side, bool doSet = false);

        /// <summary>
        /// Retrieves the calibration
        /// </summary>
        ERROR_MSG USB_RetrieveCalibration(byte mode = (byte)'T');

        /// <summary>
        /// Gets pump hardware revision
        /// </summary>
        ERROR_MSG GetPumpHardwareRevision(out short pumpHw);

        #region VRA

        /// <summary>
        /// Gets the speech upper limit
        /// </summary>
        ERROR_MSG USB_GetSpeechUpperLimit(TRANSDUCERS transducer, out byte upperLimit);

        /// <summary>
        /// Sets the speech upper limit
        /// </summary>
        ERROR_MSG USB_SetSpeechUpperLimit(TRANSDUCERS transducer, byte upperLimit);

        /// <summary>
        /// Switches on the specified VRAToy
        /// </summary>
        ERROR_MSG USB_SwitchOnVRAToy(VRAToy vraToy, VRAToyLightMode vraToyLightMode);

        /// <summary>
        /// Switches off the specified VRAToy
        /// </summary>
        ERROR_MSG USB_SwitchOffVRAToy(VRAToy vraToy);

        #endregion

        #region Talkover

        /// <summary>
        /// Gets Talkover output status
        /// </summary>
        ERROR_MSG USB_GetTalkoverOutputStatus(out TalkoverOutput talkoverOutput);

        /// <summary>
        /// Sets Talkover output status
        /// </summary>
        ERROR_MSG USB_SetTalkoverOutputStatus(TalkoverOutput talkoverOutput);

        #endregion

        #region Assistant Monitor

        /// <summary>
        /// Sets Volume Monitor
        /// </summary>
        ERROR_MSG USB_SetVolumeMonitorAux(int volumeCH1x10, int volumeCH2x10);

        #endregion

        #region Timpani Docking

        /// <summary>
        /// Gets the Timpani current consumption information
        /// </summary>
        ERROR_MSG USB_GetTimpaniDockingTimpaniCurrentConsumption(out UInt32 currentConsumption);

        /// <summary>
        /// Sets Timpani Docking OFF Mode
        /// </summary>
        ERROR_MSG USB_SetTimpaniDockingPCMode(bool mode);

        /// <summary>
        /// Gets the Timpani charger info
        /// </summary>
        ERROR_MSG USB_GetTimpaniDockingChargersInfo(out Charger chargerInfo_FS, out Charger chargerInfo_HS);

        #endregion

        #region Triangle

        /// <summary>
        /// Gets the Triangle status
        /// </summary>
        ERROR_MSG USB_GetTriangleStatus();

        #endregion

        #region Knobs + Associate Device

        /// <summary>
        /// Gets the knobs status
        /// </summary>
        ERROR_MSG USB_GetKnobsStatus(out int numKnobs, out int[] knobValue);

        /// <summary>
        /// Unlocks device
        /// </summary>
        ERROR_MSG USB_UnlockDevice(string pin);

        #endregion

        #region Analog input

        /// <summary>
        /// Gets analog input reading
        /// </summary>
        ERROR_MSG USB_GetAnalogInputReading(byte inputIndex, out UInt16 analogVoltage);

        /// <summary>
        /// Gets or Sets analog input threshold
        /// </summary>
        ERROR_MSG USB_GetSetAnalogInputThreshold(byte inputIndex, ref UInt16 analogThreshold, bool doSet = false);

        #endregion

        #region Patient Data

        /// <summary>
        /// Gets the current session ID
        /// </summary>
        ERROR_MSG GetCurrentSessionId(out int currentSessionId);

        /// <summary>
        /// Retrieves all of the existing patients' ID
        /// </summary>
        ERROR_MSG GetPatientIdList(out int[] patientIds);

        /// <summary>
        /// Retrieves the patient data for a certain patient ID
        /// </summary>
        ERROR_MSG GetPatientData(int patientId, out PatientData patientData);

        /// <summary>
        /// Retrieves all of the exams' IDs for a certain patient ID
        /// </summary>
        ERROR_MSG GetExamMetadataForPatient(int patientId, out ExamMetadataList examList);

        /// <summary>
        /// Sets the exam transfer flag
        /// </summary>
        ERROR_MSG SetTransferredFlagForExam(int patientId, int examId, bool transferred);

        /// <summary>
        /// Deletes the exam
        /// </summary>
        ERROR_MSG DeleteExam(int patientId, int examId);

        /// <summary>
        /// Deletes a patient
        /// </summary>
        ERROR_MSG DeletePatient(int patientId);

        /// <summary>
        /// Gets CRC for a patient
        /// </summary>
        ERROR_MSG GetCRCForPatient(int patientId, out UInt32 crc);

        /// <summary>
        /// Gets Tympanometry exam
        /// </summary>
        ERROR_MSG GetTympanometryExam(int patientId, int examId, out TympanometryExam tymp);

        /// <summary>
        /// Gets Reflex exam
        /// </summary>
        ERROR_MSG GetReflexExam(int patientId, int examId, out ReflexExam reflex);

        /// <summary>
        /// Gets PTA exam
        /// </summary>
        ERROR_MSG GetPTAExam(int patientId, int examId, out PTAExam pta);

        #endregion

        #region IMP

        /// <summary>
        /// Sets the Probe Parameters
        /// </summary>
        ERROR_MSG IMP_SetProbeParameters(ProbeAveragingControlStatus status);

        /// <summary>
        /// Initializes the Probe
        /// </summary>
        ERROR_MSG IMP_InitProbe(ProbeControlStatus status);

        /// <summary>
        /// Gets Return SPL
        /// </summary>
        ERROR_MSG IMP_GetRetSPL(TRANSDUCERS transducer, out int[] retSPL);

        /// <summary>
        /// Gets or Sets Probe Tone Calibration
        /// </summary>
        ERROR_MSG IMP_GetSetProbeToneCalibration(bool doSet, bool setToDefault, ref Int16[] calibrationFactors);

        /// <summary>
        /// Sets Default ComplianceCalibration
        /// </summary>
        ERROR_MSG IMP_Set_Default_ComplianceCalibration();

        /// <summary>
        /// Gets or Sets Ipsi Contra Calibration
        /// </summary>
        ERROR_MSG IMP_GetSetIpsiContraCalibration(bool doSet, bool setToDefault, TRANSDUCERS transducer, ref IpsiContraCalibration calibration);

        /// <summary>
        /// Gets Admittance Conversion Factor
        /// </summary>
        ERROR_MSG GetAdmittanceConversionFactor(Int16 frequency, out Int16 conversionFactor);

        #endregion

        #endregion
    }
}
