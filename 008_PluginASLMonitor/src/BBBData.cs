/*
 * Holds the breath-by-breath values of one breath as bindable properties. Each setter stores its
 * value and then raises PropertyChanged with that property's name, so a display bound to the one
 * shared instance refreshes value by value as the view model overwrites them.
 */
using System.ComponentModel;

namespace Plugin_ASLMonitor
{
    /// <summary>
    /// Breath-by-breath values of the last reported breath. The view model updates the one
    /// instance in place, so each value raises PropertyChanged for the bound display.
    /// </summary>
    public class BBBData : INotifyPropertyChanged
    {
        /// <summary>
        /// All values start at 0 until the first breath is written. No setter compares the old and
        /// new value, so writing an unchanged value still raises PropertyChanged.
        /// </summary>
        double _breathNumber, _iToERatio, _tidalVolume, _peep, _pip, _pplat, _breathRate, _minuteVentillation, _pif, _pef;

        public double BreathNumber { get => _breathNumber; set { _breathNumber = value; OnPropertyChanged("BreathNumber"); } }
        public double IToERatio { get => _iToERatio; set { _iToERatio = value; OnPropertyChanged("IToERatio"); } }
        public double TidalVolume { get => _tidalVolume; set { _tidalVolume = value; OnPropertyChanged("TidalVolume"); } }
        public double PEEP { get => _peep; set { _peep = value; OnPropertyChanged("PEEP"); } }
        public double PIP { get => _pip; set { _pip = value; OnPropertyChanged("PIP"); } }
        public double PPLAT { get => _pplat; set { _pplat = value; OnPropertyChanged("PPLAT"); } }
        public double BreathRate { get => _breathRate; set { _breathRate = value; OnPropertyChanged("BreathRate"); } }
        public double MinuteVentillation { get => _minuteVentillation; set { _minuteVentillation = value; OnPropertyChanged("MinuteVentillation"); } }
        public double PIF { get => _pif; set { _pif = value; OnPropertyChanged("PIF"); } }
        public double PEF { get => _pef; set { _pef = value; OnPropertyChanged("PEF"); } }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The name passed in must match the property's name exactly, or a binding to that property
        /// is never refreshed. With no subscriber, the null-conditional call does nothing.
        /// </summary>
        private void OnPropertyChanged(string PropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));
        }
    }
}
