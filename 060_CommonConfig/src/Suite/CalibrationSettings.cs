/*
 * Groups the calibration settings: who calibrates and how to reach them, the schedule, the
 * preferred signal, audio mode and calibration mode, the equipment used, and the validation
 * tolerances. Most setters go through SetProperty, while TransducerCoupler and EquipmentSettings
 * are plain assignments. Members marked DoNotShow hold values without view hints, while grouped,
 * labelled ones carry view hints such as slider arguments. Clone copies the whole object through
 * JsonTools rather than member by member.
 */
using System.Collections.Generic;

using Common.Config.Attributes;
using Common.Interfaces.Enums;

using Common.SuiteTools;

using Seldavex.MvvmTools.Helpers;

using Newtonsoft.Json;

using AccessLevel = Common.Interfaces.Enums.AccessLevel;
using AccessRight = Common.Interfaces.Setup.SettingFlags;

namespace Common.Config.Suite
{
    [AccessLevel(AccessLevel.Technician, false)]
    [SettingFlags(AccessRight.AppUserFile)]
    public class CalibrationSettings : RootSettings
    {
        #region Fields

        private int m_calibrationPeriod = 12;
        private int m_calibrationWarningPeriod = 30;
        private SignalType m_preferredToneSignal = SignalType.ModSpectrum;
        private AudioMode m_preferredAudMode = AudioMode.Tone;
        private CalibrationMode m_preferredMode = CalibrationMode.Automatic;
        /// <summary>
        /// Starts as a new equipment entry, so EquipmentSettings is non-null unless a caller
        /// assigns null.
        /// </summary>
        private CalibrationEquipmentSettings m_equipmentSettings = new CalibrationEquipmentSettings();
        private int m_validationToleranceFromStandard = 10;
        private int m_validationToleranceFromPrevious = 7;
        private int m_validationToleranceFromOppositeSide = 5;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Starts as an empty dictionary; as a plain auto-property, replacing it does not pass
        /// through SetProperty.
        /// </summary>
        [DoNotShow]
        public IDictionary<string, string> TransducerCoupler { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Tests are disabled on a transducer whose calibration has expired.
        /// </summary>
        [DoNotShow]
        public bool DenyExpired
        {
            get => m_denyExpired;
            set => SetProperty(value, ref m_denyExpired);
        }
        private bool m_denyExpired;

        [Group("Calibrator_Group")]
        [Label("OperatorName_Desc")]
        [MinWidth(160)]
        public string OperatorName
        {
            get => m_operatorName;
            set => SetProperty(value, ref m_operatorName);
        }

        [Group("Calibrator_Group")]
        [Label("Address_Desc")]
        [MinWidth(300)]
        public string CalibratorAddress
        {
            get => m_calibratorAddress;
            set => SetProperty(value, ref m_calibratorAddress);
        }
        /// <summary>
        /// The backing fields for OperatorName and CalibratorAddress sit here, below their
        /// properties, and start null.
        /// </summary>
        private string m_operatorName;
        private string m_calibratorAddress;

        [Group("Calibrator_Group")]
        [Label("PhoneNumber_Desc")]
        [MinWidth(150)]
        public string CalibratorPhoneNumber
        {
            get => m_calibratorPhoneNumber;
            set => SetProperty(value, ref m_calibratorPhoneNumber);
        }
        private string m_calibratorPhoneNumber;

        [Group("Calibrator_Group")]
        [Label("Homepage_Desc")]
        [MinWidth(300)]
        public string CalibratorHomepage
        {
            get => m_calibratorHomepage;
            set => SetProperty(value, ref m_calibratorHomepage);
        }
        private string m_calibratorHomepage;

        [Group("Schedule_Group")]
        [Label("CalibrationPeriod_Desc")]
        [View(ViewType.Slider, 6, 24, 1)]
        public int CalibrationPeriod
        {
            // The setter does not clamp, so the slider arguments 6, 24, 1 are the only limits
            // declared, and code that assigns directly can store any int.
            get => m_calibrationPeriod;
            set => SetProperty(value, ref m_calibrationPeriod);
        }

        [Group("Schedule_Group")]
        [Label("WarningPeriod_Desc")]
        [View(ViewType.Slider, 5, 90, 5)]
        public int CalibrationWarningPeriod
        {
            // The same holds here: the attribute gives 5, 90, 5, and the setter accepts any value.
            get => m_calibrationWarningPeriod;
            set => SetProperty(value, ref m_calibrationWarningPeriod);
        }

        [DoNotShow]
        public SignalType PreferredToneSignal
        {
            get => m_preferredToneSignal;
            set => SetProperty(value, ref m_preferredToneSignal);
        }

        [DoNotShow]
        public AudioMode PreferredAudMode
        {
            get => m_preferredAudMode;
            set => SetProperty(value, ref m_preferredAudMode);
        }

        [DoNotShow]
        public CalibrationMode PreferredMode
        {
            get => m_preferredMode;
            set => SetProperty(value, ref m_preferredMode);
        }

        [DoNotShow]
        public CalibrationEquipmentSettings EquipmentSettings
        {
            get => m_equipmentSettings;
            // Assigned directly, without SetProperty, so replacing the whole equipment object
            // bypasses the base class's property handling, and null is accepted.
            set => m_equipmentSettings = value;
        }

        /// <summary>
        /// The three tolerances carry a Developer access level on top of the class-level Technician
        /// level, and their setters accept values outside the 5 to 30 slider range.
        /// </summary>
        [AccessLevel(AccessLevel.Developer, false)]
        [Group("Validation")]
        [Label("Tolerance From Standard Calibration")]
        [View(ViewType.Slider, 5, 30, 1)]
        public int ValidationToleranceFromStandard
        {
            get => m_validationToleranceFromStandard;
            set => SetProperty(value, ref m_validationToleranceFromStandard);
        }

        [AccessLevel(AccessLevel.Developer, false)]
        [Group("Validation")]
        [Label("Tolerance From Previous Calibration")]
        [View(ViewType.Slider, 5, 30, 1)]
        public int ValidationToleranceFromPrevious
        {
            get => m_validationToleranceFromPrevious;
            set => SetProperty(value, ref m_validationToleranceFromPrevious);
        }

        [AccessLevel(AccessLevel.Developer, false)]
        [Group("Validation")]
        [Label("Tolerance From Opposite Side Calibration")]
        [View(ViewType.Slider, 5, 30, 1)]
        public int ValidationToleranceFromOppositeSide
        {
            get => m_validationToleranceFromOppositeSide;
            set => SetProperty(value, ref m_validationToleranceFromOppositeSide);
        }

        #endregion Properties

        public override object Clone()
        {
            // Cloning goes through JsonTools with this instance's Converters rather than a
            // memberwise copy, so what reaches the clone is what that JSON round trip carries.
            return JsonTools.Clone(this, Converters);
        }
    }
}
