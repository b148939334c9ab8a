using System.Collections.ObjectModel;

using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


using System;
using System.ComponentModel;


using DigitalPersona.Application.SDK.Plugin;
using DigitalPersona.Application.SDK.Site;



namespace tbmgrplugin {
    /// <summary>
    /// Base Page class for a plugin
    /// </summary>
    public abstract class TBConsolePageBase : IConsolePage, INotifyPropertyChanged {
        #region Fields
        private IConsoleSite _callback = null;
        protected string _uniqueId = null;
        protected string _formalName = null;
        protected string _friendlyName = null;
        protected string _description = null;
        protected string _tooltip = null;
        private ImageSource _icon = null;

        // IConsoleNode.GetNotifications returns a cached list of INotifictions. Subclasses may override this default behavior.
        // In cases where dynamic notifications are to be computed, the subclass may elect to override GetNotification() altogether.
        protected ObservableCollection<INotification> _notifications = null;

        // IConsolePage.GetPage() returns an XAML build base Page. Subclasses may override this default behavior. In
        // cases where dynamic page content is desired, the plugin might build a customized XAML page to be
        // returned vi GetPage().
        private Page _page = null;

        private string _cmdLineParameters = null;

        protected IPageInformation _pageInformation = null;

        protected SecurityLevel _level;

        #endregion
        #region IConsoleNode Properties

        public string UniqueId {
            get { return this._uniqueId; }
        }

        public string FormalName {
            get { return this._formalName; }
        }

        public string FriendlyName {
            get { return this._friendlyName; }
        }

        public string Description {
            get { return this._description; }
        }

        public ImageSource Icon {
            // Loaded on first read and cached; if GetIcon returns null, nothing is cached and
            // GetIcon runs again on every read.
            get { return this._icon ?? (this._icon = GetIcon()); }
        }

        // Pages can be disabled based on current credentials. In the Workstation Management Program this
        // would be considered a 'User', 'Supervisor' or an 'Administrator'. If a page had a Level of 'Administrator'
        // and the current credentials of 'User', since Administrators can do more than users, then the 'User' is
        // Denied and the Page is Disabled structurally.
        public virtual SecurityLevel Level {
            get { return this._level; }
            set { this._level = value; }
        }

        public string Explanation {
            get { return null; }
        }

        public bool IsEnabled {
            get { return true; }
            // Pages are always enabled here; any attempt to set this throws, so callers must not
            // assign it.
            set { throw new InvalidOperationException(); }
        }

        public string Tooltip {
            get { return this._tooltip; }
        }

        public IConsoleSite Callback {
            get { return this._callback; }
            set { this._callback = value; }
        }

        // IConsoleNode.GetNotifications returns a cached list of INotifictions. Subclasses may override this default behavior.
        // In cases where dynamic notifications are to be computed, the subclass may elect to override GetNotification() altogether.
        public virtual ObservableCollection<INotification> Notifications {
            // GetNotifications is called only while the cache is empty; the base version gives a
            // new empty list, so this read never returns null unless an override does.
            get { return this._notifications ?? (this._notifications = GetNotifications()); }
            // Setting null clears the cache, so the next read rebuilds the list through
            // GetNotifications.
            set { this._notifications = value; }
        }

        public virtual ICommand ShowHelp {
            get { return null; }
        }
        #endregion
        #region IConsolePage Properties

        public IPageInformation PageInformation {
            get { return this._pageInformation; }
            set { this._pageInformation = value; }
        }

        public string Parameters {
            get { return this._cmdLineParameters; }
            set { this._cmdLineParameters = value; }
        }
        public Page Page {
            // Built once by GetPage and reused for the page's lifetime; a null result is not
            // cached, so GetPage is retried on each read.
            get { return this._page ?? (this._page = GetPage()); }
        }

        /// <summary>
        /// Default never dirty method
        /// </summary>
        /// <param name="messageText"></param>
        /// <returns></returns>
        public virtual bool IsDirty(out string messageText) {
            // Pages that never hold unsaved edits report clean with an empty message; pages with
            // edits override this.
            messageText = "";
            return false;
        }

        public virtual ScrollingMode ScrollingMode {
            // Pages keep the enum's zero value unless they override this.
            get { return default(ScrollingMode); }
        }

        #endregion
        #region INotifyPropertyChange Implementation
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName) {
            // Copying the delegate first means an unsubscribe on another thread between the null
            // check and the call cannot leave it invoking null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
        #region Virtual Methods

        /// <summary>
        /// Returns the 16x16 icon for this plugin
        /// </summary>
        protected virtual ImageSource GetIcon() {
            return null;
        }

        protected virtual ObservableCollection<INotification> GetNotifications() {
            return new ObservableCollection<INotification>(); ;
        }

        protected virtual Page GetPage() {
            return null;
        }

        #endregion

    }
}
