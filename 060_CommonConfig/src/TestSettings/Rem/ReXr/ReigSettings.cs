/*
 * Holds the view toggles and target level list for ReigSettings. The list is kept non-null by the
 * constructor and by a getter that fills it lazily, and zeros left in old stored lists are
 * stripped once deserialization finishes.
 */
using System.ComponentModel;
using Common.Config.Attributes;

using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.Config.TestSettings.Rem.ReXr
{
    public class ReigSettings : Settings, IRemTargetOverlaySettings, INotifyPropertyChanged, IRemReurOverlaySettings
    {
        [Group("View_Group")]
        [Label("ShowReur_Desc")]
        public bool ShowReur { get { return m_showReur; } set { SetProperty(value, ref m_showReur); } }

        [Group("View_Group")]
        [Label("ShowTarget_Desc")]
        public bool ShowTargets { get { return m_showTargets; } set { SetProperty(value, ref m_showTargets); } }

        [Group("View_Group")]
        [Label("ShowTargetForCurrentLevel_Desc")]
        public bool ShowTargetForCurrentLevel { get { return m_showTargetForCurrentLevel; } set { SetProperty(value, ref m_showTargetForCurrentLevel); } }

        [View(ViewType.IntList, -10, 120)]
        [Label("TargetLevels_Desc")]
        public IObservableCollection<int> TargetLevels
        {
            // If the field is null, for example after deserialization wrote null into it, the
            // getter recreates the 50, 65, 80 defaults. Readers therefore never see null.
            get { return m_targetLevels ?? (m_targetLevels = new ObservableCollection<int>() { 50, 65, 80 }); }
            set { SetProperty(value, ref m_targetLevels); }
        }

        public ReigSettings()
        {
            m_showReur = true;
            m_showTargets = true;
            m_targetLevels = new ObservableCollection<int>() { 50, 65, 80 };
        }

        [System.Runtime.Serialization.OnDeserialized]
        internal void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            // The null-conditional skips a null list here, leaving the getter to supply the
            // defaults on first read.
            m_targetLevels?.RemoveAll(l => l == 0); //Remove old default values from list (oldest settings)
        }

        private bool m_showReur;
        private bool m_showTargets;
        /// <summary>
        /// This field has no initializer or constructor assignment, so target-for-current-level
        /// starts false.
        /// </summary>
        private bool m_showTargetForCurrentLevel;
        private IObservableCollection<int> m_targetLevels = null;
    }
}
