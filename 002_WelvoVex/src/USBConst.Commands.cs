/*
 * Declares, inside the partial static class USBConst, the 16-bit command codes exchanged with the
 * device and a small holder for four revision numbers. The codes are grouped by high byte (0x00,
 * 0x01, 0x20, 0x21, 0x22, 0xF0, 0xF1, 0xF2, 0xF8, 0xFF), and within a group they mostly count
 * upward by one from the group's first value. The enum's underlying type is ushort, so a member
 * converts to and from a ushort message code, such as UsbMessageReceivedEventArgs.MessageCode,
 * with a plain cast and no loss. The values are not contiguous, so callers should match on named
 * members rather than step from a neighbour, except inside the read and write blocks that mirror
 * each other.
 */
namespace WelvoVex
{
    internal static partial class USBConst
    {
        /// <summary>
        /// Communications protocol revision
        /// </summary>
        internal class CompProt
        {
            /// <summary>
            /// Four plain ints with public setters and no validation; a new instance reports 0 in
            /// every field until a caller fills them in.
            /// </summary>
            public int rev { get; set; }
            public int subrev { get; set; }
            public int fw_rev { get; set; }
            public int fw_subrev { get; set; }
        }
        /// <summary>
        /// Enumerated USB commands
        /// </summary>
        internal enum USBCommands : ushort
        {
            /// <summary>
            /// This is the zero-valued member, so default(USBCommands) and any uninitialised field
            /// of this enum type both equal this code.
            /// </summary>
            USB_CMD_FORCE_DISPATCH = 0x0000,

            /// <summary>
            /// This is the only code between 0x0000 and 0x00B0.
            /// </summary>
            Command_SPI_CMD_EL002_FAIL = 0x0024,

            /// <summary>
            /// Eleven consecutive codes, 0x00B0 through 0x00BA, all sharing the IM1PDK prefix.
            /// </summary>
            USB_COM_IM1PDK_GET_CURRENTSESSIONID = 0x00B0,
            USB_COM_IM1PDK_GET_PATIENTIDLIST = 0x00B1,
            USB_COM_IM1PDK_GET_PATIENTDATA = 0x00B2,
            USB_COM_IM1PDK_GET_EXAMSFORPATIENT = 0x00B3,
            USB_COM_IM1PDK_GET_TYMPEXAM = 0x00B4,
            USB_COM_IM1PDK_GET_REFLEXEXAM = 0x00B5,
            USB_COM_IM1PDK_GET_PTAEXAM = 0x00B6,
            USB_COM_IM1PDK_SET_EXAMTRANSFERRED = 0x00B7,
            USB_COM_IM1PDK_DELETEEXAM = 0x00B8,
            USB_COM_IM1PDK_DELETEPATIENT = 0x00B9,
            USB_COM_IM1PDK_GETPATIENTCRC = 0x00BA,

            /// <summary>
            /// This block runs from 0x0100 to 0x0114 with no gaps, mixing the Command_ and USB_
            /// naming styles.
            /// </summary>
            Command_GetStatusCH1 = 0x0100,
            Command_GetStatusCH2 = 0x0101,
            Command_GetStatusA = 0x0102,
            USB_CMD_MATERIAL = 0x0103,
            USB_CMD_LIST = 0x0104,
            USB_CMD_WORD = 0x0105,
            Command_GetStatusB = 0x0106,
            USB_CMD_INPUT_STATE = 0x0107,
            Command_GET_DATE_CALIBRATION = 0x0108,
            Command_GET_REVISION = 0x0109,
            Command_GetStatus = 0x010A,
            USB_COM_GET_SERIAL_INFORMATION = 0x010B,
            Command_TRDEF = 0x010C,
            Command_GET_HW_REVISION = 0x010D,
            USB_COM_GET_KNOBSTATUS = 0x010E,
            USB_COM_IS_VRA_TOYS_CONTROL_AVAILABLE = 0x010F,
            USB_COM_SWITCHON_VRA_TOY = 0x0110,
            USB_COM_SWITCHOFF_VRA_TOY = 0x0111,
            USB_COM_IS_ASSISTANT_MONITOR_AVAILABLE = 0x0112,  
            /// <summary>
            /// This and the next value are written without a leading zero, but 0x113 equals 0x0113,
            /// so the run stays unbroken.
            /// </summary>
            USB_COM_GET_TALKOVER_OUTPUT_STATUS = 0x113,
            USB_COM_SET_TALKOVER_OUTPUT_STATUS = 0x114,

