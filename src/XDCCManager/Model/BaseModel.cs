using System.ComponentModel;

namespace XDCCManager.Model {
    /// <summary>
    /// Base of the models that tell their bindings when a property changes.
    /// </summary>
    public abstract class BaseModel : INotifyPropertyChanged {

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
