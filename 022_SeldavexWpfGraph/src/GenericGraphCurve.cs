using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Seldavex.WpfGraph
{
    /// <summary>
    /// A curve drawn as a line through its GraphPoints (Stroke, StrokeThickness and Fill come from Shape).
    /// A dynamic curve keeps its points in an observable list and redraws when that list changes;
    /// otherwise it redraws only when GraphPoints is assigned.
    /// </summary>
    public class GenericGraphCurve<T> : Shape, INotifyPropertyChanged where T : GraphPoint
    {
        private readonly bool m_dynamicCurve;
        private IList<T> m_graphPoints;
        private double m_screenOffsetY;

        public event PropertyChangedEventHandler PropertyChanged;

        public GenericGraphCurve() : this(false) { }

        public GenericGraphCurve(bool dynamicCurve)
        {
            m_dynamicCurve = dynamicCurve;
            GraphPoints = dynamicCurve ? new ObservableCollection<T>() : new List<T>();
        }

        public IList<T> GraphPoints
        {
            get { return m_graphPoints; }
            set
            {
                if (m_graphPoints is INotifyCollectionChanged oldPoints)
                    oldPoints.CollectionChanged -= OnGraphPointsCollectionChanged;

                m_graphPoints = value;

                if (m_dynamicCurve && m_graphPoints is INotifyCollectionChanged newPoints)
                    newPoints.CollectionChanged += OnGraphPointsCollectionChanged;

                Redraw();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(GraphPoints)));
            }
        }

        /// <summary>
        /// Shift of the drawn curve along Y, in data units; the points stay as they are.
        /// </summary>
        public double ScreenOffsetY
        {
            get => m_screenOffsetY;
            set
            {
                m_screenOffsetY = value;
                Redraw();
            }
        }

        public void Clear()
        {
            GraphPoints.Clear();
            Redraw();
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                StreamGeometry geometry = new StreamGeometry();
                if (m_graphPoints != null && m_graphPoints.Count > 0)
                {
                    using (StreamGeometryContext context = geometry.Open())
                    {
                        context.BeginFigure(ToPixel(m_graphPoints[0].Point), true, false);
                        for (int i = 1; i < m_graphPoints.Count; i++)
                        {
                            context.LineTo(ToPixel(m_graphPoints[i].Point), true, true);
                        }
                    }
                }
                geometry.Freeze();
                return geometry;
            }
        }

        /// <summary>
        /// Inside a GraphCanvas the points are in the data coordinates of its Graph.
        /// </summary>
        private Point ToPixel(Point point)
        {
            point.Y += m_screenOffsetY;
            return VisualParent is GraphCanvas canvas ? canvas.ToPixel(point) : point;
        }

        private void OnGraphPointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            Redraw();
        }

        private void Redraw()
        {
            InvalidateMeasure();
            InvalidateVisual();
        }
    }
}
