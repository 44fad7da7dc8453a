/*
 * Holds the user-editable options of the Mpo test: the default level and run count, each offered
 * as radio-button choices, and two view toggles for the threshold and UCL overlays. Every setter
 * goes through the base SetProperty.
 */
using System.ComponentModel;
using Common.Config.Attributes;

namespace Common.Config.TestSettings.Rem.Mpo
{
	public class MpoSettings : Settings, IRemThresholdOverlaySettings, INotifyPropertyChanged
	{
        [Group("Mpo_Group")]
        [Label("DefaultLevel_Desc")]
        [AvailableValues(80, 90, 5)]
        [View(ViewType.ListRadioButton)]
        public int DefaultLevel { get { return m_defaultLevel; } set { SetProperty(value, ref m_defaultLevel); } }
        /// <summary>
        /// Starts at 90, one of the values named in the AvailableValues attribute above.
        /// </summary>
        private int m_defaultLevel = 90;

        [Group("Mpo_Group")]
        [Label("RunCount_Desc")]
        [AvailableValues(1, 5, 1)]
        [View(ViewType.ListRadioButton)]
        public int RunCount { get { return m_runCount; } set { SetProperty(value, ref m_runCount); } }
        private int m_runCount = 2;

	    [Group("View_Group")]
	    [Label("ShowThresholdLevel_Desc")]
	    public bool ShowThreshold
	    {
	        get { return m_showHearingThreshold; }
            set { SetProperty(value, ref m_showHearingThreshold); }
	    }

	    /// <summary>
	    /// Left false by default, unlike m_showUcl below, which starts true.
	    /// </summary>
	    private bool m_showHearingThreshold;

        [Group("View_Group")]
        [Label("ShowUcl_Desc")]
        public bool ShowUcl
        {
            get { return m_showUcl; }
            set { SetProperty(value, ref m_showUcl); }
        }

        private bool m_showUcl = true;
    }
}