            /// <summary>
            /// Nine consecutive codes, 0x2000 to 0x2008.
            /// </summary>
            USB_COM_IMDP_GET_LASTERROR = 0x2000,
            USB_COM_IMDP_GET_TIMPANIDOCKINGSERIAL = 0x2001,
            USB_COM_IMDP_GET_TIMPANIDOCKINGFW = 0x2002,
            USB_COM_IMDP_GET_TIMPANIDOCKINGHW = 0x2003,
            USB_COM_IMDP_GET_TIMPANIDOCKINGSTATUS = 0x2004,
            USB_COM_IMDP_GET_TIMPANICURRENTCONSUMPTION = 0x2005,
            USB_COM_IMDP_GET_TIMPANIDOCKINGBOOT = 0x2006,
            USB_COM_IMDP_SET_PCMODE= 0x2007,
            USB_COM_IMDP_GET_CHARGERINFO = 0x2008,

            /// <summary>
            /// 0x2100 opens this group; the members after it climb toward 0x2110 but not in
            /// unbroken steps.
            /// </summary>
            Command_GET_SETDATETIME = 0x2100,

            USB_COM_IM1PA_GET_STATUS = 0x2101,
            USB_COM_GET_BATTERIY_STATUS = 0x2102,
            USB_COM_IMDP_SET_PUMPPARAMS=0x2103,
            USB_COM_IMDP_GET_PUMPPARAMS = 0x2104,
            USB_COM_IMDP_SET_DUMPVALVE=0x2105,
            USB_COM_IMDP_SET_PUMPCIRCUIT=0x2106,
            USB_COM_IMDP_GET_PROBEPARAMS=0x2107,
            USB_COM_MASS_STORAGE_TRANSFER_MODE=0x2108,
            /// <summary>
            /// Jumps from 0x2108 to 0x210A; no member has 0x2109, and the next jump skips 0x210B.
            /// </summary>
            USB_COM_IMDP_GET_PUMP_HW_REVISION=0x210A,
            USB_COM_IM1PDK_GET_ADMITTANCECONVERSIONFACTOR=0x210C,
            USB_COM_IM1PDK_SET_PASSWORD = 0x210D,
            USB_COM_IM1PDK_GET_CUSTOMIZATION = 0x210E,
            USB_COM_IM1PDK_SET_CUSTOMIZATION = 0x210F,
            USB_COM_IMDP_GET_PROBE_PRESETS = 0x2110,

            /// <summary>
            /// Only two codes live in this group: 0x2200 and 0x2201.
            /// </summary>
            USB_COM_AU1SA_GET_STATUS = 0x2200,
            USB_COM_GET_AU1SA_BOM_HWREVISION = 0x2201,


            /// <summary>
            /// Eleven consecutive codes, 0xF000 to 0xF00A.
            /// </summary>
            Command_TR = 0xF000,
            Command_IN = 0xF001,
            Command_OU = 0xF002,
            Command_EM = 0xF003,
            Command_FRQ = 0xF004,
            Command_SS = 0xF005,
            Command_PM = 0xF006,
            Command_DSP_ERROR = 0xF007,
            Command_INGAIN_SET = 0xF008,
            Command_DC = 0xF009,
            Command_SD = 0xF00A,

            /// <summary>
            /// The read block has a base code at 0xF100 followed by numbered entries 1 to 9 at
            /// base+1 through base+9. A second base at 0xF110 is followed by HF entries 1 to 5 at
            /// 0xF111 through 0xF115.
            /// </summary>
            USB_COM_READ_CALIBRATION = 0xF100,
            USB_CMD_READ_CALIB1 = 0xF101,
            USB_CMD_READ_CALIB2 = 0xF102,
            USB_CMD_READ_CALIB3 = 0xF103,
            USB_CMD_READ_CALIB4 = 0xF104,
            USB_CMD_READ_CALIB5 = 0xF105,
            USB_CMD_READ_CALIB6 = 0xF106,
            USB_CMD_READ_CALIB7 = 0xF107,
            USB_CMD_READ_CALIB8 = 0xF108,
            USB_CMD_READ_CALIB9 = 0xF109,
            USB_COM_READ_CALIBRATIONHF = 0xF110,
            USB_CMD_READ_CALIB_HF1 = 0xF111,
            USB_CMD_READ_CALIB_HF2 = 0xF112,
            USB_CMD_READ_CALIB_HF3 = 0xF113,
            USB_CMD_READ_CALIB_HF4 = 0xF114,
            USB_CMD_READ_CALIB_HF5 = 0xF115,
            /// <summary>
            /// The write block mirrors the read block at an offset of 0x20. For example,
            /// USB_CMD_READ_CALIB3 = 0xF103 pairs with USB_CMD_WRITE_CALIB3 = 0xF103 + 0x20 =
            /// 0xF123, and USB_CMD_READ_CALIB_HF2 = 0xF112 pairs with USB_CMD_WRITE_CALIB_HF2 =
            /// 0xF132.
            /// </summary>
            USB_COM_WRITE_CALIBRATION = 0xF120,
            USB_CMD_WRITE_CALIB1 = 0xF121,
            USB_CMD_WRITE_CALIB2 = 0xF122,
            USB_CMD_WRITE_CALIB3 = 0xF123,
            USB_CMD_WRITE_CALIB4 = 0xF124,
            USB_CMD_WRITE_CALIB5 = 0xF125,
            USB_CMD_WRITE_CALIB6 = 0xF126,
            USB_CMD_WRITE_CALIB7 = 0xF127,
            USB_CMD_WRITE_CALIB8 = 0xF128,
            USB_CMD_WRITE_CALIB9 = 0xF129,
            USB_COM_WRITE_CALIBRATIONHF = 0xF130,
            USB_CMD_WRITE_CALIB_HF1 = 0xF131,
            USB_CMD_WRITE_CALIB_HF2 = 0xF132,
            USB_CMD_WRITE_CALIB_HF3 = 0xF133,
            USB_CMD_WRITE_CALIB_HF4 = 0xF134,
            USB_CMD_WRITE_CALIB_HF5 = 0xF135,

