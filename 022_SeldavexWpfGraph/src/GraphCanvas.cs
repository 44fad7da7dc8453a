using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Seldavex.WpfGraph
{
    /// <summary>
    /// A layer of a Graph: its curves are drawn and its GraphContent elements placed in the data
    /// coordinates of the Graph it lies in.
    /// </summary>
    public class GraphCanvas : Canvas
    {
        /// <summary>
        /// The nearest Graph above this canvas; null while it lies in none.
        /// </summary>
        public Graph Graph
        {
            get
            {
                DependencyObject parent = VisualTreeHelper.GetParent(this);
                while (parent != null && !(parent is Graph))
                {
                    parent = VisualTreeHelper.GetParent(parent);
                }
                return parent as Graph;
            }
        }

        /// <summary>
        /// Adds an element at the given position of Children; a negative index adds it last.
        /// </summary>
        public void Add(UIElement element, int index = -1)
        {
            if (index < 0 || index > Children.Count)
            {
                Children.Add(element);
            }
            else
            {
                Children.Insert(index, element);
            }
        }

        public void Remove(UIElement element)
        {
            Children.Remove(element);
        }

        /// <summary>
        /// The pixel of a data point on this canvas; outside a Graph the point itself.
        /// </summary>
        public Point ToPixel(Point point)
        {
            Graph graph = Graph;
            return graph == null ? point : graph.ToPixel(point, RenderSize);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            foreach (UIElement child in InternalChildren)
            {
                if (child is GraphContent content)
                {
                    Point point = ToPixel(new Point(content.X, content.Y));
                    Size size = content.DesiredSize;
                    double left = content.OrigoPosition == OPosition.Right ? point.X - size.Width : point.X - size.Width / 2;
                    double top = point.Y - size.Height / 2;
                    content.Clip = content.ClipToGraph ? new RectangleGeometry(new Rect(-left, -top, arrangeSize.Width, arrangeSize.Height)) : null;
                    content.Arrange(new Rect(new Point(left, top), size));
                }
                else
                {
                    child.Arrange(new Rect(arrangeSize));
                }
            }
            return arrangeSize;
        }

        /// <summary>
        /// Curves are drawn in pixels of the current size, so a new size redraws them.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            foreach (UIElement child in InternalChildren)
            {
                child.InvalidateMeasure();
            }
        }
    }
}
