/*
 * A chart sample whose signals are rewritten in place. The constructor fills the backing fields
 * directly, so building a sample raises no events. Later writes through the setters raise
 * PropertyChanged, so the bound series redraws just that point.
 */
using System.ComponentModel;

namespace Plugin_ASLMonitor
{
    /// <summary>
    /// Monitor chart sample at one time point. The view model overwrites the signals in place, so
    /// each one raises PropertyChanged for the bound chart series to redraw.
    /// </summary>
    public class ExpandedWaveData : INotifyPropertyChanged
    {
        double _airwayPressure, _musclePressure, _chamber1Pressure, _chamber2Pressure;
        double _totalVolume, _tidalVolume, _chamber1Volume, _chamber2Volume, _flow;

        /// <summary>
        /// Time is a plain auto-property with no change notification, so a binding does not see a
        /// change to it made after the sample is bound.
        /// </summary>
        public double Time { get; set; }

        public double AirwayPressure { get => _airwayPressure; set { _airwayPressure = value; OnPropertyChanged("AirwayPressure"); } }
        public double MusclePressure { get => _musclePressure; set { _musclePressure = value; OnPropertyChanged("MusclePressure"); } }
        public double Chamber1Pressure { get => _chamber1Pressure; set { _chamber1Pressure = value; OnPropertyChanged("Chamber1Pressure"); } }
        public double Chamber2Pressure { get => _chamber2Pressure; set { _chamber2Pressure = value; OnPropertyChanged("Chamber2Pressure"); } }
        public double TotalVolume { get => _totalVolume; set { _totalVolume = value; OnPropertyChanged("TotalVolume"); } }
        public double TidalVolume { get => _tidalVolume; set { _tidalVolume = value; OnPropertyChanged("TidalVolume"); } }
        public double Chamber1Volume { get => _chamber1Volume; set { _chamber1Volume = value; OnPropertyChanged("Chamber1Volume"); } }
        public double Chamber2Volume { get => _chamber2Volume; set { _chamber2Volume = value; OnPropertyChanged("Chamber2Volume"); } }
        public double Flow { get => _flow; set { _flow = value; OnPropertyChanged("Flow"); } }

        /// <summary>
        /// Tidal volume is not an argument; it starts at 0.
        /// </summary>
        public ExpandedWaveData(double time, double airwaypressure, double musclepressure, double chamber1pressure,
            double chamber2pressure, double totalvolume, double chamber1volume, double chamber2volume, double flow)
        {
            // Assigns the backing fields rather than the properties, so no PropertyChanged is
            // raised during construction. The tidal volume field keeps its default of 0 here.
            Time = time;
            _airwayPressure = airwaypressure;
            _musclePressure = musclepressure;
            _chamber1Pressure = chamber1pressure;
            _chamber2Pressure = chamber2pressure;
            _totalVolume = totalvolume;
            _chamber1Volume = chamber1volume;
            _chamber2Volume = chamber2volume;
            _flow = flow;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Each setter calls this after storing its value, so a handler reading the property sees
        /// the new value. With no subscriber, raising the event does nothing.
        /// </summary>
        private void OnPropertyChanged(string PropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));
        }
    }
}
