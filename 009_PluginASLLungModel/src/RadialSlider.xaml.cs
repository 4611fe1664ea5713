/*
 * Wraps an inner slider and a text box that edit one number, exchanged outward as an
 * invariant-culture string in the Value dependency property. Incoming Value changes go to the
 * RadialSliderProperties view model through SetValue. Edits go to its SliderValue, and when its
 * timer fires, NewData runs UpdateValue, which writes NewValue back to Value on the dispatcher.
 * Range, tick spacing, step and decimal settings are forwarded to the inner slider or the view
 * model. A static constructor reads a registry Mode value once to decide whether offsets are
 * forced to 0, and Utils finds named visual-tree children.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using HelperLibrary;
using Microsoft.Win32;
using Syncfusion.Windows.Controls.Navigation;



namespace Plugin_ASLLungModel
{
    /// <summary>
    /// Interaction logic for RadialSlider.xaml
    /// </summary>
    /// 
    public partial class RadialSlider : UserControl
    {
        /// <summary>
        /// Set by the static constructor. It is true when the registry Mode value is the string
        /// "ISL" or is absent, and then OffsetChangedCallback forces the view model offset to 0.
        /// </summary>
        public static bool ISLMODE = true;

        #region Setup DependencyProperties
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(string), typeof(RadialSlider), new PropertyMetadata(null, UpdateValue));

        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Static overload of the instance UpdateValue further down. This one carries incoming
        /// values into the view model, the other carries edits back out.
        /// </summary>
        private static void UpdateValue(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            {
                (d as RadialSlider).viewmodel.SetValue(e.NewValue);
            }
        }


        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(double), typeof(RadialSlider), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, UpdateMaxValue));

        /// <summary>
        /// Copies the new maximum into the inner slider and then applies presets for two maxima. 15
        /// switches on tenths with ticks every 3 and a 0.1 small change. 250 sets ticks every 50.
        /// Later changing to another maximum does not switch tenths back off.
        /// </summary>
        private static void UpdateMaxValue(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {          
           RadialSlider slider = d as RadialSlider;
            // The CLR MaxValue writes slider.Maximum, not this dependency property, so this
            // assignment does not re-enter the callback.
            slider.MaxValue = (double)e.NewValue;

            if (slider.MaxValue == 15)
            {
                //force values to allow decimals
                slider.TickFrequencyValue = 3;
                slider.viewmodel.AllowTenths = true;
                slider.SmallChange = 0.1;
            }
            else if (slider.MaxValue == 250)
            {
                slider.TickFrequencyValue = 50;
            }
        }


        public static readonly DependencyProperty TickFrequencyValueProperty =
            DependencyProperty.Register("TickFrequencyValue", typeof(int), typeof(RadialSlider), new FrameworkPropertyMetadata(5, FrameworkPropertyMetadataOptions.AffectsRender, UpdateTickFrequency));

        private static void UpdateTickFrequency(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadialSlider slider = d as RadialSlider;
            // The CLR property writes the inner slider's TickFrequency, so this dependency
            // property and the slider can differ. After the 15 preset the slider uses 3 while this
            // property still holds its default 5.
            slider.TickFrequencyValue = (int)e.NewValue;
        }


        public static readonly DependencyProperty AllowDecimalsProperty =
            DependencyProperty.Register("AllowDecimals", typeof(bool), typeof(RadialSlider), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, UpdateInputRestriction));

        private static void UpdateInputRestriction(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadialSlider slider = d as RadialSlider;
            bool allowDecimals = (bool)e.NewValue;
            // Changes only the view model's rounding. The inner slider's SmallChange is left as it
            // was.
            slider.viewmodel.AllowTenths = allowDecimals;
        }


        public static readonly DependencyProperty OffsetValueProperty = DependencyProperty.Register("OffsetValue", typeof(int), typeof(RadialSlider), new PropertyMetadata(0, new PropertyChangedCallback(OffsetChangedCallback)));

        public int OffsetValue
        {
            get => (int)GetValue(OffsetValueProperty);
            set => SetValue(OffsetValueProperty, value);
        }

        /// <summary>
        /// Because this runs only on change, leaving OffsetValue at its default 0 outside the "ISL"
        /// mode keeps the view model's own default offset of 5.
        /// </summary>
        private static void OffsetChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (ISLMODE == true)
            {
                (d as RadialSlider).viewmodel.Offset = 0;
            }
            else
            {
                (d as RadialSlider).viewmodel.Offset = (int)e.NewValue;
            }
        }

        /// <summary>
        /// Runs once per process before the type is first used, so a later change to the registry
        /// value has no effect until the process restarts.
        /// </summary>
        static RadialSlider()   //Static constructor
        {
            GetDeviceType();
        }

        private static void GetDeviceType()
        {
            // CreateSubKey opens the key writable and creates it if missing. A missing Mode value
            // falls back to "ISL", and a non-string value counts as not "ISL".
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\AltaLor Medical\ALMSupport", true))
            {
                object _mode = key.GetValue("Mode", "ISL");
                if (_mode as string == "ISL")
                    ISLMODE = true;
                else
                    ISLMODE = false;
            }
        }
        #endregion


        #region Properties

        private string _variableName = "default";
        /// <summary>
        /// View model that the inner slider uses as its DataContext. It is created in the
        /// constructor, and the dependency property callbacks dereference it.
        /// </summary>
        public RadialSliderProperties viewmodel;

        /// <summary>
        /// The default 100 is only stored. The gradient is positioned the first time NomValue is
        /// assigned.
        /// </summary>
        private int nominalValue = 100;

        [Description("VariableName")]
        [Category("Data")]
        public string VariableName
        {
            get => _variableName;
            set
            {
                _variableName = value;
                // Mirrors the name into the view model, which is the sender of NewData.
                viewmodel.VariableName = value;
            }
        }

        [Description("Tick Frequency Value")]
        [Category("Data")]
        public int TickFrequencyValue 
        {
            // Goes straight to the inner slider's TickFrequency and never touches the
            // TickFrequencyValue dependency property.
            get => (slider.TickFrequency);
            set => slider.TickFrequency = value;
        }

        [Description("SmallChange")]
        [Category("Data")]
        public double SmallChange
        {
            get => slider.SmallChange; 
            set => slider.SmallChange = value;
        }

        [Description("Minimum Value")]
        [Category("Data")]
        public double MinValue 
        { 
            get => slider.Minimum;
            set => slider.Minimum = value;
        }

        [Description("Nominal Value")]
        [Category("Data")]
        public int NomValue 
        {
            get => nominalValue;
            set
            {
                // Turns the nominal value into an angle and moves the radial gradient's origin and
                // center to the matching side of the unit box, using tan to slide along that side.
                // Angles below 45 use X = 1, 45 to 135 use Y = 1, 135 to 225 use X = 0, and the
                // rest use Y = 1.
                nominalValue = value;
                Point P = new Point();
                // Angle is the value's share of Maximum plus one tick spacing. With NomValue 100,
                // Maximum 250 and TickFrequency 50 the angle is 100 / 300 * 360 = 120, giving Y =
                // 1 and X = 0.5 + 0.5 * tan(-30°) ≈ 0.211.
                double rotation = ((nominalValue / (slider.Maximum + slider.TickFrequency)) * 360);
                if (rotation <= 315 && rotation < 45)
                {
                    P.X = 1;
                    P.Y = 0.5 + (0.5 * Math.Tan((rotation) * Math.PI / 180));
                }
                else if (rotation >= 45 && rotation < 135)
                {
                    P.Y = 1;
                    P.X = 0.5 + (0.5 * Math.Tan((90 - rotation) * Math.PI / 180));
                }
                else if (rotation >= 135 && rotation < 225)
                {
                    P.X = 0;
                    P.Y = 0.5 + (0.5 * Math.Tan((180 - rotation) * Math.PI / 180));
                }
                else
                {
                    P.Y = 1;
                    P.X = 0.5 - (0.5 * Math.Tan((270 - rotation) * Math.PI / 180));
                }
                brush.GradientOrigin = P;
                brush.Center = P;
            }
        }

        [Description("Maximum Value")]
        [Category("Data")]
        public double MaxValue 
        { 
            // Reads and writes slider.Maximum, so it reflects the inner slider rather than the
            // MaxValue dependency property.
            get => slider.Maximum;
            set => slider.Maximum = value;
        }

        /// <summary>
        /// User edits whose value minus the offset falls below this minimum are raised to it.
        /// </summary>
        public double CoerceMinimum { get => viewmodel.CoerceMinimum; set => viewmodel.CoerceMinimum = value; }
        #endregion


        #region ctor
        public RadialSlider()
        {
            InitializeComponent();
            viewmodel = new RadialSliderProperties();
            // NewData is wired here so every timer-delayed edit flows back out through the
            // instance UpdateValue.
            viewmodel.NewData += UpdateValue;
            this.slider.DataContext = viewmodel;
        }
        #endregion

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            var textBox = sender as TextBox;

            // Return or Tab commits the text. Empty or unparsable text is reset to the current
            // SliderValue. Otherwise the number is clamped to MinValue..MaxValue and handed to
            // SliderValue, which applies offset, minimum and rounding.
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (textBox.Text == "")
                {
                    textBox.Text = viewmodel.SliderValue.ToString(CultureInfo.InvariantCulture);
                    Keyboard.ClearFocus();
                    return;
                }

                // Invariant culture means only '.' is accepted as the decimal point, whatever the
                // system locale.
                if (!double.TryParse(textBox.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double enteredValue))
                {
                    textBox.Text = viewmodel.SliderValue.ToString(CultureInfo.InvariantCulture);
                    Keyboard.ClearFocus();
                    return;
                }

                // Clamping uses the inner slider's bounds. With a maximum of 15, typing 20 commits
                // 15.
                if (enteredValue > MaxValue)
                {
                    enteredValue = MaxValue;
                }
                else if (enteredValue < MinValue)
                {
                    enteredValue = MinValue;
                }

                viewmodel.SliderValue = enteredValue;
                Keyboard.ClearFocus();
            }
            else
            {
                // Non-commit keys only pass through a filter, decimal when tenths are allowed,
                // digits only otherwise.
                if (viewmodel.AllowTenths) InputRestriction.AllowDecimalInputOnly(sender, e);
                else InputRestriction.AllowNumericInputOnly(sender, e);
            }
        }


        private void UpdateValue(object sender, EventArgs e)
        {
            // NewData is raised from the timer's thread-pool thread, so the dependency property
            // write is marshalled onto the UI thread.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // This write fires the Value callback, which feeds the same number back into the
                // view model's SetValue. That stores and re-rounds it and raises SliderValue, and
                // it only happens if the string changed.
                Value = viewmodel.NewValue.ToString(CultureInfo.InvariantCulture);
            }));
        }

        private void radialSlider_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first limits the lookup to the first load. Both runtime lists are then
            // hidden only if the template contains them under these names.
            this.Loaded -= radialSlider_Loaded;

            RadialList labelList = Utils.GetChild<RadialList>(this, "PART_LabelsRunTime");
            RadialList tickList = Utils.GetChild<RadialList>(this, "PART_TicksRunTime");
            if (labelList != null) labelList.Visibility = Visibility.Collapsed;
            if (tickList != null) tickList.Visibility = Visibility.Collapsed;
        }
    }


    #region helpers
    public class Utils
    {
        /// <summary>
        /// Depth-first search for the first descendant of type T whose Name equals name, or the
        /// first T at all when name is null or empty. Returns null for a null parent or when
        /// nothing matches.
        /// </summary>
        public static T GetChild<T>(DependencyObject parent, string name) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }
            // T is constrained to DependencyObject, a reference type, so this starts as null.
            T item = default(T);

            int numberOfChildElements = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
            for (int index = 0; index < numberOfChildElements; index++)
            {
                var childElement = System.Windows.Media.VisualTreeHelper.GetChild(parent, index);
                var result = childElement as T;
                if (result == null)
                {
                    // Only children that are not T are descended into. A T with the wrong name is
                    // skipped together with its whole subtree.
                    item = GetChild<T>(childElement, name);
                    if (item != null)
                    {
                        break;
                    }
                }
                else if (!string.IsNullOrEmpty(name))
                {
                    var frameworkElement = childElement as FrameworkElement;
                    if (frameworkElement == null || frameworkElement.Name != name)
                    {
                        continue;
                    }
                    item = (T)childElement;
                    break;
                }
                else
                {
                    item = (T)childElement;
                    break;
                }
            }
            return item;
        }
    }
    #endregion
}
