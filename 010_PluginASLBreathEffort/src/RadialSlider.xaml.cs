/*
 * Wraps a radial slider with its own RadialSliderProperties model as DataContext and exposes
 * range, tick and variable settings to XAML. A change to the maximum picks the tick spacing, and a
 * nominal value moves the brush gradient origin around the dial. The text box commits typed
 * numbers on Enter or Tab after clamping them to the range. On first load it hides the runtime
 * label and tick parts found in the visual tree.
 */
using ASLFileHandler;
using HelperLibrary;
using System;
using System.Globalization;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Syncfusion.Windows.Controls.Navigation;

namespace Plugin_ASLBreathEffort
{
    /// <summary>
    /// Interaction logic for RadialSlider.xaml
    /// </summary>
    public partial class RadialSlider : UserControl
    {
        /// <summary>
        /// Created in the constructor and also used as DataContext. InteractiveControlViewModel
        /// reaches it through RateControl to show remote rate changes.
        /// </summary>
        public RadialSliderProperties viewmodel;

        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
         "MaxValue", typeof(double), typeof(RadialSlider),
         new FrameworkPropertyMetadata((double)(0), FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(UpdateMaxValue)));
        public static readonly DependencyProperty TickFrequencyValueProperty = DependencyProperty.Register(
         "TickFrequencyValue", typeof(int), typeof(RadialSlider),
         new FrameworkPropertyMetadata(5, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(UpdateTickFrequency)));
        /// <summary>
        /// A maximum of 60 or less gives ticks every 5; anything above gives ticks every 10. For
        /// example, 80 gives 10 and 60 gives 5.
        /// </summary>
        static void UpdateMaxValue(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            var rs = d as RadialSlider;
            rs.MaxValue = (double)e.NewValue;
            if (rs.MaxValue <= 60)
            {
                rs.TickFrequencyValue = 5;
            }
            else
            {
                rs.TickFrequencyValue = 10;
            }
        }

        static void UpdateTickFrequency(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rs = d as RadialSlider;
            rs.TickFrequencyValue = (int)e.NewValue;
        }

        public class Utils
        {
            /// <summary>
            /// Depth-first search of the visual tree. A child that is not T is searched
            /// recursively, while a T child with another name is skipped without looking inside it.
            /// With an empty name the first T found is returned. A null parent or no match returns
            /// null.
            /// </summary>
            public static T GetChild<T>(DependencyObject parent, string name) where T : DependencyObject
            {
                if (parent == null)
                {
                    return null;
                }

                T foundChild = null;
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
                {
                    var child = VisualTreeHelper.GetChild(parent, i);
                    if (child as T == null)
                    {
                        foundChild = GetChild<T>(child, name);
                        if (foundChild != null)
                            break;
                    }
                    else if (!String.IsNullOrEmpty(name))
                    {
                        var frameworkElement = child as FrameworkElement;

                        if (frameworkElement is null || frameworkElement.Name != name) continue;

                        foundChild = (T)child;
                        break;
                    }
                    else
                    {
                        foundChild = (T)child;
                        break;
                    }
                }

                return foundChild;
            }
        }

        private string _variableName = "default";
        
        [System.ComponentModel.Description("VariableName")]
        [System.ComponentModel.Category("Data")]
        public String VariableName
        {
            get => _variableName;
            set
            {
                _variableName = value;
                // The model's name must follow the control's, because outgoing writes look up the
                // variable by the model's VariableName.
                this.viewmodel.VariableName = value;
            }
        }

        [System.ComponentModel.Description("Tick Frequency Value")]
        [System.ComponentModel.Category("Data")]
        public int TickFrequencyValue
        {
            // Reads and writes the inner slider directly; the dependency-property callback feeds
            // values in through here.
            get => this.slider.TickFrequency;
            set => this.slider.TickFrequency = value;
        }
        [System.ComponentModel.Description("Minimum Value")]
        [System.ComponentModel.Category("Data")]
        public double MinValue
        {
            get => this.slider.Minimum;
            set => this.slider.Minimum = value;
        }

