/*
 * Holds the name, serial number and optional calibration date of one piece of calibration
 * equipment as settings whose setters all go through SetProperty from the Settings base, and turns
 * them into a single display line in ToString, which reads the properties rather than the fields.
 */
using System;

using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.SuiteTools;

using AccessRight = Common.Interfaces.Setup.SettingFlags;

namespace Common.Config.Suite
{
    [SettingFlags(AccessRight.AppUserFile)]
    public class CalibrationEquipmentSettings : Settings
    {
        #region Fields

        string m_name;
        private string m_serial;
        private DateTime? m_time;

        #endregion Fields

        #region Propeties

        [Label("Name_Desc")]
        [MinWidth(200)]
        public string Name
        {
            get => m_name;
            set => SetProperty(value, ref m_name);
        }

        [Label("Serial_Desc")]
        [MinWidth(200)]
        public string Serial
        {
            get => m_serial;
            set => SetProperty(value, ref m_serial);
        }


        [Label("CalibrationDate_Desc")]
        [View(ViewType.DateTime)]
        public DateTime? CalibrationDate
        {
            get => m_time;
            set => SetProperty(value, ref m_time);
        }
        #endregion Propeties

        public override string ToString()
        {
            // An empty or null Name yields an empty string even when Serial or a date is set; e.g.
            // Name "X" with Serial "12" gives "X,12", and a date appends ", " plus its short date
            // in the current culture.
            if (string.IsNullOrEmpty(Name)) { return string.Empty; }
            string equipment = Name;
            if (!string.IsNullOrEmpty(Serial))
            {
                equipment += $",{Serial}";
            }
            if (CalibrationDate.HasValue)
            {
                if (CalibrationDate is DateTime time)
                {
                    equipment += $", {time.ToShortDateString()}";
                }
            }
            return equipment;
        }
    }
}
