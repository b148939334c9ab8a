using tbmgr.Common;

namespace tbmgr.Model
{
    /// <summary>
    /// Model object that wraps an outlook sfb account
    /// </summary>
    public class OutlookAccount : NotifyBase
    {
        /// <summary>
        /// Each setter raises a change event named after its property so bound views update.
        /// </summary>
        private bool _default;
        private string _name;
        private string _email;
        /// <summary>
        /// Constructor
        /// </summary>
        public OutlookAccount()
        {
        }
 
        /// <summary>
        /// Get/set the default state
        /// </summary>
        public bool Default
        {
            get
            {
                return _default;
            }
            set
            {
                _default = value;
                OnPropertyChanged("Default");
            }
        }

        /// <summary>
        /// Get/set the name (typically a person's name)
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }        
        /// <summary>
        /// Get/set the email address
        /// </summary>
        public string Email
        {
            get { return _email; }
            set { _email = value; OnPropertyChanged("Email"); }
        }
    }
}
