/*
 * Defines the view options of three settings classes in the ReXr namespace. RearSettings holds
 * overlay toggles for targets, threshold, UCL and MPO, plus a list of target levels that its
 * OnDeserialized hook repairs after loading. ReorSettings and ReurSettings each hold a single
 * overlay toggle and the default curve unit. Every setter goes through the base SetProperty.
 */
using System.ComponentModel;
using Common.Config.Attributes;
using Common.Interfaces.Enums;

using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.Config.TestSettings.Rem.ReXr
{
    /// <summary>
    /// The constructor turns on targets, threshold and UCL. Target-for-current-level and MPO start
    /// false, and the target levels start as 50, 65 and 80.
    /// </summary>
    public class RearSettings : Settings, IRemTargetOverlaySettings, INotifyPropertyChanged, IRemThresholdOverlaySettings, IRemMpoOverlaySettings
    {
        [Group("View_Group")]
        [Label("ShowTarget_Desc")]
        public bool ShowTargets
        {
            get { return m_showTargets; }
            set { SetProperty(value, ref m_showTargets); }
        }

        private bool m_showTargets;

        [Group("View_Group")]
        [Label("ShowThresholdLevel_Desc")]
        public bool ShowThreshold
        {
            get { return m_showHearingThreshold; }
            set { SetProperty(value, ref m_showHearingThreshold); }
        }

        private bool m_showHearingThreshold;

        [Group("View_Group")]
        [Label("ShowUcl_Desc")]
        public bool ShowUcl
        {
            get { return m_showUcl; }
            set { SetProperty(value, ref m_showUcl); }
        }

        private bool m_showUcl;

        [Group("View_Group")]
        [Label("ShowTargetForCurrentLevel_Desc")]
        public bool ShowTargetForCurrentLevel { get { return m_showTargetForCurrentLevel; } set { SetProperty(value, ref m_showTargetForCurrentLevel); } }

        private bool m_showTargetForCurrentLevel;

        /// <summary>
        /// Unlike its neighbours, ShowMpo carries no Group or Label attributes. It defaults to
        /// false because the constructor leaves it untouched.
        /// </summary>
        private bool m_showMpo;
        public bool ShowMpo
        {
            get { return m_showMpo; }
            set { SetProperty(value, ref m_showMpo); }
        }

        [Group("View_Group")]
        [Label("DefaultUnit_Desc")]
        [AvailableValues(RemCurveType.SplHl, RemCurveType.Rem)]
        public RemCurveType DefaultRemCurveType { get { return m_defaultRemCurveType; } set { SetProperty(value, ref m_defaultRemCurveType); } }

        /// <summary>
        /// SplHl is the starting unit, and AvailableValues limits the choice to SplHl or Rem.
        /// </summary>
        private RemCurveType m_defaultRemCurveType = RemCurveType.SplHl;

        [Group("Targets_Group")]
        [View(ViewType.IntList, -10, 120)]
        [Label("TargetLevels_Desc")]
        public IObservableCollection<int> TargetLevels { get { return m_targetLevels; } set { SetProperty(value, ref m_targetLevels); } }

        /// <summary>
        /// Runs after deserialization to repair the target level list loaded from stored settings.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        internal void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            // A null list is replaced with the same 50, 65, 80 defaults the field initializer
            // uses, so TargetLevels is never null after loading.
            if (m_targetLevels == null)
            {
                m_targetLevels = new ObservableCollection<int>() { 50, 65, 80 };
            }
            else //Remove old default values from list (oldest settings)
            {
                // Every zero entry is dropped and the other values keep their order. For example,
                // a stored list 0, 50, 65 becomes 50, 65.
                m_targetLevels.RemoveAll(l => l == 0); //Remove old default values from list (oldest settings)
            }
        }

        private IObservableCollection<int> m_targetLevels = new ObservableCollection<int>() { 50, 65, 80 };

        /// <summary>
        /// These three fields have no initializers, so their true defaults are set here.
        /// </summary>
        public RearSettings()
        {
            m_showTargets = true;
            m_showHearingThreshold = true;
            m_showUcl = true;
        }
    }

    /// <summary>
    /// Holds only the default curve unit, SplHl unless changed, and the ShowReur toggle, which
    /// starts on.
    /// </summary>
    public class ReorSettings : Settings, IRemReurOverlaySettings, INotifyPropertyChanged
    {
        [Group("View_Group")]
        [Label("DefaultUnit_Desc")]
        [AvailableValues(RemCurveType.SplHl, RemCurveType.Rem)]
        public RemCurveType DefaultRemCurveType { get { return m_defaultRemCurveType; } set { SetProperty(value, ref m_defaultRemCurveType); } }

        private RemCurveType m_defaultRemCurveType = RemCurveType.SplHl;

        [Group("View_Group")]
        [Label("ShowReur_Desc")]
        public bool ShowReur { get { return m_showReur; } set { SetProperty(value, ref m_showReur); } }
        private bool m_showReur = true;

    }

    /// <summary>
    /// Holds the ShowKemar toggle, on by default, and the default curve unit, limited to SplHl or
    /// Rem.
    /// </summary>
    public class ReurSettings : Settings, IRemKemarOverlaySettings, INotifyPropertyChanged
    {
        [Group("View_Group")]
        [Label("ShowKemar_Desc")]
        public bool ShowKemar { get { return m_showKemar; } set { SetProperty(value, ref m_showKemar); } }
        private bool m_showKemar = true;

        [Group("View_Group")]
        [Label("DefaultUnit_Desc")]
        [AvailableValues(RemCurveType.SplHl, RemCurveType.Rem)]
        public RemCurveType DefaultRemCurveType { get { return m_defaultRemCurveType; } set { SetProperty(value, ref m_defaultRemCurveType); } }
        private RemCurveType m_defaultRemCurveType = RemCurveType.SplHl;

    }
}
