/*
 * Base for view models: NotifyPropertyChanged raises PropertyChanged for a named property, and
 * does nothing when no handler is attached.
 */
using System.ComponentModel;

namespace Talrotro.EMSX.ControlPanel.VM
{
    public class PropertyNotification : INotifyPropertyChanged
    {
        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
