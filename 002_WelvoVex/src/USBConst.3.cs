namespace WelvoVex
{
    /// <summary>
    /// Command codes and the protocol revision record shared by the USB layer; internal, so only
    /// this assembly sends these codes.
    /// </summary>
    internal static class USBConst
    {
        /// <summary>
        /// Communications protocol revision
        /// </summary>
        internal class CompProt
        {
            /// <summary>
            /// Rev and subrev give the protocol revision, fw_rev and fw_subrev the firmware
            /// revision; all start at 0 until filled from a device reply.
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
            /// Code zero is a valid command here, so a default or uninitialised USBCommands value
            /// equals this member rather than meaning no command.
            /// </summary>
            USB_CMD_FORCE_DISPATCH = 0x0000,

            USB_CMD_EL002_ERRORS = 0x0024,

            USB_CMD_GET_CURRENT_SESSION_ID = 0x00B0,
            USB_CMD_GET_PATIENT_ID_LIST = 0x00B1,
            USB_CMD_GET_PATIENT_DATA = 0x00B2,
            USB_CMD_GET_EXAMS_METADATA_FOR_PATIENT = 0x00B3,
            USB_CMD_GET_TYMPANOMETRY_EXAM = 0x00B4,
            USB_CMD_GET_ACOUSTIC_REFLEX_EXAM = 0x00B5,
            USB_CMD_GET_PTA_EXAM = 0x00B6,
            USB_CMD_SET_TRANSFERRED_FLAG_FOR_EXAM = 0x00B7,
            USB_CMD_DELETE_EXAM = 0x00B8,
            USB_CMD_DELETE_PATIENT = 0x00B9,
            USB_CMD_GET_PATIENTS_AND_EXAMS_CRC = 0x00BA,

            /// <summary>
            /// The 0x01xx block holds device state queries; codes here run in sequence, so a new
            /// entry takes the next free value after 0x0114.
            /// </summary>
            USB_CMD_CHANNEL_1 = 0x0100,
            USB_CMD_CHANNEL_2 = 0x0101,
            USB_CMD_PURE_TONE_STATE = 0x0102,
            USB_CMD_MATERIAL = 0x0103,
            USB_CMD_LIST = 0x0104,
            USB_CMD_WORD = 0x0105,
            USB_CMD_SPEECH_STATE = 0x0106,
            USB_CMD_INPUT_STATE = 0x0107,
            USB_CMD_CALIBRATION_DATE = 0x0108,
            USB_CMD_FIRMWARE = 0x0109,
            USB_CMD_DEVICE_STATE = 0x010A,
            USB_CMD_READ_SERIAL_NUMBER = 0x010B,
            USB_CMD_TRANSDUCERS = 0x010C,
            USB_CMD_HARDWARE_REVISION = 0x010D,
            USB_CMD_GET_KNOB_STATUS = 0x010E,
            USB_CMD_ARE_VRA_TOYS_CONTROLLABLE = 0x010F,
            USB_CMD_SWITCH_ON_VRA_TOY = 0x0110,
            USB_CMD_SWITCH_OFF_VRA_TOY = 0x0111,
            USB_CMD_IS_ASSISTANT_MONITOR_AVAILABLE = 0x0112,  
            /// <summary>
            /// Written with three hex digits, but 0x113 and 0x114 are the same numbers as 0x0113
            /// and 0x0114 and continue the block.
            /// </summary>
            USB_CMD_GET_TALKOVER_OUTPUT_STATUS = 0x113,
            USB_CMD_SET_TALKOVER_OUTPUT_STATUS = 0x114,

            /// <summary>
            /// The 0x20xx, 0x21xx and 0x22xx blocks are grouped by the unit named in the member, so
            /// a new command for a unit goes in its own block.
            /// </summary>
            USB_CMD_GET_EL033_LAST_ERROR = 0x2000,
            USB_CMD_GET_EL033_SERIAL_NUMBER = 0x2001,
            USB_CMD_GET_EL033_FIRMWARE_REV = 0x2002,
            USB_CMD_GET_EL033_HW_REVISION = 0x2003,
            USB_CMD_GET_EL033_STATUS = 0x2004,
            USB_CMD_GET_EL033_TIMPANI_CURRENT_CONSUMPTION = 0x2005,
            USB_CMD_GET_EL033_BOOTLOADER_REV = 0x2006,
            USB_CMD_SET_EL033_PCMODE= 0x2007,
            USB_CMD_GET_EL033_CHARGERS_INFO = 0x2008,

            USB_CMD_TIMEDATE = 0x2100,

            USB_CMD_GET_EL030_STATUS = 0x2101,
            USB_CMD_GET_BATTERY_STATUS = 0x2102,
            USB_CMD_SET_EL030_PUMP_PARAMS=0x2103,
            USB_CMD_GET_EL030_PUMP_PARAMS = 0x2104,
            USB_CMD_SET_EL030_DUMP_VALVE=0x2105,
            USB_CMD_SET_PUMP_CIRCUIT_SUPPLY=0x2106,
            USB_CMD_GET_EL030_PROBE_PARAMS=0x2107,
            USB_CMD_TOGGLE_TO_TRANSFER_MODE=0x2108,
            USB_CMD_GET_PUMP_HARDWARE_REVISION=0x210A,
            USB_CMD_GET_ADMITTANCE_CONVERSION_FACTOR=0x210C,
            USB_CMD_UNLOCK_DATA_PROTECTION = 0x210D,
            USB_CMD_GET_CUSTOMIZATION_PARAMETER = 0x210E,
            USB_CMD_SET_CUSTOMIZATION_PARAMETER = 0x210F,
            USB_CMD_GET_SETUP_PARAMETER = 0x2110,

            USB_CMD_GET_EL105_STATUS = 0x2200,
            USB_CMD_GET_BOM_HW_REVISION = 0x2201,


            /// <summary>
            /// The 0xF0xx to 0xF2xx blocks carry test, calibration and speech commands; gaps such
            /// as 0xF10A to 0xF10F and 0xF21E are left unused, so filling one means checking the
            /// device accepts that code.
            /// </summary>
            USB_CMD_ENABLE_PC_MODE = 0xF000,
            USB_CMD_SET_INPUT = 0xF001,
            USB_CMD_SET_OUTPUT = 0xF002,
            USB_CMD_SET_EXAM = 0xF003,
            USB_CMD_SET_DB_FREQ = 0xF004,
            USB_CMD_ENABLE_CHANNEL = 0xF005,
            USB_CMD_SET_PULSED_MODE = 0xF006,
            USB_CMD_READ_LAST_ERROR = 0xF007,
            USB_CMD_GAIN = 0xF008,
            USB_CMD_ADCT = 0xF009,
            USB_CMD_SD_MODE = 0xF00A,

            /// <summary>
            /// Read and write calibration codes pair up with an offset of 0x20: reading slot 3 is
            /// 0xF103 and writing it is 0xF123, and the HF slots follow the same rule from 0xF110
            /// and 0xF130.
            /// </summary>
            USB_CMD_READ_CALIB = 0xF100,
            USB_CMD_READ_CALIB1 = 0xF101,
            USB_CMD_READ_CALIB2 = 0xF102,
            USB_CMD_READ_CALIB3 = 0xF103,
            USB_CMD_READ_CALIB4 = 0xF104,
            USB_CMD_READ_CALIB5 = 0xF105,
            USB_CMD_READ_CALIB6 = 0xF106,
            USB_CMD_READ_CALIB7 = 0xF107,
            USB_CMD_READ_CALIB8 = 0xF108,
            USB_CMD_READ_CALIB9 = 0xF109,
            USB_CMD_READ_CALIB_HF = 0xF110,
            USB_CMD_READ_CALIB_HF1 = 0xF111,
            USB_CMD_READ_CALIB_HF2 = 0xF112,
            USB_CMD_READ_CALIB_HF3 = 0xF113,
            USB_CMD_READ_CALIB_HF4 = 0xF114,
            USB_CMD_READ_CALIB_HF5 = 0xF115,
            USB_CMD_WRITE_CALIB = 0xF120,
            USB_CMD_WRITE_CALIB1 = 0xF121,
            USB_CMD_WRITE_CALIB2 = 0xF122,
            USB_CMD_WRITE_CALIB3 = 0xF123,
            USB_CMD_WRITE_CALIB4 = 0xF124,
            USB_CMD_WRITE_CALIB5 = 0xF125,
            USB_CMD_WRITE_CALIB6 = 0xF126,
            USB_CMD_WRITE_CALIB7 = 0xF127,
            USB_CMD_WRITE_CALIB8 = 0xF128,
            USB_CMD_WRITE_CALIB9 = 0xF129,
            USB_CMD_WRITE_CALIB_HF = 0xF130,
            USB_CMD_WRITE_CALIB_HF1 = 0xF131,
            USB_CMD_WRITE_CALIB_HF2 = 0xF132,
            USB_CMD_WRITE_CALIB_HF3 = 0xF133,
            USB_CMD_WRITE_CALIB_HF4 = 0xF134,
            USB_CMD_WRITE_CALIB_HF5 = 0xF135,

            USB_CMD_STORE_CALIB = 0xF140,
            USB_CMD_RETRIEVE_CALIBRATION = 0xF141,
            USB_CMD_GETSET_CALIBRATION_DATE = 0xF142,
            USB_CMD_GETSET_TRANSDUCER_SERIAL_NUMBER_EEPROM = 0xF143,
            USB_CMD_GETSET_TRANSDUCER_SERIAL_NUMBER_RAM = 0xF144,
            USB_CMD_GET_RETSPL = 0xF200,
            USB_CMD_PULSED_CUSTOM = 0xF206,
            USB_CMD_DIRECTORY_SD = 0xF207,
            USB_CMD_LIST_SD = 0xF208,
            USB_CMD_WORD_SD = 0xF209,
            USB_CMD_SET_SD_DIRECTORY_LIST = 0xF20A,
            USB_CMD_INFO_SD = 0xF20B,
            USB_CMD_BUZZER = 0xF20C,
            USB_CMD_POSITION_SD = 0xF20D,
            USB_CMD_MONITOR = 0xF20E,
            USB_CMD_TALKBACK = 0xF20F,
            USB_CMD_MONITOR_TYPE = 0xF210,
            USB_CMD_MHA_FILTER = 0xF211,
            USB_CMD_EQ_FILTER = 0xF212,
            USB_CMD_INIT_EXT_IO = 0xF213,
            USB_CMD_SET_EXT_OUT = 0xF214,
            USB_CMD_GET_EXT_INPUT = 0xF215,
            USB_CMD_GO_TO_WORD_SD = 0xF216,
            USB_CMD_GET_OPTIONS = 0xF217,
            USB_CMD_SET_OPTIONS = 0xF218,
            USB_CMD_CALIBRATION_EXPIRY_DATE = 0xF219,
            USB_CMD_CALIBRATED_TRANSDUCER_BY_OUTPUT = 0xF21A,
            USB_CMD_DIRECTORY_NAME_SD = 0xF21B,
            USB_CMD_GET_LIST_DESCRIPTION_SD = 0xF21C,
            USB_CMD_GET_SD_WORDS = 0xF21D,
            USB_CMD_SISI_STATUS = 0xF21F,
            USB_CMD_FW_REV_DATE_INFO = 0xF220,
            USB_CMD_BT_INFO = 0xF221,
            USB_CMD_BEEP_TRIGGER = 0xF222,
            USB_CMD_SOFTWARE_COMPATIBILITY_INDEX = 0xF223,
            USB_CMD_GET_CALIB_PWD = 0xF224,
            USB_CMD_SET_CALIB_PWD = 0xF225,
            USB_CMD_SET_VOLUME_MONITOR_AUX = 0xF226,
            USB_CMD_GETSET_AE_MODE = 0xF228,
            USB_CMD_SELECT_SPEECH_MIC = 0xF229,
            USB_CMD_GET_SPEECH_UPPER_LIMIT = 0xF22A,
            USB_CMD_SET_SPEECH_UPPER_LIMIT = 0xF22B,

            /// <summary>
            /// The 0xF8xx block is kept for the impedance probe and pump commands.
            /// </summary>
            USB_CMD_IMP_SET_PROBE_PARAMS = 0xF800,
            USB_CMD_IMP_INIT_PROBE = 0xF801, 
            USB_CMD_IMP_GET_PROBE_STATUS = 0xF802,
            USB_CMD_IMP_GET_PROBE_STREAM_DATA = 0xF803,
            USB_CMD_IMP_INIT_PRESSURE = 0xF804,
            USB_CMD_IMP_SET_PUMP_PARAMS = 0xF805,
            USB_CMD_IMP_GET_PUMP_DATA = 0xF806,
            USB_CMD_IMP_SET_PUMP_CALIB = 0xF807,
            USB_CMD_IMP_PROBE_SET_LEDS = 0xF808,
            USB_CMD_IMP_PROBE_REVISION = 0xF809,
            USB_CMD_IMP_ACTIVATE_STIMULUS = 0xF80A,
            USB_CMD_IMP_GET_PARAMS = 0xF80B,
            USB_CMD_IMP_SET_PARAMS = 0xF80C,
            USB_CMD_IMP_STORE_PARAMS = 0xF80D,
            USB_CMD_IMP_RETRIEVE_PARAMS = 0xF80E,
            USB_CMD_IMP_DEFAULT_PARAMS = 0xF80F,
            USB_CMD_IMP_RESET_PARAMS = 0xF810,
            USB_CMD_IMP_GET_RETSPL = 0xF811,
            USB_CMD_IMP_GETSET_PROBETONE_CALIBRATION = 0xF812,
            USB_CMD_IMP_SET_DEFAULT_COMPLIANCE_CALIBRATION = 0xF813,
            USB_CMD_IMP_GETSET_IPSICONTRA_CALIBRATION = 0xF814,

            /// <summary>
            /// The 0xFFxx block holds service and low-level commands such as serial number writes,
            /// flash, EEPROM and register access, and device restart.
            /// </summary>
            USB_CMD_WRITE_SERIAL_NUMBER = 0xFF00,
            USB_CMD_TOGGLE_MASS_STORAGE = 0xFF01,
            USB_CMD_START_LINEARIZATION_CH1 = 0xFF02,
            USB_CMD_START_LINEARIZATION_CH2 = 0xFF03,
            USB_CMD_STORE_LINEARIZATION = 0xFF04,
            USB_CMD_RESET_LINEARIZATION = 0xFF05,
            USB_CMD_LINEARIZATION_STATUS = 0xFF06,
            USB_CMD_READ_LINEARIZATION_CH1 = 0xFF07,
            USB_CMD_READ_LINEARIZATION_CH2 = 0xFF08,
            USB_CMD_READ_FEATURES= 0xFF09,
            USB_CMD_READ_MAX_SPL_SCHEDA= 0xFF0A,
            USB_CMD_START_LINEARIZATION=0xFF0B,
            USB_CMD_READ_LINEARIZATION=0xFF0C,
            USB_CMD_LED_COLOR_INTENSITY=0xFF10,
            USB_CMD_BACKLIGHT_INTENSITY=0xFF11,
            USB_CMD_GET_BT_INFO = 0xFF12,
            USB_CMD_START_BT_TEST = 0xFF13,
            USB_CMD_GET_BT_PRINTER_STATUS = 0xFF14,
            USB_CMD_GET_POWER_SUPPLY_INFO = 0xFF15,            
            USB_CMD_RESTART_DEVICE = 0xFF16,
            USB_CMD_GET_ANALOG_INPUT_READING = 0xFF17,
            USB_CMD_GETSET_ANALOG_INPUT_THRESHOLD = 0xFF18,
            USB_CMD_GET_BT_MODULE_INFO = 0xFF19,
            /// <summary>
            /// 0xFF5A stands apart from the running sequence of this block, so the codes between
            /// 0xFF19 and 0xFF5A are not free by implication.
            /// </summary>
            USB_CMD_TOGGLE_BOOTMODE = 0xFF5A,

            USB_CMD_FLASH_UNLOCK = 0xFF80,
            USB_CMD_FLASH_LOCK = 0xFF81,
            USB_CMD_FLASH_READ = 0xFF82,
            USB_CMD_FLASH_WRITE = 0xFF83,
            USB_CMD_FLASH_ERASE = 0xFF84,
            USB_CMD_EEPROM_READ = 0xFF87,
            USB_CMD_EEPROM_WRITE = 0xFF88,
            USB_CMD_SET_LEDS = 0xFF8A,
            USB_CMD_SET_TEST_MODE = 0xFF8B,
            USB_CMD_RESET_EEPROM = 0xFF8C,
            USB_CMD_SET_HARDWARE_MODEL = 0xFF8D,
            USB_CMD_SET_RAM_FEATURE = 0xFF8E,
            USB_CMD_SET_BLE_PROGRAMMING_FEATURE = 0xFF8F,

            USB_CMD_DISK_IOCTL = 0xFF90,
            USB_CMD_BOOTLOADER_REVISION = 0xFF91,
            USB_CMD_REGISTER_READ = 0xFF92,
            USB_CMD_REGISTER_WRITE = 0xFF93,

            /// <summary>
            /// The highest code in the list; it asks for the protocol revision that CompProt holds.
            /// </summary>
            USB_CMD_GET_PROTOCOL_REV = 0xFFF0
        }
    }

}
