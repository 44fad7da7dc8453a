using System;
using System.Windows;
using System.Windows.Controls;

namespace Seldavex.WpfGraph
{
    /// <summary>
    /// The area of a graph: the data ranges of its axes (X optionally logarithmic, as for
    /// frequencies). The GraphCanvas elements inside it draw their data points in these ranges.
    /// </summary>
    public class Graph : Grid
    {
        public double MinX { get; set; } = 0;

        public double MaxX { get; set; } = 1;

        public double MinY { get; set; } = 0;

        public double MaxY { get; set; } = 1;

        public bool LogarithmicX { get; set; }

        /// <summary>
        /// The pixel of a data point in an area of the given size; Y grows upwards.
        /// </summary>
        public Point ToPixel(Point point, Size size)
        {
            double x = LogarithmicX
                ? Math.Log(point.X / MinX) / Math.Log(MaxX / MinX)
                : (point.X - MinX) / (MaxX - MinX);
            double y = (MaxY - point.Y) / (MaxY - MinY);
            return new Point(x * size.Width, y * size.Height);
        }

        /// <summary>
        /// The data point at a pixel of an area of the given size: the reverse of ToPixel.
        /// </summary>
        public Point FromPixel(Point pixel, Size size)
        {
            double x = pixel.X / size.Width;
            double y = pixel.Y / size.Height;
            return new Point(LogarithmicX ? MinX * Math.Pow(MaxX / MinX, x) : MinX + x * (MaxX - MinX),
                             MaxY - y * (MaxY - MinY));
        }
    }
}
