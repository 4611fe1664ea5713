// Stand-in for Syncfusion's NumericalAxis (Syncfusion.UI.Xaml.Charts): a linear axis of an SfChart.
// Its actual range runs from the smallest to the largest value of the series plotted on it, the
// upper end fixed instead when Maximum is set; each change of that range raises ActualRangeChanged.
// It draws its end values along the plot's bottom (x axis) or left edge (y axes, side by side).
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Syncfusion.UI.Xaml.Charts
{
    public class ActualRangeChangedEventArgs : EventArgs
    {
        public object ActualMaximum { get; internal set; }
    }

    public class NumericalAxis : FrameworkElement
    {
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum", typeof(double?), typeof(NumericalAxis),
            new PropertyMetadata(null, (d, e) => ((NumericalAxis)d).Owner?.Invalidate()));

        private double actualMinimum = double.NaN;
        private double actualMaximum = double.NaN;

        public NumericalAxis()
        {
            IsHitTestVisible = false;
        }

        /// <summary>The fixed upper end of the axis; null lets the data decide.</summary>
        public double? Maximum
        {
            get => (double?)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public event EventHandler<ActualRangeChangedEventArgs> ActualRangeChanged;

        internal SfChart Owner { get; set; }
        internal bool IsVertical { get; set; }
        internal int Slot { get; set; }

        /// <summary>Sets the actual range from the data's extent (NaN when there is no data).</summary>
        internal void SetRange(double dataMinimum, double dataMaximum)
        {
            double min = double.IsNaN(dataMinimum) ? 0 : dataMinimum;
            double max = Maximum ?? (double.IsNaN(dataMaximum) ? min + 1 : dataMaximum);
            if (max <= min)
            {
                if (Maximum.HasValue) min = max - 1;
                else max = min + 1;
            }
            if (min == actualMinimum && max == actualMaximum) return;
            actualMinimum = min;
            actualMaximum = max;
            InvalidateVisual();
            ActualRangeChanged?.Invoke(this, new ActualRangeChangedEventArgs { ActualMaximum = max });
        }

        /// <summary>Position of a value along an axis of the given length; NaN before the range is known.</summary>
        internal double ValueToCoordinate(double value, double length)
        {
            if (double.IsNaN(actualMinimum) || length <= 0) return double.NaN;
            double fraction = (value - actualMinimum) / (actualMaximum - actualMinimum);
            return IsVertical ? length * (1 - fraction) : length * fraction;
        }

        internal double CoordinateToValue(double coordinate, double length)
        {
            if (double.IsNaN(actualMinimum) || length <= 0) return double.NaN;
            double fraction = IsVertical ? 1 - coordinate / length : coordinate / length;
            return actualMinimum + fraction * (actualMaximum - actualMinimum);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (double.IsNaN(actualMinimum)) return;
            FormattedText min = Label(actualMinimum), max = Label(actualMaximum);
            if (IsVertical)
            {
                double x = 2 + Slot * 40;
                drawingContext.DrawText(max, new Point(x, 2));
                drawingContext.DrawText(min, new Point(x, ActualHeight - 2 * min.Height - 2));
            }
            else
            {
                drawingContext.DrawText(min, new Point(2 + 40, ActualHeight - min.Height - 2));
                drawingContext.DrawText(max, new Point(ActualWidth - max.Width - 2, ActualHeight - max.Height - 2));
            }
        }

        private FormattedText Label(double value)
        {
            return new FormattedText(value.ToString("0.##", CultureInfo.CurrentCulture), CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, new Typeface("Segoe UI"), 10, Brushes.DimGray,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }
    }
}
