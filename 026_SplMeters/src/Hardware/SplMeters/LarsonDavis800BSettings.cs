/*
 * Defines the device parameters for one sound level meter model as a RootSettings object exposed
 * through ISplMeterSettings. Each public property wraps a private field and writes through the
 * base SetProperty. Attributes on each property give the settings editor its order, group, label,
 * editor kind and allowed values. Properties marked DoNotShow keep their values but stay out of
 * the editor. The constructor gives every field a default.
 */
using System;
using Common.Config.Attributes;
using Common.Config.Helpers;
using Attrib=System.ComponentModel;
namespace Hardware.SplMeters
{
    /// <summary>
    /// Declared without an access modifier, so it is internal to its assembly; SplMeter uses the
    /// type directly, while its Settings property hands it out as the interface.
    /// </summary>
    class LarsonDavis800BSettings : Common.Config.RootSettings, Common.Interfaces.Hardware.ISplMeterSettings
    {
        #region Device Settings
        private string m_portName;
        private int m_baudRate;
        private int m_timeOut;
        private int m_commandDelay;
        private int m_averageTime;
        private int m_averageSamples;
        private int m_readingSpeed;

        private PeakFilterType m_peakFilter;
        private BroadbandWeightingType m_broadbandWeighting;
        /// <summary>
        /// Description text gives each member its display label; declaration order fixes OneOctave
        /// at 0 and OneThirdOctave at 1, so reordering members changes their numeric values.
        /// </summary>
        public enum PeakFilterType
        {
            [Attrib::DescriptionAttribute("1 Octave")]
            OneOctave,
            [Attrib::DescriptionAttribute("1/3 Octave")]
            OneThirdOctave,
        }
        /// <summary>
        /// By declaration order, AWeighting is 0, CWeighting is 1 and Flat is 2.
        /// </summary>
        public enum BroadbandWeightingType
        {
            [Attrib::DescriptionAttribute("A-Weighting")]
            AWeighting,
            [Attrib::DescriptionAttribute("C-Weighting")]
            CWeighting,
            [Attrib::DescriptionAttribute("Flat")]
            Flat,
        }
        #endregion

        #region Properties
        /// <summary>
        /// Computed rather than stored, and hidden by DoNotShow; because it is virtual, a derived
        /// settings class can return its own fixed name.
        /// </summary>
        [DoNotShow]
        public virtual string Name
        {
            get
            {
                return "Larson Davis 800B";
            }
        }
        /// <summary>
        /// The drop-down choices come from the helper type named in the resolver string, which the
        /// compiler does not check, so moving or renaming that type means updating this text.
        /// </summary>
        [Index(0), View(ViewType.ComboBox), AvailableValuesResolver("Common.Config.Helpers.AvailableCOMPorts"), Group("Device_Group"), Label("Comport_Desc")]
        public string ComportName
        {
            get
            {
                return m_portName;
            }
            set
            {
                // Keep this literal equal to the property name when renaming; every setter in this
                // class follows the same pattern.
                SetProperty(value, ref m_portName, "ComportName");
            }
        }
        /// <summary>
        /// This range limits only the settings editor. Values set in code are not checked
        /// against it.
        /// </summary>
        [Index(2), View(ViewType.IntText), AvailableValues(0, 5000, 1), Group("Device_Group"), Label("Timeout_Desc")]
        public int TimeOut
        {
            get
            {
                return m_timeOut;
            }
            set
            {
                SetProperty(value, ref m_timeOut, "TimeOut");
            }
        }
        /// <summary>
        /// Hidden from the editor by DoNotShow, so it only changes through code; the constructor
        /// sets it to 500.
        /// </summary>
        [Index(3), Group("Device_Group"), DoNotShow]
        public int CommandDelay
        {
            get
            {
                return m_commandDelay;
            }
            set
            {
                SetProperty(value, ref m_commandDelay, "CommandDelay");
            }
        }
        /// <summary>
        /// Has no range of AvailableValues, so the UI falls back to whatever limits its editor
        /// uses by default.
        /// </summary>
        [Index(4), View(ViewType.IntText), Group("Device_Group"), Label("AverageTime_Desc")]
        public int AverageTime
        {
            get
            {
                return m_averageTime;
            }
            set
            {
                SetProperty(value, ref m_averageTime, "AverageTime");
            }
        }
        /// <summary>
        /// Both PeakFilterType members are listed explicitly, so a member added to the enum must
        /// also be added here to be among the allowed values.
        /// </summary>
        [Index(5), Group("Filters"), AvailableValues(PeakFilterType.OneOctave, PeakFilterType.OneThirdOctave),
            Label("Peak Filter")]
        public PeakFilterType PeakFilter
        {
            get
            {
                return m_peakFilter;
            }
            set
            {
                SetProperty(value, ref m_peakFilter, "PeakFilter"); ;
            }
        }
        [Index(6), Group("Filters"), AvailableValues(BroadbandWeightingType.AWeighting, BroadbandWeightingType.CWeighting, BroadbandWeightingType.Flat),
            Label("Broadband Weighting")]
        public BroadbandWeightingType BroadbandWeighting
        {
            get
            {
                return m_broadbandWeighting;
            }
            set
            {
                SetProperty(value, ref m_broadbandWeighting, "BroadbandWeighting"); ;
            }
        }
        [Index(7), Group("Device_Group"), DoNotShow]
        public int AverageSamples
        {
            get
            {
                return m_averageSamples;
            }
            set
            {
                SetProperty(value, ref m_averageSamples, "AverageSamples");
            }
        }
        [Index(8), Group("Device_Group"), DoNotShow]
        public int ReadingSpeed
        {
            get
            {
                return m_readingSpeed;
            }
            set
            {
                SetProperty(value, ref m_readingSpeed, "ReadingSpeed");
            }
        }
        #endregion

        /// <summary>
        /// Fields are assigned directly rather than through the properties, so SetProperty is never
        /// called while the object is built; the TimeOut default of 2000 lies inside the 0 to 5000
        /// range that its editor allows.
        /// </summary>
        public LarsonDavis800BSettings()
            : base()
        {
            // Default values
            m_portName = "COM1";
            m_baudRate = 1200;
            m_timeOut = 2000;
            m_commandDelay = 500;
            m_averageTime = 1000;
            m_averageSamples = 3;
            m_readingSpeed = 0;

            // Filters
            m_peakFilter = PeakFilterType.OneThirdOctave;
            m_broadbandWeighting = BroadbandWeightingType.CWeighting;
        }
    }
}
