/*
 * Base for view models that raises PropertyChanged with the given name, reading the handler into a
 * local first so a listener removed in between cannot cause a call on null.
 */
using System.ComponentModel;

namespace Map.AddIn.WFS.ViewModels
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
