using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.SelviTixUiElements.Module.ViewModels.Rem
{
    /// <summary>
    /// A target curve calculated at once by the target calculator for one ear, curve type and
    /// input level, and again when the calculator reports new targets or the level changes.
    /// </summary>
    public class TargetCurveViewModel : PropertyChangeHelper, ITargetCurveViewModel
    {
        private static readonly Color[] s_levelColors =
        {
            System.Windows.Media.Color.FromRgb(0, 160, 0),    // soft speech (below 60 dB)
            System.Windows.Media.Color.FromRgb(0, 96, 192),   // average speech (60..70 dB)
            System.Windows.Media.Color.FromRgb(192, 96, 0),   // loud speech (above 70 dB)
        };

        private readonly ITargetCalculator m_targetCalculator;
        private int m_inputLevel;
        private bool m_isShown = true;
        private bool m_isSuppressed;
        private bool m_isSpeechOGram;
        private int m_defaultSpeechOGramOffset = 3;
        private bool m_isHighlighted;
        private Color? m_color;
        protected IList<FittingPoint> m_target;
        protected bool m_isUpToDate;

        public TargetCurveViewModel(FittingCurveType fittingCurveType, ITargetCalculator targetCalculator, int inputLevel, Earside earside,
                                    bool showAsTarget = false, bool linearFrequencyScale = false)
        {
            FittingCurveType = fittingCurveType;
            m_targetCalculator = targetCalculator;
            m_inputLevel = inputLevel;
            Earside = earside;
            ShowAsTarget = showAsTarget;
            LinearFrequencyScale = linearFrequencyScale;
            if (m_targetCalculator != null) m_targetCalculator.TargetsUpdated += OnTargetsUpdated;
            if (!IsDelayed) Update();
        }

        /// <summary>A delayed target asks the calculator only when its values are first read.</summary>
        protected virtual bool IsDelayed => false;

        public FittingCurveType FittingCurveType { get; }

        public ITargetCalculator TargetCalculator => m_targetCalculator;

        public Earside Earside { get; }

        /// <summary>The target of the current level, drawn as the target to reach (not an overlay).</summary>
        public bool ShowAsTarget { get; }

        public bool LinearFrequencyScale { get; }

        /// <summary>Colour of targets and live curves at an input level [dB SPL].</summary>
        public static Color GetColor(double level) => level < 60 ? s_levelColors[0] : level <= 70 ? s_levelColors[1] : s_levelColors[2];

        public Color? Color
        {
            get => m_color ?? GetColor(m_inputLevel);
            set => SetProperty(value, ref m_color);
        }

        public bool IsHighlighted
        {
            get => m_isHighlighted;
            set => SetProperty(value, ref m_isHighlighted);
        }

        public int InputLevel
        {
            get => m_inputLevel;
            set
            {
                if (!SetProperty(value, ref m_inputLevel)) return;
                OnPropertyChanged(nameof(Color));
                Invalidate();
            }
        }

        public bool IsShown
        {
            get => m_isShown;
            set => SetProperty(value, ref m_isShown);
        }

        public bool IsSuppressed
        {
            get => m_isSuppressed;
            set => SetProperty(value, ref m_isSuppressed);
        }

        public bool IsSpeechOGram
        {
            get => m_isSpeechOGram;
            set => SetProperty(value, ref m_isSpeechOGram);
        }

        public int DefaultSpeechOGramOffset
        {
            get => m_defaultSpeechOGramOffset;
            set => SetProperty(value, ref m_defaultSpeechOGramOffset);
        }

        public IList<FittingPoint> Target
        {
            get
            {
                if (!m_isUpToDate) Update();
                return m_target;
            }
        }

        public bool IsCalculated => Target != null;

        public IEnumerable<double> Frequencies => Target?.Select(p => (double)p.Frequency);

        public IEnumerable<double> Levels => Target?.Select(p => p.Gain);

        /// <summary>Lower and upper edges [dB] of the speech-o-gram band at each target point.</summary>
        public IEnumerable<(int Frequency, double Min, double Max)> SpeechOGramRange =>
            Target?.Select(p => (p.Frequency, p.Min ?? p.Gain - DefaultSpeechOGramOffset, p.Max ?? p.Gain + DefaultSpeechOGramOffset));

        public IList<GainPoint> MakePoints() => Target?.Select(p => (GainPoint)p).ToList();

        public void Update()
        {
            m_isUpToDate = true;
            m_target = m_targetCalculator?.CalculateTarget(Earside, FittingCurveType, m_inputLevel)?.Target;
            OnPropertyChanged(nameof(Target));
            OnPropertyChanged(nameof(IsCalculated));
            OnPropertyChanged(nameof(Levels));
        }

        /// <summary>Marks the target as stale: calculated again now, or on the next read when delayed.</summary>
        protected void Invalidate()
        {
            if (IsDelayed)
            {
                m_isUpToDate = false;
                OnPropertyChanged(nameof(Target));
                OnPropertyChanged(nameof(IsCalculated));
                OnPropertyChanged(nameof(Levels));
            }
            else Update();
        }

        private void OnTargetsUpdated(IList<FittingCurveType> curveTypes)
        {
            if (curveTypes == null || curveTypes.Contains(FittingCurveType)) Invalidate();
        }

        public void Dispose()
        {
            if (m_targetCalculator != null) m_targetCalculator.TargetsUpdated -= OnTargetsUpdated;
        }
    }
}
