/*
 * Raises the change notification WPF bindings listen for; subclasses call it after a property's
 * value changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CamEasy.Helpers {
    public class PropertyChangedHelper : INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string strPropertyName = null) {
            // Does nothing when no listener has subscribed, so the event is null.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(strPropertyName));
        }
    }
}
