using System.Windows;

namespace Seldavex.WpfGraph
{
    /// <summary>
    /// One point of a graph curve, in the graph's data coordinates.
    /// </summary>
    public class GraphPoint
    {
        public GraphPoint(Point point)
        {
            Point = point;
        }

        public GraphPoint(double x, double y) : this(new Point(x, y)) { }

        public Point Point { get; }
    }
}
