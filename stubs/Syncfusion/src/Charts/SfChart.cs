// Stand-in for Syncfusion's SfChart (Syncfusion.UI.Xaml.Charts): a chart control holding its series
// (the XAML content), a PrimaryAxis (x), a SecondaryAxis (the y axis of series without their own
// YAxis) and Behaviors. It plots every series on a clipping canvas, scaling each axis to the data
// drawn on it, and redraws on the UI thread whenever data, axes or size change.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

namespace Syncfusion.UI.Xaml.Charts
{
    [ContentProperty("Series")]
    public class SfChart : Control
    {
        /// <summary>
        /// This stub only accepts a NumericalAxis for either axis, while Syncfusion's SfChart also
        /// takes other axis kinds, such as CategoryAxis or DateTimeAxis.
        /// </summary>
        public static readonly DependencyProperty PrimaryAxisProperty = DependencyProperty.Register(
            "PrimaryAxis", typeof(NumericalAxis), typeof(SfChart), new PropertyMetadata(null, OnAxisChanged));

        public static readonly DependencyProperty SecondaryAxisProperty = DependencyProperty.Register(
            "SecondaryAxis", typeof(NumericalAxis), typeof(SfChart), new PropertyMetadata(null, OnAxisChanged));

        /// <summary>
        /// Series take these fixed brushes in turn, by their index in Series. Syncfusion's SfChart
        /// colours series from its Palette property instead, which this stub lacks.
        /// </summary>
        private static readonly Brush[] Palette =
        {
            Brushes.SteelBlue, Brushes.OrangeRed, Brushes.ForestGreen, Brushes.DarkOrchid, Brushes.Goldenrod,
            Brushes.Teal, Brushes.Crimson, Brushes.SaddleBrown, Brushes.SlateGray
        };

        private readonly Canvas plot = new Canvas { ClipToBounds = true, Background = Brushes.Transparent };
        private readonly NumericalAxis defaultXAxis = new NumericalAxis();
        private readonly NumericalAxis defaultYAxis = new NumericalAxis();
        private readonly List<NumericalAxis> shownAxes = new List<NumericalAxis>();
        private int refreshQueued;
        private Size plotSize;

        public SfChart()
        {
            AddVisualChild(plot);
            Series.CollectionChanged += OnSeriesChanged;
            Behaviors.CollectionChanged += OnBehaviorsChanged;
        }

        public ObservableCollection<ChartSeries> Series { get; } = new ObservableCollection<ChartSeries>();

        public ChartBehaviorCollection Behaviors { get; } = new ChartBehaviorCollection();

        public NumericalAxis PrimaryAxis
        {
            get => (NumericalAxis)GetValue(PrimaryAxisProperty);
            set => SetValue(PrimaryAxisProperty, value);
        }

        public NumericalAxis SecondaryAxis
        {
            get => (NumericalAxis)GetValue(SecondaryAxisProperty);
            set => SetValue(SecondaryAxisProperty, value);
        }

        internal Canvas Plot => plot;

        internal NumericalAxis XAxis => PrimaryAxis ?? defaultXAxis;

        internal NumericalAxis YAxisOf(ChartSeries series) => series.YAxis ?? SecondaryAxis ?? defaultYAxis;

        /// <summary>
        /// The plot coordinate of a value on the axis: x for the PrimaryAxis, y for a y axis; NaN
        /// when the axis is not on this chart or the chart has not been drawn yet.
        /// </summary>
        public double ValueToPoint(NumericalAxis axis, double value)
        {
            if (axis == null || !shownAxes.Contains(axis)) return double.NaN;
            return axis.ValueToCoordinate(value, axis.IsVertical ? plotSize.Height : plotSize.Width);
        }

        /// <summary>Queues one redraw on the UI thread; safe to call from any thread.</summary>
        internal void Invalidate()
        {
            if (Interlocked.Exchange(ref refreshQueued, 1) == 0)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(Refresh));
            }
        }

        private static void OnAxisChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SfChart)d).Invalidate();
        }

        private void OnSeriesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (ChartSeries series in e.OldItems)
                {
                    series.Chart = null;
                    plot.Children.Remove(series);
                }
            }
            if (e.NewItems != null)
            {
                foreach (ChartSeries series in e.NewItems)
                {
                    series.Chart = this;
                    plot.Children.Add(series);
                }
            }
            Invalidate();
        }

        private void OnBehaviorsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (ChartBehavior behavior in e.OldItems) behavior.Chart = null;
            }
            if (e.NewItems != null)
            {
                foreach (ChartBehavior behavior in e.NewItems) behavior.Chart = this;
            }
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => plot;

        protected override Size MeasureOverride(Size constraint)
        {
            plot.Measure(constraint);
            return new Size(double.IsInfinity(constraint.Width) ? 300 : constraint.Width,
                            double.IsInfinity(constraint.Height) ? 200 : constraint.Height);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            plot.Arrange(new Rect(arrangeBounds));
            if (arrangeBounds != plotSize)
            {
                plotSize = arrangeBounds;
                Invalidate();
            }
            return arrangeBounds;
        }

        private void Refresh()
        {
            Interlocked.Exchange(ref refreshQueued, 0);
            foreach (var series in Series) series.ReadData();

            // Axes in use: the x axis, then each distinct y axis in series order.
            var xAxis = XAxis;
            var yAxes = Series.Select(YAxisOf).Distinct().ToList();
            var axes = new List<NumericalAxis> { xAxis };
            axes.AddRange(yAxes.Where(a => a != xAxis));
            foreach (var axis in shownAxes.Except(axes).ToList())
            {
                plot.Children.Remove(axis);
                axis.Owner = null;
                shownAxes.Remove(axis);
            }
            foreach (var axis in axes.Except(shownAxes).ToList())
            {
                // An axis that already sits elsewhere in the tree still scales, it is only not drawn here.
                if (axis.Parent == null) plot.Children.Insert(0, axis);
                axis.Owner = this;
                shownAxes.Add(axis);
            }

            for (int i = 0; i < axes.Count; i++)
            {
                var axis = axes[i];
                axis.IsVertical = axis != xAxis;
                axis.Slot = Math.Max(0, i - 1);
                axis.Width = plotSize.Width;
                axis.Height = plotSize.Height;
                var points = axis == xAxis
                    ? Series.SelectMany(s => s.Data).Select(p => p.X)
                    : Series.Where(s => YAxisOf(s) == axis).SelectMany(s => s.Data).Select(p => p.Y);
                var values = points.ToList();
                axis.SetRange(values.Count > 0 ? values.Min() : double.NaN, values.Count > 0 ? values.Max() : double.NaN);
            }

            for (int i = 0; i < Series.Count; i++)
            {
                var series = Series[i];
                var yAxis = YAxisOf(series);
                series.ApplyPalette(Palette[i % Palette.Length]);
                var plotted = series.Data
                    .Select(p => new Point(ValueToPoint(xAxis, p.X), ValueToPoint(yAxis, p.Y)))
                    .Where(p => !double.IsNaN(p.X) && !double.IsNaN(p.Y))
                    .ToList();
                double baseline = Math.Max(0, Math.Min(plotSize.Height, ValueToPoint(yAxis, 0)));
                series.SetPlotPoints(plotted, double.IsNaN(baseline) ? plotSize.Height : baseline);
            }
        }
    }
}
