// Stand-in for Syncfusion's chart behaviours (Syncfusion.UI.Xaml.Charts): ChartBehavior is what
// SfChart.Behaviors holds; ChartTrackBallBehavior draws the trackball, a vertical line at a plot
// position with a marker on each series' data point nearest to it along x.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Syncfusion.UI.Xaml.Charts
{
    public abstract class ChartBehavior : DependencyObject
    {
        internal SfChart Chart { get; set; }
    }

    public class ChartBehaviorCollection : ObservableCollection<ChartBehavior>
    {
    }

    public class ChartTrackBallBehavior : ChartBehavior
    {
        private readonly List<UIElement> visuals = new List<UIElement>();

        /// <summary>Shows the trackball at the x of a point in plot coordinates (as SfChart.ValueToPoint gives).</summary>
        public void ShowTrackBall(Point point)
        {
            var chart = Chart;
            if (chart == null) return;
            var plot = chart.Plot;
            foreach (var visual in visuals) plot.Children.Remove(visual);
            visuals.Clear();

            Add(plot, new Line { X1 = point.X, X2 = point.X, Y1 = 0, Y2 = plot.ActualHeight, Stroke = Brushes.Gray, StrokeThickness = 1 });
            double xValue = chart.XAxis.CoordinateToValue(point.X, plot.ActualWidth);
            if (double.IsNaN(xValue)) return;
            foreach (var series in chart.Series)
            {
                if (series.Data.Count == 0 || series.Visibility != Visibility.Visible) continue;
                Point nearest = series.Data[0];
                foreach (var p in series.Data)
                {
                    if (Math.Abs(p.X - xValue) < Math.Abs(nearest.X - xValue)) nearest = p;
                }
                double x = chart.ValueToPoint(chart.XAxis, nearest.X);
                double y = chart.ValueToPoint(chart.YAxisOf(series), nearest.Y);
                if (double.IsNaN(x) || double.IsNaN(y)) continue;
                var marker = new Ellipse { Width = 8, Height = 8, Fill = series.Stroke ?? series.Fill, Stroke = Brushes.White };
                Canvas.SetLeft(marker, x - 4);
                Canvas.SetTop(marker, y - 4);
                Add(plot, marker);
            }
        }

        private void Add(Canvas plot, UIElement visual)
        {
            visual.IsHitTestVisible = false;
            Panel.SetZIndex(visual, 1);
            plot.Children.Add(visual);
            visuals.Add(visual);
        }
    }
}
