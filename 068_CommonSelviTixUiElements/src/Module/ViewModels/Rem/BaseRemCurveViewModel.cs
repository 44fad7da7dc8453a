using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Common.Data.Helpers.Calc;
using Common.Data.Rem.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.SelviTixUiElements.Module.ViewModels.Rem
{
    /// <summary>
    /// What the REM curve view models share: the curve data they follow, ear, name, display state
    /// and the smoothing of the drawn points. The points are made again whenever the data changes.
    /// </summary>
    public abstract class BaseRemCurveViewModel : PropertyChangeHelper, IRemCurveViewModel
    {
        private Color? m_color;
        private bool m_isHighlighted;
        private bool m_isShown = true;
        private bool m_isFaded;
        private bool m_showDots;
        private double m_lineThickness = 1;
        private string m_name;
        private IList<Point> m_points;

        protected BaseRemCurveViewModel(BaseRemCurveData curveData, Earside earside, InterpolationMethod interpolation, int smoothIndex)
        {
            BaseRemCurveData = curveData;
            Earside = earside;
            Interpolation = interpolation;
            SmoothIndex = smoothIndex;
            if (curveData != null) curveData.PropertyChanged += OnCurveDataPropertyChanged;
        }

        public BaseRemCurveData BaseRemCurveData { get; }

        public Earside Earside { get; }

        public InterpolationMethod Interpolation { get; }

        public int SmoothIndex { get; }

        public virtual string Name
        {
            get => m_name;
            set => SetProperty(value, ref m_name);
        }

        /// <summary>The colour set on the curve, else the one stored with its data.</summary>
        public Color? Color
        {
            get => m_color ?? BaseRemCurveData?.Color;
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

        public bool ShowDots
        {
            get => m_showDots;
            set => SetProperty(value, ref m_showDots);
        }

        /// <summary>What the legend offers for the curve: delete, hide, edit and show its comment.</summary>
        public bool CanDelete { get; set; } = true;

        public bool CanHide { get; set; } = true;

        public bool CanEditComment { get; set; } = true;

        public bool CanShowComment { get; set; } = true;

        public double LineThickness
        {
            get => m_lineThickness;
            set => SetProperty(value, ref m_lineThickness);
        }

        public IList<Point> Points => m_points ??= Smooth(MakePoints(), SmoothIndex);

        public double[] Frequencies => Points?.Select(p => p.X).ToArray();

        public double[] Levels => Points?.Select(p => p.Y).ToArray();

        public double? SignalLevel => BaseRemCurveData?.Conditions?.SignalLevel;

        public virtual ProbePoint[] DataPoints => null;

        public virtual RangePoint[] Range => null;

        public virtual bool IsDashed => false;

        private bool m_isBins;

        public bool IsBins
        {
            get => m_isBins;
            set => SetProperty(value, ref m_isBins);
        }

        public string ToDescription(bool shortFormat = false) =>
            shortFormat || SignalLevel == null ? Name : $"{Name} {SignalLevel.Value:0} dB";

        /// <summary>The curve's raw values [Hz, dB]; null when there are none.</summary>
        protected abstract IList<Point> MakePoints();

        /// <summary>Makes the points again and tells the view.</summary>
        public void UpdatePoints()
        {
            m_points = null;
            OnPropertyChanged(nameof(Points));
            OnPropertyChanged(nameof(Frequencies));
            OnPropertyChanged(nameof(Levels));
        }

        /// <summary>
        /// Averages every point over a window of <paramref name="smoothIndex"/> points centred on it
        /// (half of it on each side, fewer at the ends); below 2 leaves the points as they are.
        /// </summary>
        public static IList<Point> Smooth(IList<Point> points, int smoothIndex)
        {
            int half = smoothIndex / 2;
            if (points == null || half <= 0) return points;
            var result = new List<Point>(points.Count);
            for (int i = 0; i < points.Count; i++)
            {
                int from = Math.Max(0, i - half), to = Math.Min(points.Count - 1, i + half);
                double sum = 0;
                for (int j = from; j <= to; j++) sum += points[j].Y;
                result.Add(new Point(points[i].X, sum / (to - from + 1)));
            }
            return result;
        }

        protected virtual void OnCurveDataPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(BaseRemCurveData.Color)) OnPropertyChanged(nameof(Color));
            else UpdatePoints();
        }

        public virtual void Dispose()
        {
            if (BaseRemCurveData != null) BaseRemCurveData.PropertyChanged -= OnCurveDataPropertyChanged;
        }

        /// <summary>Value of <paramref name="points"/> at a frequency, between neighbours on a log frequency scale; null outside them.</summary>
        public static double? ValueAt(IList<Point> points, double frequency)
        {
            if (points == null) return null;
            for (int i = 0; i < points.Count; i++)
            {
                if (points[i].X == frequency) return points[i].Y;
                if (points[i].X > frequency)
                {
                    if (i == 0) return null;
                    // Between two points the value goes linearly over the logarithm of the frequency.
                    Point before = points[i - 1], after = points[i];
                    if (before.X <= 0) return Calc.Interpolate(frequency, before.X, before.Y, after.X, after.Y);
                    return Calc.LogInterpolate(frequency, before.X, before.Y, after.X, after.Y);
                }
            }
            return null;
        }
    }
}
