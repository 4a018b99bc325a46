/*
 * Lets settings view models report which named setting changed through a SettingsChanged event
 * that derived classes raise.
 */
using System;

namespace FENRAVO.WpfApp.Common
{
    public class SettingsChangeEventArgs : EventArgs
    {
        public readonly String Name;

        public SettingsChangeEventArgs(string name)
        {
            Name = name;
        }
    }

    public class SettingsViewModel : ViewModelBase
    {
        protected void RaiseSettingsChanged(string name)
        {
            // ?.Invoke skips raising when no handler is subscribed.
            SettingsChanged?.Invoke(this, new SettingsChangeEventArgs(name));
        }

        public event EventHandler<SettingsChangeEventArgs> SettingsChanged;
    }
}
