/*
 * Base for bindable objects; subclasses call RaisePropertyChanged with a name, and it does nothing
 * without subscribers.
 */
using System.ComponentModel;

namespace FENRAVO.Common
{
    public class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