            /// <summary>
            /// Five consecutive codes, 0xF140 to 0xF144, follow the write block.
            /// </summary>
            USB_COM_STORE_CALIBRATION = 0xF140,
            USB_COM_RETRIEVE_CALIBRATION = 0xF141,
            USB_COM_GET_SET_CALIB_DATE = 0xF142,
            USB_COM_GET_SET_TRANSDUCER_SN_E = 0xF143,
            USB_COM_GET_SET_TRANSDUCER_SN_RAM = 0xF144,
            /// <summary>
            /// 0xF200 stands alone, and the next member starts at 0xF206. From there the codes
            /// climb by one up to 0xF22B, except at 0xF21E and 0xF227, which no member takes.
            /// </summary>
            USB_COM_GET_RETSPL = 0xF200,
            Command_PT = 0xF206,
            Command_SD_CTRL = 0xF207,
            Command_SD_TESTS = 0xF208,
            Command_SD_W_INFO = 0xF209,
            Command_SD_MAT = 0xF20A,
            Command_SD_INFO = 0xF20B,
            USB_COM_SET_BUZZER = 0xF20C,
            Command_SD_W_SKIP = 0xF20D,
            USB_COM_VOLUME_MONITORING = 0xF20E,
            USB_COM_VOLUME_TALKBACK = 0xF20F,
            USB_COM_SELECT_MONITORING = 0xF210,
            Command_MHA = 0xF211,
            Command_EQ = 0xF212,
            USB_COM_INIO_INIT = 0xF213,
            USB_COM_INIO_SET = 0xF214,
            USB_COM_INIO_GET = 0xF215,
            Command_SD_WORD = 0xF216,
            Command_GET_LICENSE = 0xF217,
            Command_SET_LICENSE = 0xF218,
            Command_DATE_CALIBRATION = 0xF219,
            Command_GET_TRANSDUCER = 0xF21A,
            Command_SD_LIST_NAME = 0xF21B,
            Command_SD_LIST_DESCRIPTION = 0xF21C,
            Command_SD_READ_NEXT = 0xF21D,
            USB_CMD_SISI_STATUS = 0xF21F,
            USB_COM_GET_VERSIONE = 0xF220,
            USB_COM_BT_INFO = 0xF221,
            USB_COM_BEEPTRIGGER = 0xF222,
            USB_COM_GET_COMPATIBILITYREVISION = 0xF223,
            Command_GET_CAL_PASS = 0xF224,
            Command_SET_CAL_PASS = 0xF225,
            USB_COM_VOLUME_MONITORING_AUX = 0xF226,
            Command_AB = 0xF228,
            USB_COM_SET_MIC_TALKOVER_SPEECH = 0xF229,
            USB_COM_GET_SPEECH_UPPER_LIMIT = 0xF22A,
            USB_COM_SET_SPEECH_UPPER_LIMIT = 0xF22B,

