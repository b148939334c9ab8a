/*
 * Abstract WPF view-model base that the page view models share. Bindable properties raise
 * OnPropertyChanged, commands are built lazily and mostly route to AppHelper navigation, and
 * static properties hold window-wide UI state. OnLoadVM calls ResumeListeners, which uses the
 * ListenerType given to the constructor to attach command-line and handshake handlers to
 * AppHelper.TBEventService. RefreshTBRepositoryList and UpdateNotificationList pull groups and
 * members from AppHelper.TBProxy and merge them into TBsList and NotificationsList. Each modal
 * dialog gets this object as DataContext and switches AppHelper.TheCurrentRunningView to itself
 * until ShowDialog returns; the delete-member flow then runs DeleteFullyEnrolledMember,
 * DeleteMemberOk and DeleteMemberCancel in turn.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using tbmgr.Model;
using tbmgr.View;
using System.Diagnostics;
using System.ServiceProcess;
using tbmgr.Service;
using tbmgr.Exceptions;
using tbmgcpp;
using hpUIFramework;

namespace tbmgr.Common
{
    /// <summary>
    /// Base class for view model which implements a model as required
    /// by a user control. Every view model for pages must inherit from 
    /// this base class.
    /// </summary>

    public abstract class ViewModelBase : NotifyBase
    {
        /// <summary>
        /// Regular expression for Full Name Attribute.
        /// 
        /// Rules are:
        ///    NOT null
        ///    First character, if number, must not be 1
        ///    Must not contain &lt; or &gt;
        /// </summary>
        public const String FullnamePattern = @"^[0-9\w][0-9'\w\.\-\s]*$";

        /// <summary>
        /// Helper passed to the constructor. Navigation, proxy calls, localization, message boxes
        /// and the current-window slot all go through it, so most members dereference it.
        /// </summary>
        protected AppHelper _appHelper;
        /// <summary>
        /// Set once at construction. ResumeListeners switches on it to choose which handlers it
        /// attaches to the command-line and handshake publishers.
        /// </summary>
        protected ListenerType _listenerType;
        
        /// <summary>
        /// The Visibility of standalone related components
        /// UI property binded
        /// </summary>
        private Visibility _isStandAlone;

        /// <summary>
        /// Recomputed inside the IsShowUsageTracking getter on every read, so a value stored
        /// through the setter is replaced at the next get.
        /// </summary>
        protected Visibility _isShowUsageTracking;

        /// <summary>
        /// TB list
        /// </summary>
        protected ObservableCollection<TBRepository> _TBsList;

        /// <summary>
        /// The work item received from command line
        /// </summary>
        protected dBWorkItem _workItem;

        /// <summary>
        /// Commands binded with buttons, valid for all page
        /// </summary>
        private ICommand _BackwardCommand; //Page Level
        /// <summary>
        /// Backing fields for the lazily built commands. Each one is created on the first read of
        /// its property and reused afterwards, so every binding gets the same instance.
        /// </summary>
        private ICommand _ForwardCommand;  //Page Level

        /// <summary>
        /// Same lazy pattern. The settings command always can execute, and the window-closed
        /// command decides in WindowClosed whether the application shuts down.
        /// </summary>
        private ICommand _settingsCommand;
        private ICommand _windowClosedCommand;

        /// <summary>
        /// Navigation commands. They are used by several pages and call AppHelper.NavTo only when a
        /// helper exists.
        /// </summary>
        private ICommand _toHomeCommand;
        private ICommand _toTBListCommand;
        private ICommand _toMemberListCommand;

        /// <summary>
        /// Opens an external document link through the shell; see OpenCymevelTB for how failures
        /// are handled.
        /// </summary>
        private ICommand _OpenCymevelTBCommand;

        /// <summary>
        /// Link and notification commands. DeleteNotificationCommand takes the notification to
        /// remove as its parameter.
        /// </summary>
        private ICommand _privacyStatementCommand;
        private ICommand _deleteNotificationCommand;

        /// <summary>
        /// Rewritten from the current culture on each read of Textflowdirection. A setter value
        /// lasts only until the next get.
        /// </summary>
        private string _Textflowdirection;

        /// <summary>
        /// When true, RefreshTBRepositoryList asks the proxy only for fully enrolled groups. The
        /// constructor sets it false so that pending groups are listed too.
        /// </summary>
        protected bool _showFullyEnrolledTBsOnly;

        /// <summary>
        /// Window exposed through CurrentView. The base class only stores and returns it.
        /// </summary>
        protected StyleWindow _view;

        /// <summary>
        /// Notifications list
        /// </summary>
        private ObservableCollection<NotificationRepository> _notificationsList;

        // Notificatin UI properties
        private Visibility _haveNotification;
        /// <summary>
        /// Flipped between Visible and Collapsed by NotificationBoxOpenClose. The field starts at
        /// the enum default, which is Visible.
        /// </summary>
        private Visibility _notificationBoxVisibility;

        /// <summary>
        /// Commands binded with buttons, valid for all pages
        /// </summary>
        private ICommand _notificationBoxOpenCloseCommand;

        /// <summary>
        /// Set by CheckBackupPassword from the backup-password and group-existence checks.
        /// </summary>
        private Visibility _homeWarningVisibility;

        /// <summary>
        ///  Controls whether the Delete Button should be enabled or disabled on Members Page. 
        /// </summary>
        private bool _isEnableDeleteMem;


        /// <summary>
        /// The constructor sets this to Visible. Derived pages may hide the cancel button through
        /// the property.
        /// </summary>
        private Visibility _processingCancleButtonVisible;
        /// <summary>
        /// Id of the work item tied to the email being sent. CloseCurrentWindow removes that item
        /// after a successful send when the id is above zero, and DisposeProcessWindow and both
        /// CloseCurrentWindow overloads reset it to 0.
        /// </summary>
        private long _cureentWorkitemID;

        /// <summary>
        /// Verification dialog and the text it works with. ShowVerifyCodeWindow creates the dialog
        /// and CloseVerificationWindow closes it and clears the five code fields.
        /// </summary>
        protected View.VerifyWindow _winVerify;
        protected String _verificationCode;

        /// <summary>
        /// _parentView is the window restored as current after a dialog closes. OnLoadVM fills it
        /// from TheMotherView when it is empty, and the Show... methods overwrite it with whatever
        /// window was current before the dialog opened.
        /// </summary>
        protected ICommand _ClosePMWindowCommand;
        protected StyleWindow _parentView;

        /// <summary>
        /// Dialog references kept so the matching Close and Dispose methods can reach them after
        /// ShowDialog has been entered from another method.
        /// </summary>
        protected View.InviteeVerifyWindow _winInviteeVerify;
        protected View.SelectContactWindow _winContact;
        protected View.SelectMemberWindow _winMember;
        protected View.ProcessingMessageWindow _processWindow;

        /// <summary>
        /// For pure Outlook version, TC disposed is moved into back services.
        /// </summary>
        public TBProxy.emailType _emailType;

        /// <summary>
        /// For new TC delivery, when email had been sent
        /// </summary>
        public bool _isSentEmailEvent;

        /// <summary>
        ///  For old TC delivery, when email had been sent
        /// </summary>
        public bool _isEmailBySMTPEvent;

        /// For Delete Member Desc on TB delete member, TBDetailsPageUC page
        private View.DeleteMemberWindow _delMember;

        /// <summary>
        /// Refilled from _appHelper.UserFullNameEmail on every read, so the helper, not the setter,
        /// decides what bindings see.
        /// </summary>
        private string _currentuser;

        /// <summary>
        /// Fix for UI bug that changes the direction of the buttons when switching to RTL lanugages like Hebrew
        /// </summary>
        private string _IsButtonReverse;

        //For Delete Member Page on Members Details.
        private ICommand _deleteMemberOkCommand;
        /// <summary>
        /// Commands bound inside the delete-member dialog. Each is created lazily like the others.
        /// </summary>
        private ICommand _deleteMemberCancelCommand;
        private ICommand _deleteMemberSearchCommand;
        /// <summary>
        /// Group the delete-member dialog works on. DeleteFullyEnrolledMember sets it, a successful
        /// removal replaces it with the new group, and RES_DeleteMemberDesc and
        /// RES_DeleteMemberFolderDesc read its Name.
        /// </summary>
        private TBRepository _tb;

        /// <summary>
        /// Represents MemberRepository object a passed from TB or Member Details Page to Delete Member page.
        /// </summary>
        public MemberRepository _member { get; set; }

        /// <summary>
        /// Status bound by the processing window. PrepareProcessingMessageWindow sets Pending and
        /// CloseCurrentWindow sets Success or Fail.
        /// </summary>
        protected ProcessStatusEnum _processStatus;
        #region Attached Dependency Properties

        /// <summary>
        /// Attached property that XAML can set on an element. The change callback does not use the
        /// new value; it records the element the property sits on.
        /// </summary>
        public static readonly DependencyProperty PopupWindowProperty =
        DependencyProperty.RegisterAttached("PopupWindow",
                typeof(Window),
                typeof(ViewModelBase),
                new FrameworkPropertyMetadata(new PropertyChangedCallback(OnPopupWindowChanged)));

        /// <summary>
        /// Standard attached-property setter, so XAML can write ViewModelBase.PopupWindow on any
        /// DependencyObject.
        /// </summary>
        public static void SetPopupWindow(DependencyObject element, Window value)
        {
            element.SetValue(PopupWindowProperty, value);
        }
        /// <summary>
        /// Standard attached-property getter that pairs with SetPopupWindow.
        /// </summary>
        public static Window GetPopupWindow(DependencyObject element)
        {
            return (Window)element.GetValue(PopupWindowProperty);
        }

        /// <summary>
        /// Change callback. It receives the element the property was set on, not the value.
        /// </summary>
        public static void OnPopupWindowChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // Stores that element in the static field when it is a Window, otherwise null. The
            // last element changed wins for every instance, because the field is static.
            _popupWindow = obj as Window;
        }
        #endregion
        #region Class Variables

        /// <summary>
        /// Spelling-alphabet words indexed by letter position, used by LookUpDictionary. The table
        /// has 26 entries, so index 0 is for 'a' and index 25 is for 'z'.
        /// </summary>
        protected static string[] _dictionary = { "Alpha", "Bravo", "Charlie", "Delta", "Echo", "Foxtrot", "Golf", "Hotel",
                               "India", "Juliet", "Kilo", "Lima", "Mike", "November", "Oscar", "Papa", "Quebec",
                               "Romeo", "Sierra", "Tango", "Uniform", "Victor", "Whiskey", "X-ray", "Yankee", "Zulu"
                            };
        
        /// <summary>
        /// Hold the word form of each code character after LookUpDictionary. They start empty and
        /// are reset to empty around each verification dialog.
        /// </summary>
        protected string _verificationCode1 = "";
        protected string _verificationCode2 = "";
        protected string _verificationCode3 = "";
        protected string _verificationCode4 = "";
        protected string _verificationCode5 = "";

        /// <summary>
        /// Suggested name for the group created after a member is removed.
        /// GetCurrentMembersToDeleteMembersList sets it to the old name plus "-1".
        /// </summary>
        private string _newTCNameAfterDeleteMember = "";
        /// <summary>
        /// Checklist behind the delete-member dialog. GetCurrentMembersToDeleteMembersList replaces
        /// the field directly, without a change notification; the dialog still sees the new list
        /// because it is created and bound afterwards.
        /// </summary>
        private ObservableCollection<UserContactRepository> _deleteMemberList
                    = new ObservableCollection<UserContactRepository>();

        /// <summary>
        /// Shared by every instance and written only by OnPopupWindowChanged.
        /// </summary>
        protected static Window _popupWindow = null;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor of the view model base of all the page user control.
        /// Page objects using this constructor initializes and provides the model as
        /// required on the binded UI object.
        /// </summary>
        public ViewModelBase(AppHelper appHelper, ListenerType type)
        {
            // Record the app helper
            _appHelper = appHelper;
            
            // The stand-alone product shows the stand-alone controls; any other product type
            // collapses them.
            _isStandAlone = _appHelper.TBProductType == AppHelper.ProductType.I_AM_STAND_ALONE ? Visibility.Visible : Visibility.Collapsed;
            // Starting false means the group list also includes groups whose enrollment is still
            // pending.
            _showFullyEnrolledTBsOnly = false; //Display the Pending TB's to user

            //CommandLine Handler
            _listenerType = type;

            // The processing window's cancel button is visible unless a derived page hides it.
            _processingCancleButtonVisible = Visibility.Visible;
        }
        #endregion

        #region Static Properties
        /// <summary>
        /// Used for Back services to tell GUI, BackUp option was selected.
        /// BackUp option opens BackUp Type page ,so back button should be disabled in Backups of both StandAlone and PlugIn.
        /// </summary>
        public static Boolean BackupSelected { get; set; }

        #endregion

        #region Delete Member Search Text
        /// <summary>
        /// Delete Member Search 
        /// </summary>
        public void DeleteMemberSearch(object o)
        {
            // A null parameter returns early and leaves any earlier filter in place.
            if (o == null)
                return;

            // The command parameter is expected to be the search TextBox. Its text is read once
            // here and captured by the filter below.
            TextBox tb = o as TextBox;
            String searchstr = tb.Text;

            // The filter goes on the collection's default view, not the collection, so hidden
            // members stay in DeleteMemberList with their IsSelected state intact. For an IList
            // source such as this ObservableCollection, WPF supplies a ListCollectionView.
            ListCollectionView customerView = (ListCollectionView)CollectionViewSource.GetDefaultView(DeleteMemberList);
            customerView.Filter = new Predicate<object>((object item) =>
            {
                UserContactRepository mr = (UserContactRepository)item;
                return (mr.Name.IndexOf(searchstr, StringComparison.OrdinalIgnoreCase) >= 0 || mr.Email.IndexOf(searchstr, StringComparison.OrdinalIgnoreCase) >= 0) ? true : false;
            });

        }
        #endregion

        #region UI Object Binding Properties
        #region Members Page Properties

        #region Delete Member Page Properties
        /// <summary>
        /// Controls whether the Delete Button should be enabled or disabled on Members Page. 
        /// </summary>
        public Boolean IsEnableDeleteMem
        { 
            get
            {
                return _isEnableDeleteMem;
            }
            set
            {
                _isEnableDeleteMem = value;
                // Raises the change notification so the members page can re-read the delete
                // button's enabled state.
                OnPropertyChanged("IsEnableDeleteMem");
            }
        }

        /// <summary>
        /// Notifications list
        /// </summary>
        public ObservableCollection<NotificationRepository> NotificationsList
        {
            get
            {
                return _notificationsList;
            }
            set
            {
                _notificationsList = value;
                // A null or empty list collapses the notification indicator. A non-empty list
                // leaves HaveNotification as it was, so making it visible is up to other code.
                if (_notificationsList == null || _notificationsList.Count == 0)
                {
                    this.HaveNotification = Visibility.Collapsed;
                }
                OnPropertyChanged("NotificationsList");
            }
        }
        #endregion

        /// <summary>
        /// The Code in help page which will pop up help with In time manner
        /// UI property binded
        /// </summary>
        public static String HelpEntryCode { get; set; }

        #endregion

        /// <summary>
        /// Visibility of SeachBox
        /// UI property binded
        /// </summary>
        public static Visibility SearchBoxVisibility { get; set; }

        /// <summary>
        /// Identifier that tells which user control is on the window
        /// </summary>
        public static UCNameEnum UCName { get; set; }

        /// <summary>
        /// Visibility of breadcrumbs level 0
        /// </summary>
        public static Visibility BreadcrumbsL0Visibility { get; set; }

        /// <summary>
        /// Visibility of breadcrumbs level 1
        /// </summary>
        public static Visibility BreadcrumbsL1Visibility { get; set; }        

        /// <summary>
        /// Name of current page to show up on bread crumbs
        /// </summary>
        public static String RES_Breadcrumbs_L1PageName { get; set; }

        /// <summary>
        /// Name of page displayed at level 1 in the breadcrumbs. This is used to track the page going back to.
        /// </summary>
        public static String RES_Breadcrumbs_CurrentPageName { get; set; }
        
        /// <summary>
        /// Enable/Disable setting button
        /// </summary>
        public static bool SettingButtonIsEnable { get; set; }
        
        /// <summary>
        /// Backward button is enabled or disabled
        /// </summary>
        public static bool BackwardIsenabled { get; set; }

        /// <summary>
        /// Forward button is enabled or disabled
        /// </summary>
        public static bool ForwardIsenabled { get; set; }

        /// <summary>
        /// Show the welcome user control while authenticating the user with this window.
        /// </summary>
        public static Visibility AuthenticationUCvisibility { get; set; }

        public string CurrentUserFullNameEmail
        {
            get
            {
                // The stored field is overwritten on every read, so the helper's current value
                // always wins over an earlier set.
                _currentuser = _appHelper.UserFullNameEmail;
                return _currentuser;
            }
            set
            {
                _currentuser = value;
                OnPropertyChanged("CurrentUserFullNameEmail");
            }
        }

        /// <summary>
        /// Show the user information in header bar
        /// </summary>
        public static Visibility UserInfoVisibility { get; set; }

        /// <summary>
        /// Fix for UI bug that changes the direction of the buttons when switching to RTL lanugages like Hebrew
        /// </summary>
        public string IsButtonReverse
        {
            get 
            {
                // Only the "he" culture reverses buttons, while Textflowdirection also treats "ar"
                // as right-to-left. The getter returns the string "-1" for "he" and "1" otherwise.
                if (LocalizationService.Instance.theCurrentCulture() == "he")
                {
                    _IsButtonReverse = "-1";
                }
                else
                {
                    _IsButtonReverse = "1";
                }
                return _IsButtonReverse;
            }
            set 
            {
                _IsButtonReverse = value;
                OnPropertyChanged("IsButtonReverse");
            }
        }

         
        /// <summary>
        /// UI property binded
        /// </summary>
        public Visibility IsStandAlone
        {
            get
            {
                return _isStandAlone;
            }
            set
            {
                _isStandAlone = value;
                OnPropertyChanged("IsStandAlone");
            }
        }

        /// <summary>
        /// UI property binded
        /// </summary>
        public string Textflowdirection
        {
            
            get
            {
                // Both "ar" and "he" give "RightToLeft"; every other culture gives "LeftToRight".
                // The value is recomputed on each read.
                if (LocalizationService.Instance.theCurrentCulture() == "ar" || LocalizationService.Instance.theCurrentCulture() == "he")
                {
                    _Textflowdirection = "RightToLeft";
                }
                else
                {
                    _Textflowdirection = "LeftToRight";
                }
                return _Textflowdirection;
            }
            set
            {
                _Textflowdirection = value;
                OnPropertyChanged("Textflowdirection");
            }
        }

        /// <summary>
        /// UI property binded
        /// </summary>
        public ObservableCollection<TBRepository> TBsList
        {
            get
            {
                return _TBsList;
            }
            set
            {
                _TBsList = value;
                OnPropertyChanged("TBsList");
            }
        }

        /// <summary>
        /// UI property binded
        /// </summary>
        public Visibility IsShowUsageTracking
        {
            get
            {

                _isShowUsageTracking = Visibility.Collapsed;
                // Visible only when the usage-tracking service reports its support framework as
                // installed and the product is stand-alone. Plug-in builds always get Collapsed.
                if (_appHelper.HPUsageTrackingService.SupportFrameworkInstalled && _appHelper.TBProductType == AppHelper.ProductType.I_AM_STAND_ALONE)
                {
                    _isShowUsageTracking = Visibility.Visible;
                }
                return _isShowUsageTracking;
            }
            set
            {
                _isShowUsageTracking = value;
                OnPropertyChanged("IsShowUsageTracking");
            }
        }

        #endregion

        #region Binding Commands

        #region Page level commands
        /// <summary>
        /// Binded command for backward button
        /// </summary>
        public ICommand BackwardCommand
        {
            get
            {
                if (_BackwardCommand == null)
                {
                    // Execution goes to Backward, and the can-execute lambda defers to CanBackward
                    // and so to the helper's history.
                    _BackwardCommand = new CommandBase((o) => Backward(o), (o) => CanBackward(o));
                }
                return _BackwardCommand;
            }
        }

        private void Backward(object o)
        {
            if (_appHelper != null)
            {
                // Moves back through the helper's page history. With no helper the command does
                // nothing.
                _appHelper.NavBackward();
            }
        }

        /// <summary>
        /// Plain accessor for _view, with no change notification.
        /// </summary>
        public StyleWindow CurrentView{
            get{
                return _view;
            }
            set
            {
                _view = value;
            }
        }
        private bool CanBackward(object o)
        {
            // With no helper the button stays enabled, and Backward then does nothing. Otherwise
            // the helper's CanGoBackward decides.
            return (_appHelper == null || this._appHelper.CanGoBackward); 
        }

        /// <summary>
        /// Binded command for forward button
        /// </summary>
        public ICommand ForwardCommand
        {
            get
            {
                if (_ForwardCommand == null)
                {
                    // Same pattern as BackwardCommand, with execution going to Forward and
                    // can-execute to CanForward.
                    _ForwardCommand = new CommandBase((o) => Forward(o), (o) => CanForward(o));
                }
                return _ForwardCommand;
            }
        }

        private void Forward(object o)
        {
            if (_appHelper != null)
            {
                _appHelper.NavForward();
            }
        }
        private bool CanForward(object o)
        {
            // Mirror of CanBackward: enabled when there is no helper, otherwise driven by
            // CanGoForward.
            return (_appHelper == null || this._appHelper.CanGoForward);
        }

        /// <summary>
        /// Binded command for settings navigation button
        /// </summary>
        public ICommand SettingsCommand
        {
            get
            {
                if (_settingsCommand == null)
                {
                    _settingsCommand = new CommandBase((o) => Settings(o), (o) => true);
                }
                return _settingsCommand;
            }
        }

        private void Settings(object o)
        {
            if (_appHelper != null)
            {
                // Leaving for Settings clears the static BackupSelected flag, so the
                // backup-related back-button rule no longer applies.
                BackupSelected = false;
                _appHelper.NavTo(AppHelper.ViewID.Settings);
            }
        }
        #endregion

        #region Window level commands
        /// <summary>
        /// Binded command for Window Closed
        /// </summary>
        public ICommand WindowClosedCommand
        {
            get
            {
                if (_windowClosedCommand == null)
                {
                    // Bound to the window's closed event. WindowClosed decides between keeping the
                    // application running and shutting it down.
                    _windowClosedCommand = new CommandBase((o) => WindowClosed(o), (o) => true);
                }
                return _windowClosedCommand;
            }
        }

        /// <summary>
        /// Everytime switch to a new page or at the end of the VM instance, clear out all the command line event listeners
        /// to avoid duplicate triggers
        /// </summary>
        public void ClearOutAllCommandLineListeners()
        {
            if (_appHelper != null && _appHelper.TBEventService != null )
            {
                // A missing publisher means there is nothing to clear. Otherwise every handler on
                // that publisher is dropped, not only this instance's.
                if (_appHelper.TBEventService.commandLineEventPublisher == null)
                {
                    return;
                }

                _appHelper.TBEventService.commandLineEventPublisher.RemoveAllEvents();
            }
        }

        /// <summary>
        /// Enable the conditional event listener.
        /// The event should only be handled with certain page. For instance, welcome page, home page,
        /// chain of trust handshake page can check winauthentication events. 
        /// </summary>
        protected void EnableWinAuthListener()
        {

            // must have a driver that can communicate with the TPM driver.
            if (!_appHelper.CommandLineService.HasValidDPCSPath)
            {
                // Without a valid driver path no authentication handler is attached, and any
                // handler attached earlier is left as it is.
                return;
            }

            if (_appHelper == null || _appHelper.TBEventService == null || _appHelper.TBEventService.winAuthenticationEventPublisher == null)
            {
                return;
            }

            // Clearing before subscribing keeps exactly one DoWindowsAuthentication handler
            // attached, however often this runs.
            _appHelper.TBEventService.winAuthenticationEventPublisher.RemoveAllEvents();
            _appHelper.TBEventService.winAuthenticationEventPublisher.WinAuthEvent += new WinAuthEventPublisher.WinAuthEventDelegate(DoWindowsAuthentication);
        }

        /// <summary>
        /// Every page should implement this to make sure that the new work items can be handled
        /// </summary>
        public virtual void ResumeListeners() 
        {
            // All four references must exist. If one is missing, nothing is cleared or attached
            // and the handlers from the previous page stay active.
            if (_appHelper == null || _appHelper.TBEventService == null || _appHelper.TBEventService.commandLineEventPublisher == null || _appHelper.TBEventService.handShakeEventPublisher == null)
            {
                return;
            }
            
            // Both publishers are cleared before re-attaching, so after a call only this view
            // model's pair of handlers remains.
            _appHelper.TBEventService.commandLineEventPublisher.RemoveAllEvents();
            _appHelper.TBEventService.handShakeEventPublisher.RemoveAllEvents();

            // CommandLineListener processes shell work items and handshakes. CommandLineBlocker
            // discards shell work items and reloads the current view model on a handshake.
            // NotificationListener refreshes groups on command-line events and handles handshakes
            // normally. Any other value leaves both publishers empty.
            switch (_listenerType)
            {
                case ListenerType.CommandLineListener:
                    _appHelper.TBEventService.commandLineEventPublisher.commandLineEvent += new CommandLineEventPublisher.CommandLineEventDelegate(HandleShellWorkItems);
                    _appHelper.TBEventService.handShakeEventPublisher.HandshakeEvent += new HandshakeEventPublisher.HandshakeEventDelegate(HandleHandshakeWorkItems);
                    break;

                case ListenerType.CommandLineBlocker:
                    _appHelper.TBEventService.commandLineEventPublisher.commandLineEvent += new CommandLineEventPublisher.CommandLineEventDelegate(DoNotHandleShellWorkItems);
                    _appHelper.TBEventService.handShakeEventPublisher.HandshakeEvent += new HandshakeEventPublisher.HandshakeEventDelegate(DoNotHandleHandshakeWorkItems);
                    break;

                case ListenerType.NotificationListener:
                    _appHelper.TBEventService.commandLineEventPublisher.commandLineEvent += new CommandLineEventPublisher.CommandLineEventDelegate(GetDesignatedNotifications);
                    _appHelper.TBEventService.handShakeEventPublisher.HandshakeEvent += new HandshakeEventPublisher.HandshakeEventDelegate(HandleHandshakeWorkItems);
                    break;
            }
        }

        /// <summary>
        /// Hook that WindowClosed calls before the shutdown decision. The base version does
        /// nothing.
        /// </summary>
        protected virtual void OnClose()
        {
        }

        public virtual void OnLoadVM(Object o)
        {
            // Listeners are re-attached on every load, so switching pages hands the publishers to
            // the page just loaded.
            ResumeListeners();
            if (_parentView == null)
            {
                // The parent view falls back to the main window only when no dialog has already
                // set it.
                _parentView = _appHelper.TheMotherView;
            }
        }

        private void WindowClosed(object o)
        {
            // Derived cleanup runs first, even when the close came from code.
            OnClose();
            
            // When the close came from code, the flag is reset so that a later user close is
            // handled normally, and the application keeps running.
            if (_appHelper.CloseWindowByCode)
            {
                _appHelper.CloseWindowByCode = false;
                return;
            }

            // A close that the user started ends the whole application.
            Application.Current.Shutdown();
        }
        #endregion

        /// <summary>
        /// Binding commands for all the action buttons, used by
        /// TBD PageUC, HomePageUC, MemberListPageUC, TBListPageUC, SettingsPageUC
        /// </summary>
        public ICommand ToHomeCommand
        {
            get
            {
                if (_toHomeCommand == null)
                {
                    _toHomeCommand = new CommandBase((o) => ToHome(o), (o) => true);
                }
                return _toHomeCommand;
            }
        }

        private void ToHome(object o)
        {
            if (_appHelper != null)
            {
                // Goes straight to the home page through the helper.
                _appHelper.NavTo(AppHelper.ViewID.Home);
            }
        }

        public ICommand ToTBListCommand
        {
            get
            {
                if (_toTBListCommand == null)
                {
                    _toTBListCommand = new CommandBase((o) => ToTBList(o), (o) => true);
                }
                return _toTBListCommand;
            }
        }

        private void ToTBList(object o)
        {
            if (_appHelper != null)
            {
                // The destination depends on the level-1 breadcrumb name, compared with the same
                // localization keys: the group-list label goes to TBList and the members label
                // goes to MemberList. Any other breadcrumb leaves the page unchanged.
                if (RES_Breadcrumbs_L1PageName == _appHelper.LocalizationService.GetString("HomeUC_Button_YourTB"))
                {
                    _appHelper.NavTo(AppHelper.ViewID.TBList);
                }
                else if (RES_Breadcrumbs_L1PageName == _appHelper.LocalizationService.GetString("Common_Label_Members"))
                {
                    _appHelper.NavTo(AppHelper.ViewID.MemberList);
                }
                
            }
        }

        public ICommand ToMemberListCommand
        {
            get
            {
                if (_toMemberListCommand == null)
                {
                    _toMemberListCommand = new CommandBase((o) => ToMemberList(o), (o) => true);
                }
                return _toMemberListCommand;
            }
        }

        private void ToMemberList(object o)
        {
            if (_appHelper != null)
            {
                // Always targets the member list, unlike ToTBList, which looks at the breadcrumb.
                _appHelper.NavTo(AppHelper.ViewID.MemberList);
            }
        }

        public ICommand OpenCymevelTBCommand
        {
            get
            {
                if (_OpenCymevelTBCommand == null)
                {
                    _OpenCymevelTBCommand = new CommandBase((o) => OpenCymevelTB(), (o) => true);
                }
                return _OpenCymevelTBCommand;
            }
        }

        private void OpenCymevelTB()
        {
            // Fixed document link that the shell opens with its default handler.
            string doc = "http://partner.example/resources/technology/trust-boundaries.html";

            try
            {
                // Process.Start with a URL hands it to the shell, which launches whatever program
                // is registered for it.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(doc));
            }
            catch (Exception e)
            {
                // The HResult is formatted as uppercase hex text, and a negative int gives all
                // eight digits, so the full code is compared. A match shows a localized message
                // instead of failing.
                if (e.HResult.ToString("X").Equals("80004005")) // ERROR_NO_ASSOCIATION
                {
                    _appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("ViewModelBase_ErrMsg_ProcessUri"));
                }
                else
                {
                    // Any other failure is rethrown as a plain Exception that carries only the
                    // message; the original exception type is not kept.
                    throw new Exception(e.Message);
                }
            }


        }

        /// <summary>
        /// Binded command for the privacy statement link
        /// </summary>
        public ICommand PrivacyStatementCommand
        {
            get
            {
                if (_privacyStatementCommand == null)
                {
                    _privacyStatementCommand = new CommandBase((o) => PrivacyStatement(), (o) => true);
                }
                return _privacyStatementCommand;
            }
        }

        private void PrivacyStatement()
        {
            // The middle of the path comes from the "HPPrivacy_Uri" resource, so each culture can
            // open its own page.
            string uri = "http://www.vendor.example/" + LocalizationService.Instance.GetString("HPPrivacy_Uri") + "/privacy/privacy.html";

            try
            {
                // Same launch and error handling as OpenCymevelTB.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(uri));
            }
            catch (Exception e)
            {
                if (e.HResult.ToString("X").Equals("80004005")) // ERROR_NO_ASSOCIATION
                {
                    _appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("ViewModelBase_ErrMsg_ProcessUri"));
                }
                else
                {
                    throw new Exception(e.Message);
                }
            }

        }
        
        public ICommand NotificationBoxOpenCloseCommand
        {
            get
            {
                if (_notificationBoxOpenCloseCommand == null)
                {
                    _notificationBoxOpenCloseCommand = new CommandBase((o) => NotificationBoxOpenClose(), (o) => true);
                }
                return _notificationBoxOpenCloseCommand;
            }
        }

        private void NotificationBoxOpenClose()
        {
            // Toggles the box. Any state other than Visible, including Hidden, becomes Visible.
            if (this.NotificationBoxVisibility == Visibility.Visible)
            {
                this.NotificationBoxVisibility = Visibility.Collapsed;
            }
            else
            {
                this.NotificationBoxVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// UI property binded
        /// </summary>
        public Visibility NotificationBoxVisibility
        {
            get
            {
                return _notificationBoxVisibility;
            }
            set
            {
                _notificationBoxVisibility = value;
                // Raises the change notification for the bound notification box.
                OnPropertyChanged("NotificationBoxVisibility");
            }
        }

        /// <summary>
        /// UI property binded
        /// </summary>
        public Visibility HomeWarningVisibility
        {
            get
            {
                return _homeWarningVisibility;
            }
            set
            {
                _homeWarningVisibility = value;
                // Raises the change notification for the bound home warning.
                OnPropertyChanged("HomeWarningVisibility");
            }
        }


        /// <summary>
        /// UI property binded
        /// </summary>
        public Visibility HaveNotification
        {
            get
            {
                return _haveNotification;
            }
            set
            {
                _haveNotification = value;
                // Raises the change notification for the indicator; both NotificationsList and
                // DeleteNotification write through here.
                OnPropertyChanged("HaveNotification");
            }
        }

        /// <summary>
        /// UI property binded
        /// </summary>
        public Visibility ProcessingCancleButtonVisible
        {
            get
            {
                return _processingCancleButtonVisible;
            }
            set
            {
                _processingCancleButtonVisible = value;
                // Raises the change notification so the processing window can show or hide its
                // cancel button.
                OnPropertyChanged("ProcessingCancleButtonVisible");
            }
        }

        /// <summary>
        /// Protected id of the current work item, with no change notification, since only code
        /// reads it.
        /// </summary>
        protected long CureentWorkitemID
        {
            get
            {
                return _cureentWorkitemID;
            }
            set
            {
                _cureentWorkitemID = value;
            }
        }
        #endregion

        #region Working with BackendServices

        /// <summary>
        /// Handler for the authentication event. It shows the authentication window only when the
        /// helper, the authenticator and the driver path are present and no window is already open,
        /// so repeated events do not stack windows.
        /// </summary>
        public void DoWindowsAuthentication(Object sender, WinAuthEventArgs e)
        {
            // must have a driver that can communicate with the TPM driver.
            if (_appHelper == null 
                || _appHelper.WindowsAuthenticate == null  
                || !_appHelper.CommandLineService.HasValidDPCSPath 
                || _appHelper.WindowsAuthenticate.HasWindow)
            {
                return;
            }

            // The helper's timer is stopped before Show and started again after Show returns.
            _appHelper.StopWinAuthTimer();
            _appHelper.WindowsAuthenticate.Show();
            _appHelper.StartWinAuthTimer();
        }

        /// <summary>
        /// Handle the cmdline if there is one
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void HandleHandshakeWorkItems(Object sender, HandshakeEventArgs e)
        {
            // Every handshake event sends the user to the group list; the event arguments are not
            // read.
            _appHelper.NavTo(AppHelper.ViewID.TBList);
        }

        public void DoNotHandleHandshakeWorkItems(Object sender, HandshakeEventArgs e)
        {
            if (_appHelper != null)
            {
                // Blocker mode reloads the helper's current view model. The base OnLoadVM re-runs
                // ResumeListeners, which re-attaches that page's handlers.
                _appHelper.CurrentVM.OnLoadVM(null);
            }
        }

        /// <summary>
        /// Handle the cmdline if there is one
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void HandleShellWorkItems(Object sender, CommandLineEventArgs e)
        {
            dBWorkItem wi;
            // Reads the newest shell work item from the proxy into a local.
            _appHelper.TBProxy.GetLatestShellWorkItem(out wi);
        }

        public void DoNotHandleShellWorkItems(Object sender, CommandLineEventArgs e)
        {
            // Debug markers around the clearing call.
            TcDebug.Start();
            // We need to wipe out all of the workitems since we will take care of this in GUI startup.
            // Need to remove all workitems for single TB
            _appHelper.TBProxy.ClearAllShellWorkItems();
            TcDebug.End();
        }

        /// <summary>
        /// add useful process to filter cmd line events published by Back Services
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void GetDesignatedNotifications(Object sender, CommandLineEventArgs e)
        {
            try
            {
                // Only events flagged as needing a work-item check do anything. The proxy read and
                // a full group refresh then both run.
                if (e.isNeedToCheckWorkItems)
                {
                    HandleShellWorkItems(sender, e);

                    RefreshTBRepositoryList();
                }
            }
            catch (TBMException ex)
            {
                // A TBMException from either call becomes a message box and is not passed back to
                // the event publisher.
                _appHelper.MesgBox.Show(ex.ErrorMesg);
            }
        }        

        /// <summary>
        /// Update all the TBRepositorys
        /// </summary>
        /// <returns></returns>
        public TBMgrError RefreshTBRepositoryList()
        {
            // This value is never changed below, so the method returns TBGUI_SUCCESS unless a
            // proxy call throws.
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            List<TBRepository> TBsFromBackendServices = null;
            // The flag decides whether pending groups are fetched along with fully enrolled ones.
            if (_showFullyEnrolledTBsOnly)
            {
                _appHelper.TBProxy.GetAllFullyEnrolledTBRepositories(out TBsFromBackendServices);
            }
            else
            {
                _appHelper.TBProxy.GetAllTBRepositories(out TBsFromBackendServices);
            }

            // The first call seeds TBsList from the fetched list, or with an empty list when the
            // proxy returned null; the merge below then compares each fetched item with that
            // seeded list.
            if (TBsList == null)
            {
                if (TBsFromBackendServices != null)
                {
                    TBsList = new ObservableCollection<TBRepository>(TBsFromBackendServices);
                }
                else
                {
                    TBsList = new ObservableCollection<TBRepository>();
                }
            }

            if (TBsFromBackendServices != null)
            {
                // Each fetched group is matched with IsMatch against its backend object. A match
                // is updated in place so that bound views keep the same instances, and a group
                // with no match is appended. Groups missing from the backend are not removed from
                // TBsList here.
                for (int i = 0; i < TBsFromBackendServices.Count; i++)
                {
                    bool exist = false;
                    foreach (TBRepository tb in TBsList)
                    {
                        if (tb.IsMatch(TBsFromBackendServices[i].BackendTBRepositoryObj))
                        {
                            // update
                            tb.Update(TBsFromBackendServices[i]);
                            exist = true;
                            break;
                        }
                    }

                    if (!exist)
                    {
                        // add TBRepository item
                        TBsList.Add(TBsFromBackendServices[i]);
                    }
                }
            }

            // Retrieve the details of each TBRepository
            if (TBsList.Count > 0)
            {
                foreach (TBRepository tb in TBsList)
                {
                    // Backend id used for the member and folder queries below.
                    long TBID = tb.BackendTBRepositoryObj.dbTb.tbId;
                    // For groups the user owns, member and folder counts come from the proxy. A
                    // null result leaves the previous count unchanged.
                    if (tb.Ownership == TBOwnership.TBOWNER_ME)
                    {
                        // Call the service to get member list
                        List<MemberRepository> membersListFromBackendServices = null;
                        _appHelper.TBProxy.ListUITBMembers(TBID, out membersListFromBackendServices);
                        if (membersListFromBackendServices != null)
                        {
                            tb.NumberOfMembers = membersListFromBackendServices.Count;
                            // The fetched member list also refreshes the group's own notification
                            // data.
                            tb.RefreshNotificationRepositoryForOwnTB(membersListFromBackendServices);
                        }


                        // Call the service to get folder list
                        List<FolderRepository> foldersListFromBackendServices = null;
                        _appHelper.TBProxy.GetTBFolders(TBID, out foldersListFromBackendServices);
                        if (foldersListFromBackendServices != null)
                        {
                            tb.NumberOfFolders = foldersListFromBackendServices.Count;
                        }
                    }
                    else 
                    {
                        // For groups the user only belongs to, the invitation status sets the
                        // badge. Invited gives Poor and one notification; Accepted raises Poor to
                        // Medium, keeps any other severity and gives one notification; Confirmed
                        // gives zero and OptedOut. Any other status leaves the group's fields
                        // unchanged.
                        if (tb.InvitationStatus == MemberStatus.Invited)
                        {
                            tb.NotificationSeverity = NotificationRepository.SecurityLevel.Poor;
                            tb.NumberOfNotifications = 1;

                            // The message goes to the helper only when running as a plug-in. Here
                            // %1 takes the owner name and %2 the group name.
                            if (_appHelper.PlugIn != null)
                            {
                                //Send TB now exist notification to Outlook.
                                NotificationRepository nRepo = new NotificationRepository();
                                String content = _appHelper.LocalizationService.GetString("TBListVM_ErrMsg_MemExistInTB");
                                content = content.Replace("%1", tb.OwnerName);
                                content = content.Replace("%2", tb.Name);
                                nRepo.SetNotification(tb.ID, NotificationRepository.NotificationType.InvitationReceivedNotif, content);
                                _appHelper.AddNotification(nRepo);
                            }                            
                        }
                        else if (tb.InvitationStatus == MemberStatus.Accepted)
                        {
                            if (tb.NotificationSeverity == NotificationRepository.SecurityLevel.Poor)
                            {
                                tb.NotificationSeverity = NotificationRepository.SecurityLevel.Medium;
                            }
                            tb.NumberOfNotifications = 1;

                            if (_appHelper.PlugIn != null)
                            {
                                //Send TB accepted notification to Outlook.
                                NotificationRepository nRepo = new NotificationRepository();
                                String content = _appHelper.LocalizationService.GetString("TBListVM_ErrMsg_AcceptTB");
                                // In the acceptance text the order is reversed: %1 is the group
                                // name and %2 the owner.
                                content = content.Replace("%1", tb.Name);
                                content = content.Replace("%2", tb.OwnerName);
                                nRepo.SetNotification(tb.ID, NotificationRepository.NotificationType.AcceptanceReceivedNotif, content);
                                _appHelper.AddNotification(nRepo);
                            }
                        }
                        else if (tb.InvitationStatus == MemberStatus.Confirmed)
                        {
                            // A confirmed membership clears the badge: zero notifications and
                            // OptedOut severity.
                            tb.NumberOfNotifications = 0;
                            tb.NotificationSeverity = NotificationRepository.SecurityLevel.OptedOut;    
                        }
                    }
                }
            }

            return error;
        }

        /// <summary>
        /// Update Notification List for each TB for this App
        /// </summary>
        /// <param name="TBsList"></param>
        /// <param name="MemsList"></param>
        public void UpdateNotificationList(ObservableCollection<TBRepository> TBsList,
                                                             List<MemberRepository> MemsList)
        {
            // Reset through the property, which also collapses HaveNotification; the list is then
            // rebuilt from scratch.
            NotificationsList = null;

            //Check TBsList
            if (TBsList == null || TBsList.Count <= 0)
            {
                // With no groups the list stays null and the plug-in is not refreshed.
                return;
            }

            foreach (TBRepository tb in TBsList)
            {
                long TBID = tb.BackendTBRepositoryObj.dbTb.tbId;
                if (tb.Ownership == TBOwnership.TBOWNER_ME)
                {
                    // Call the service to get member list
                    List<MemberRepository> membersListFromBackendServices = null;
                    // Member lists are fetched again per owned group, separately from
                    // RefreshTBRepositoryList.
                    _appHelper.TBProxy.ListUITBMembers(TBID, out membersListFromBackendServices);

                    // Add Notice to Notification List
                    if (membersListFromBackendServices != null && membersListFromBackendServices.Count != 0)
                    {
                        tb.RefreshNotificationRepositoryForOwnTB(membersListFromBackendServices);
                        foreach (MemberRepository mr in membersListFromBackendServices)
                        {
                            if (mr != null)
                            {
                                //for TB create operation, 
                                if (MemsList == null)
                                {
                                    // A null MemsList, the create case, considers every member of
                                    // each owned group. Otherwise only members matching a MemsList
                                    // entry by both name and email are passed on.
                                    UpdateNotificationItem(tb.Name, mr);
                                }
                                else
                                {
                                    //for TB update operation, 
                                    foreach (MemberRepository mr2 in MemsList)
                                    {
                                        // A member that appears twice in MemsList calls
                                        // UpdateNotificationItem twice; the existence check there
                                        // turns the second call into an in-place update, not a
                                        // duplicate.
                                        if (mr2.Name == mr.Name && mr2.EmailAddress == mr.EmailAddress)
                                        {
                                            UpdateNotificationItem(tb.Name, mr);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else //member
                {
                    //Continuous to other's action Offen, eg: accepting TB invitation; ready to be sealed notification
                    if (tb.InvitationStatus == MemberStatus.Invited)
                    {
                        tb.NotificationSeverity = NotificationRepository.SecurityLevel.Poor;
                        tb.NumberOfNotifications = 1;

                        // The same invitation text as in RefreshTBRepositoryList, but here it goes
                        // to the helper whether or not a plug-in is present, and it is also added
                        // to the local list.
                        NotificationRepository nRepo = new NotificationRepository();
                        String content = _appHelper.LocalizationService.GetString("TBListVM_ErrMsg_MemExistInTB");
                        content = content.Replace("%1", tb.OwnerName);
                        content = content.Replace("%2", tb.Name);
                        nRepo.SetNotification(tb.ID, NotificationRepository.NotificationType.InvitationReceivedNotif, content);
                        _appHelper.AddNotification(nRepo);

                        // The list is created lazily on the first notification, and assigning it
                        // through the property raises its change notification.
                        if (NotificationsList == null)
                        {
                            NotificationsList = new ObservableCollection<NotificationRepository>();
                        }
                        NotificationsList.Add(nRepo);
                    }
                    else if (tb.InvitationStatus == MemberStatus.Accepted)
                    {
                        // Same rule as in RefreshTBRepositoryList: Poor is raised to Medium and
                        // any other severity is kept.
                        if (tb.NotificationSeverity == NotificationRepository.SecurityLevel.Poor)
                        {
                            tb.NotificationSeverity = NotificationRepository.SecurityLevel.Medium;
                        }
                        tb.NumberOfNotifications = 1;

                        NotificationRepository nRepo = new NotificationRepository();
                        String content = _appHelper.LocalizationService.GetString("TBListVM_ErrMsg_AcceptTB");
                        content = content.Replace("%1", tb.Name);
                        content = content.Replace("%2", tb.OwnerName);
                        nRepo.SetNotification(tb.ID, NotificationRepository.NotificationType.AcceptanceReceivedNotif, content);
                        _appHelper.AddNotification(nRepo);

                        // Same lazy creation for the acceptance notice.
                        if (NotificationsList == null)
                        {
                            NotificationsList = new ObservableCollection<NotificationRepository>();
                        }
                        NotificationsList.Add(nRepo);
                    }
                }
            }

            // Refresh Notifications for plugin
            if (_appHelper.PlugIn != null)
            {
                // The plug-in may receive null when no notification was collected.
                _appHelper.RefreshNotification(NotificationsList);
            }
        }

        /// <summary>
        /// Looks for an existing notification with the member's email and group id and records its
        /// index. Only Accepted members produce or update a notification; every other status leaves
        /// the list unchanged, although a null list is still created.
        /// </summary>
        public void UpdateNotificationItem(String crtTCName, MemberRepository mr)
        {
            // verify the notification item exist or not
            Int32 i = 0;
            // i counts entries checked before a match. It ends at the matching index, and is used
            // only when exist is true.
            Boolean exist = false;
            if (NotificationsList != null)
            {
                foreach (NotificationRepository nr in NotificationsList)
                {
                    if (nr.Email == mr.EmailAddress && nr.TBID == mr.TBID)
                    {
                        exist = true;
                        break;
                    }
                    i++;
                }
            }
            else
            {
                // Created through the property. Because the new list is empty, this also collapses
                // HaveNotification.
                NotificationsList = new ObservableCollection<NotificationRepository>();
            }

            switch(mr.Status)
            {
                case MemberStatus.Invited:
                    break;

                case MemberStatus.Accepted:
                    // Acceptance text where %1 is the group name and %2 the member's name.
                    String notif = _appHelper.LocalizationService.GetString("TBDetailVM_Msg_AcceptedInvite");
                    notif = notif.Replace("%1", crtTCName);
                    notif = notif.Replace("%2", mr.Name);
                    if (exist)
                    {
                        // An existing entry is rewritten in place and not sent to the plug-in
                        // again; only new entries are pushed.
                        if (NotificationsList[i] != null)
                        {
                            NotificationsList[i].SetNotification(mr.MemberID, NotificationRepository.NotificationType.AcceptanceReceivedNotif, notif, mr.TBID, mr.EmailAddress);
                        }
                        
                    }
                    else
                    {
                        // We need to send notification back to plubin
                        NotificationRepository notificationA = new NotificationRepository();
                        notificationA.SetNotification(mr.MemberID, NotificationRepository.NotificationType.AcceptanceReceivedNotif, notif, mr.TBID, mr.EmailAddress);
                        // Adding to the ObservableCollection raises a collection change, so a
                        // bound list shows the new entry at once.
                        NotificationsList.Add(notificationA);

                        // Update notification plugin
                        if (_appHelper.PlugIn != null)
                        {
                            _appHelper.AddNotification(notificationA);
                        }
                    }
                    break;

                case MemberStatus.Verified:
                // Verified and Confirmed members, like Invited ones, add nothing.
                case MemberStatus.Confirmed:
                    break;
            }
        }

        #endregion

#region Other Methods
        public ICommand DeleteNotificationCommand
        {
            get
            {
                if (_deleteNotificationCommand == null)
                {
                    _deleteNotificationCommand = new CommandBase((o) => DeleteNotification(o), (o) => true);
                }
                return _deleteNotificationCommand;
            }
        }

        private void DeleteNotification(object notification)
        {
            // Any parameter that is not a NotificationRepository is ignored.
            if (notification is NotificationRepository)
            {
                NotificationsList.Remove((NotificationRepository)notification);

                // After removal an empty list collapses the indicator. Otherwise stand-alone
                // builds show it and plug-in builds leave it as it was.
                if ((NotificationsList == null || NotificationsList.Count < 1)){
                    HaveNotification = Visibility.Collapsed;
                }
                else
                {
                    if (_appHelper.TBProductType == AppHelper.ProductType.I_AM_STAND_ALONE)
                    {
                        this.HaveNotification = Visibility.Visible;
                    }

                }
            }
      }
        /// <summary>
        /// Virtual hook for derived pages. The base body changes only a local and has no effect
        /// outside the method.
        /// </summary>
        protected virtual void HandleWorkItem()
        {
            int i = 0;
            i++;
        }
#endregion

        #region Methods

        /// <summary>
        /// Returns word for letter.
        ///
        /// Must only be called with strings of length 1
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        private string LookUpDictionary(string v)
        {
            // Don't convert anything but single character strings
            if (v == null || v.Length != 1)
                return v;

            // Only single-character strings reach this point.
            char c = v.ElementAt(0);

            // -1 marks "not a letter", so digits and symbols fall through to the final line and
            // come back as they were.
            int i = -1;
            if (c >= 'a' && c <= 'z')
                i = c-'a';
            else if (c >= 'A' && c <= 'Z')
                i = c-'A';

            // Examples: "c" gives index 2 and returns "Charlie", "Q" returns "Quebec", and "7"
            // leaves i at -1 and returns "7". Empty strings returned earlier unchanged, which is
            // why resetting the codes to "" keeps them empty.
            return (i >= 0 && i < _dictionary.Length) ? _dictionary[i] : v;
        }

        /// <summary>
        /// Strings are converted into word form when they are set
        /// </summary>
        public string VerificationCode1
        {
            // The getter returns the word form; the letter that was typed is not kept.
            get { return _verificationCode1; }
            set
            {
                // Setting "k" stores "Kilo"; a string of more than one character is stored as it
                // is.
                _verificationCode1 = LookUpDictionary(value);
                OnPropertyChanged("VerificationCode1");
            }
        }

        public string VerificationCode2
        {
            // Same conversion as VerificationCode1, for the second code character.
            get { return _verificationCode2; }
            set
            {
                _verificationCode2 = LookUpDictionary(value);
                OnPropertyChanged("VerificationCode2");
            }
        }
        public string VerificationCode3
        {
            get { return _verificationCode3; }
            // Same conversion, for the third code character.
            set
            {
                _verificationCode3 = LookUpDictionary(value);
                OnPropertyChanged("VerificationCode3");
            }
        }
        public string VerificationCode4
        {
            get { return _verificationCode4; }
            // Same conversion, for the fourth code character.
            set
            {
                _verificationCode4 = LookUpDictionary(value);
                OnPropertyChanged("VerificationCode4");
            }
        }
        public string VerificationCode5
        {
            get { return _verificationCode5; }
            // Same conversion, for the fifth code character.
            set
            {
                _verificationCode5 = LookUpDictionary(value);
                OnPropertyChanged("VerificationCode5");
            }
        }

        protected void CloseVerificationWindow()
        {
             // Does nothing when no verification dialog was created.
             if (_winVerify == null)
                return;

            _winVerify.Close();

            // The codes are cleared after the dialog closes so the next dialog starts blank; ""
            // passes LookUpDictionary unchanged.
            this.VerificationCode1 = "";
            this.VerificationCode2 = "";
            this.VerificationCode3 = "";
            this.VerificationCode4 = "";
            this.VerificationCode5 = "";

            // Both the parent view and the current-window slot go back to the main window.
            _parentView = _appHelper.TheMotherView;
            _appHelper.TheCurrentRunningView = _appHelper.TheMotherView;
        }

        public String RES_TCMRWin_Title
        {
            get
            {
                // Each resource property reads the localization service on every get and raises no
                // change notification, so it shows a new culture only when the binding reads it
                // again.
                return _appHelper.LocalizationService.GetString("Common_Window_Title");
            }
        }

        public String RES_TCMRWin_Label_TB
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Label_TB");
            }
        }

        public String Res_Tooltip_Help
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Tooltip_Help");
            }
        }

        public String Res_Tooltip_Preferences
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Tooltip_Preferences");
            }
        }

        public String Res_Tooltip_BackWard
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Tooltip_Backward");
            }
        }

        public String Res_Tooltip_ForWard
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Tooltip_Forward");
            }
        }

        /// <summary>
        ///  Texts for Delete Member Window
        /// </summary>
        public String RES_DeleteMemberWin_Title
        {
            get
            {
                // Title of the delete-member window, read fresh on each get.
                return _appHelper.LocalizationService.GetString("DeleteMemberTitle");                    
            }
        }

        public String RES_DeleteMemberWin_Button_DelMem
        {
            get
            {
                return _appHelper.LocalizationService.GetString("DeleteMemberWin_Button_DelMem");
            }
        }

        public String RES_DeleteMemberWin_Button_Cancel
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Button_Cancel");
            }
        }

        public String RES_DeleteMemberWin_Label_Delmember
        {
            get
            {
                return _appHelper.LocalizationService.GetString("DeleteMemberWin_Label_Delmember");
            }
        }

        public String RES_DeleteMemberWin_ToolTip_TCName
        {
            get
            {
                return _appHelper.LocalizationService.GetString("DeleteMemberWin_ToolTip_TCName");
            }
        }

        public String RES_DeleteMemberWin_ToolTip_Search
        {
            get
            {
                return _appHelper.LocalizationService.GetString("DeleteMemberWin_ToolTip_Search");
            }
        }

        public String RES_DeleteMemberWin_Label_Members
        {
            get
            {
                return _appHelper.LocalizationService.GetString("DeleteMemberWin_Label_Members");
            }
        }

        public String RES_DeleteMemberDesc
        {
            get
            {
                // Substitutes the group's name for %1. _tb must already be set by
                // DeleteFullyEnrolledMember when the dialog binds to this.
                return _appHelper.LocalizationService.GetString("DeleteMemberDesc").Replace("%1", _tb.Name);
            }
        }

        public String RES_HPTC_Msg_NewTCName
        {
            get
            {
                return _appHelper.LocalizationService.GetString("HPTC_Msg_NewTCName");
            }
        }

        public String RES_DeleteMemberFolderDesc
        {
            get
            {
                // Same substitution as RES_DeleteMemberDesc, applied to the folder description.
                return _appHelper.LocalizationService.GetString("DeleteMemberFolderDesc").Replace("%1", _tb.Name); 
            }
        }

        /// <summary>
        /// UI property binded
        /// </summary>
        public ProcessStatusEnum ProcessStatus
        {
            get
            {
                return _processStatus;
            }
            set
            {
                _processStatus = value;
                // Raises the change notification so the processing window updates when the status
                // changes.
                OnPropertyChanged("ProcessStatus");
            }
        }

        public void DeleteFullyEnrolledMember(Object member, TBRepository OldTB, ObservableCollection<MemberRepository> OldTBmembersList)
        {
            try
            {
                // The group is stored first, because the checklist and the dialog texts read it.
                _tb = OldTB;
                // The checklist is built before the window exists, so the dialog's bindings read
                // the new list.
                GetCurrentMembersToDeleteMembersList(member, OldTB.Name, OldTBmembersList);
                _delMember = new View.DeleteMemberWindow();

                // The dialog binds to this view model, so its commands run DeleteMemberOk and
                // DeleteMemberCancel here.
                _delMember.DataContext = this;
                _delMember.Owner = _appHelper.TheCurrentRunningView;
                StyleWindow sw = _appHelper.TheCurrentRunningView;
                // The previous current window is saved in a local and restored after ShowDialog
                // returns, whichever way the dialog closed.
                _appHelper.TheCurrentRunningView = _delMember;
                _delMember.ShowDialog();

                _appHelper.TheCurrentRunningView = sw;
            }
            catch (TBMException ex)
            {
                // On failure this instance becomes the helper's current view model before the
                // message is shown.
                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(ex.ErrorMesg);
            }
        }

        /// <summary>
        /// Represents the TC name, of reduced member list TC.
        /// UI property bound.
        /// </summary>
        public String NewTCNameAfterDeleteMember
        {
            get
            {
                return _newTCNameAfterDeleteMember;
            }
            set
            {
                _newTCNameAfterDeleteMember = value;
                // Raises the change notification for the bound name field in the delete-member
                // dialog.
                OnPropertyChanged("NewTCNameAfterDeleteMember");
            }
        }

        public String RES_MemDetailUC_Label_Notifications
        {
            get
            {
                return _appHelper.LocalizationService.GetString("TBDetailsUC_Label_Notifications");

            }
        }

        private void GetCurrentMembersToDeleteMembersList(Object member, String oldTBname, ObservableCollection<MemberRepository> OldTBmembersList)
        {
            MemberRepository delmember = (MemberRepository)member;           
            // For example, an old group named "Finance" gives the suggested name "Finance-1".
            NewTCNameAfterDeleteMember = oldTBname + "-1";

            // A null member list keeps the previous checklist.
            if (OldTBmembersList != null)
            {
                _deleteMemberList = new ObservableCollection<UserContactRepository>();

                foreach (MemberRepository mr in OldTBmembersList)
                {
                    UserContactRepository newusermr = new UserContactRepository();
                    newusermr.Name = mr.Name;
                    newusermr.Email = mr.EmailAddress;

                    // The member being deleted, matched on both name and email, starts unchecked
                    // and every other member starts checked. Two entries with the same name and
                    // email would both start unchecked.
                    if (newusermr.Name == delmember.Name
                        && newusermr.Email == delmember.EmailAddress)
                    {
                        newusermr.IsSelected = false;
                    }
                    else
                    {
                        newusermr.IsSelected = true;
                    }
                    _deleteMemberList.Add(newusermr);
                }
            }
        }

        /// <summary>
        /// Binding commands for Delete Member Window
        /// </summary>
        public ICommand DeleteMemberOkCommand
        {
            get
            {
                if (_deleteMemberOkCommand == null)
                {
                    _deleteMemberOkCommand = new CommandBase((o) => DeleteMemberOk(), (o) => true);
                }
                return _deleteMemberOkCommand;
            }
        }

        public ICommand DeleteMemberCancelCommand
        {
            get
            {
                if (_deleteMemberCancelCommand == null)
                {
                    _deleteMemberCancelCommand = new CommandBase((o) => DeleteMemberCancel(), (o) => true);
                }
                return _deleteMemberCancelCommand;
            }
        }

        private void DeleteMemberOk()
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            try
            {
                // The old name is captured before _tb is replaced, because the removal email is
                // sent under it.
                String OldTBName = _tb.Name;                
                                               
                List<TBRepository> TBsFromBackendServices = null;
                _appHelper.TBProxy.GetAllTBRepositories(out TBsFromBackendServices);
                if (TBsFromBackendServices != null)
                {
                    foreach (TBRepository tb in TBsFromBackendServices)
                    {
                        // The proposed name must not equal, case-sensitively, the name of any
                        // existing group. A clash throws before anything changes.
                        if (_newTCNameAfterDeleteMember.Equals(tb.Name))
                        {
                            throw new TBMException(TBMgrError.TBGUI_TB_ALREADY_EXISTS, _appHelper.ProductName);
                        }
                    }
                }

                TBRepository tb2 = null;
                TBMLetter removedMemberLetter;
                // The proxy builds the new group from the checklist, returns it through tb2, and
                // returns the letter for the removed members.
                error = _appHelper.TBProxy.TBRemoveMember(_newTCNameAfterDeleteMember, _tb.ID, ref tb2, _deleteMemberList, out removedMemberLetter);
                if (error == TBMgrError.TBGUI_SUCCESS)
                {
                    _tb = tb2;

                    // A missing letter, or one with no recipients, is reported as a member-listing
                    // failure.
                    if (removedMemberLetter == null
                            || removedMemberLetter.to == null
                            || removedMemberLetter.to.Length <= 0)
                    {
                        error = TBMgrError.TBGUI_LIST_MEMBERS_FAILED;
                    }
                    else
                    {
                        TBProxy.tbDistributionMethod tbDistMethod = TBProxy.tbDistributionMethod.TBDIST_UNKNOWN;
                        // Attaches the completion handler and builds the processing window before
                        // the email is sent, so the handler is already attached when the send
                        // starts.
                        tbDistMethod = this.PrepareProcessingMessageWindow();

                        // The email type is recorded on this instance and on the letter before
                        // sending.
                        this._emailType = TBProxy.emailType.TB_EMAIL_REMOVE_MEMBER;
                        removedMemberLetter.type = enEmailType.TBMAIL_REMOVEDMEMBER_UPDATE;
                        error = _appHelper.TBProxy.TBSendEmail(removedMemberLetter, OldTBName);

                        // With the add-in, the window is shown whatever the send call returned,
                        // and its completion comes through the sent-email event. With SMTP it is
                        // shown only if the send call succeeded. Any other case disposes the
                        // window and throws a send failure.
                        if (tbDistMethod == TBProxy.tbDistributionMethod.TBDIST_OUTLOOKADDIN
                                || (tbDistMethod == TBProxy.tbDistributionMethod.TBDIST_SMTP && error == TBMgrError.TBGUI_SUCCESS))
                        {
                            // Blocks until the processing window closes.
                            DisplayStatusWindow();
                        }
                        else
                        {
                            DisposeProcessWindow();
                            throw new TBMException(TBMgrError.TBGUI_SEND_INVITE_FAILED, _appHelper.ProductName);
                        }
                    }
                }

                // A failure is reported through the handler below and leaves the dialog open. On
                // success this closes the delete dialog and reloads the details page. After a
                // successful removal the details page shows the new group held in _tb.
                if (error != TBMgrError.TBGUI_SUCCESS)
                {
                    throw new TBMException(error, _appHelper.ProductName);
                }
                // Reached only on success. It closes the dialog and reloads the details page with
                // the new group.
                DeleteMemberCancel();
            }
            catch (TBMException ex)
            {
                _appHelper.MesgBox.Show(ex.ErrorMesg);
            }
        }

        public void DeleteMemberCancel()
        {
            // When no dialog is open the call has no effect, so a second call does nothing.
            if (_delMember != null)
            {
                _delMember.Close();
                _delMember = null;
                // The main window becomes both the parent and the current window again.
                _parentView = _appHelper.TheMotherView;
                _appHelper.TheCurrentRunningView = _parentView;
                // UCName chooses which details page to reload: TBDetails gets _tb, which is the
                // new group after a removal, and MemberDetails gets _member. It is reset to None
                // before navigating, and any other page only closes the dialog.
                if (UCName == UCNameEnum.TBDetails)
                {
                    UCName = UCNameEnum.None;
                    _appHelper.NavTo(AppHelper.ViewID.TBDetails, _tb);
                }
                else if (UCName == UCNameEnum.MemberDetails)
                {
                    UCName = UCNameEnum.None;
                    _appHelper.NavTo(AppHelper.ViewID.MemberDetails, _member);
                }
            }
        }

        /// <summary>
        /// Bind Command for DeleteMemberSearchCommand
        /// </summary>
        public ICommand DeleteMemberSearchCommand
        {
            get
            {
                if (_deleteMemberSearchCommand == null)
                {
                    // Passes the search TextBox, as the command parameter, to DeleteMemberSearch.
                    _deleteMemberSearchCommand = new CommandBase((o) => DeleteMemberSearch(o), (o) => true);
                }
                return _deleteMemberSearchCommand;
            }
        }

        /// <summary>
        /// Represents the Member list on Delete Members Page, 
        /// TB Details or Memebrs Details page.
        /// UI Property Binded.
        /// </summary>
        public ObservableCollection<UserContactRepository> DeleteMemberList
        {
            get
            {
                return _deleteMemberList;
            }
            set
            {
                _deleteMemberList = value;
                // Raises the change notification so the dialog's list rebinds when the whole
                // collection is replaced.
                OnPropertyChanged("DeleteMemberList");
            }
        }

        #endregion
        protected void ShowVerificationCodeWindowToInvitee()
        {
            // Same modal pattern as the delete dialog: this view model is the DataContext, the
            // current window is the owner, and the current window is restored after ShowDialog
            // returns.
            _winInviteeVerify = new View.InviteeVerifyWindow();

            _winInviteeVerify.DataContext = this;
            _winInviteeVerify.Owner = _appHelper.TheCurrentRunningView;
            StyleWindow sw = _appHelper.TheCurrentRunningView;
            _appHelper.TheCurrentRunningView = _winInviteeVerify;
            _winInviteeVerify.ShowDialog();
            _appHelper.TheCurrentRunningView = sw;
        }

        protected void VerifyInviteeOK()
        {
            // Expects the invitee dialog to be open. It closes the dialog and drops the reference.
            _winInviteeVerify.Close();
            _winInviteeVerify = null;
        }

        /// <summary>
        /// Virtual so that pages can replace the command itself, not only its action.
        /// </summary>
        public virtual ICommand ClosePMWindowCommand
        {
            get
            {
                if (_ClosePMWindowCommand == null)
                {
                    _ClosePMWindowCommand = new CommandBase((o) => closePMWinCommand(), (o) => true);
                }
                return _ClosePMWindowCommand;
            }
        }

        protected virtual void closePMWinCommand()
        {
            // Restores the parent window as current when one is recorded.
            if (_parentView != null)
            {
                _appHelper.TheCurrentRunningView = _parentView;
            }
        }

        protected void ShowSelectContactWindow()
        {
            _winContact = new View.SelectContactWindow();

            _winContact.DataContext = this;
            _winContact.Owner = _appHelper.TheCurrentRunningView;
            // Right-to-left for "ar" and "he", matching Textflowdirection.
            _winContact.FlowDirection = (LocalizationService.Instance.theCurrentCulture() == "ar" || LocalizationService.Instance.theCurrentCulture() == "he") ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;
            // Unlike the verification dialog, the previous window is kept in the shared
            // _parentView, which CloseSelectContactWindow restores from inside the dialog.
            _parentView = _appHelper.TheCurrentRunningView;
            _appHelper.TheCurrentRunningView = _winContact;
            _winContact.ShowDialog();
            // Restores whatever _parentView holds when the dialog returns.
            _appHelper.TheCurrentRunningView = _parentView;
        }

        protected void ShowSelectMemberWindow()
        {
            _winMember = new View.SelectMemberWindow();

            _winMember.DataContext = this;            
            _winMember.Owner = _appHelper.TheCurrentRunningView;
            // Same parent handling as the contact dialog.
            _parentView = _appHelper.TheCurrentRunningView;
            _appHelper.TheCurrentRunningView = _winMember;
            _winMember.ShowDialog();
            _appHelper.TheCurrentRunningView = _parentView;
        }

        protected void CloseSelectContactWindow()
        {
            // The current window is restored before closing. Both dialogs are closed when present,
            // and their fields are kept.
            _appHelper.TheCurrentRunningView = _parentView;
            if (_winContact != null)
            {
                _winContact.Close();
            }

            if (_winMember != null)
            {
                _winMember.Close();
            }
        }

        protected void ShowProcessStatusWindow()
        {
            _processWindow = new View.ProcessingMessageWindow();
            // The height follows the content, and the width stays as the window defines it.
            _processWindow.SizeToContent = SizeToContent.Height;

            _processWindow.DataContext = this;
            _processWindow.Owner = _appHelper.TheCurrentRunningView;
            _parentView = _appHelper.TheCurrentRunningView;
            _appHelper.TheCurrentRunningView = _processWindow;
            // Modal: returns only after the processing window closes.
            _processWindow.ShowDialog();
            _appHelper.TheCurrentRunningView = _parentView;
        }

        protected void InitProcessStatusWindow()
        {
            // Any earlier processing window is closed first. The new window is built but not
            // shown, so DisplayStatusWindow can show it after the send call.
            DisposeProcessWindow();
            _processWindow = new View.ProcessingMessageWindow();
            _processWindow.SizeToContent = SizeToContent.Height;
            _processWindow.DataContext = this;
        }

        protected void DisplayStatusWindow()
        {
            // With no prepared window, for example when the distribution method was neither add-in
            // nor SMTP, nothing is shown.
            if (_processWindow == null)
            {
                return;
            }

            // The current window becomes the owner only if it is active and has content. Otherwise
            // the main window becomes current and is used as owner.
            if (_appHelper.TheCurrentRunningView != null
                        && _appHelper.TheCurrentRunningView.IsActive
                        && _appHelper.TheCurrentRunningView.Content != null)
            {         
                _processWindow.Owner = _appHelper.TheCurrentRunningView;
                _parentView = _appHelper.TheCurrentRunningView;
                _appHelper.TheCurrentRunningView = _processWindow;
            }
            else
            {
                _appHelper.TheCurrentRunningView = _appHelper.TheMotherView;
                _processWindow.Owner = _appHelper.TheCurrentRunningView;
                _parentView = _appHelper.TheCurrentRunningView;
                _appHelper.TheCurrentRunningView = _processWindow;
            }
            
            // Blocks until a completion handler or a cancel closes the window.
            _processWindow.ShowDialog();

            // Afterwards the recorded parent is current again.
            _appHelper.TheCurrentRunningView = _parentView;
        }

        protected void DisposeProcessWindow()
        {
            // The current window goes back to the parent only if the parent is active and has
            // content.
            if (_parentView != null && _parentView.Content != null 
                          && _parentView.IsActive)
            {
                _appHelper.TheCurrentRunningView = _parentView;
            }

            if (_processWindow != null)
            {
                // Closing the window ends a pending ShowDialog in DisplayStatusWindow.
                _processWindow.Close();
            }
            // Need to set back to the main window covers the old Auth window after Cancel. 
            if (_appHelper.TheCurrentRunningView != null && _appHelper.TheCurrentRunningView == _appHelper.TheMotherView)
            {
                // When the main window ends up current, it is brought to the foreground through
                // its handle.
                WinIdle.SetForegroundWindow(_appHelper.TheCurrentRunningView.Handle);
            }
            // The work item is no longer tracked once the window is disposed.
            CureentWorkitemID = 0;
        }

        /// <summary>
        /// popup verification code window
        /// </summary>
        protected void ShowVerifyCodeWindow()
        {
            // The codes are cleared before binding, so the new dialog opens empty.
            _winVerify = new View.VerifyWindow();
            this.VerificationCode1 = "";
            this.VerificationCode2 = "";
            this.VerificationCode3 = "";
            this.VerificationCode4 = "";
            this.VerificationCode5 = "";

            _winVerify.DataContext = this;
            _winVerify.Owner = _appHelper.TheCurrentRunningView;
            // Saves the current window in a local rather than in _parentView, and restores it
            // after the dialog closes.
            StyleWindow sw = _appHelper.TheCurrentRunningView;
            _appHelper.TheCurrentRunningView = _winVerify;
            _winVerify.ShowDialog();
            _appHelper.TheCurrentRunningView = sw;
        }

        public void CheckBackupPassword()
        {
            // A backup password hides the warning. With no password, the warning shows only when
            // at least one group exists.
            if (_appHelper.TBProxy.HasBackupPassword())
            {
                this.HomeWarningVisibility = Visibility.Collapsed;
            }
            else
            {
                if (_appHelper.TBProxy.HasTrustBoundaries())
                {
                    this.HomeWarningVisibility = Visibility.Visible;
                }
                else
                {
                    this.HomeWarningVisibility = Visibility.Collapsed;
                }
            }
        }

        public TBProxy.tbDistributionMethod PrepareProcessingMessageWindow()
        {
            TBProxy.tbDistributionMethod method;
            // Reads the configured distribution method from the proxy. For the add-in or SMTP it
            // attaches the matching CloseCurrentWindow overload, sets the status to Pending and
            // builds the window. Any other method returns without a window.
            _appHelper.TBProxy.GetDistributionSettings(out method);
            if (method == TBProxy.tbDistributionMethod.TBDIST_OUTLOOKADDIN
                    || method == TBProxy.tbDistributionMethod.TBDIST_SMTP)
            {
                if (method == TBProxy.tbDistributionMethod.TBDIST_OUTLOOKADDIN
                        && _appHelper != null && _appHelper.TBEventService != null && _appHelper.TBEventService.sentEmailEventPublisher != null)
                {
                    // The publisher is cleared first, so only one completion handler from this
                    // instance remains.
                    _appHelper.TBEventService.sentEmailEventPublisher.RemoveAllEvents();
                    _appHelper.TBEventService.sentEmailEventPublisher.sentEmailEvent += new SentEmailEventPublisher.SentEmailEventDelegate(CloseCurrentWindow);
                    _isSentEmailEvent = true;
                }

                if (method == TBProxy.tbDistributionMethod.TBDIST_SMTP
                        && _appHelper != null && _appHelper.TBEventService != null && _appHelper.TBEventService.emailBySMTPEventPublisher != null)
                {
                    // The same single-handler rule for the SMTP publisher.
                    _appHelper.TBEventService.emailBySMTPEventPublisher.RemoveAllEvents();
                    _appHelper.TBEventService.emailBySMTPEventPublisher.emailBySMTPEvent += new EmailBySMTPEventPublisher.EmailBySMTPEventDelegate(CloseCurrentWindow);
                    _isEmailBySMTPEvent = true;
                }

                // Pending is set before the window is built, so it opens showing the pending
                // state.
                this.ProcessStatus = ProcessStatusEnum.Pending;
                InitProcessStatusWindow();
            }

            return method;
        }


        private void SafeRemoveWorkItem(long workitemId)
        {
            dBWorkItem[] workitemsList = null;
            // Lists work items, passing 0 as the first argument, and removes the id only if it
            // appears, so an id that is already gone triggers no removal call.
            _appHelper.TBProxy.ListWorkItems(0, ref workitemsList);

            if (workitemsList == null || workitemsList.Length == 0)
            {
                return;
            }

            foreach (dBWorkItem wi in workitemsList)
            {
                if (wi.workItemId == workitemId)
                {
                    _appHelper.TBProxy.RemoveWorkItem(workitemId);
                    // Ids are assumed unique, so the scan stops at the first match.
                    break;
                }
            }
        }

        public void CloseCurrentWindow(Object sender, EmailBySMTPEventArgs e)
        {
            // A null argument skips the status update but still resets the id and detaches the
            // handler.
            if (e != null)
            {
                this.ProcessStatus = e.isSuccess ? ProcessStatusEnum.Success : ProcessStatusEnum.Fail;

                // The work item is removed only after a success and only for an id above zero.
                if (ProcessStatus == ProcessStatusEnum.Success && CureentWorkitemID > 0)
                {
                    SafeRemoveWorkItem(CureentWorkitemID);
                }
            }

            // close
            CureentWorkitemID = 0;

            if (_appHelper != null && _appHelper.TBEventService != null && _appHelper.TBEventService.emailBySMTPEventPublisher != null)
            {
                // Detaching all handlers means later SMTP events do not reach this view model.
                _appHelper.TBEventService.emailBySMTPEventPublisher.RemoveAllEvents();
                _isEmailBySMTPEvent = false;
            }

        }

        public void CloseCurrentWindow(Object sender, SentEmailEventArgs e)
        {
            // The add-in counterpart of the SMTP overload, with the same status and work-item
            // rules.
            if (e != null)
            {
                this.ProcessStatus = e.isSuccess ? ProcessStatusEnum.Success : ProcessStatusEnum.Fail;

                if (ProcessStatus == ProcessStatusEnum.Success && CureentWorkitemID > 0)
                {
                    SafeRemoveWorkItem(CureentWorkitemID);
                }
            }
            // close
            CureentWorkitemID = 0;

            if (_appHelper != null && _appHelper.TBEventService != null && _appHelper.TBEventService.sentEmailEventPublisher != null)
            {
                // Clears the sent-email publisher and the flag, in the same way.
                _appHelper.TBEventService.sentEmailEventPublisher.RemoveAllEvents();
                _isSentEmailEvent = false;
            }
        }

   }
}
