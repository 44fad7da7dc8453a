/*
 * Declares fixed-layout value types for marshalling and the integer codes used with them; there
 * are no methods. Every struct uses Pack = 1, so fields sit back to back with no alignment gaps,
 * and each unmanaged size is the plain sum of its field sizes. USB_ChargerStatus is the exception:
 * its Size fixes it at 56. Several status records hold channel structs by value, so resizing a
 * channel struct shifts every later field of the record that holds it. Many enums use -1 for
 * NOT_DEFINED, which makes their default value the member numbered 0, not NOT_DEFINED.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
namespace WelvoVex
{
	/// <summary>
	/// Sequential layout of a 56-byte record. The fields end at byte 44 (28 + 16), so the last 12
	/// bytes are padding that Size keeps, and the managed and wire sizes agree.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1, Size = 56)]
	public struct USB_ChargerStatus
	{ 
		/// <summary>
		/// ByValTStr makes this a fixed 8-byte slot, not a pointer. The fields below follow in
		/// order, so changing SizeConst moves every later field.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)] public string Name;
		/// <summary>
		/// Offsets are Name 0–7, User 8–11, Location 12–19, TimeStamp 20–23 and Sequence 24–27, so
		/// Tracking starts at 28.
		/// </summary>
		[MarshalAs(UnmanagedType.U4)] public UInt32 User;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)] public string Location;
		[MarshalAs(UnmanagedType.U4)] public UInt32 TimeStamp;
		[MarshalAs(UnmanagedType.U4)] public UInt32 Sequence;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string Tracking;
	}

	/// <summary>
	/// An 8-byte header (four bytes, ingressi at offset 4, two bytes) is followed by two 12-byte
	/// channels at offsets 8 and 20, for 32 bytes in all.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct BoardAudiometerStatus
	{ 
		public byte stato1;
		public byte reserved;
		public byte Exam_mode;
		public byte usbreq;
		public UInt16 ingressi;
		public byte play_status;
		public byte play_index;
		public BoardAudiometerChannel ch1;
		public BoardAudiometerChannel ch2;
	}

	/// <summary>
	/// Three Int16 values at offsets 0, 2 and 4 are followed by six single bytes, so the struct is
	/// 12 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct BoardAudiometerChannel
	{
		public Int16 db;
		public Int16 freq;
		public Int16 dbhl;  
		public byte vumeter;
		public byte stato1;
		public byte input_type;
		public byte trasduttore_out;
		public byte input_routing;
		public byte r;  
	}

	/// <summary>
	/// The header is the same as BoardAudiometerStatus, but the channels are the 14-byte Rev4 type,
	/// so ch2 starts at 22 instead of 20 and the record is 8 + 28 = 36 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct BoardAudiometerStatus_Rev4
	{ 
		public byte stato1;
		public byte reserved;
		public byte Exam_mode;
		public byte usbreq;
		public UInt16 ingressi;
		public byte play_status;
		public byte play_index;
		public BoardAudiometerChannel_Rev4 ch1;
		public BoardAudiometerChannel_Rev4 ch2;
	}

	/// <summary>
	/// Six bytes of Int16 are followed by eight single bytes, 14 in total. The byte fields are
	/// ordered differently from BoardAudiometerChannel, so data in one layout cannot be read as the
	/// other.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct BoardAudiometerChannel_Rev4
	{
		public Int16 db;
		public Int16 freq;
		public Int16 dbhl;  
		public byte input_type;
		public byte trasduttore; 
		public byte output_type;
		public byte vumeter;
		public byte stato1;
		public byte stato2;
		public byte stato3;
		public byte reserved;
	}

	/// <summary>
	/// The leading revision byte moves every later field by one, so ingressi sits at odd offset 5,
	/// which Pack = 1 allows. The channels sit at 9 and 23, and the record is 37 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct BoardAudiometerStatus_Timpani
	{
		public byte revision;
		public byte stato1;
		public byte reserved;
		public byte Exam_mode;
		public byte usbreq;
		public UInt16 ingressi;
		public byte play_status;
		public byte play_index;
		public BoardAudiometerChannel_Rev4 ch1;
		public BoardAudiometerChannel_Rev4 ch2;
	}

	/// <summary>
	/// After a 3-byte header, input_state is at 3, knob0 at 5, knob1 at 9 and the channels at 13
	/// and 27, for 41 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct BoardAudiometerStatus_Triangle
	{
		public byte revision;
		public byte stato1;
		public byte Exam_mode;
		public UInt16 input_state;
		public Int32 knob0;
		public Int32 knob1;
		public BoardAudiometerChannel_Rev4 ch1;
		public BoardAudiometerChannel_Rev4 ch2;
	}

	/// <summary>
	/// Two single bytes are followed by six Int16 values at offsets 2 through 12, for 14 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct BoardPumpType
	{
		public byte pumpbits;
		public byte reserved;
		public Int16 CurrentPressureInt;
		public Int16 CurrentPressureExt;
		public Int16 CurrentTargetPressure;
		public Int16 FinalTargetPressure;
		public Int16 PressureRate;
		public Int16 MotorPower;
	}

	/// <summary>
	/// Two bytes and three Int16 values make an 8-byte record.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct ProbeStatus
	{
		public byte ProbeBits;
		public byte PumpBits;
		public Int16 TympValue1;
		public Int16 TympValue2;
		public Int16 Pressure;
	}

	public enum CONNECTION_TYPE
	{
		NOT_DEFINED = 0,
		MONITOR = 1,
		CONTROLLER = 2
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct Calibration_Typedef
	{
		public Int16 trasduttore; // 0 TDH, 1 EARTONE, 2 SENNHEISER
		/// <summary>
		/// ByValArray places 12 Int16 values (24 bytes) inline rather than a reference, at offset 2
		/// for tono and 26 for nbn. So wn lands at 50 and the struct is 60 bytes.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)] public Int16[] tono;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)] public Int16[] nbn;
		public Int16 wn;
		public Int16 sn;
		public Int16 ext1; // aggiunti per calibrazione da SD card
		public Int16 ext2;
		public Int16 digital;
	}

	/// <summary>
	/// Inline arrays of 9 Int16 start at offsets 2 and 20, giving 38 bytes. This is not
	/// layout-compatible with Calibration_Typedef.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct CalibrationHF_Typedef
	{
		public Int16 trasduttore; // 0 ff, 1 cuffia, 2 inserter
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)] public Int16[] tono;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)] public Int16[] nbn;
	}

	/// <summary>
	/// Two Int32 values followed by five bytes make 13 bytes. The struct is internal, unlike the
	/// other records.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct SisiTest
	{
		public Int32 db;
		public Int32 dbInc;
		public byte rate;
		public byte ch;
		public byte count;
		public byte risposte;
		public byte info1;
	}

	/// <summary>
	/// Five single-byte fields, 5 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct BoardAudiometerInfoTonale
	{
		public byte esame;
		public byte dbstep;
		public byte lockmode;
		public byte track;
		public byte ucl;
	}

	/// <summary>
	/// Seven single-byte fields, 7 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct BoardAudiometerInfoVocale
	{
		public byte modo;
		public byte play;
		public byte play_index;
		public byte materiale;
		public byte lista;
		public byte corrette;
		public byte sbagliate;
	}

	/// <summary>
	/// Two Int16 values and three bytes make 7 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct BoardAudiometerInfoChannel
	{
		public Int16 db;
		public Int16 freq;
		public byte trasd_output;    
		public byte input_type;  
		public byte composed;
	}

	/// <summary>
	/// The added out_type byte moves input_type and composed one offset later than in
	/// BoardAudiometerInfoChannel, making 8 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct BoardAudiometerInfoChannel_rev4
	{
		public Int16 db;
		public Int16 freq;
		public byte trasduttore;  
		public byte out_type;
		public byte input_type;
		public byte composed;
	}

	/// <summary>
	/// Values 0 through 8 are contiguous, and UNKNOWN is the default.
	/// </summary>
	public enum ChargerType
	{
		UNKNOWN					= 0,
		SDP						= 1,
		CDP						= 2,
		DCP						= 3,
		CarKit_Type1			= 4,
		CarKit_Type2			= 5,
		Apple_1000mA			= 6,
		Apple_2000mA			= 7,
        Apple_2400mA            = 8,
	}
	
	/// <summary>
	/// No values are assigned, so members number 0 to 4 in declared order, and inserting one
	/// mid-list renumbers those after it.
	/// </summary>
	public enum SD_MODE 
	{ 
		STOP,
		PAUSE,
		PLAY,
		PLAY_CALIBRATION,
		PLAY_CALIBRATION_FROM_SD,
	}

	public enum PLAYER_STATUS
	{
		NOT_DEFINED = 0, 
		STOP = 1,
		PLAY = 2,
		PAUSE = 3,
		SETTING_CURRENT_SAMPLE = 4
	}

	/// <summary>
	/// Values are not listed in numeric order (FLUTE 64 follows PICCOLO 128–146).
	/// default(BOARDMODEL) is BELL_BASIC, not NOT_DEFINED.
	/// </summary>
	public enum BOARDMODEL
	{
		NOT_DEFINED			= -1,
		BELL_BASIC			= 0,
		BELL_PLUS			= 1,
		HARP_BASIC			= 16,
		HARP_PLUS			= 17,
		PIANO_BASIC			= 32,
		PIANO_PLUS			= 33,
		PIANO_VRA_BASIC		= 34,
		PIANO_VRA_PLUS		= 35,
		CELLO				= 36,
		CELLO_AERO			= 44,
		PICCOLO_BASIC		= 128,
		PICCOLO_PLUS		= 129,
		PICCOLO_SPEECH		= 130,
		PICCOLO_BASIC_AERO	= 144,
		PICCOLO_PLUS_AERO	= 145,
		PICCOLO_SPEECH_AERO	= 146,
		FLUTE				= 64,
		FLUTE_HF			= 65,
		FLUTE_PLUS			= 66,
		VIOLA_BASIC			= 80,
		VIOLA_PLUS			= 81,
		CLARINET_BASIC		= 96,
		CLARINET_PLUS		= 97,
		TIMPANI				= 112,
		TIMPANI_DOCKING		= 113,
		TRIANGLE			= 114,
		EASYTYMP			= 115,
		EASYTYMP_DOCKING	= 116,
	}

	/// <summary>
	/// default(OUTPUT) is OUTOFF, since NOT_DEFINED is -1.
	/// </summary>
	public enum OUTPUT
	{
		NOT_DEFINED = -1,
		OUTOFF = 0, 
		AC = 1, 
		INS = 2, 
		HF = 3, 
		FF = 4, 
		BC = 5, 
		INSMASK = 6,
		PROBE = 7,
		IPSI = 8,
		CONTRA = 9
	}

	/// <summary>
	/// default(INPUT) is STIMOLOMUTE. The USB members exceed 255, so they cannot fit in a single
	/// byte.
	/// </summary>
	public enum INPUT
	{ 
		NOT_DEFINED = -1,
		STIMOLOMUTE = 0,
		TONE = 1,
		WARBLE = 2, 
		NARROWBANDNOISE = 3,
		WHITENOISE = 4, 
		SPEECHNOISE = 5,
		DIGITALLEFT = 6, 
		DIGITALRIGHT = 7, 
		LINE1 = 8, 
		LINE2 = 9, 
		MIC = 10, 
		TALKFORWARD = 11,
		BROADBANDNOISE = 12,
		LOWPASSNOISE = 13,		//low pass tymp
		HIGHPASSNOISE = 14,		//high pass tymp
		TEN_NOISE = 15,

		// DECIMAL  
		USB1 = 262,             // 0x0106	
		USB2 = 263,             // 0x0107	
		USB_TALKFORWARD = 518,	//0x0206 
		MIC_USB = 1030,		    //0x0406
	}

	public enum DeviceRemoval
	{
		USBDisconnected,
		NetworkDown
	}

	/// <summary>
	/// default(ERROR_MSG) is NO_ERRORS, and DEVICE_NOT_CONNECTED is the only negative code.
	/// </summary>
	public enum ERROR_MSG
	{
		DEVICE_NOT_CONNECTED =  -1,
		NO_ERRORS = 0,
		GENERIC_ERROR = 1,
		USB_COM_ERR_NO_DEVICE = 2,
		USB_COM_ERR_MSG_TIMEOUT = 3,
		USB_COM_ERR_MSG_DEVICE_BUSY = 4,
		USB_COM_ERR_PCK_MISSED = 5,
		USB_COM_ERR_PCK_TIMEOUT = 6,
		USB_COM_ERR_ACK = 7,
		USB_COM_ASWER_ERROR = 8,	//board component error
		USB_COM_ANSWER_BUSY = 9,	//board busy
		USB_COM_UNSUPPORTED_COMMAND = 10,
		USB_COM_BAD_PARAMETERS = 11,
		USB_COM_HARDWARE_FAILURE = 12,
		UNABLE_TO_CONNECT = 13,
		UNABLE_TO_GET_DEVICE_LIST = 14,
		COMMAND_NOT_VALID = 15,
		CALIBRATION_DATE_NOT_VALID = 16,
		DEVICE_NOT_FOUND = 17,
		COMMAND_UNAVAILABLE = 18,
		COMMAND_NOT_COMPATIBLE = 19,
		NO_LICENSE = 20,
		LOCKED = 21
	}

	public enum ERROR_TYPE
	{
		WARNING, 
		PARAM, 
		FATAL
	}

	/// <summary>
	/// The byte backing limits values to 0–255, and 2 and 4 have no member, though casting them
	/// still gives an EXAM_KIND value.
	/// </summary>
	public enum EXAM_KIND : byte
	{
		PURETONE		= 0,
  		SPEECH			= 1,
		SISI			= 3,
		BEKESY			= 5,
		TYMPANOMETRY	= 6,
		ACOUSTIC_REFLEX	= 7,
	};

	/// <summary>
	/// DataContract with EnumMember makes DataContractSerializer write the Value strings, such as
	/// "TYMP", instead of the numbers.
	/// </summary>
	[DataContract(Name = "ExamType")]
	public enum ExamType
	{

		/// <summary>
		/// It has an EnumMember attribute, like the other members.
		/// </summary>
		[EnumMember(Value = "UNKNOWN")]
		UNKNOWN               =   0,

		[EnumMember(Value = "TYMP")]
		TYMP                  =   1,

		[EnumMember(Value = "REFLEX")]
		REFLEX                =   2,

		[EnumMember(Value = "PTA")]
		PTA                   =   3
	}

	/// <summary>
	/// Serializes as "M", "F" or "U", and default(Gender) is M.
	/// </summary>
	[DataContract(Name = "Gender")]
	public enum Gender
	{
		[EnumMember(Value = "M")]
		M = 0,

		[EnumMember(Value = "F")]
		F = 1,

		[EnumMember(Value = "U")]
		U = 2
	}
        
	/// <summary>
	/// Values run 0–9. ROUTING_HF reuses the names FFL = 4 and FFR = 5, but the two are distinct
	/// types and need an explicit cast between them.
	/// </summary>
	public enum ROUTING_STANDARD 
	{	
		ACL = 0,
		ACR = 1,
		INSL = 2,
		INSR = 3,
		FFL = 4,
		FFR = 5,
		BC = 6,
		INSMSK = 7,
		HFL = 8,
		HFR = 9,
	}

	public enum ROUTING_HF 
	{	
		HDA200L = 0,
		HDA200R = 1,
		INS_HF_L = 2,
		INS_HF_R = 3,
		FFL = 4,
		FFR = 5,
	}

	public enum LOCK_STATE
	{	
		NOT_CONFIGURED,
		DISABLED,
		UNLOCKED,
		LOCKED
	}
	
	/// <summary>
	/// No member is 17, and NOTCALIBRATED is 255 on an int backing, so it is not -1.
	/// </summary>
	public enum TRANSDUCERS
	{
		NOT_DEFINED = -1,
		TDH39 = 0, 
		BONE_BC71 = 1,
		FREE_FIELD = 2,
		EARTONE_EAR3 = 3,
		EARTONE_EAR5 = 4, 
		SENNHEISER_HDA300 = 5,
		SENNHEISER_HDA200 = 6,
		SENNHEISER_HDA280 = 7,
		INSERT_MASK = 8, 
		NBN_STANDARD = 9,
		NBN_HF = 10,
		IPSI = 11,
		PROBE = 12,
		CONTRA_TDH39 = 13, 
		CONTRA_INSERT = 14,
		DD45 = 15,
		BONE_BC81=16,
		DD65 = 18,
		NOTCALIBRATED = 0xFF,
	};

    /// <summary>
    /// No member is 0, so default(GAIN_KIND) matches no name.
    /// </summary>
    public enum GAIN_KIND
    {
        EXT1 = 1,
        EXT2 = 2,
        MIC = 3,
        INT1 = 4,
        INT2 = 5,
        USB1 = 260,
        USB2 = 261,
        MIC_USB = 516
    }

	public enum BluetoothTestType 
	{
		STOP_TEST,
		TEST_CHIP_COMMUNICATION,
		TEST_SCAN_DEVICES
	}

	public enum MICSTATUS
	{
		UNDEFINED,
		MIC,
		MICTALKOVER
	}

	/// <summary>
	/// Idle is -1 and the rest number implicitly from 0, so default(USBCommandState) is
	/// ToBeProcessed, not Idle.
	/// </summary>
	internal enum USBCommandState
	{
		Idle = -1,
		ToBeProcessed,
		Sended,
		Processing,
		Failed,
		Processed,
		ReceivingError,
		ReceivingBusy,
		ReceivingCommandUnknown,
		ReceivingCommandBadParameters,
		ReceivingCommandHardwareError,
		ReceivingCommandUnavailable,
		ReceivingCommandNotCompatible,
		ReceivingCommandNoLicense,
		ReceivingCommandDataProtectionLocked
	}

	public enum VRAToy
	{
		NOT_DEFINED = 0,
		Left = 1,
		Center = 2,
		Right = 3
	}

	public enum VRAToyLightMode
	{
		NOT_DEFINED = 0,
		Continuous = 1,
		Pulsed = 2
	}

	public enum TimpaniDockingPort
	{
		UNKNOWN		= 0,
		FullSpeed	= 1,
		HighSpeed	= 2 
	}
	public enum AC_TRANSDUCER_KIND
	{
		NOT_DEFINED			= 0,
		HEARPHONE_STANDARD	= 1,
		INSERT				= 2,
		HEARPHONE_HF		= 3
	}

	public enum TalkoverOutput
	{
		None = 0,
		Patient = 1,
		Assistant = 2
	}

	/// <summary>
	/// default(PULSED_MODE) is CONTINUOUS.
	/// </summary>
	public enum PULSED_MODE
	{
		NOT_DEFINED = -1,
		CONTINUOUS = 0,
		PULSED_2HZ = 1,
		PULSED_1HZ = 2,
		PULSED_0_5HZ = 3
	}

	public enum ComplianceCalibration 
	{
		NOT_CALIBRATIING = 0,
		FIRST_DB_AGC_VALUE = 1,
		SECOND_DB_AGC_VALUE = 2,
		THIRD_DB_AGC_VALUE = 3
	}

	/// <summary>
	/// After NOT_DEFINED = -1, the implicit values are Left 0, Right 1 and Bilateral 2, so the
	/// default is Left.
	/// </summary>
	public enum SIDE
	{
		NOT_DEFINED = -1,
		Left,
		Right,
		Bilateral
	}

	public enum ReflexMode
	{
		NOT_DEFINED = -1,
		MANUAL_REFLEX = 0,
		FIXED_INTENSITY = 1,
		SEEK_THRESHOLD = 2,
		GROWING_INTENSITY = 3		
	}


	public enum EXTENDED_KEYBOARD_KEY
	{
		NOT_DEFINED = -1,
		RESET = 0,
		INTERRUPTER = 1,
		T1 = 2,
		T2 = 3,
		T3 = 4
	}

	/// <summary>
	/// The byte backing makes NOT_DEFINED 255, the largest byte value, while the default is LHP.
	/// </summary>
	public enum LINE : byte
	{
		LHP = 0,
		RHP = 1,
		ROUTP = 2,
		NOT_DEFINED = 0xFF
	}

	public enum AdmittanceUnitOfMeasurement
	{
		NOT_DEFINED = -1,
		ML,
		CM3,
		MMHO
	}

	public enum TympanometryGradientType
	{
		NOT_DEFINED = -1,
		PRESSUREWIDTH,
		ADMITTANCERATIO
	}

	public enum AdmittanceVisualizationMode
	{
		NOT_DEFINED = -1,
		MODULE,
		CONDUCTANCE,
		SUSCEPTANCE,
		CONDUCTANCEANDSUSCEPTANCE
	}

	public enum ChargingStatus
	{
		NO_CHARGE		= 0,
		PRE_CHARGE		= 1,
		FAST_CHARGING		= 2,
		CHARGE_TERMINATION	= 3
	}

  public enum MONITOR_TYPE
	{
		NOT_DEFINED = -1,
		SPEAKER_AUTO = 0,
		HEADPHONES_AUTO = 1,
		USB = 2,
		SPEAKER_SET = 3,
		HEADPHONES_SET = 4
	}

  public enum OPTIONS
  {
	NOT_DEFINED = -1,
	TEN_TEST = 0,
	QUICKSIN = 1,
	HF = 2,
	CLARINET_PLUS = 3,
	VRA = 4,
    MAESTRO = 5,
    TYMPHF = 6,
	TIMPANI_REFLEX_1K = 7,
	TIMPANI_REFLEX_ALL = 8,
	TIMPANI_PTA = 9,
	EXAM_TRANSFER = 10,
	BONE = 11,
	TENTEST_TRIALS = 16,
	QUICKSIN_TRIALS = 17
  }

  /// <summary>
  /// Values run 0–7 with no gaps, and NOINPUT is the default.
  /// </summary>
  public enum PowerSupplyType
  {
	  NOINPUT = 0,			// Nessuna porta esterna abilitata
	  USB_SDP = 1,			// PC
	  USB_CDP = 2,			// futuro cassetto tipo PC
	  USB_DCP = 3,			// cassetti di ricarica
	  ADJ_DCP = 4,			// nokia
	  UNKNOWN = 5,
	  NON_STANDARD = 6,		// non riconosciuto
	  OTG = 7				// board diventa host
  }

  /// <summary>
  /// The byte backing holds 0–10 plus UsbNullType at 255, and default is UsbResponse.
  /// </summary>
  public enum UsbMessaggeType : byte
  {
	UsbResponse = 0,
	UsbMessaggeFromBoard = 1,
	UsbCommandBusy = 2,
	UsbCommandError = 3,
	UsbCommandUnknowMessage = 4,
	UsbCommandBadParameters = 5,
	UsbCommandHardwareError = 6,
	UsbCommandUnavailable = 7,
	UsbCommandNotCompatible = 8,
	UsbCommandNoLicense = 9,
	UsbCommandDataProtectionLocked = 10,
    UsbNullType = 255
  }


	/// <summary>
	/// Idle is 0, so a default-initialized field of this type starts as Idle.
	/// </summary>
	internal enum NewUsbProtocollParsingStatus
	{
		Idle = 0,
		Receiving = 1,
		ReceivedLastPacket = 2,
		PacketError = 3
	}
}
