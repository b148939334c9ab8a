/*
 * Holds a notification's security level, explanation text and enabled flag, and raises
 * PropertyChanged with the property's name each time one of these is set, so bound views can
 * refresh. Dismissibility and the action are fixed.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using DigitalPersona.Application.SDK.Plugin;

namespace tbmgr.Common
{
    public class NotifyBase : INotification, INotifyPropertyChanged
    {
        public SecurityLevel Level {
            get { return _level; }
            set
            {
                // The event is raised on every assignment, even when the value is unchanged. The
                // string must match the property name or bound views won't update.
                _level = value; OnPropertyChanged("Level");
            }
        }
        
        public string Explanation {
            get { return _explanation; }
            set
            {
                _explanation = value; OnPropertyChanged("Explanation");
            }
        }        

        public bool IsDismissible
        {
            get { return true; }
        }

        protected bool _isEnabled = true;

        /// <summary>
        /// Subclasses can override this and work with the protected _isEnabled field directly.
        /// </summary>
        public virtual bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value; OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// No command is ever supplied.
        /// </summary>
        public ICommand Action { get { return null; } }


        #region Private stuff

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(String propertyName)
        {

            // PropertyChanged is null while no handler is subscribed.
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }            
        }

        private string _explanation;
        private SecurityLevel _level;
        private SecurityLevel _securityLevel;

        #endregion PrivateStuff
    }
}
