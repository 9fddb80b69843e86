/*
 * Base for view models that raise PropertyChanged by name; overrides can extend it, and with no
 * subscribers the call does nothing.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DORTALOR.ViewModels
{
    public abstract class AbstractViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