            /// <summary>
            /// Twenty-one consecutive codes, 0xF800 to 0xF814.
            /// </summary>
            USB_COM_SETINOUTPARM = 0xF800,
            USB_COM_INITINOUT = 0xF801, 
            USB_COM_GETINOUTSTATUS = 0xF802,
            USB_COM_GETINOUTDATA = 0xF803,
            USB_COM_INITPRESS = 0xF804,
            USB_COM_SETPUMPPARM = 0xF805,
            USB_COM_GETPUMPPARM = 0xF806,
            USB_COM_SETPUMPCALIB = 0xF807,
            USB_COM_LEDPRBSET = 0xF808,
            USB_COM_GETPROBEREVISION = 0xF809,
            USB_COM_SETINOUTSTIMOLUS = 0xF80A,
            USB_COM_GETPARAMETER = 0xF80B,
            USB_COM_SETPARAMETER = 0xF80C,
            USB_COM_STOREPARAMETER = 0xF80D,
            USB_COM_RETRIEVEPARAMETER = 0xF80E,
            USB_COM_DEFAULTPARAMETER = 0xF80F,
            USB_COM_RESETPARAMETER = 0xF810,
            USB_COM_IPSICONTRARETSPL = 0xF811,
            USB_COM_IMP_PROBECALIBRATION = 0xF812,
            USB_COM_IMP_SET_DEFAULT_COMPLIANCECALIB = 0xF813,
            USB_COM_IMP_IPSI_CONTRA_CALIBRATION = 0xF814,

            /// <summary>
            /// Codes run from 0xFF00 to 0xFF19, but no member has 0xFF0D, 0xFF0E or 0xFF0F.
            /// </summary>
            Command_SERIAL = 0xFF00,
            Command_MASSSTORAGE = 0xFF01,
            Command_SC1 = 0xFF02,
            Command_SC2 = 0xFF03,
            Command_SStore = 0xFF04,
            Command_SReset = 0xFF05,
            USB_CMD_LINEARIZATION_STATUS = 0xFF06,
            Command_SR1 = 0xFF07,
            Command_SR2 = 0xFF08,
            USB_CMD_READ_FEATURES= 0xFF09,
            USB_COM_MAX_SPL= 0xFF0A,
            USB_COM_START_LINEARIZATION=0xFF0B,
            USB_COM_GET_LINEARIZATIONVALUES=0xFF0C,
            USB_COM_LEDCOL=0xFF10,
            USB_COM_BKLGHT=0xFF11,
            USB_CMD_GET_BT_INFO = 0xFF12,
            USB_COM_BT_TEST = 0xFF13,
            USB_COM_GET_BT_PRINTER_STATUS = 0xFF14,
            USB_COM_MASS_STORAGE_GET_POWER_INFO = 0xFF15,            
            USB_COM_MASS_STORAGE_RESTART = 0xFF16,
            USB_COM_GETANALOGINPUT = 0xFF17,
            USB_COM_ANALOGINPUTTHRESHOLD = 0xFF18,
            USB_COM_GET_BT_MODULE_INFO = 0xFF19,
            /// <summary>
            /// An isolated value, 0xFF5A, well past the end of the preceding run at 0xFF19.
            /// </summary>
            USB_COM_ENTER_BOOT = 0xFF5A,

            /// <summary>
            /// The values here run 0xFF80–0xFF84, then 0xFF87–0xFF88, then 0xFF8A–0xFF8F; 0xFF85,
            /// 0xFF86 and 0xFF89 have no member.
            /// </summary>
            Command_FlashUnlock = 0xFF80,
            Command_FlashLock = 0xFF81,
            Command_FlashRead = 0xFF82,
            Command_FlashWrite = 0xFF83,
            Command_FlashErase = 0xFF84,
            USB_COM_READ_EEPROM_BUFFER = 0xFF87,
            USB_COM_WRITE_EEPROM_BUFFER = 0xFF88,
            Command_SETLED = 0xFF8A,
            Command_TESTMODE = 0xFF8B,
            Command_LF = 0xFF8C,
            USB_CMD_SET_HARDWARE_MODEL = 0xFF8D,
            Command_ATEMP = 0xFF8E,
            USB_CMD_SET_BLE_PROGRAMMING_FEATURE = 0xFF8F,

            /// <summary>
            /// Four consecutive codes, 0xFF90 to 0xFF93.
            /// </summary>
            Command_SD_MUSIC = 0xFF90,
            USB_COM_GET_BOOT_VERSION = 0xFF91,
            USB_CMD_REGISTER_READ = 0xFF92,
            USB_CMD_REGISTER_WRITE = 0xFF93,

            /// <summary>
            /// 0xFFF0 is the highest value in the enum, below the ushort maximum of 0xFFFF. Casting
            /// a received ushort that matches no member still yields a USBCommands value without
            /// error, so use Enum.IsDefined before relying on its name.
            /// </summary>
            USBPackageGetProtocolVersion = 0xFFF0
        }
    }

}
