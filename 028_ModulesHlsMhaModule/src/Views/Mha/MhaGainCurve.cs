/*
 * Draws a gain curve on a graph canvas: one dot per point, a line through the points, and a filled
 * area under the line in the ear's colour. The bound view model is a dependency property. Its
 * change callback moves event handlers from the old point collection, and from each of its points,
 * to the new one. Each add, remove or replace keeps the per-point handlers in step. Every relevant
 * change rebuilds all dots and curves from scratch rather than updating them in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

using Seldavex.WpfGraph;

using Common.Interfaces.Enums;

using Modules.HlsMhaModule.ViewModels.Mha;

namespace Modules.HlsMhaModule.Views.Mha
{
    public class MhaGainCurve : GraphCanvas
    {
        /// <summary>
        /// Setting this, usually through a binding, runs the callback that moves subscriptions and
        /// redraws.
        /// </summary>
        public static readonly DependencyProperty MhaGainCurveViewModelProperty =
            DependencyProperty.Register("MhaGainCurveViewModel", typeof(MhaGainCurveViewModel), typeof(MhaGainCurve),
                new FrameworkPropertyMetadata(null, 
                                              OnMhaGainCurveVuewModelChangedCallback));

        /// <summary>
        /// The filled area under the line; its points close back along a baseline of 0.01.
        /// </summary>
        private readonly GraphCurve m_backgroundCurve;
        private readonly GraphCurve m_lineCurve;
        /// <summary>
        /// Until Earside is assigned, the background has no fill. Dots use pink for any ear except
        /// Left.
        /// </summary>
        private Earside m_earside = Earside.None;
        /// <summary>
        /// Kept so that a rebuild can remove the dots it added last time.
        /// </summary>
        private readonly List<GraphContent> m_dots = new List<GraphContent>();

        public MhaGainCurve()
        {
            m_backgroundCurve = new GraphCurve(true);
            m_lineCurve = new GraphCurve(true)
            {
                Stroke = Brushes.Black,
                StrokeThickness = 1.5,
            };
        }

        private static void OnMhaGainCurveVuewModelChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            // The old collection and each point in it are unhooked. Points added later were hooked
            // by OnDataPointsCollectionChanged, so they are covered too.
            MhaGainCurve me = (MhaGainCurve)dependencyObject;
            MhaGainCurveViewModel oldViewModel = args.OldValue as MhaGainCurveViewModel;
            if (oldViewModel != null)
            {
                oldViewModel.Points.CollectionChanged -= me.OnDataPointsCollectionChanged;
                foreach (MhaGainPoint gainPoint in oldViewModel.Points)
                {
                    gainPoint.PropertyChanged -= me.OnAudDataPointPropertyChanged;
                }
            }
            
            MhaGainCurveViewModel newViewModel = args.NewValue as MhaGainCurveViewModel;
            if (newViewModel != null)
            {
                newViewModel.Points.CollectionChanged += me.OnDataPointsCollectionChanged;
                foreach (MhaGainPoint gainPoint in newViewModel.Points)
                {
                    gainPoint.PropertyChanged += me.OnAudDataPointPropertyChanged;
                }
            }

            me.BuildLinesAndSymbols();
        }

        public MhaGainCurveViewModel MhaGainCurveViewModel
        {
            get => (MhaGainCurveViewModel)GetValue(MhaGainCurveViewModelProperty);
            set => SetValue(MhaGainCurveViewModelProperty, value);
        }

        private void OnAudDataPointPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (!Dispatcher.CheckAccess())
            {
                // A point may change off the UI thread. The event is then re-posted to the
                // dispatcher and handled again there.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new PropertyChangedEventHandler(OnAudDataPointPropertyChanged), sender, args);
                return;
            }
            // Only Gain and Frequency changes trigger a redraw.
            switch (args.PropertyName)
            {
                case nameof(MhaGainPoint.Gain):
                case nameof(MhaGainPoint.Frequency):
                    BuildLinesAndSymbols();
                    break;
            }
        }

        private void OnDataPointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (MhaGainPoint gainPoint in args.NewItems)
                    {
                        gainPoint.PropertyChanged += OnAudDataPointPropertyChanged;
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (MhaGainPoint gainPoint in args.OldItems)
                    {
                        gainPoint.PropertyChanged -= OnAudDataPointPropertyChanged;
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (MhaGainPoint gainPoint in args.OldItems)
                    {
                        gainPoint.PropertyChanged -= OnAudDataPointPropertyChanged;
                    }
                    foreach (MhaGainPoint gainPoint in args.NewItems)
                    {
                        gainPoint.PropertyChanged += OnAudDataPointPropertyChanged;
                    }
                    break;
            }
            // Every collection action, including ones not matched above, rebuilds the drawing.
            BuildLinesAndSymbols();
        }
        
        public Earside Earside
        {
            get => m_earside;
            set
            {
                if (m_earside == value)
                {
                    return;
                }

                m_earside = value;

                // Update color
                m_backgroundCurve.Fill = new SolidColorBrush(m_earside == Earside.Left ? Colors.LightBlue : Colors.Pink) { Opacity = 0.4 };
                m_backgroundCurve.Fill.Freeze();
            }
        }

        /// <summary>
        /// Removes and clears all previous content first. Without a view model, without a graph, or
        /// while not visible, it leaves the canvas empty.
        /// </summary>
        private void BuildLinesAndSymbols()
        {
            if (Children == null)
            {
                return;
            }

            foreach (GraphContent dot in m_dots)
            {
                Remove(dot);
            }
            Remove(m_backgroundCurve);
            Remove(m_lineCurve);

            m_dots.Clear();
            m_backgroundCurve.Clear();
            m_lineCurve.Clear();

            if (MhaGainCurveViewModel == null || Graph == null)
            {
                return;
            }

            if (Visibility != Visibility.Visible)
            {
                return;
            }

            // Dots and the line follow collection order, not frequency order. An empty list still
            // adds both curves, with no points.
            if (MhaGainCurveViewModel.Points.Count > 0)
            {
                foreach (MhaGainPoint point in MhaGainCurveViewModel.Points)
                {
                    m_dots.Add(new GraphContent
                    {
                        Content = new Ellipse
                        {
                            Width = 15,
                            Height = 15,
                            Fill = m_earside == Earside.Left ? Brushes.LightBlue : Brushes.Pink,
                            StrokeThickness = 1,
                            Stroke = Brushes.DarkGray
                        },
                        X = point.Frequency,
                        Y = point.Gain,
                        OrigoPosition = OPosition.Right,
                        ClipToGraph = false
                    });

                    m_backgroundCurve.GraphPoints.Add(new GraphPoint(point.Point));
                    m_lineCurve.GraphPoints.Add(new GraphPoint(point.Point));
                }

                // Closes the filled shape. For example, points (250, 10) and (1000, 30) give the
                // outline (250, 10), (1000, 30), (1000, 0.01), (250, 0.01), (250, 10).
                m_backgroundCurve.GraphPoints.Add(new GraphPoint(MhaGainCurveViewModel.Points.Last().Frequency, 0.01));
                m_backgroundCurve.GraphPoints.Add(new GraphPoint(MhaGainCurveViewModel.Points.First().Frequency, 0.01));
                m_backgroundCurve.GraphPoints.Add(new GraphPoint(MhaGainCurveViewModel.Points.First().Point));
            }

            // The curves are added before the dots.
            Add(m_backgroundCurve, -1);
            Add(m_lineCurve, -1);

            foreach (GraphContent dot in m_dots)
            {
                Add(dot);
            }
        }
    }
}
