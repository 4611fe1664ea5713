/*
 * Holds one sample of a breathing waveform: time, muscle pressure, airway pressure, volume and
 * flow. Setting Flow, Volume, MusclePressure or AirwayPressure raises PropertyChanged with that
 * property's name so bound views refresh. Time raises nothing when changed.
 */
using System.ComponentModel;

namespace Plugin_ASLEquationOfMotion
{
    public class EOMWaveData : INotifyPropertyChanged
    {
        double _flow, _volume, _musclepressue, _airwaypressure;

        public double Time { get; set; }

        public double Flow
        {
            get => _flow;
            set
            {
                _flow = value;
                OnPropertyChanged("Flow");
            }
        }

        public double Volume
        {
            get => _volume;
            set
            {
                _volume = value;
                OnPropertyChanged("Volume");
            }
        }

        public double MusclePressure
        {
            get => _musclepressue;
            set
            {
                _musclepressue = value;
                OnPropertyChanged("MusclePressure");
            }
        }

        public double AirwayPressure
        {
            get => _airwaypressure;
            set
            {
                _airwaypressure = value;
                OnPropertyChanged("AirwayPressure");
            }
        }

        /// <summary>
        /// Writes the backing fields directly, so no PropertyChanged events fire while the sample
        /// is built. Only a later change through a property setter notifies listeners.
        /// </summary>
        public EOMWaveData(double time, double musclepressure, double airwaypressure, double volume, double flow)
        {
            Time = time;
            _musclepressue = musclepressure;
            _airwaypressure = airwaypressure;
            _volume = volume;
            _flow = flow;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string PropertyName)
        {
            // The null-conditional call skips raising the event when nothing has subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));
        }
    }        

}
