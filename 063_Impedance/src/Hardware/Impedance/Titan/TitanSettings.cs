/*
 * Settings for the Titan source. One flag chooses whether the fixed-GUID patient is read, and the
 * other whether only sessions after the last transfer are loaded. Both default to true, share one
 * group through attributes, and store values through SetProperty.
 */
using Common.Config;
using Common.Config.Attributes;
using System;

namespace Hardware.Impedance.Titan
{
    internal class TitanSettings : RootSettings
    {
        /// <summary>
        /// These backing fields hold the defaults until SetProperty stores another value.
        /// </summary>
        private bool m_loadOnylLastRecord = true;
        private bool m_useSelviTixPatient = true;

        [Group("Device_Group")]
        [Index(1)]
        [Label("Use SelviTix Patient")]
        public bool UseSelviTixPatient
        {
            get
            {
                return m_useSelviTixPatient;
            }
            set
            {
                SetProperty(value, ref m_useSelviTixPatient);
            }
        }

        [Group("Device_Group")]
        [Index(2)]
        [Label("LoadOnlyLastRecord_Desc")]
        public bool LoadOnlyLastRecord
        {
            get
            {
                return m_loadOnylLastRecord;
            }
            set
            {
                SetProperty(value, ref m_loadOnylLastRecord);
            }
        }
    }
}
