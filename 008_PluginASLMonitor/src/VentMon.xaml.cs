/*
 * Plots one ASLMonitorViewModel's VentMonValues collection as several chart series and formats
 * breath values for display. Setting the ASLMonitorViewModel dependency property runs a static
 * callback that binds every series to that collection, or unbinds them all when the new value is
 * null. The two chamber volume series are bound only while the model's ShowAllWaveforms flag is
 * set. Afterwards, the checkbox handler rebinds those series, and the volume label handler toggles
 * the flag and recolours VolumeBorder. Two converters turn NaN into "N/A" and turn a double into a
 * ratio string built from continued fractions.
 */
using ASLFileHandler;
using Plugin_ASLMonitor;
using Syncfusion.UI.Xaml.Charts;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Plugin_ASLMonitor
{
    /// <summary>
    /// Interaction logic for VentMon.xaml
    /// </summary>
    public partial class VentMon : UserControl
    {
        /// <summary>
        /// This field is shared by every VentMon instance and is overwritten whenever any
        /// instance's view model changes, including when it changes to null.
        /// </summary>
        static VentMon currVentMon;
        /// <summary>
        /// The default value is null, and the callback runs on every change of this property, such
        /// as the assignment made in ASLMonitor's constructor.
        /// </summary>
        public static readonly DependencyProperty ASLMonitorViewModelProperty =
    DependencyProperty.Register("ASLMonitorViewModel", typeof(ASLMonitorViewModel), typeof(VentMon),
    new PropertyMetadata(null, ASLMonitorViewModelPropertyChanged));

        public ASLMonitorViewModel ASLMonitorViewModel
        {
            get { return (ASLMonitorViewModel)GetValue(ASLMonitorViewModelProperty); }
            set { SetValue(ASLMonitorViewModelProperty, value); }
        }

        static void ASLMonitorViewModelPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The new value is read with "as", so a null value takes the unbinding branch below.
            var viewModel = e.NewValue as ASLMonitorViewModel;
            var ventMon = d as VentMon;

            if (viewModel != null)
            {

                ventMon.airwaypressure_series.ItemsSource = viewModel.VentMonValues;
                ventMon.musclepressure_series.ItemsSource = viewModel.VentMonValues;
                ventMon.chamber1pressure_series.ItemsSource = viewModel.VentMonValues;
                ventMon.chamber2pressure_series.ItemsSource = viewModel.VentMonValues;
                ventMon.flow_series.ItemsSource = viewModel.VentMonValues;
                ventMon.tidalvolume_series.ItemsSource = viewModel.VentMonValues;
                ventMon.totalvolume_series.ItemsSource = viewModel.VentMonValues;
                // The flag is read only once, at assignment time; later changes are applied by the
                // checkbox and volume label handlers.
                if (viewModel.ShowAllWaveforms)
                {
                    ventMon.chamber1volume_series.ItemsSource = viewModel.VentMonValues;
                    ventMon.chamber2volume_series.ItemsSource = viewModel.VentMonValues;
                }
                else
                {
                    ventMon.chamber1volume_series.ItemsSource = null;
                    ventMon.chamber2volume_series.ItemsSource = null;

                }


            }
            else
            {
                ventMon.airwaypressure_series.ItemsSource = null;
                ventMon.musclepressure_series.ItemsSource = null;
                ventMon.chamber1pressure_series.ItemsSource = null;
                ventMon.chamber2pressure_series.ItemsSource = null;
                ventMon.flow_series.ItemsSource = null;
                ventMon.tidalvolume_series.ItemsSource = null;
                ventMon.totalvolume_series.ItemsSource = null;
                ventMon.chamber1volume_series.ItemsSource = null;
                ventMon.chamber2volume_series.ItemsSource = null;

            }


            // A handler is added on every non-null assignment of a view model.
            if (viewModel != null)
            {
                viewModel.ShowAllWaveformsUpdated += ShowAllWaveformsUpdated;
            }
            // This assignment also runs when the view model is set to null.
            currVentMon = ventMon;
        }

        private static void ShowAllWaveformsUpdated(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is a plain property that raises no change notification, so bindings see only its
        /// value at the time they bind.
        /// </summary>
        public string PIP { get; set; }

        public VentMon()
        {
            InitializeComponent();
            // Bindings under layoutRoot resolve against this control's own properties rather than
            // against the inherited view model DataContext.
            layoutRoot.DataContext = this;

        }

        /// <summary>
        /// When the computed flow maximum is below 4, the set Maximum rises by 4, so a Maximum of 2
        /// becomes 6.
        /// </summary>
        private void FlowAxis_ActualRangeChanged1(object sender, ActualRangeChangedEventArgs e)
        {
            if (Convert.ToDouble(e.ActualMaximum) < 4)
            {
                GlobalLogger.Log("TESTTEST", $"Minimum triggered {e.ActualMaximum} -> {FlowAxis.Maximum}");
                FlowAxis.Maximum = FlowAxis.Maximum + 4;
            }
        }

        private void MoveCursor(object sender, EventArgs e)
        {
            // The CurrentTime label's content is mapped to an x pixel on the primary axis, and y
            // is the pixel of value 0 on the tidal volume axis.
            double newpoint = VentMonChart.ValueToPoint(VentMonChart.PrimaryAxis, Convert.ToDouble(CurrentTime.Content));
            double yPoint = VentMonChart.ValueToPoint(tidalvolume_series.YAxis, 0);
            // Only x is checked for NaN before the trackball is drawn.
            if (!Double.IsNaN(newpoint))
            {
                Point p1 = new Point(newpoint, yPoint);

                VentMonTrackBall.ShowTrackBall(p1);
            }

        }

        /// <summary>
        /// The total volume series is rebound in both branches, and the checkbox state decides
        /// whether the chamber series are bound.
        /// </summary>
        private void AllWaveformCheckbox_Changed(object sender, RoutedEventArgs e)
        {
            if (AllWaveformCheckbox.IsChecked.Value == true)
            {
                totalvolume_series.ItemsSource = this.ASLMonitorViewModel.VentMonValues;
                chamber1volume_series.ItemsSource = this.ASLMonitorViewModel.VentMonValues;
                chamber2volume_series.ItemsSource = this.ASLMonitorViewModel.VentMonValues;
            }
            else
            {
                totalvolume_series.ItemsSource = this.ASLMonitorViewModel.VentMonValues;
                chamber1volume_series.ItemsSource = null;
                chamber2volume_series.ItemsSource = null;
            }
            // The border colour follows the view model's flag, not the checkbox, so the colour and
            // the bound series can disagree.
            if (this.ASLMonitorViewModel.ShowAllWaveforms)
            {
                VolumeBorder.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 146, 69, 228));
            }
            else
            {
                VolumeBorder.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 2, 150, 217));
            }
        }

        private void Label_MouseUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void VolumeLabel_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // This handler changes only the flag and the border colour; it does not touch any
            // series bindings.
            this.ASLMonitorViewModel.ToggleShowAllWaveforms();

            if (this.ASLMonitorViewModel.ShowAllWaveforms)
            {
                VolumeBorder.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 146, 69, 228));
            }
            else
            {
                VolumeBorder.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 2, 150, 217));
            }
        }
    }

    public class WaveformVisiblityConverter
    {
    }
    /// <summary>
    /// The value is unboxed as a double, so any other type throws; the original boxed double is
    /// returned unchanged unless it is NaN.
    /// </summary>
    public class NaNToNAConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Double.IsNaN((double)value))
            {
                return "N/A";
            }
            return value;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    /// <summary>
    /// Approximates the fractional part of x with continued-fraction convergents, giving at most 20
    /// terms. For example, 0.5 gives "1:2", 2.5 gives "2 1:2", and 3.0 gives "3 0:1".
    /// </summary>
    public class IToERatioConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double)
            {
                // Max error tolerance
                int MAX_CF = 20;  // if there are less than 20 major reduced fractions, this wont find the ideal ones
                // The loop stops once numerator divided by denominator is within 0.0001 of the
                // fractional part.
                double eps = 1.0E-4;

                double x = (double)value;
                double[] a = new double[MAX_CF + 2];
                // a[0] = 0 and a[1] = 1 seed the denominator recurrence a[i] = a[i-1]*q + a[i-2].
                a[1] = 1;

                int wholeNumber = (int)x;
                double fraction = x - (double)System.Convert.ToDouble(wholeNumber);
                double z = x;
                // The starting numerator is the fraction rounded to 0 or 1 over a denominator of
                // 1. For 0.25 it is 0, which misses by 0.25, so the loop runs.
                double denom = (int)(fraction + 0.5);

                int i = 1;
                while (i < MAX_CF && (Math.Abs(denom / (a[i]) - fraction) > eps))
                {
                    i++;
                    // The integer part of z is the next term. For 0.25, z becomes 4, a[2] = 4 and
                    // the numerator becomes 1, so the result is 1:4.
                    z = 1.0 / (z - (int)z);
                    a[i] = a[i - 1] * (int)z + a[i - 2];
                    denom = (int)((fraction * (a[i])) + 0.5);
                }
                // The whole-number prefix appears only when it is positive. The numerator is
                // written first, then a[i].
                return string.Format((wholeNumber > 0 ? wholeNumber.ToString() + " " : "") + "{0}:{1}", denom.ToString(), a[i].ToString());
            }

            // Non-double values are passed through unchanged.
            return value;
        }

        /// <summary>
        /// ConvertBack throws, so this converter only works in one-way bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
