/*
 * Holds one decoded snapshot of an audiometer board's state. It covers two parallel channels
 * (levels, frequency, routing, signal flags, VU meter), board-wide inputs, player state, and flags
 * that only some board layouts report. Four constructors each take one raw status struct layout
 * (base, Rev4, Timpani, Triangle) and unpack it with shifts and masks; values a layout does not
 * carry are forced to fixed values or left at their defaults. Every property setter stores its
 * value and then raises BoardStatusPropertyChanged with the property name and new value, even when
 * the value did not change. DeepClone copies an instance by writing it through
 * BoardStatusSerializer into a memory stream and reading it back.
 */
using System;
using System.IO;

namespace WelvoVex
{
    public class BoardStatus
    {
        /// <summary>
        /// Board-wide values taken from the status struct's own stato1 and Exam_mode fields; the
        /// constructors hold the bit positions.
        /// </summary>
        private bool m_pcMode;
        private byte m_examMode;

        /// <summary>
        /// Channel 1 state. Each field has a _ch2 twin below, filled by the same rule from the ch2
        /// sub-struct. The dB level is a float because the constructors divide the raw value by 10.
        /// </summary>
        private short m_dBHL_ch1;
        private float m_dB_ch1;
        private short m_freq_ch1;
        private INPUT m_input_ch1;
        private int m_MHA_ch1;
        private int m_eq_ch1;
        private OUTPUT m_output_ch1;
        private TRANSDUCERS m_transducer_ch1;
        private SIDE m_side_ch1;
        private int m_signal_ch1;
        private PULSED_MODE m_pulsato_ch1;
        private bool m_on_ch1;
        private bool m_HF_ch1;
        /// <summary>
        /// Channel 2 mirror of the channel 1 fields; no constructor mixes data between the two
        /// channels.
        /// </summary>
        private short m_dBHL_ch2;
        private float m_dB_ch2;
        private short m_freq_ch2;
        private INPUT m_input_ch2;
        private int m_MHA_ch2;
        private int m_eq_ch2;
        private OUTPUT m_output_ch2;
        private TRANSDUCERS m_transducer_ch2;
        private SIDE m_side_ch2;
        private int m_signal_ch2;
        private PULSED_MODE m_pulsato_ch2;
        private bool m_on_ch2;
        private bool m_HF_ch2;
        /// <summary>
        /// Push-button states are stored as 0 or 1 rather than bool. The Timpani constructor
        /// inverts the raw bit, and the Timpani and Triangle constructors always leave button 2 at
        /// 0.
        /// </summary>
        private int m_pulsante1;
        private int m_pulsante2;
        /// <summary>
        /// Raw VU meter bytes, copied unchanged from each channel sub-struct by every constructor.
        /// </summary>
        private byte m_vumeter1;
        private byte m_vumeter2;

        /// <summary>
        /// Player state: only the low four bits of play_status are kept, and the Triangle layout is
        /// not read for it.
        /// </summary>
        private PLAYER_STATUS m_playerStatus;
        private int m_playerIndex;
        /// <summary>
        /// Set from bit 0 of the board-level stato1 in every decoding constructor; any nonzero
        /// result counts as true.
        /// </summary>
        private bool m_hasErrors;

        /*Firmware rev>= 4 */
        private MONITOR_TYPE m_monitorType;
        /// <summary>
        /// Presence flags decoded only from the Rev4 layout; Timpani and Triangle force them false,
        /// and the base layout leaves them at false.
        /// </summary>
        private bool m_isSDPresent;
        private bool m_areMonitorHeadphonesPresent;
        private bool m_isTalkoverPresent;

        /*Timpani*/
        private bool m_isCustomPulsed;
        /// <summary>
        /// None of the decoding constructors assigns the custom pulse values, so after construction
        /// they stay false and 0 until their setters are called.
        /// </summary>
        private int m_customPulseOnTime;
        private int m_customPulseOffTime;
        /// <summary>
        /// Power, docking and USB flags come from the Timpani or Triangle inputs (Triangle forces
        /// docking false); the base and Rev4 layouts leave them false.
        /// </summary>
        private bool m_isPowerButtonOn;
        private bool m_isDockingPresent;
        private bool m_isConnectedToUsb;

        /*Triangle*/
        private bool m_key1;
        /// <summary>
        /// Triangle-only controls: four keys and two knob values, all left false or 0 by the other
        /// constructors.
        /// </summary>
        private bool m_key2;
        private bool m_key3;
        private bool m_key4;
        private int m_knob1;
        private int m_knob2;

        /// <summary>
        /// Raised synchronously from every setter, so handlers run before the assignment returns,
        /// and an exception thrown by a handler reaches the code that set the property. The
        /// arguments carry a string literal name, which does not follow a property rename.
        /// </summary>
        public event EventHandler<DevicePropertyChangedEventArgs> BoardStatusPropertyChanged;

