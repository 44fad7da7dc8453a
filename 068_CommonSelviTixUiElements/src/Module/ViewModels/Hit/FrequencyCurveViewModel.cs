using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using Common.Data.Hit.Common;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.SelviTixUiElements.Module.ViewModels.Hit
{
    /// <summary>
    /// A HIT curve over frequency: the probe points of the curve data drawn as output, input or
    /// gain (X frequencies [Hz], Y levels [dB]), made again when the data changes.
    /// </summary>
    public class FrequencyCurveViewModel : PropertyChangeHelper, IHitCurveViewModel
    {
        private Color? m_color;
        private bool m_isHighlighted;
        private bool m_isShown = true;
        private bool m_isFaded;
        private HitCurveType m_curveType;

        public FrequencyCurveViewModel(HitProbeCurveData curveData, TestId testId, HitCurveType curveType, Earside earside,
                                       InterpolationMethod interpolation = InterpolationMethod.Linear, int smoothIndex = 0)
        {
            HitCurveData = curveData;
            TestId = testId;
            m_curveType = curveType;
            Earside = earside;
            Interpolation = interpolation;
            SmoothIndex = smoothIndex;
            if (curveData != null) curveData.PropertyChanged += OnCurveDataPropertyChanged;
        }

        public HitProbeCurveData HitCurveData { get; }

        public BaseHitCurveData CurveData => HitCurveData;

        public TestId TestId { get; }

        public Earside Earside { get; }

        public InterpolationMethod Interpolation { get; }

        public int SmoothIndex { get; }

        public HitCurveType CurveType
        {
            get => m_curveType;
            set
            {
                if (SetProperty(value, ref m_curveType)) OnPointsChanged();
            }
        }

        /// <summary>Frequencies [Hz] of the probe points.</summary>
        public double[] X => HitCurveData?.Points?.Select(p => (double)p.Frequency).ToArray();

        /// <summary>Levels [dB] of the probe points in the curve type's kind (output, input, gain).</summary>
        public double[] Y => HitCurveData?.Points?.Select(p => p.GetValue(m_curveType.ProbePointType())).ToArray();

        public string Description => HitCurveData?.Description;

        public Color? Color
        {
            get => m_color;
            set => SetProperty(value, ref m_color);
        }

        public bool IsHighlighted
        {
            get => m_isHighlighted;
            set => SetProperty(value, ref m_isHighlighted);
        }

        public bool IsShown
        {
            get => m_isShown;
            set => SetProperty(value, ref m_isShown);
        }

        public bool IsFaded
        {
            get => m_isFaded;
            set => SetProperty(value, ref m_isFaded);
        }

        private void OnCurveDataPropertyChanged(object sender, PropertyChangedEventArgs args) => OnPointsChanged();

        private void OnPointsChanged()
        {
            OnPropertyChanged(nameof(X));
            OnPropertyChanged(nameof(Y));
        }

        public virtual void Dispose()
        {
            if (HitCurveData != null) HitCurveData.PropertyChanged -= OnCurveDataPropertyChanged;
        }
    }
}
