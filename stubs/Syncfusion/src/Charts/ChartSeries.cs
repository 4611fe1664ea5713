// Stand-in for Syncfusion's chart series (Syncfusion.UI.Xaml.Charts): each series is a shape that
// reads an (x, y) point from every item of ItemsSource (the XBindingPath and YBindingPath
// properties; the item's index when XBindingPath is empty) and is drawn by its SfChart against the
// chart's x axis and its own YAxis (else the chart's SecondaryAxis). A FastLineSeries draws a
// polyline through the points, an AreaSeries fills the area between them and y = 0. Collection
// changes and item property changes (from any thread) redraw the chart.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Syncfusion.UI.Xaml.Charts
{
    /// <summary>
    /// The series is a WPF Shape that draws the one geometry its SfChart gives it, whereas
    /// Syncfusion's chart series derive from Control rather than Shape.
    /// </summary>
    public abstract class ChartSeries : Shape
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(ChartSeries), new PropertyMetadata(null, OnItemsSourceChanged));

        public static readonly DependencyProperty XBindingPathProperty = DependencyProperty.Register(
            "XBindingPath", typeof(string), typeof(ChartSeries), new PropertyMetadata(null, OnDataChanged));

        public static readonly DependencyProperty YBindingPathProperty = DependencyProperty.Register(
            "YBindingPath", typeof(string), typeof(ChartSeries), new PropertyMetadata(null, OnDataChanged));

        public static readonly DependencyProperty YAxisProperty = DependencyProperty.Register(
            "YAxis", typeof(NumericalAxis), typeof(ChartSeries), new PropertyMetadata(null, OnDataChanged));

        private readonly List<INotifyPropertyChanged> watchedItems = new List<INotifyPropertyChanged>();
        private volatile bool rewatch;
        private Geometry geometry = Geometry.Empty;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public string XBindingPath
        {
            get => (string)GetValue(XBindingPathProperty);
            set => SetValue(XBindingPathProperty, value);
        }

        public string YBindingPath
        {
            get => (string)GetValue(YBindingPathProperty);
            set => SetValue(YBindingPathProperty, value);
        }

        public NumericalAxis YAxis
        {
            get => (NumericalAxis)GetValue(YAxisProperty);
            set => SetValue(YAxisProperty, value);
        }

        internal SfChart Chart { get; set; }

        /// <summary>The points in data values, as read at the last redraw.</summary>
        internal List<Point> Data { get; } = new List<Point>();

        protected override Geometry DefiningGeometry => geometry;

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var series = (ChartSeries)d;
            if (e.OldValue is INotifyCollectionChanged oldCollection) oldCollection.CollectionChanged -= series.OnCollectionChanged;
            if (e.NewValue is INotifyCollectionChanged newCollection) newCollection.CollectionChanged += series.OnCollectionChanged;
            series.rewatch = true;
            series.Chart?.Invalidate();
        }

        private static void OnDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ChartSeries)d).Chart?.Invalidate();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            rewatch = true;
            Chart?.Invalidate();
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Chart?.Invalidate();
        }

        /// <summary>Reads the points from the items; runs on the UI thread.</summary>
        internal void ReadData()
        {
            if (rewatch)
            {
                rewatch = false;
                foreach (var item in watchedItems) item.PropertyChanged -= OnItemPropertyChanged;
                watchedItems.Clear();
                if (ItemsSource != null)
                {
                    foreach (var item in ItemsSource)
                    {
                        // Every item that raises PropertyChanged is watched here, and each change
                        // redraws the chart, unlike Syncfusion, which follows item property
                        // changes only when ListenPropertyChange is true, and it is false by
                        // default.
                        if (item is INotifyPropertyChanged notifying)
                        {
                            notifying.PropertyChanged += OnItemPropertyChanged;
                            watchedItems.Add(notifying);
                        }
                    }
                }
            }

            Data.Clear();
            if (ItemsSource == null) return;
            string xPath = XBindingPath, yPath = YBindingPath;
            int index = 0;
            foreach (var item in ItemsSource)
            {
                double x = string.IsNullOrEmpty(xPath) ? index : Read(item, xPath);
                double y = Read(item, yPath);
                if (!double.IsNaN(x) && !double.IsNaN(y)) Data.Add(new Point(x, y));
                index++;
            }
        }

        private static double Read(object item, string path)
        {
            if (item == null) return double.NaN;
            object value = item;
            if (!string.IsNullOrEmpty(path))
            {
                PropertyInfo property = item.GetType().GetProperty(path);
                value = property?.GetValue(item);
            }
            try
            {
                return value == null ? double.NaN : Convert.ToDouble(value);
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is FormatException)
            {
                return double.NaN;
            }
        }

        /// <summary>Rebuilds the drawn geometry from the points in plot coordinates.</summary>
        internal void SetPlotPoints(IList<Point> points, double baselineY)
        {
            var stream = new StreamGeometry();
            if (points.Count > 0)
            {
                using (var context = stream.Open())
                {
                    Build(context, points, baselineY);
                }
            }
            stream.Freeze();
            geometry = stream;
            InvalidateMeasure();
            InvalidateVisual();
        }

        protected abstract void Build(StreamGeometryContext context, IList<Point> points, double baselineY);

        /// <summary>Gives the series the chart's palette colour when it has none of its own.</summary>
        internal abstract void ApplyPalette(Brush brush);
    }

    public class FastLineSeries : ChartSeries
    {
        protected override void Build(StreamGeometryContext context, IList<Point> points, double baselineY)
        {
            context.BeginFigure(points[0], false, false);
            for (int i = 1; i < points.Count; i++)
            {
                context.LineTo(points[i], true, false);
            }
        }

        internal override void ApplyPalette(Brush brush)
        {
            if (Stroke == null) SetCurrentValue(StrokeProperty, brush);
        }
    }

    public class AreaSeries : ChartSeries
    {
        protected override void Build(StreamGeometryContext context, IList<Point> points, double baselineY)
        {
            context.BeginFigure(new Point(points[0].X, baselineY), true, true);
            foreach (var point in points)
            {
                context.LineTo(point, true, false);
            }
            context.LineTo(new Point(points[points.Count - 1].X, baselineY), true, false);
        }

        internal override void ApplyPalette(Brush brush)
        {
            if (Fill == null)
            {
                var fill = brush.Clone();
                fill.Opacity = 0.6;
                SetCurrentValue(FillProperty, fill);
            }
            if (Stroke == null) SetCurrentValue(StrokeProperty, brush);
        }
    }
}
