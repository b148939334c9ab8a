using System.ComponentModel;

namespace tbmgr.Common
{
    /// <summary>
    /// NotifyBase provides implementation of INotifyPropertyChanged interface. This class is
    /// inherited by view model classes that raise property change notifications.
    /// </summary>
    public abstract class NotifyBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Notification when a property has changes which implements the set (or get) method.
        /// </summary>
         public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Invokes all the events which are subscribed as delegates for this event.
        /// Useful for raising events from within the derived classes.
        /// </summary>
        /// <param name="propertyName"> string for the name of the property</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // PropertyChanged is null when nothing has subscribed, and raising is skipped then.
            if (null != this.PropertyChanged)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private string _explanation;
        public string Explanation
        {
            get
            {
                return _explanation;
            }
            set
            {
                // The notification is raised on every set, even when the value is unchanged.
                _explanation = value;
                this.OnPropertyChanged("Explanation");
            }
        }

        public enum SecurityLevel
        {
            None,
            Poor,
            Medium,
            Good,
            OptedOut
        }

        private SecurityLevel _level;
        public SecurityLevel Level
        {
            get
            {
                return SecurityLevel.None;
            }
            set
            {
                _level = value;
            }
        }
    }
    
}
