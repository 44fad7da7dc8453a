/*
 * Keeps a tympanogram drawing in step with its view model by subscribing to the view model, its
 * two curve collections and its settings, and, during each drawing, to every curve and its point
 * collection. Attach moves the view-model subscriptions and draws once. Every change goes through
 * OnChanged onto the view's thread and into Redraw. Redraw removes all per-curve subscriptions,
 * clears the canvas and rebuilds the axis labels, zero line and curves, subscribing again as it
 * goes.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Common.Interfaces.Enums;
using Common.SelviTixUiElements.Module.ViewModels.Impedance.Tymp;
using Seldavex.WpfGraph;

namespace Common.SelviTixUiElements.Module.Views.Impedance.Tymp
{
    /// <summary>
    /// Draws a tympanogram graph view model (the DataContext): the overlays dashed, then the curves,
    /// in their colour or their ear's (left blue, right red), over the zero-pressure line and the
    /// axis values. Redrawn whenever the curves, their points, the ear or the scale change.
    /// </summary>
    public partial class TympGraphView : UserControl
    {
        /// <summary>
        /// Pressure labels fall on multiples of this step, e.g. a range of -350..250 gives labels
        /// at -200, 0 and 200.
        /// </summary>
        private const double PressureStep = 200;
        /// <summary>
        /// Compliance labels start at 0 and go up by this step, e.g. a maximum of 1.2 gives 0, 0.5
        /// and 1.
        /// </summary>
        private const double ComplianceStep = 0.5;

        private TympGraphViewModel m_viewModel;
        /// <summary>
        /// Curves and point collections subscribed by the last Redraw, kept so the next Redraw can
        /// unsubscribe them.
        /// </summary>
        private readonly List<INotifyPropertyChanged> m_observedCurves = new List<INotifyPropertyChanged>();
        private readonly List<INotifyCollectionChanged> m_observedPoints = new List<INotifyCollectionChanged>();

        public TympGraphView()
        {
            InitializeComponent();
            // Attach runs only from here; the constructor that takes a view model reaches it by
            // setting DataContext.
            DataContextChanged += (sender, args) => Attach(args.NewValue as TympGraphViewModel);
            Loaded += (sender, args) => Redraw();
        }

        public TympGraphView(TympGraphViewModel viewModel) : this()
        {
            DataContext = viewModel;
        }

        private void Attach(TympGraphViewModel viewModel)
        {
            // Handlers on the previous view model are removed first, so its changes stop causing
            // redraws of this view.
            if (m_viewModel != null)
            {
                m_viewModel.PropertyChanged -= OnChanged;
                m_viewModel.Curves.CollectionChanged -= OnChanged;
                m_viewModel.OverlayCurves.CollectionChanged -= OnChanged;
                if (m_viewModel.TympSettings != null)
                {
                    m_viewModel.TympSettings.PropertyChanged -= OnChanged;
                }
            }

            m_viewModel = viewModel;
            if (m_viewModel != null)
            {
                m_viewModel.PropertyChanged += OnChanged;
                m_viewModel.Curves.CollectionChanged += OnChanged;
                m_viewModel.OverlayCurves.CollectionChanged += OnChanged;
                if (m_viewModel.TympSettings != null)
                {
                    m_viewModel.TympSettings.PropertyChanged += OnChanged;
                }
            }

            Redraw();
        }

        /// <summary>Changes may come from the device's thread; drawing waits for the view's</summary>
        private void OnChanged(object sender, object args)
        {
            // The object-typed args let this one handler take both PropertyChanged and
            // CollectionChanged events; off the view's thread each change queues its own
            // asynchronous redraw.
            if (Dispatcher.CheckAccess())
            {
                Redraw();
            }
            else
            {
                Dispatcher.BeginInvoke(new System.Action(Redraw));
            }
        }

        private void Redraw()
        {
            // Unsubscribing everything first keeps each curve and point collection subscribed
            // once, although the loop below subscribes them again.
            m_observedCurves.ForEach(c => c.PropertyChanged -= OnChanged);
            m_observedPoints.ForEach(p => p.CollectionChanged -= OnChanged);
            m_observedCurves.Clear();
            m_observedPoints.Clear();
            m_canvas.Children.Clear();
            if (m_viewModel == null)
            {
                return;
            }

            m_graph.MinX = m_viewModel.MinPressure;
            m_graph.MaxX = m_viewModel.MaxPressure;
            m_graph.MinY = 0;
            m_graph.MaxY = m_viewModel.MaxCompliance;

            // Light grey vertical line at zero pressure, spanning the full compliance axis.
            m_canvas.Add(Line(new Point(0, 0), new Point(0, m_graph.MaxY), Brushes.LightGray));
            for (double pressure = PressureStep * System.Math.Ceiling(m_graph.MinX / PressureStep); pressure <= m_graph.MaxX; pressure += PressureStep)
            {
                m_canvas.Add(Label(pressure, pressure, m_graph.MinY, OPosition.Center, new Thickness(0, 28, 0, 0)));
            }

            for (double compliance = 0; compliance <= m_graph.MaxY; compliance += ComplianceStep)
            {
                m_canvas.Add(Label(compliance, m_graph.MinX, compliance, OPosition.Right, new Thickness(0, 0, 4, 0)));
            }

            // Overlays are added first, so the curves are drawn over them; a curve without data is
            // still observed, so setting its data later redraws.
            foreach (var curve in m_viewModel.OverlayCurves.Concat(m_viewModel.Curves))
            {
                m_observedCurves.Add(curve);
                curve.PropertyChanged += OnChanged;
                if (curve.CurveData == null)
                {
                    continue;
                }

                m_observedPoints.Add(curve.CurveData);
                curve.CurveData.CollectionChanged += OnChanged;
                // Any earside other than Left falls back to red.
                var color = curve.Color ?? (curve.Earside == Earside.Left ? Colors.Blue : Colors.Red);
                var line = new GraphCurve
                {
                    Stroke = new SolidColorBrush(color),
                    StrokeThickness = curve.IsHighlighted ? 3 : 1.5,
                    Points = curve.CurveData.Select(p => new Point(p.Pressure, p.Impedance)).ToList()
                };
                if (m_viewModel.OverlayCurves.Contains(curve))
                {
                    line.StrokeDashArray = new DoubleCollection { 4, 2 };
                }

                m_canvas.Add(line);
            }

            // Asks the canvas to lay out the newly added children again.
            m_canvas.InvalidateArrange();
        }

        private static GraphCurve Line(Point from, Point to, Brush brush) =>
            new GraphCurve { Stroke = brush, StrokeThickness = 1, Points = new List<Point> { from, to } };

        /// <summary>
        /// The value is formatted in the current culture, so 0.5 shows as "0,5" where the decimal
        /// separator is a comma.
        /// </summary>
        private static GraphContent Label(double value, double x, double y, OPosition position, Thickness margin) =>
            new GraphContent
            {
                X = x,
                Y = y,
                OrigoPosition = position,
                ClipToGraph = false,
                Content = new TextBlock { Text = value.ToString(CultureInfo.CurrentCulture), FontSize = 10, Margin = margin }
            };
    }
}
