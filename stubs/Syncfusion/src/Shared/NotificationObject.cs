// Stand-in for Syncfusion.Windows.Shared.NotificationObject: an INotifyPropertyChanged base class.
using System.ComponentModel;

namespace Syncfusion.Windows.Shared
{
    public class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
