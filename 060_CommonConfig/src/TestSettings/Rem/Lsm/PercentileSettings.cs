/*
 * Holds the percentile analysis options: the measuring time in seconds, 20 by default, whether the
 * lowest level is shown, and the list of percentiles, which starts empty.
 */
using Common.Config.Attributes;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.Config.TestSettings.Rem.Lsm
{
    public class PercentileSettings : Settings
    {
        private bool m_showLowestLevel;

        private readonly IObservableCollection<int> m_percentiles = new ObservableCollection<int>();

        private double m_testTime = 20;
        /// <summary>How long [s] the percentile analysis measures.</summary>
        public double TestTime
        {
            get { return m_testTime; }
            set { SetProperty(value, ref m_testTime); }
        }

        [Group("View_Group")]
        [Label("ShowLowestLevel_Desc")]
        public bool ShowLowestLevel
        {
            get { return m_showLowestLevel; }
            set { SetProperty(value, ref m_showLowestLevel); }
        }

        /// <summary>
        /// The collection has no setter and its field is readonly, so the percentiles are changed
        /// by editing this one list in place.
        /// </summary>
        [Group("Advanced_Group")]
        [Label("Percentiles_Desc")]
        [View(ViewType.IntList)]
        public IObservableCollection<int> Percentiles => m_percentiles;
    }
}