        #region Properties
        /// <summary>
        /// tells if PC is in charge of controlling
        /// </summary>
        public bool PCMode
        {
            get
            {
                return m_pcMode;
            }
            set
            {
                // The value is stored first and then announced, so a handler that reads the
                // property back sees the new value; every setter below keeps this order.
                m_pcMode = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("PCMode", m_pcMode));
            }
        }

        /// <summary>
        /// tells if device exam mode
        /// </summary>
        public byte ExamMode
        {
            get
            {
                // Copied from Exam_mode without any decoding in all four layouts.
                return m_examMode;
            }
            set
            {
                m_examMode = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("ExamMode", m_examMode));
            }
        }

        /// <summary>
        /// HL level
        /// </summary>
        public short DBHL_ch1
        {
            get
            {
                return m_dBHL_ch1;
            }
            set
            {
                // Only a cast to short is applied here, with no scaling, unlike DB_ch1.
                m_dBHL_ch1 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("DBHL_ch1", m_dBHL_ch1));
            }
        }

        /// <summary>
        /// SPL level
        /// </summary>
        public float DB_ch1
        {
            get
            {
                // Level in dB with one decimal place, built as the raw tenths value divided by 10.
                return m_dB_ch1;
            }
            set
            {
                m_dB_ch1 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("DB_ch1", m_dB_ch1));
            }
        }

        /// <summary>
        /// Frequency
        /// </summary>
        public short Freq_ch1
        {
            get
            {
                // Raw freq is cast to short. If that field is wider than 16 bits, the default
                // unchecked cast wraps values above 32767, so 40000 would become -25536.
                return m_freq_ch1;
            }
            set
            {
                m_freq_ch1 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("Freq_ch1", m_freq_ch1));
            }
        }

        /// <summary>
        /// Input
        /// </summary>
        public INPUT Input_ch1
        {
            get
            {
                // The base layout keeps only the low nibble of input_type; the other layouts cast
                // the whole field. An enum cast does not validate, so undefined INPUT values pass
                // through.
                return m_input_ch1;
            }
            set
            {
                m_input_ch1 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("Input_ch1", m_input_ch1));
            }
        }

        /// <summary>
        /// MHA
        /// </summary>
        public int MHA_ch1
        {
            get
            {
                // Three bits wide, so 0 to 7 in the base, Rev4 and Timpani layouts; the Triangle
                // constructor sets 0.
                return m_MHA_ch1;
            }
            set
            {
                m_MHA_ch1 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("MHA_ch1", m_MHA_ch1));
            }
        }

        /// <summary>
        /// EQ
        /// </summary>
        public int Eq_ch1
        {
            get
            {
                // A single bit stored as 0 or 1; Triangle forces 0.
                return m_eq_ch1;
            }
            set
            {
                m_eq_ch1 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("Eq_ch1", m_eq_ch1));
            }
        }

        /// <summary>
        /// Output
        /// </summary>
        public OUTPUT Output_ch1
        {
            get
            {
                // Taken from the high nibble of trasduttore_out in the base layout and from
                // output_type in the others.
                return m_output_ch1;
            }
            set
            {
                m_output_ch1 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("Output_ch1", m_output_ch1));
            }
        }

        /// <summary>
        /// Transducer
        /// </summary>
        public TRANSDUCERS Transducer_ch1
        {
            get
            {
                // Taken from the low nibble of trasduttore_out in the base layout and from
                // trasduttore in the others.
                return m_transducer_ch1;
            }
            set
            {
                m_transducer_ch1 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("Transducer_ch1", m_transducer_ch1));
            }
        }

        /// <summary>
        /// Side
        /// </summary>
        public SIDE Side_ch1
        {
            get
            {
                // Two bits, at bits 3-4 of the channel stato1 in the base layout and bits 4-5 in
                // the others; a Triangle board never yields Bilateral here.
                return m_side_ch1;
            }
            set
            {
                m_side_ch1 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("Side_ch1", m_side_ch1));
            }
        }

        /// <summary>
        /// Signal
        /// </summary>
        public int Signal_ch1
        {
            get
            {
                // Bit 0 of the channel stato1 in every layout, stored as 0 or 1.
                return m_signal_ch1;
            }
            set
            {
                m_signal_ch1 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("Signal_ch1", m_signal_ch1));
            }
        }

        /// <summary>
        /// Pulsated mode
        /// </summary>
        public PULSED_MODE Pulsato_ch1
        {
            get
            {
                // Two bits wide in the base layout (0-3) and three bits in the other layouts
                // (0-7), so the base layout cannot express modes above 3.
                return m_pulsato_ch1;
            }
            set
            {
                m_pulsato_ch1 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("Pulsato_ch1", m_pulsato_ch1));
            }
        }

        /// <summary>
        /// Output audible
        /// </summary>
        public bool On_ch1
        {
            get
            {
                // Bit 6 of the channel stato1 in the base layout, bit 7 in the others.
                return m_on_ch1;
            }
            set
            {
                m_on_ch1 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("On_ch1", m_on_ch1));
            }
        }

        /// <summary>
        /// High frequency
        /// </summary>
        public bool HF_ch1
        {
            get
            {
                // Bit 5 in the base layout, bit 6 in Rev4 and Timpani, and always false for
                // Triangle.
                return m_HF_ch1;
            }
            set
            {
                m_HF_ch1 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("HF_ch1", m_HF_ch1));
            }
        }

        /// <summary>
        /// HL level
        /// </summary>
        public short DBHL_ch2
        {
            // The channel 2 properties from here repeat the channel 1 rules, each read from
            // status.ch2.
            get
            {
                return m_dBHL_ch2;
            }
            set
            {
                m_dBHL_ch2 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("DBHL_ch2", m_dBHL_ch2));
            }
        }

        /// <summary>
        /// SPL level
        /// </summary>
        public float DB_ch2
        {
            get
            {
                return m_dB_ch2;
            }
            set
            {
                m_dB_ch2 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("DB_ch2", m_dB_ch2));
            }
        }

        /// <summary>
        /// Frequency
        /// </summary>
        public short Freq_ch2
        {
            get
            {
                return m_freq_ch2;
            }
            set
            {
                m_freq_ch2 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("Freq_ch2", m_freq_ch2));
            }
        }

        /// <summary>
        /// Input
        /// </summary>
        public INPUT Input_ch2
        {
            get
            {
                return m_input_ch2;
            }
            set
            {
                m_input_ch2 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("Input_ch2", m_input_ch2));
            }
        }

        /// <summary>
        /// MHA
        /// </summary>
        public int MHA_ch2
        {
            get
            {
                return m_MHA_ch2;
            }
            set
            {
                m_MHA_ch2 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("MHA_ch2", m_MHA_ch2));
            }
        }

        /// <summary>
        /// EQ
        /// </summary>
        public int Eq_ch2
        {
            get
            {
                return m_eq_ch2;
            }
            set
            {
                m_eq_ch2 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("Eq_ch2", m_eq_ch2));
            }
        }

        /// <summary>
        /// Output
        /// </summary>
        public OUTPUT Output_ch2
        {
            get
            {
                return m_output_ch2;
            }
            set
            {
                m_output_ch2 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("Output_ch2", m_output_ch2));
            }
        }

        /// <summary>
        /// Transducer
        /// </summary>
        public TRANSDUCERS Transducer_ch2
        {
            get
            {
                return m_transducer_ch2;
            }
            set
            {
                m_transducer_ch2 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("Transducer_ch2", m_transducer_ch2));
            }
        }

        /// <summary>
        /// Side
        /// </summary>
        public SIDE Side_ch2
        {
            get
            {
                return m_side_ch2;
            }
            set
            {
                m_side_ch2 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("Side_ch2", m_side_ch2));
            }
        }

        /// <summary>
        /// Signal
        /// </summary>
        public int Signal_ch2
        {
            get
            {
                return m_signal_ch2;
            }
            set
            {
                m_signal_ch2 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("Signal_ch2", m_signal_ch2));
            }
        }

        /// <summary>
        /// Pulsated mode
        /// </summary>
        public PULSED_MODE Pulsato_ch2
        {
            get
            {
                return m_pulsato_ch2;
            }
            set
            {
                m_pulsato_ch2 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("Pulsato_ch2", m_pulsato_ch2));
            }
        }

        /// <summary>
        /// Output audible
        /// </summary>
        public bool On_ch2
        {
            get
            {
                return m_on_ch2;
            }
            set
            {
                m_on_ch2 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("On_ch2", m_on_ch2));
            }
        }

        /// <summary>
        /// High frequency
        /// </summary>
        public bool HF_ch2
        {
            get
            {
                return m_HF_ch2;
            }
            set
            {
                m_HF_ch2 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("HF_ch2", m_HF_ch2));
            }
        }

        /// <summary>
        /// Push Button 1 state
        /// </summary>
        public int Pulsante1
        {
            get
            {
                // Base and Rev4 read bit 0 of ingressi as is; Timpani inverts that bit, and
                // Triangle reads bit 4 of input_state.
                return m_pulsante1;
            }
            set
            {
                m_pulsante1 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("Pulsante1", m_pulsante1));
            }
        }

        /// <summary>
        /// Push Button 2 state
        /// </summary>
        public int Pulsante2
        {
            get
            {
                // Only the base and Rev4 layouts supply it, from bit 1 of ingressi.
                return m_pulsante2;
            }
            set
            {
                m_pulsante2 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("Pulsante2", m_pulsante2));
            }
        }

        /// <summary>
        /// Volumeter 1 state
        /// </summary>
        public byte Vumeter1
        {
            get
            {
                return m_vumeter1;
            }
            set
            {
                m_vumeter1 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("Vumeter1", m_vumeter1));
            }
        }

        /// <summary>
        /// Volumeter 2 state
        /// </summary>
        public byte Vumeter2
        {
            get
            {
                return m_vumeter2;
            }
            set
            {
                m_vumeter2 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("Vumeter2", m_vumeter2));
            }
        }

        /// <summary>
        /// Player state
        /// </summary>
        public PLAYER_STATUS PlayerStatus
        {
            get
            {
                return m_playerStatus;
            }
            set
            {
                m_playerStatus = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("PlayerStatus", m_playerStatus));
            }
        }

        /// <summary>
        /// Current playing wave index
        /// </summary>
        public int PlayerIndex
        {
            get
            {
                // Copied from play_index by the base and Rev4 constructors; Timpani and Triangle
                // set 0, so a 0 here does not show whether an index was reported.
                return m_playerIndex;
            }
            set
            {
                m_playerIndex = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("PlayerIndex", m_playerIndex));
            }
        }

        /// <summary>
        /// Tells if SW must reload params
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return m_hasErrors;
            }
            set
            {
                m_hasErrors = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("HasErrors", m_hasErrors));
            }
        }
        #endregion

        /*Firmware rev>= 4*/
        #region Properties fw>=4
        /// <summary>
        /// Let SW know which type of monitor is currently connected
        /// </summary>
        public MONITOR_TYPE MonitorType
        {
            get
            {
                // Decoded from bits 4-6 of stato1 only by the Rev4 constructor; the others set
                // NOT_DEFINED.
                return m_monitorType;
            }
            set
            {
                m_monitorType = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("MonitorType", m_monitorType));
            }
        }

        /// <summary>
        /// Let SW know when an SD is inserted in the slot
        /// </summary>
        public bool IsSDPresent
        {
            get
            {
                return m_isSDPresent;
            }
            set
            {
                m_isSDPresent = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("IsSDPresent", m_isSDPresent));
            }
        }

        /// <summary>
        /// Let SW know when monitor headphones are taken out of the stand
        /// </summary>
        public bool IsMonitorHeadphonesPresent
        {
            // Rev4 reads this from bit 15 of ingressi; talk-over presence comes from bit 12.
            get
            {
                return m_areMonitorHeadphonesPresent;
            }
            set
            {
                m_areMonitorHeadphonesPresent = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("IsMonitorHeadphonesPresent", m_areMonitorHeadphonesPresent));
            }
        }

        /// <summary>
        /// Let SW know when Talk-Over headphones are taken out of the stand
        /// </summary>
        public bool IsTalkoverPresent
        {
            get
            {
                return m_isTalkoverPresent;
            }
            set
            {
                m_isTalkoverPresent = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("IsTalkoverPresent", m_isTalkoverPresent));
            }
        }
        #endregion

        /*TIMPANI*/
        #region Timpani

        /// <summary>
        /// Let SW know whether pules waveform is Custom or Ternary
        /// </summary>
        public bool IsCustomPulsed
        {
            get
            {
                return m_isCustomPulsed;
            }
            set
            {
                m_isCustomPulsed = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("IsCustomPulsed", m_isCustomPulsed));
            }
        }

        /// <summary>
        /// If IsCustomPulsed is true, holds the Custom Pulsed waveform ON period value (in msec)
        /// </summary>
        public int CustomPulseOnTime
        {
            get
            {
                return m_customPulseOnTime;
            }
            set
            {
                m_customPulseOnTime = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("CustomPulseOnTime", m_customPulseOnTime));
            }
        }

        /// <summary>
        /// If IsCustomPulsed is true, holds the Custom Pulsed waveform OFF period value (in msec)
        /// </summary>
        public int CustomPulseOffTime
        {
            get
            {
                return m_customPulseOffTime;
            }
            set
            {
                m_customPulseOffTime = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("CustomPulseOffTime", m_customPulseOffTime));
            }
        }

        /// <summary>
        /// Let SW know when the hardware Power Button is press or releases
        /// </summary>
        public bool IsPowerButtonOn
        {
            get
            {
                // Timpani treats a clear bit 1 of ingressi as on, while Triangle treats a set bit
                // 5 of input_state as on.
                return m_isPowerButtonOn;
            }
            set
            {
                m_isPowerButtonOn = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("IsPowerButtonOn", m_isPowerButtonOn));
            }
        }

        /// <summary>
        /// Indicates if Timpani is connected with Docking Station
        /// </summary>
        public bool IsDockingPresent
        {
            get
            {
                // Only Timpani decodes it, as true when bit 2 of ingressi is clear.
                return m_isDockingPresent;
            }
            set
            {
                m_isDockingPresent = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("IsDockingPresent", m_isDockingPresent));
            }
        }

        /// <summary>
        /// Indicates if Timpani has an USB plugged in
        /// </summary>
        public bool IsConnectedToUsb
        {
            get
            {
                // Unlike its power and docking bits, Timpani reads this bit 3 as active-high;
                // Triangle uses bit 6 of input_state.
                return m_isConnectedToUsb;
            }
            set
            {
                m_isConnectedToUsb = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("IsConnectedToUsb", m_isConnectedToUsb));
            }
        }
        #endregion

        /*TRIANGLE*/
        #region Traingle

        /// <summary>
        /// Key1 Status
        /// </summary>
        public bool Key1
        {
            get
            {
                // Bit 0 of input_state; Key2 to Key4 follow at bits 1 to 3.
                return m_key1;
            }
            set
            {
                m_key1 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("Key1", m_key1));
            }
        }

        /// <summary>
        /// Key2 Status
        /// </summary>
        public bool Key2
        {
            get
            {
                return m_key2;
            }
            set
            {
                m_key2 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("Key2", m_key2));
            }
        }

        /// <summary>
        /// Key3 Status
        /// </summary>
        public bool Key3
        {
            get
            {
                return m_key3;
            }
            set
            {
                m_key3 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("Key3", m_key3));
            }
        }

        /// <summary>
        /// Key4 Status
        /// </summary>
        public bool Key4
        {
            get
            {
                return m_key4;
            }
            set
            {
                m_key4 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("Key4", m_key4));
            }
        }

        /// <summary>
        /// Knob1 Status
        /// </summary>
        public int Knob1
        {
            get
            {
                // Filled from knob0, and Knob2 from knob1, both copied without scaling.
                return m_knob1;
            }
            set
            {
                m_knob1 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("Knob1", m_knob1));
            }
        }

        /// <summary>
        /// Knob2 Status
        /// </summary>
        public int Knob2
        {
            get
            {
                return m_knob2;
            }
            set
            {
                m_knob2 = value;
                BoardStatusPropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs("Knob2", m_knob2));
            }
        }
        #endregion

        /// <summary>
        /// Default Ctor
        /// </summary>
        public BoardStatus()
        {

        }

        /// <summary>
        /// Set props from BoardAudiometerStatus
        /// </summary>
        public BoardStatus(BoardAudiometerStatus status)
        {
            // Every assignment here goes through a setter, but no handler can be attached before
            // the constructor returns, so no events fire during decoding. Shift binds tighter than
            // &, so this reads bit 1 of stato1.
            PCMode = (status.stato1 >> 1 & 0x1) == 1;
            ExamMode = status.Exam_mode;
            DBHL_ch1 = (short)(status.ch1.dbhl);
            // The cast applies to the raw value before the division, keeping the tenths: a raw 655
            // gives 65.5, where integer division would give 65.
            DB_ch1 = (float)(status.ch1.db) / 10;
            Freq_ch1 = (short)(status.ch1.freq);
            // input_type packs three values: the low nibble is the input, bits 4-6 the MHA number
            // and bit 7 the Eq flag. For example, 0xA3 gives input 3, MHA 2 and Eq 1.
            Input_ch1 = (INPUT)(status.ch1.input_type & 0x0F);
            MHA_ch1 = (status.ch1.input_type >> 4) & 0x7;
            Eq_ch1 = (status.ch1.input_type >> 7) & 0x1;
            // trasduttore_out holds the output in its high nibble and the transducer in its low
            // nibble, so 0x21 gives output 2 and transducer 1.
            Output_ch1 = (OUTPUT)(status.ch1.trasduttore_out >> 4);
            Transducer_ch1 = (TRANSDUCERS)(status.ch1.trasduttore_out & 0x0F);
            // Channel stato1 in this layout: bit 0 signal, bits 1-2 pulsed mode, bits 3-4 side,
            // bit 5 HF, bit 6 on. A value of 0x4B yields signal 1, pulsed 1, side 1, HF false and
            // on true.
            Side_ch1 = (SIDE)((status.ch1.stato1 >> 3) & 0x3);
            Signal_ch1 = status.ch1.stato1 & 0x1;
            Pulsato_ch1 = (PULSED_MODE)((status.ch1.stato1 >> 1) & 0x3);
            HF_ch1 = ((status.ch1.stato1 >> 5) & 0x01) == 1;
            On_ch1 = ((status.ch1.stato1 >> 6) & 0x01) == 1;
            DBHL_ch2 = (short)(status.ch2.dbhl);
            DB_ch2 = (float)(status.ch2.db) / 10;
            Freq_ch2 = (short)(status.ch2.freq);
            Input_ch2 = (INPUT)(status.ch2.input_type & 0x0F);
            MHA_ch2 = (status.ch2.input_type >> 4) & 0x7;
            Eq_ch2 = (status.ch2.input_type >> 7) & 0x1;
            Output_ch2 = (OUTPUT)(status.ch2.trasduttore_out >> 4);
            Transducer_ch2 = (TRANSDUCERS)(status.ch2.trasduttore_out & 0x0F);
            Side_ch2 = (SIDE)((status.ch2.stato1 >> 3) & 0x3);
            Signal_ch2 = status.ch2.stato1 & 0x1;
            Pulsato_ch2 = (PULSED_MODE)((status.ch2.stato1 >> 1) & 0x3);
            On_ch2 = ((status.ch2.stato1 >> 6) & 0x01) == 1;
            HF_ch2 = ((status.ch2.stato1 >> 5) & 0x01) == 1;
            // ingressi bits 0 and 1 give the two push buttons as 0 or 1.
            Pulsante1 = status.ingressi & 0x1;
            Pulsante2 = (status.ingressi >> 1) & 0x1;
            Vumeter1 = status.ch1.vumeter;
            Vumeter2 = status.ch2.vumeter;
            // Masking to the low nibble limits the value to 0-15 before the enum cast.
            PlayerStatus = (PLAYER_STATUS)(status.play_status & 0xF);
            PlayerIndex = status.play_index;
            HasErrors = (status.stato1 & 0x1) != 0;
            // This layout is not read for a monitor type, so it is fixed at NOT_DEFINED; the SD,
            // headphone, Timpani and Triangle values stay at their defaults.
            MonitorType = MONITOR_TYPE.NOT_DEFINED;
        }

        /// <summary>
        /// Set props from BoardAudiometerStatus_Rev4
        /// </summary>
        public BoardStatus(BoardAudiometerStatus_Rev4 status)
        {
            PCMode = (status.stato1 >> 1 & 0x1) == 1;
            // Rev4 packs more into the board stato1: bit 0 errors, bit 1 PC mode, bits 4-6 monitor
            // type, bit 7 SD card. A value of 0xA3 gives errors, PC mode, monitor type 2 and SD
            // present.
            MonitorType = (MONITOR_TYPE)((status.stato1 >> 4) & 0x7);
            IsSDPresent = (status.stato1 >> 7 & 0x1) == 1;
            ExamMode = status.Exam_mode;
            Pulsante1 = status.ingressi & 0x1;
            Pulsante2 = (status.ingressi >> 1) & 0x1;
            // Talk-over and monitor headphone presence sit at bits 12 and 15 of ingressi, beside
            // the push buttons at bits 0 and 1.
            IsTalkoverPresent = (status.ingressi >> 12 & 0x1) == 1;
            IsMonitorHeadphonesPresent = (status.ingressi >> 15 & 0x1) == 1;
            Vumeter1 = status.ch1.vumeter;
            Vumeter2 = status.ch2.vumeter;
            PlayerStatus = (PLAYER_STATUS)(status.play_status & 0xF);
            PlayerIndex = status.play_index;
            HasErrors = (status.stato1 & 0x1) != 0;

            /***CHANNEL 1***/
            DBHL_ch1 = (short)(status.ch1.dbhl);
            DB_ch1 = (float)(status.ch1.db) / 10;
            Freq_ch1 = (short)(status.ch1.freq);
            // Input, output and transducer arrive as separate whole fields, so no nibble masking
            // is applied and each raw value is cast straight to its enum.
            Input_ch1 = (INPUT)status.ch1.input_type;
            Output_ch1 = (OUTPUT)status.ch1.output_type;
            Transducer_ch1 = (TRANSDUCERS)status.ch1.trasduttore;
            // Rev4 channel stato1: bit 0 signal, bits 1-3 pulsed mode, bits 4-5 side, bit 6 HF,
            // bit 7 on. A value of 0x95 gives signal 1, pulsed 2, side 1, HF false and on true.
            Signal_ch1 = status.ch1.stato1 & 0x1;
            Pulsato_ch1 = (PULSED_MODE)((status.ch1.stato1 >> 1) & 0x7);
            Side_ch1 = (SIDE)((status.ch1.stato1 >> 4) & 0x3);
            HF_ch1 = ((status.ch1.stato1 >> 6) & 0x01) == 1;
            On_ch1 = ((status.ch1.stato1 >> 7) & 0x01) == 1;
            // MHA and Eq sit in stato2, with MHA at bits 1-3 and Eq at bit 0, so a stato2 of 0x0B
            // gives MHA 5 and Eq 1.
            MHA_ch1 = (status.ch1.stato2 >> 1) & 0x07;
            Eq_ch1 = status.ch1.stato2 & 0x01;
            /***CHANNEL 1***/

            /***CHANNEL 2***/
            DBHL_ch2 = (short)(status.ch2.dbhl);
            // Channel 2 uses exactly the channel 1 bit layout, read from ch2.
            DB_ch2 = (float)(status.ch2.db) / 10;
            Freq_ch2 = (short)(status.ch2.freq);
            Input_ch2 = (INPUT)status.ch2.input_type;
            Output_ch2 = (OUTPUT)status.ch2.output_type;
            Transducer_ch2 = (TRANSDUCERS)status.ch2.trasduttore;
            Signal_ch2 = status.ch2.stato1 & 0x1;
            Pulsato_ch2 = (PULSED_MODE)((status.ch2.stato1 >> 1) & 0x7);
            Side_ch2 = (SIDE)((status.ch2.stato1 >> 4) & 0x3);
            HF_ch2 = ((status.ch2.stato1 >> 6) & 0x01) == 1;
            On_ch2 = ((status.ch2.stato1 >> 7) & 0x01) == 1;
            MHA_ch2 = (status.ch2.stato2 >> 1) & 0x07;
            Eq_ch2 = status.ch2.stato2 & 0x01;
            /***CHANNEL 2***/
        }

        /// <summary>
        /// Set props from BoardAudiometerStatus_Timpani
        /// </summary>
        public BoardStatus(BoardAudiometerStatus_Timpani status)
        {
            PCMode = (status.stato1 >> 1 & 0x1) == 1;
            // Monitor type, SD card, talk-over and headphone presence are not read from this
            // layout and are set to fixed values.
            MonitorType = MONITOR_TYPE.NOT_DEFINED;
            IsSDPresent = false;
            ExamMode = status.Exam_mode;
            // Timpani inputs are active-low for the push button, power and docking bits but
            // active-high for USB. An ingressi of 0x08 gives Pulsante1 1, power on, docking
            // present and USB connected, while 0x07 gives the opposite on all four.
            Pulsante1 = (status.ingressi & 0x1) == 0 ? 1 : 0;
            // No second push button is decoded for this layout.
            Pulsante2 = 0;
            IsPowerButtonOn = (status.ingressi >> 1 & 0x1) == 0;
            IsDockingPresent = (status.ingressi >> 2 & 0x1) == 0;
            IsConnectedToUsb = (status.ingressi >> 3 & 0x1) == 1;
            IsTalkoverPresent = false;
            IsMonitorHeadphonesPresent = false;
            Vumeter1 = status.ch1.vumeter;
            Vumeter2 = status.ch2.vumeter;
            PlayerStatus = (PLAYER_STATUS)(status.play_status & 0xF);
            // play_index is not read, so the index is reported as 0.
            PlayerIndex = 0;
            HasErrors = (status.stato1 & 0x1) != 0;

            /***CHANNEL 1***/
            DBHL_ch1 = (short)(status.ch1.dbhl);
            // Channel decoding from here on matches the Rev4 constructor bit for bit.
            DB_ch1 = (float)(status.ch1.db) / 10;
            Freq_ch1 = (short)(status.ch1.freq);
            Input_ch1 = (INPUT)status.ch1.input_type;
            Output_ch1 = (OUTPUT)status.ch1.output_type;
            Transducer_ch1 = (TRANSDUCERS)status.ch1.trasduttore;
            Signal_ch1 = status.ch1.stato1 & 0x1;
            Pulsato_ch1 = (PULSED_MODE)((status.ch1.stato1 >> 1) & 0x7);
            Side_ch1 = (SIDE)((status.ch1.stato1 >> 4) & 0x3);
            HF_ch1 = ((status.ch1.stato1 >> 6) & 0x01) == 1;
            On_ch1 = ((status.ch1.stato1 >> 7) & 0x01) == 1;
            MHA_ch1 = (status.ch1.stato2 >> 1) & 0x07;
            Eq_ch1 = status.ch1.stato2 & 0x01;
            /***CHANNEL 1***/

            /***CHANNEL 2***/
            DBHL_ch2 = (short)(status.ch2.dbhl);
            DB_ch2 = (float)(status.ch2.db) / 10;
            Freq_ch2 = (short)(status.ch2.freq);
            Input_ch2 = (INPUT)status.ch2.input_type;
            Output_ch2 = (OUTPUT)status.ch2.output_type;
            Transducer_ch2 = (TRANSDUCERS)status.ch2.trasduttore;
            Signal_ch2 = status.ch2.stato1 & 0x1;
            Pulsato_ch2 = (PULSED_MODE)((status.ch2.stato1 >> 1) & 0x7);
            Side_ch2 = (SIDE)((status.ch2.stato1 >> 4) & 0x3);
            HF_ch2 = ((status.ch2.stato1 >> 6) & 0x01) == 1;
            On_ch2 = ((status.ch2.stato1 >> 7) & 0x01) == 1;
            MHA_ch2 = (status.ch2.stato2 >> 1) & 0x07;
            Eq_ch2 = status.ch2.stato2 & 0x01;
            /***CHANNEL 2***/
        }

        public BoardStatus(BoardAudiometerStatus_Triangle status)
        {
            // Board flags come from stato1 as in the other layouts: bit 0 errors, bit 1 PC mode.
            HasErrors = (status.stato1 & 0x1) != 0;
            PCMode = (status.stato1 >> 1 & 0x1) == 1;
            MonitorType = MONITOR_TYPE.NOT_DEFINED;
            IsSDPresent = false;
            ExamMode = status.Exam_mode;
            // input_state bits 0-6 hold keys 1-4, the push button, the power button and USB, all
            // active-high. A value of 0x35 gives Key1 and Key3 true, Key2 and Key4 false,
            // Pulsante1 1, power on and USB not connected.
            Key1 = (status.input_state & 0x1) == 0x1;
            Key2 = ((status.input_state >> 1) & 0x1) == 0x1;
            Key3 = ((status.input_state >> 2) & 0x1) == 0x1;
            Key4 = ((status.input_state >> 3) & 0x1) == 0x1;
            Pulsante1 = ((status.input_state >> 4) & 0x1) == 0x1 ? 1 : 0;
            Pulsante2 = 0;
            IsPowerButtonOn = ((status.input_state >> 5) & 0x1) == 0x1;
            IsDockingPresent = false;
            IsConnectedToUsb = ((status.input_state >> 6) & 0x1) == 0x1;
            // The knob numbering shifts by one: knob0 feeds Knob1 and knob1 feeds Knob2.
            Knob1 = status.knob0;
            Knob2 = status.knob1;
            IsTalkoverPresent = false;
            IsMonitorHeadphonesPresent = false;
            Vumeter1 = status.ch1.vumeter;
            Vumeter2 = status.ch2.vumeter;
            // No player data is decoded for this layout, so the status is NOT_DEFINED and the
            // index 0.
            PlayerStatus = PLAYER_STATUS.NOT_DEFINED;
            PlayerIndex = 0;

            /***CHANNEL 1***/
            DBHL_ch1 = (short)(status.ch1.dbhl);
            // Triangle channels share the Rev4 positions for signal, pulsed mode, side and on.
            DB_ch1 = (float)(status.ch1.db) / 10;
            Freq_ch1 = (short)(status.ch1.freq);
            Input_ch1 = (INPUT)status.ch1.input_type;
            Output_ch1 = (OUTPUT)status.ch1.output_type;
            Transducer_ch1 = (TRANSDUCERS)status.ch1.trasduttore;
            Signal_ch1 = status.ch1.stato1 & 0x1;
            Pulsato_ch1 = (PULSED_MODE)((status.ch1.stato1 >> 1) & 0x7);
            Side_ch1 = (SIDE)((status.ch1.stato1 >> 4) & 0x3);
            // A side value that casts to Bilateral is replaced by NOT_DEFINED, so Triangle
            // channels only report the other SIDE values. The check reads the property back, which
            // returns the value just stored.
            if (Side_ch1 == SIDE.Bilateral)
            {
                Side_ch1 = SIDE.NOT_DEFINED;
            }

            // HF, MHA and Eq are not taken from this layout, and stato2 is not read here.
            HF_ch1 = false;
            On_ch1 = ((status.ch1.stato1 >> 7) & 0x01) == 1;
            MHA_ch1 = 0;
            Eq_ch1 = 0;
            /***CHANNEL 1***/

            /***CHANNEL 2***/
            DBHL_ch2 = (short)(status.ch2.dbhl);
            DB_ch2 = (float)(status.ch2.db) / 10;
            Freq_ch2 = (short)(status.ch2.freq);
            Input_ch2 = (INPUT)status.ch2.input_type;
            Output_ch2 = (OUTPUT)status.ch2.output_type;
            Transducer_ch2 = (TRANSDUCERS)status.ch2.trasduttore;
            Signal_ch2 = status.ch2.stato1 & 0x1;
            Pulsato_ch2 = (PULSED_MODE)((status.ch2.stato1 >> 1) & 0x7);
            Side_ch2 = (SIDE)((status.ch2.stato1 >> 4) & 0x3);
            // Same Bilateral replacement as for channel 1.
            if (Side_ch2 == SIDE.Bilateral)
            {
                Side_ch2 = SIDE.NOT_DEFINED;
            }

            HF_ch2 = false;
            On_ch2 = ((status.ch2.stato1 >> 7) & 0x01) == 1;
            MHA_ch2 = 0;
            Eq_ch2 = 0;
            /***CHANNEL 2***/
        }

        /// <summary>
        /// The copy goes through BoardStatusSerializer, so the clone carries exactly what that
        /// serializer writes and reads back; the stream is disposed once the result has been read.
        /// </summary>
        public static BoardStatus DeepClone(BoardStatus source)
        {
            using (var memStream = new MemoryStream())
            {
                BoardStatusSerializer.SerializeBoardStatus(memStream, source);
                // Rewind after writing; without this the reader would start at the end of the
                // stream and find no data.
                memStream.Position = 0;

                return BoardStatusSerializer.DeSerializeBoardStatus(memStream);
            }
        }
    }
}
