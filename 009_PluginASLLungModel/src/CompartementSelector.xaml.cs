/*
 * Lets the user choose between a one- and two-compartment lung, and between equal or separate
 * inflow and outflow resistance. The choice is stored in the handler's OneCompartment and
 * InEqualsOut flags, and a rectangle's fill is swapped among four resource keys to match.
 * Toggle-switch commands write the flags and set the picture directly. When the flags change
 * elsewhere, the handler's PropertyChanged event brings the switches and picture back in line,
 * rerunning itself on the UI thread if it was raised from another thread. All properties and
 * commands use the handler passed to the constructor, not the LungModelHandler dependency
 * property. InvertBooleanConverter negates a boolean and returns it in string form.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ToggleSwitch;
using System.ComponentModel;
using System.Windows.Shapes;

namespace Plugin_ASLLungModel
{
    public partial class CompartementSelector : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(PropertyChangedEventArgs e) { if (PropertyChanged != null) PropertyChanged(this, e); }

        #region Properties

        public static readonly DependencyProperty LungModelHandlerProperty =
           DependencyProperty.Register("LungModelHandler", typeof(LungModelHandler), typeof(CompartementSelector), new PropertyMetadata(null));

        public LungModelHandler LungModelHandler
        {
            get { return (LungModelHandler)this.GetValue(LungModelHandlerProperty); }
            set { SetValue(LungModelHandlerProperty, value); }
        }

        LungModelHandler lung_model_handler;

        public ICommand CompartmentCommand { get; internal set; }
        public ICommand InEqOutCommand { get; internal set; }
        public ICommand SepInOutCommand { get; internal set; }

        public string Source
        {
            get { return this._source; }
            set
            {
                this._source = value;
            }
        }
        private string _source = "test";

        /// <summary>
        /// Reads and writes the handler directly and raises no PropertyChanged of its own, so
        /// bindings to it refresh only when they read it again.
        /// </summary>
        public bool IsOneCompartment
        {
            get
            {
                return lung_model_handler.OneCompartment;
            }

            set
            {
                lung_model_handler.OneCompartment = value;
            }
        }

        public bool RinEqRout
        {
            get
            {
                return lung_model_handler.InEqualsOut;
            }

            set
            {
                lung_model_handler.InEqualsOut = value;
            }
        }

        /// <summary>
        /// Inverse view of InEqualsOut: setting it true stores false in the handler, so RinEqRout
        /// and SeparateRinRout never both read true.
        /// </summary>
        public bool SeparateRinRout
        {
            get
            {
                return !lung_model_handler.InEqualsOut;
            }

            set
            {
                lung_model_handler.InEqualsOut = !value;
            }
        }

        #endregion Properties

        #region CTOR

        /// <summary>
        /// The handler must be non-null, because it is dereferenced when subscribing to
        /// PropertyChanged. The commands are created before DataContext is set to this control, so
        /// bindings evaluated then find instances; their setters raise no notification and could
        /// not update bindings afterwards.
        /// </summary>
        public CompartementSelector(LungModelHandler Handler)
        {
            this.lung_model_handler = Handler;
            InitializeComponent();

            ConnectCommands();
            this.DataContext = this;
            lung_model_handler.PropertyChanged += this.Lung_model_handler_PropertyChanged;


            // Sets the initial star weights for MainGrid's first column and LungGrid's second
            // column. The change handler restores these, using 50 in place of 40, if either column
            // collapses.
            MainGrid.ColumnDefinitions[0].Width = new GridLength(40, GridUnitType.Star);
            LungGrid.ColumnDefinitions[1].Width = new GridLength(90, GridUnitType.Star);

        }

        #endregion CTOR


        #region Methods

        /// <summary>
        /// Each command forwards its parameter, which must be the clicked HorizontalToggleSwitch,
        /// to the matching click method.
        /// </summary>
        private void ConnectCommands()
        {
            CompartmentCommand = new RelayCommand(o => CompartmentSlider_Click(o));
            InEqOutCommand = new RelayCommand(o => RinEqRoutSlider_Click(o));
            SepInOutCommand = new RelayCommand(o => SepRinRoutSlider_Click(o));
        }

        private void Lung_model_handler_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only InEqualsOut and OneCompartment are handled; any other property name passes
            // through with no effect.
            if (e.PropertyName == "InEqualsOut")
            {
                // On a worker thread the event is replayed through Dispatcher.Invoke, which blocks
                // the raising thread until the UI thread has run this same method.
                if (System.Windows.Application.Current.Dispatcher.CheckAccess())
                {

                    // If either column has been squeezed below 20 device-independent pixels, both
                    // are reset to star weights 50 and 90 so the picture and switches stay
                    // visible.
                    if (MainGrid.ColumnDefinitions[0].ActualWidth < 20 || LungGrid.ColumnDefinitions[1].ActualWidth < 20)
                    {
                        MainGrid.ColumnDefinitions[0].Width = new GridLength(50, GridUnitType.Star);
                        LungGrid.ColumnDefinitions[1].Width = new GridLength(90, GridUnitType.Star);
                    }

                    // The switch is checked when InEqualsOut is false, the same mapping that
                    // SepRinRoutSlider_Click uses.
                    RinEqRoutSlider.IsChecked = ! lung_model_handler.InEqualsOut;


                    // Picks one of four fills from the two flags. For example, one compartment
                    // with InEqualsOut true gives OneCompartmentRinEqRout.
                    if ( lung_model_handler.InEqualsOut)
                    {
                        if (lung_model_handler.OneCompartment)
                            image.SetResourceReference(Rectangle.FillProperty, "OneCompartmentRinEqRout");
                        else
                            image.SetResourceReference(Rectangle.FillProperty, "TwoCompartmentRinEqRout");

                    }
                    else
                    {
                        if (lung_model_handler.OneCompartment)
                            image.SetResourceReference(Rectangle.FillProperty, "OneCompartmentRinUnEqRout");
                        else
                            image.SetResourceReference(Rectangle.FillProperty, "TwoCompartmentRinUnEqRout");

                    }

                }
                else
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() => { Lung_model_handler_PropertyChanged(sender, e); });
                }
            }


            if (e.PropertyName == "OneCompartment")
            {
                if (System.Windows.Application.Current.Dispatcher.CheckAccess())
                {
                    if (MainGrid.ColumnDefinitions[0].ActualWidth < 20 || LungGrid.ColumnDefinitions[1].ActualWidth < 20)
                    {
                        MainGrid.ColumnDefinitions[0].Width = new GridLength(50, GridUnitType.Star);
                        LungGrid.ColumnDefinitions[1].Width = new GridLength(90, GridUnitType.Star);
                    }

                    // Checked means two compartments. The switch and picture change only when the
                    // switch disagrees with the handler. So if CompartmentSlider_Click sets the
                    // flag from this same switch, the switch already matches and nothing is
                    // redone.
                    if (OneCompSlider.IsChecked != !lung_model_handler.OneCompartment )
                    {

                        OneCompSlider.IsChecked = !lung_model_handler.OneCompartment;

                        // After the assignment, unchecked means one compartment, so one of the
                        // one-compartment fills is chosen.
                        if (!OneCompSlider.IsChecked)
                        {
                            if (lung_model_handler.InEqualsOut)
                                image.SetResourceReference(Rectangle.FillProperty, "OneCompartmentRinEqRout");
                            else
                                image.SetResourceReference(Rectangle.FillProperty, "OneCompartmentRinUnEqRout");
                        }
                        else
                        {
                            if (lung_model_handler.InEqualsOut)
                                image.SetResourceReference(Rectangle.FillProperty, "TwoCompartmentRinEqRout");
                            else
                                image.SetResourceReference(Rectangle.FillProperty, "TwoCompartmentRinUnEqRout");
                        }
                    }


                }
                else
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() => { Lung_model_handler_PropertyChanged(sender, e); });
                }
            }

        }

        /// <summary>
        /// The parameter must be a HorizontalToggleSwitch; any other object makes the cast null,
        /// and reading IsChecked then throws. Unchecked selects one compartment and checked selects
        /// two. The fill follows from the new count and the current InEqualsOut.
        /// </summary>
        private void CompartmentSlider_Click(object sender)
        {
            if (!(sender as HorizontalToggleSwitch).IsChecked)
            {

                lung_model_handler.OneCompartment = true;
                if (lung_model_handler.InEqualsOut)
                    image.SetResourceReference(Rectangle.FillProperty, "OneCompartmentRinEqRout");
                else
                    image.SetResourceReference(Rectangle.FillProperty, "OneCompartmentRinUnEqRout");
            }
            else
            {
                lung_model_handler.OneCompartment = false;
                if (lung_model_handler.InEqualsOut)
                    image.SetResourceReference(Rectangle.FillProperty, "TwoCompartmentRinEqRout");
                else
                    image.SetResourceReference(Rectangle.FillProperty, "TwoCompartmentRinUnEqRout");
            }
        }

        /// <summary>
        /// Checked sets InEqualsOut true, the opposite mapping to SepRinRoutSlider_Click. The
        /// compartment count only picks which of the two matching fills is shown.
        /// </summary>
        private void RinEqRoutSlider_Click(object sender)
        {
            if ((sender as HorizontalToggleSwitch).IsChecked)
            {
                lung_model_handler.InEqualsOut = true;
                if (lung_model_handler.OneCompartment)
                    image.SetResourceReference(Rectangle.FillProperty, "OneCompartmentRinEqRout");
                else
                    image.SetResourceReference(Rectangle.FillProperty, "TwoCompartmentRinEqRout");
            }
            else
            {
                lung_model_handler.InEqualsOut = false;
                if (lung_model_handler.OneCompartment)
                    image.SetResourceReference(Rectangle.FillProperty, "OneCompartmentRinUnEqRout");
                else
                    image.SetResourceReference(Rectangle.FillProperty, "TwoCompartmentRinUnEqRout");
            }
        }


        /// <summary>
        /// Checked means separate resistances, so InEqualsOut is set false; unchecked sets it true.
        /// </summary>
        private void SepRinRoutSlider_Click(object sender)
        {
           
            if ((sender as HorizontalToggleSwitch).IsChecked)
            {
                lung_model_handler.InEqualsOut = false;
                if (lung_model_handler.OneCompartment)
                    image.SetResourceReference(Rectangle.FillProperty, "OneCompartmentRinUnEqRout");
                else
                    image.SetResourceReference(Rectangle.FillProperty, "TwoCompartmentRinUnEqRout");
            }
            else
            {
                lung_model_handler.InEqualsOut = true;
                if (lung_model_handler.OneCompartment)
                    image.SetResourceReference(Rectangle.FillProperty, "OneCompartmentRinEqRout");
                else
                    image.SetResourceReference(Rectangle.FillProperty, "TwoCompartmentRinEqRout");
            }
        }

        #endregion Methods
    }

    /// <summary>
    /// Returns the string "True" or "False" rather than a bool, negating the input. Null or any
    /// non-boolean value counts as false and so yields "True".
    /// </summary>
    public class InvertBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool param = false;

            if (value is bool)
            {
                param = (bool)value;
            }
            else if (value is bool?)
            {
                var tmp = (bool?)value;
                param = tmp.HasValue ? tmp.Value : false;
            }

            return (!param) ? bool.TrueString : bool.FalseString;
        }

        /// <summary>
        /// Only one-way bindings are supported; converting back always throws
        /// NotSupportedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
