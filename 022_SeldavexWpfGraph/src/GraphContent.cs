using System.Windows.Controls;

namespace Seldavex.WpfGraph
{
    /// <summary>
    /// Where the data point lies on a GraphContent's element.
    /// </summary>
    public enum OPosition
    {
        Center,
        /// <summary>At the middle of its right edge: the element stands left of the point.</summary>
        Right
    }

    /// <summary>
    /// An element (Content) placed at a data point (X, Y) of a GraphCanvas. With ClipToGraph
    /// the part outside the graph area is cut off.
    /// </summary>
    public class GraphContent : ContentControl
    {
        public double X { get; set; }

        public double Y { get; set; }

        public OPosition OrigoPosition { get; set; }

        public bool ClipToGraph { get; set; } = true;
    }
}
