/*
 * Base class for bindable objects: it raises PropertyChanged by property name and gives each
 * subclass an Explanation string that notifies on every set.
 */
namespace tcshext.Common
{
    using System.ComponentModel;

    public abstract class NotifyBase : INotifyPropertyChanged
    {
        string _explanation;

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The event is null while nobody subscribes, and this check avoids invoking it then.
            if(this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string Explanation
        {
            get { return _explanation; }
            set 
            {
                _explanation = value;
                OnPropertyChanged("Explanation");
            }
        }
    }
}
