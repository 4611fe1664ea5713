using System.ComponentModel;

namespace Plugin_ASLMonitor
{
    /// <summary>
    /// Position of a chart cursor: the time and the value of the last written sample.
    /// </summary>
    public class CursorData : INotifyPropertyChanged
    {
        double _xValue, _yValue;

        public double XValue { get => _xValue; set { _xValue = value; OnPropertyChanged("XValue"); } }
        public double YValue { get => _yValue; set { _yValue = value; OnPropertyChanged("YValue"); } }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string PropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));
        }
    }
}
