/*
 * Holds one dial's value and debounces local changes. Each set of SliderValue restarts a 500 ms
 * one-shot timer, and NewData and UpdateProfile are raised only when it fires. The SetValue
 * overloads take values arriving from outside: they update the field at once and raise only
 * UpdateProfile, so remote values are not echoed back through NewData.
 */
using ASLFileHandler;
using Syncfusion.Windows.Shared;
using System;
using System.Globalization;
using System.Timers;

namespace Plugin_ASLBreathEffort
{
    public class RadialSliderProperties : NotificationObject
    {
        public String VariableName { get; set; }

        /// <summary>
        /// One-shot timer. Elapsed runs on a thread-pool thread, so NewData and UpdateProfile
        /// handlers run off the UI thread.
        /// </summary>
        System.Timers.Timer timer = new System.Timers.Timer(500);
        int sliderValue = 100;
        public event EventHandler NewData;
        void OnNewData(EventArgs e)
        {
            if (NewData != null)
            {
                NewData(this, e);
            }
        }
        public event EventHandler UpdateProfile;
        void OnNewProfile(EventArgs e)
        {
            if (UpdateProfile != null)
            {
                UpdateProfile(this, e);
            }
        }
        public int SliderValue
        {
            get
            {
                return this.sliderValue; 
            }
            set
            {
                this.sliderValue = value;
                this.RaisePropertyChanged("SliderValue");
                // Restarting the timer means five changes 100 ms apart produce a single event 500
                // ms after the last one.
                if (!this.timer.Enabled)
                {
                    this.timer.Start();
                }
                else
                {
                    this.timer.Stop();
                    this.timer.Start();
                }
            }
        }
        double pointerFactor = 0.75;
        public double PointerFactor
        {
            get
            {
                return this.pointerFactor;
            }
            set
            {
                this.pointerFactor = value;
                this.RaisePropertyChanged("PointerFactor");
            }
        }
        public RadialSliderProperties(String Variable)
        {
            this.VariableName = Variable;
            this.timer.AutoReset = false;
            this.timer.Elapsed += ElapsedMethod;
        }

        void ElapsedMethod(object sender, EventArgs e)
        {
            OnNewData(EventArgs.Empty);
            OnNewProfile(EventArgs.Empty);
            this.RaisePropertyChanged("SliderValue");
        }

        public void SetValue(String Value)
        {
            // Fractions are truncated, so "14.6" becomes 14.
            this.sliderValue = (int) Convert.ToDouble(Value, CultureInfo.InvariantCulture);
            RaisePropertyChanged("SliderValue");
            OnNewProfile(EventArgs.Empty);
        }

        /// <summary>
        /// Event-handler form for a remote variable. The sender must be the VariableData whose
        /// value changed.
        /// </summary>
        public void SetValue(object sender, EventArgs e)
            {
            VariableData data = sender as VariableData;
            this.sliderValue = (int)Convert.ToDouble(data.Value, CultureInfo.InvariantCulture);
            OnNewProfile(EventArgs.Empty);
            RaisePropertyChanged("SliderValue");
        }
        private void Notify(object sender, EventArgs e)
        {
            RaisePropertyChanged("SliderValue");
        }
    }
}