        int nominalValue = 100;
        [System.ComponentModel.Description("Nominal Value")]
        [System.ComponentModel.Category("Data")]
        public int NomValue { 
            get => nominalValue;
            set {
                nominalValue = value;
                // Setting the model's SliderValue also starts its debounce timer, so the nominal
                // value goes out like a user change. The value maps to an angle on a circle of
                // Maximum plus one tick step. For example, 20 with Maximum 80 and step 5 gives
                // 20/85*360 ≈ 84.7°, which takes the second branch and sets the origin to about
                // (0.55, 1.0).
                Point   originPoint = new Point();
                Point   centerPoint = new Point();

                (this.DataContext as RadialSliderProperties).SliderValue = value;
                double angle = nominalValue / (this.slider.Maximum + this.slider.TickFrequency) * 360.0;
                if (angle <= 315 && angle < 45)
                {
                    originPoint.X = 1.0;
                    originPoint.Y = 0.5 + 0.5 * Math.Tan(angle * Math.PI / 180.0);
                }
                else if (angle >= 45 && angle < 135)
                {
                    originPoint.Y = 1.0;
                    originPoint.X = 0.5 + 0.5 * Math.Tan((90.0 - angle) * Math.PI / 180.0);
                }
                else if (angle >= 135 && angle < 225)
                {
                    originPoint.X = 0;
                    originPoint.Y = 0.5 + 0.5 * Math.Tan((180.0 - angle) * Math.PI / 180.0);
                }
                else
                {
                    originPoint.Y = 1.0;
                    originPoint.X = 0.5 - 0.5 * Math.Tan((270.0 - angle) * Math.PI / 180.0);
                }
                centerPoint.X = 1.0;
                centerPoint.Y = 0.5 + 0.5 * Math.Tan(this.slider.Maximum / (this.slider.Maximum + this.slider.TickFrequency) * 2.0 * Math.PI);
                brush.GradientOrigin = originPoint;
                brush.Center = originPoint;
            }
        }
        [System.ComponentModel.Description("Maximum Value")]
        [System.ComponentModel.Category("Data")]
        public double MaxValue
        {
            get => this.slider.Maximum;
            set => this.slider.Maximum = value;
        }

        public RadialSlider()
        {
            InitializeComponent();
            // The model starts with the name "default"; setting VariableName afterwards renames
            // it.
            viewmodel = new RadialSliderProperties(_variableName);
            this.DataContext = viewmodel;
        }

        /// <summary>
        /// Enter or Tab commits the text. Empty text restores the current value. Otherwise the text
        /// is parsed with the invariant culture, clamped to the range and truncated, so 120 with
        /// maximum 80 gives 80 and 12.9 gives 12. Other keys go to the numeric input filter.
        /// </summary>
        void OnKeyDown(object sender, KeyEventArgs e)
        {
            var textBox = sender as TextBox;
            if (e.Key == Key.Enter || e.Key == Key.Tab)
            {
                if (textBox.Text == "")
                {
                    textBox.Text = this.viewmodel.SliderValue.ToString(CultureInfo.InvariantCulture);
                    Keyboard.ClearFocus();
                    return;
                }
                double value = Convert.ToDouble(textBox.Text, System.Globalization.CultureInfo.InvariantCulture);
                if (value > this.MaxValue)
                {
                    value = this.MaxValue;
                }
                else if (value < this.MinValue)
                {
                    value = this.MinValue;
                }
                this.viewmodel.SliderValue = (int)value;
                Keyboard.ClearFocus();
                return;
            }
            InputRestriction.AllowNumericInputOnly(sender, e);
        }
        private void radialSlider_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaches itself so the parts are hidden only on the first load.
            this.Loaded -= radialSlider_Loaded;
            RadialList labels = Utils.GetChild<RadialList>(this, "PART_LabelsRunTime");
            RadialList ticks = Utils.GetChild<RadialList>(this, "PART_TicksRunTime");
            // Either part may be absent from the template, hence the null checks.
            if (labels != null)
            {
                labels.Visibility = Visibility.Hidden;
            }
            if (ticks != null)
            {
                ticks.Visibility = Visibility.Hidden;
            }
        }
    }
}
