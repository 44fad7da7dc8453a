/*
 * Holds the view options of the live speech map: which overlays are drawn (targets, threshold,
 * UCL, speech-o-gram, peaks and valleys, speech area, MPO, fall curve), the curve type used by
 * default and the list of target levels. The constructor sets the defaults, turning most overlays
 * on and seeding the target levels 50, 65 and 80, and every property writes through the base
 * class's SetProperty. Because the class implements several overlay settings interfaces, one
 * instance can serve as the settings for each of them. After deserialization, zero entries are
 * dropped from the target levels.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.Config.TestSettings.Rem.Lsm
{
    public class LiveSpeechMapSettings : Settings, IRemTargetOverlaySettings, INotifyPropertyChanged, IRemThresholdOverlaySettings, IRemSpeechOGramOverlaySettings,
        IRemPeaksAndValleysSettings, IRemHLOverlaySettings, IRemMpoOverlaySettings
    {
        /// <summary>
        /// ShowTargetForCurrentLevel, ShowPeaksAndValleys, ShowCanoe and ShowMpo are not set here
        /// and start false; DefaultSpeechOGramOffset takes 3 from its initializer.
        /// </summary>
        public LiveSpeechMapSettings()
        {
            m_showTargets = true;
            m_showHearingThreshold = true;
            m_showUcl = true;
            m_targetLevels = new ObservableCollection<int> { 50, 65, 80 };
            m_defaultCurveType = LsmCurveType.Rising;
            m_showFallCurve = true;
            m_showSpeechOGram = true;
        }

        private bool m_showTargets;

        [Group("View_Group")]
        [Label("ShowTarget_Desc")]
        public bool ShowTargets
        {
            get { return m_showTargets; }
            set { SetProperty(value, ref m_showTargets); }
        }

        private bool m_showHearingThreshold;

        [Group("View_Group")]
        [Label("ShowThresholdLevel_Desc")]
        public bool ShowThreshold
        {
            get { return m_showHearingThreshold; }
            set { SetProperty(value, ref m_showHearingThreshold); }
        }

        private bool m_showUcl;
        [Group("View_Group")]
        [Label("ShowUcl_Desc")]
        public bool ShowUcl
        {
            get { return m_showUcl; }
            set { SetProperty(value, ref m_showUcl); }
        }

        private bool m_showTargetForCurrentLevel;
        [Group("View_Group")]
        [Label("ShowTargetForCurrentLevel_Desc")]
        public bool ShowTargetForCurrentLevel
        {
            get { return m_showTargetForCurrentLevel; }
            set { SetProperty(value, ref m_showTargetForCurrentLevel); }
        }

        private bool m_showSpeechOGram;

        [Group("View_Group")]
        [Label("ShowTargetAsSpeechOGram")]
        public bool ShowSpeechOGram
        {
            get { return m_showSpeechOGram; }
            set { SetProperty(value, ref m_showSpeechOGram); }
        }

        /// <summary>
        /// Unlike the grouped options above, this property and the next three carry no Group or
        /// Label attributes.
        /// </summary>
        private int m_defaultSpeechOGramOffset = 3;
        public int DefaultSpeechOGramOffset
        {
            get { return m_defaultSpeechOGramOffset; }
            set { SetProperty(value, ref m_defaultSpeechOGramOffset); }
        }

        private bool m_showPeaksAndValleys;
        /// <summary>The percentile range (peaks to valleys) is drawn around the LTAS.</summary>
        public bool ShowPeaksAndValleys
        {
            get { return m_showPeaksAndValleys; }
            set { SetProperty(value, ref m_showPeaksAndValleys); }
        }

        private bool m_showCanoe;
        /// <summary>The speech area is drawn on the HL graph.</summary>
        public bool ShowCanoe
        {
            get { return m_showCanoe; }
            set { SetProperty(value, ref m_showCanoe); }
        }

        private bool m_showMpo;
        public bool ShowMpo
        {
            get { return m_showMpo; }
            set { SetProperty(value, ref m_showMpo); }
        }

        private bool m_showFallCurve;
        [Group("View_Group")]
        [Label("ShowFallCurve_Desc")]
        public bool ShowFallCurve
        {
            get { return m_showFallCurve; }
            set { SetProperty(value, ref m_showFallCurve); }
        }

        private LsmCurveType m_defaultCurveType;
        /// <summary>
        /// Only Rising and Falling are offered as choices; the constructor picks Rising.
        /// </summary>
        [Group("View_Group")]
        [Label("DefaultLsmTest_Desc")]
        [AvailableValues(LsmCurveType.Rising, LsmCurveType.Falling)]
        public LsmCurveType DefaultCurveType
        {
            get { return m_defaultCurveType; }
            set { SetProperty(value, ref m_defaultCurveType); }
        }

        private IObservableCollection<int> m_targetLevels;

        [Group("Targets_Group")]
        [View(ViewType.IntList, -10, 120)]
        [Label("TargetLevels_Desc")]
        public IObservableCollection<int> TargetLevels
        {
            // A null field, whether assigned through the setter or left by a serializer that skips
            // the constructor, is replaced on first read by a fresh 50, 65, 80 list, so this
            // getter never returns null.
            get { return m_targetLevels ?? (m_targetLevels = new ObservableCollection<int> { 50, 65, 80 }); }
            set { SetProperty(value, ref m_targetLevels); }
        }

        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            // Removes every 0 from the loaded levels; for example, a stored list 0, 50, 65 becomes
            // 50, 65, so a level of 0 does not survive loading. A null list is left for the getter
            // to replace.
            m_targetLevels?.RemoveAll(l => l == 0);
        }
    }
}
