/*
 * View model behind a RadialSlider. It holds the current value and applies offset, minimum and
 * rounding to user edits before publishing them after a delay. Each write to SliderValue stores
 * the result in NewValue and restarts a 10 ms one-shot timer. Only when that timer elapses are
 * NewData and a SliderValue change raised, so rapid edits collapse into one notification. SetValue
 * is the inbound path for outside updates and starts no timer.
 */
using System;
using System.Globalization;
using System.Timers;
using Microsoft.Win32;
using Syncfusion.Windows.Shared;
using HelperLibrary;

namespace Plugin_ASLLungModel
{
    public class RadialSliderProperties : NotificationObject
    {
        public static bool ISLMODE = true;
        public string VariableName { get; set; }

        /// <summary>
        /// Made one-shot in the constructor. Its Elapsed handler runs on a thread-pool thread, so
        /// NewData listeners must switch to the UI thread themselves.
        /// </summary>
        private Timer timer = new Timer(10);

        private double _value = 100;
        private double _newValue;
        /// <summary>
        /// The default of 5 survives only when ISLMODE is false. The constructor sets it to 0
        /// otherwise.
        /// </summary>
        private int _offset = 5;

        private double _coerceMinimum = 0;
        private double _maxValue;
        private bool _allowTenths = false;

        private double pointerFactor = 0.75;

        static RadialSliderProperties()   //Static constructor
        {
            GetDeviceType();
        }

        private static void GetDeviceType()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\AltaLor Medical\ALMSupport", true))
            {
                object _mode = key.GetValue("Mode", "ISL");
                if (_mode as string == "ISL")
                    ISLMODE = true;
                else
                    ISLMODE = false;
            }
        }

        public event EventHandler NewData;

        private void OnNewData()
        {
            if (this.NewData != null)
            {
                this.NewData(this, EventArgs.Empty);
            }
        }

        public double SliderValue
        {
            // Reads _value, not _newValue, so an edit shows here only after the outside sends it
            // back through SetValue.
            get => _value + Offset;
            set
            {
                // With Offset 5 and tenths off, entering 12.3 gives 7.3, which rounds to the
                // nearest half, 7.5. Ties go to even, so 7.25 becomes 7.0.
                var payload = value - Offset;            //Eliminate Offset value

                // A value below the minimum is replaced by the minimum itself, without rounding.
                if (payload < CoerceMinimum)                    //Too low to be sent
                {
                    payload = CoerceMinimum;
                }
                else
                {
                    if(!AllowTenths)
                    {
                        //---Round the value to full or half
                        payload = Math.Round(payload * 2.0) / 2.0;
                    }
                    else
                    {
                        // Rounds to one decimal place, e.g. 7.34 becomes 7.3.
                        payload = Math.Round(((payload * 2) / 2), 1);
                    }
                }

                _newValue = payload;

                // Restarting on every write means the timer elapses 10 ms after the last write,
                // not the first.
                if (!timer.Enabled)
                {
                    timer.Start();
                }
                else
                {
                    timer.Stop();
                    timer.Start();
                }
            }
        }

        public double NewValue
        {
            get => _newValue;
        }

        public double CoerceMinimum { get => _coerceMinimum; set => _coerceMinimum = value; }

        public double MaxValue { get => _maxValue; set => _maxValue = value; }

        public int Offset { get => _offset; set => _offset = value; }

        public double PointerFactor
        {
            get => pointerFactor;
            set
            {
                pointerFactor = value;
                RaisePropertyChanged("PointerFactor");
            }
        }

        /// <summary>
        /// Affects only later writes and SetValue calls. Values already stored are not re-rounded.
        /// </summary>
        public bool AllowTenths { get => _allowTenths; set => _allowTenths = value; }

        public RadialSliderProperties()
        {
            timer.AutoReset = false;
            timer.Elapsed += ElapsedMethod;

            if (ISLMODE == true) _offset = 0;
        }

        private void ElapsedMethod(object sender, EventArgs e)
        {
            // NewData fires before the SliderValue change, so listeners can read NewValue first.
            OnNewData();
            RaisePropertyChanged("SliderValue");
        }

        /// <summary>
        /// Called to update values when ventilator changes
        /// </summary>
        public void SetValue(object Value)
        {
            // Values of 1.0 or more become whole numbers unless tenths are allowed, and smaller
            // values keep one decimal, e.g. 12.6 becomes 13 and 0.46 becomes 0.5. A null value
            // converts to 0, and non-numeric text throws FormatException.
            _value = Convert.ToDouble(Value, CultureInfo.InvariantCulture);
            if (_value >= 1.0 && !AllowTenths)
            {
                _value = Math.Round(_value);
            }
            else
            {
                _value = Math.Round(_value, 1);
            }
            RaisePropertyChanged("SliderValue");
        }

        private void Notify(object sender, EventArgs e)
        {
            RaisePropertyChanged("SliderValue");
        }
    }
}
