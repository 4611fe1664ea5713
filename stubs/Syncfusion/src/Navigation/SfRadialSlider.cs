// Stand-in for Syncfusion's SfRadialSlider (Syncfusion.Windows.Controls.Navigation): a range control
// drawn as a round dial. Values run clockwise from the top; a full turn spans
// (Maximum - Minimum) + TickFrequency, so Maximum stops one tick short of Minimum. Dragging on the
// dial sets Value from the angle, snapped to SmallChange. The template holds the tick and label
// RadialLists PART_TicksRunTime and PART_LabelsRunTime and the pointer line PART_Pointer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Shapes;

namespace Syncfusion.Windows.Controls.Navigation
{
    [TemplatePart(Name = "PART_TicksRunTime", Type = typeof(RadialList))]
    [TemplatePart(Name = "PART_LabelsRunTime", Type = typeof(RadialList))]
    [TemplatePart(Name = "PART_Pointer", Type = typeof(Line))]
    public class SfRadialSlider : RangeBase
    {
        public static readonly DependencyProperty TickFrequencyProperty = DependencyProperty.Register(
            "TickFrequency", typeof(int), typeof(SfRadialSlider), new FrameworkPropertyMetadata(10, OnScaleChanged));

        private RadialList ticks;
        private RadialList labels;
        private Line pointer;

        static SfRadialSlider()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SfRadialSlider), new FrameworkPropertyMetadata(typeof(SfRadialSlider)));
            MaximumProperty.OverrideMetadata(typeof(SfRadialSlider), new FrameworkPropertyMetadata(100.0));
            SmallChangeProperty.OverrideMetadata(typeof(SfRadialSlider), new FrameworkPropertyMetadata(1.0));
        }

        public int TickFrequency
        {
            get => (int)GetValue(TickFrequencyProperty);
            set => SetValue(TickFrequencyProperty, value);
        }

        /// <summary>
        /// This stub always starts the dial at the top and runs it over a full turn, whereas
        /// Syncfusion's SfRadialSlider sets that arc with its StartAngle and EndAngle properties.
        /// </summary>
        private double Span => Maximum - Minimum + Math.Max(TickFrequency, 0);

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ticks = GetTemplateChild("PART_TicksRunTime") as RadialList;
            labels = GetTemplateChild("PART_LabelsRunTime") as RadialList;
            pointer = GetTemplateChild("PART_Pointer") as Line;
            if (ticks != null) ticks.RotateItems = true;
            UpdateScale();
            UpdatePointer();
        }

        private static void OnScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var slider = (SfRadialSlider)d;
            slider.UpdateScale();
            slider.UpdatePointer();
        }

        protected override void OnMinimumChanged(double oldMinimum, double newMinimum)
        {
            base.OnMinimumChanged(oldMinimum, newMinimum);
            UpdateScale();
            UpdatePointer();
        }

        protected override void OnMaximumChanged(double oldMaximum, double newMaximum)
        {
            base.OnMaximumChanged(oldMaximum, newMaximum);
            UpdateScale();
            UpdatePointer();
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            UpdatePointer();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            UpdatePointer();
        }

        private double AngleOf(double value) => Span > 0 ? (value - Minimum) / Span * 360 : 0;

        /// <summary>One tick and one label at Minimum and every TickFrequency up to Maximum.</summary>
        private void UpdateScale()
        {
            if (ticks == null || labels == null) return;
            var tickMarks = new List<UIElement>();
            var texts = new List<UIElement>();
            var angles = new List<double>();
            if (TickFrequency > 0)
            {
                for (double v = Minimum; v <= Maximum + 1e-9; v += TickFrequency)
                {
                    tickMarks.Add(new Rectangle { Width = 2, Height = 8, Fill = Foreground });
                    texts.Add(new TextBlock { Text = v.ToString("0.##", CultureInfo.CurrentCulture), Foreground = Foreground, FontSize = 10 });
                    angles.Add(AngleOf(v));
                }
            }
            ticks.SetEntries(tickMarks, angles);
            labels.SetEntries(texts, angles);
        }

        private void UpdatePointer()
        {
            if (pointer == null) return;
            double theta = AngleOf(Value) * Math.PI / 180;
            double cx = ActualWidth / 2, cy = ActualHeight / 2;
            double length = Math.Min(cx, cy) * 0.6;
            pointer.X1 = cx;
            pointer.Y1 = cy;
            pointer.X2 = cx + length * Math.Sin(theta);
            pointer.Y2 = cy - length * Math.Cos(theta);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (CaptureMouse())
            {
                SetValueFromPoint(e.GetPosition(this));
                e.Handled = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (IsMouseCaptured)
            {
                SetValueFromPoint(e.GetPosition(this));
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Angle clockwise from the top to the value; a point in the gap past Maximum goes to
        /// whichever end is nearer.
        /// </summary>
        private void SetValueFromPoint(Point p)
        {
            double dx = p.X - ActualWidth / 2, dy = p.Y - ActualHeight / 2;
            if ((dx == 0 && dy == 0) || Span <= 0) return;
            double angle = Math.Atan2(dx, -dy) * 180 / Math.PI;
            if (angle < 0) angle += 360;
            double value = Minimum + angle / 360 * Span;
            if (value > Maximum)
            {
                value = value - Maximum < (Span - (Maximum - Minimum)) / 2 ? Maximum : Minimum;
            }
            if (SmallChange > 0)
            {
                value = Minimum + Math.Round((value - Minimum) / SmallChange) * SmallChange;
            }
            SetCurrentValue(ValueProperty, Math.Max(Minimum, Math.Min(Maximum, value)));
        }
    }
}
