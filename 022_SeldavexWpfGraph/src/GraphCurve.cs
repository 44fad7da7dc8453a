/*
 * Exposes a bindable WPF Points list on a graph curve and mirrors it into the inherited
 * GraphPoints collection: each change to Points runs the callback, which wraps every Point in a
 * new GraphPoint and replaces GraphPoints with that list.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace Seldavex.WpfGraph
{
    public class GraphCurve : GenericGraphCurve<GraphPoint>, INotifyPropertyChanged
    {
        public GraphCurve() : base() { }
        public GraphCurve(bool dynamicCurve) : base(dynamicCurve) { }

        public IList<Point> Points
        {
            get { return (IList<Point>)GetValue(PointsProperty); }
            set { SetValue(PointsProperty, value); }
        }

        public static readonly DependencyProperty PointsProperty =
            DependencyProperty.Register("Points", typeof(IList<Point>),
                typeof(GraphCurve), new FrameworkPropertyMetadata(null, OnPointsPropertyChangedCallback));

        private static void OnPointsPropertyChangedCallback(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs args)
        {
            GraphCurve curve = dependencyObject as GraphCurve;
            if (curve == null)
                return;

            List<GraphPoint> list = new List<GraphPoint>();
            // A null value, or one that is not an IList<Point>, skips the loop, so GraphPoints
            // becomes an empty list rather than null.
            if (args.NewValue is IList<Point> points)
            {
                foreach (Point point in points)
                {
                    list.Add(new GraphPoint(point));
                }
            }

            curve.GraphPoints = list;
        }
    }
}
