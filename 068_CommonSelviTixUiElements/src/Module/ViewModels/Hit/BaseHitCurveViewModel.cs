using System.ComponentModel;
using System.Windows.Media;
using Common.Data.Hit.Common;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.SelviTixUiElements.Module.ViewModels.Hit
{
    /// <summary>
    /// A curve of one stored HIT measurement: its data, ear, drawing state and the points (X, Y)
    /// the kind of curve draws, told again when the data changes.
    /// </summary>
    public abstract class BaseHitCurveViewModel : PropertyChangeHelper, IHitCurveViewModel
    {
        private Color? m_color;
        private bool m_isHighlighted;
        private bool m_isShown = true;
        private bool m_isFaded;

        protected BaseHitCurveViewModel(BaseHitCurveData curveData, Earside earside, InterpolationMethod interpolation, int smoothIndex)
        {
            CurveData = curveData;
            Earside = earside;
            Interpolation = interpolation;
            SmoothIndex = smoothIndex;
            if (curveData != null) curveData.PropertyChanged += OnCurveDataPropertyChanged;
        }

        public BaseHitCurveData CurveData { get; }

        public Earside Earside { get; }

        public InterpolationMethod Interpolation { get; }

        public int SmoothIndex { get; }

        public abstract double[] X { get; }

        public abstract double[] Y { get; }

        public string Description => CurveData?.Description;

        private string m_comment;

        /// <summary>The measurement's comment unless one is given to the curve.</summary>
        public string Comment
        {
            get => m_comment ?? CurveData?.Comment;
            set => m_comment = value;
        }

        /// <summary>The curve's own colour where the measurement has none: blue left, red right.</summary>
        protected Color EarColor => CurveData?.Color ?? (Earside == Earside.Right ? Colors.Red : Colors.Blue);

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

        protected void OnPointsChanged()
        {
            OnPropertyChanged(nameof(X));
            OnPropertyChanged(nameof(Y));
        }

        public virtual void Dispose()
        {
            if (CurveData != null) CurveData.PropertyChanged -= OnCurveDataPropertyChanged;
        }
    }
}
