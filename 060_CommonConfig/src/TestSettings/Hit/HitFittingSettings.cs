/*
 * Holds settings for the Hit fitting view: display toggles, default curve types, the signal
 * settings for the fitting and MPO tests, and the target levels the class exposes through
 * IRemTargetOverlaySettings. The signal settings and the target level list are rebuilt on read
 * whenever their field is null, so their getters never return null. After deserialization, every
 * zero is removed from the target levels.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Common.Config.Attributes;
using Common.Config.TestSettings.Rem;
using Common.Interfaces.Enums;

namespace Common.Config.TestSettings.Hit
{
    public class HitFittingSettings : Settings, IRemTargetOverlaySettings
    {
        #region --- Variables ---

        private bool m_showTargetForCurrentLevel;
        private bool m_useDualPlot;
        private bool m_useTargetColors;
        private HitCurveType m_defaultCurveType = HitCurveType.Normal;
        private HitCurveType m_defaultMpoCurveType = HitCurveType.MpoNormal;
        private HitSignalSettings m_hitSignalSettings;
        private HitSignalSettings m_mpoSignalSettings;

        /// <summary>
        /// The default levels 50, 65 and 80 are repeated in the TargetLevels getter, which rebuilds
        /// the list with the same values if this field is null.
        /// </summary>
        private IObservableCollection<int> m_targetLevels = new ObservableCollection<int> { 50, 65, 80 };

        #endregion //Variables

        #region --- Properties ---

        #region View Settings

        [Group("View_Group")]
        [Label("ShowTargetForCurrentLevel_Desc")]
        public bool ShowTargetForCurrentLevel
        {
            get { return m_showTargetForCurrentLevel; }
            set { SetProperty(value, ref m_showTargetForCurrentLevel); }
        }

        [Group("View_Group")]
        [Label("UseDualPlot_Desc")]
        public bool UseDualPlot
        {
            get { return m_useDualPlot; }
            set { SetProperty(value, ref m_useDualPlot); }
        }

        /// <summary>Live curves drawn in the colour of the target for the current level.</summary>
        [Group("View_Group")]
        [Label("UseTargetColors_Desc")]
        public bool UseTargetColors
        {
            get { return m_useTargetColors; }
            set { SetProperty(value, ref m_useTargetColors); }
        }

        [DoNotShow]
        public HitCurveType DefaultCurveType
        {
            get { return m_defaultCurveType; }
            set { SetProperty(value, ref m_defaultCurveType); }
        }

        [DoNotShow]
        public HitCurveType DefaultMpoCurveType
        {
            get { return m_defaultMpoCurveType; }
            set { SetProperty(value, ref m_defaultMpoCurveType); }
        }

        #endregion //View Settings

        #region Signal Settings

        /// <summary>Signals of the coupler fitting test; created on first read.</summary>
        [DoNotShow]
        public HitSignalSettings HitSignalSettings
        {
            // The setter writes the field without SetProperty, so replacing the object sends no
            // change notification. Assigning null makes the next read create a fresh instance.
            get { return m_hitSignalSettings ?? (m_hitSignalSettings = new HitSignalSettings()); }
            set { m_hitSignalSettings = value; }
        }

        /// <summary>Signals of the coupler MPO test; created on first read.</summary>
        [DoNotShow]
        public HitSignalSettings MpoSignalSettings
        {
            // Same lazy pattern as HitSignalSettings, kept in a separate instance so the MPO and
            // fitting signals stay independent.
            get { return m_mpoSignalSettings ?? (m_mpoSignalSettings = new HitSignalSettings()); }
            set { m_mpoSignalSettings = value; }
        }

        #endregion //Signal Settings

        #region Target Settings

        [Group("Targets_Group")]
        [Label("TargetLevels_Desc")]
        [View(ViewType.IntList, -10, 120)]
        public IObservableCollection<int> TargetLevels
        {
            // If the setter is given null, the next read returns a new list of 50, 65 and 80
            // instead of null.
            get { return m_targetLevels ?? (m_targetLevels = new ObservableCollection<int> { 50, 65, 80 }); }
            set { SetProperty(value, ref m_targetLevels); }
        }

        /// <summary>
        /// The value lives only at runtime: JsonIgnore keeps it out of saved settings, and as an
        /// auto-property it sends no change notification.
        /// </summary>
        [DoNotShow]
        [JsonIgnore]
        public bool ShowTargets { get; set; }

        /// <summary>
        /// Runs after deserialization has filled the fields and removes every level equal to 0; for
        /// example, 0, 50, 0, 80 becomes 50, 80. The null check skips the cleanup when no list was
        /// loaded.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            m_targetLevels?.RemoveAll(l => l == 0);
        }

        #endregion //Targets Settings

        #endregion //Properties
    }
}
