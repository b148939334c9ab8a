/*
 * Wires up the application's singleton services, works out which product flavour is running, and
 * gives pages one object for navigation, notifications, folder management and Windows
 * authentication. The constructor classifies the product from the executing assembly name and
 * initializes the proxy, command-line, message-box and, when a valid DPCS path exists,
 * authentication singletons, passing itself to each. Init copies whatever TheCurrentRunningView
 * holds at that moment into TheMotherView, which AddFolder later disables around its folder
 * dialog, so that window should be set before Init runs. Page changes go through the plugin
 * callback's SelectPage command with freshly built node objects. Notifications live in the
 * plugin's Notifications collection, are matched by message text, and feed the overall security
 * level.
 */
using DigitalPersona.Application.SDK.Plugin;
using hpUIFramework;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Navigation;
using tbmgr.Common;
using tbmgr.Exceptions;
using tbmgr.Model;
using tbmgr.Service;
using tbmgr.View;
using tbmgr.ViewModel;
using tbmgrplugin;

using System.Windows.Forms;

namespace tbmgr
{
    // this class is used by both plugin and standalone

    public class AppHelper
    {
        /// <summary>
        /// Reported through TBProductType and chosen once in the constructor from the assembly
        /// name; I_AM_UNKNOWN is both the explicit fallback and the default value of the field.
        /// </summary>
        public enum ProductType
        {
            I_AM_UNKNOWN = 0,
            I_AM_STAND_ALONE = 222,
            I_AM_HP_PLUGIN = 223,
            I_AM_HP_PLUGIN_HELPER = 224,
            IAM_READER = 225,
        }

        /// <summary>
        /// Keys accepted by NavTo; every member has its own case there, each building a different
        /// plugin page node.
        /// </summary>
        public enum ViewID
        {
            Welcome,
            WelcomeOutlook,
            SMTP,
            Gmail,
            Home,
            TBList,
            TBDetails,
            InvitedTBDetails,
            MemberList,
            MemberDetails,
            NewTB,
            NewTBCreated,
            Settings,
            WelcomeSelection,
        }


        /// <summary>
        /// Stays at its default, I_AM_UNKNOWN, when the executing assembly reports no name, because
        /// the constructor then skips classification.
        /// </summary>
        private ProductType _ProductType;
        private tbmgrMainPlugin _plugin;
        private LocalizationService _LocalizationService;
        private CommandLineServices _CommandLineService;
        private TBEventService _TBEventService;
        private TBProxy _TBProxy;
        /// <summary>
        /// View-model history used by the window-switching helpers below; both stacks are created
        /// in Init, not in the constructor, so the navigation properties that read them depend on
        /// Init having run.
        /// </summary>
        private Stack<ViewModelBase> _BackwardList;
        private Stack<ViewModelBase> _ForwardList;
        /// <summary>
        /// Window that the forward and backward helpers hide, close and then replace with the newly
        /// shown one.
        /// </summary>
        private hpUIFramework.StyleWindow _currentView;
        private hpUIFramework.StyleWindow _runningView;
        private string _ProductName;
        private MesgBox _MesgBox;
        private OutlookService _OutlookService;
        private OAuthContactService _OAuthContactService;
        /// <summary>
        /// Created only when the command line carries a valid DPCS path; otherwise
        /// WindowsAuthenticate returns null and on-demand authentication reports authenOn as 0.
        /// </summary>
        private DPWinAuth _DpWinAuth;
        /// <summary>
        /// Polls every 500 ms once StartUpWindowsAuthentication has run, driving PopupNotification.
        /// </summary>
        private System.Timers.Timer _winAuthTimer;
        /// <summary>
        /// Authentication switch read from the proxy; only the value 1 turns prompting on, and any
        /// other value is normalised to 0 at startup.
        /// </summary>
        private int _AuthenON;
        /// <summary>
        /// Idle timeout in minutes; PopupNotification multiplies it by 60 * 1000 before comparing
        /// it with the idle time, and startup replaces 0 or a failed read with 15.
        /// </summary>
        private int _Authentimeout;
        /// <summary>
        /// Filled lazily by InstallDirPath on first read and reused afterwards.
        /// </summary>
        private string _installPath;
        private string _ourUglyUILocation;
        private HPUsageTrackingService _HPUsageTrackingService;
        private bool _bailOutNow;
        private bool _mailSent;
        private bool _firstTimeRun;
        private bool _isFirstInstanceJustOpened;
        private bool _hppcfirstTimeRun;
        private NavigationService _navService;
        private bool _hasWinAuthListener;
        private bool _isFirstInstanceGotAnExchange;
        private bool _justLaunchedTCSA;
        private string _assemblyName;
        private ViewModelBase _currentViewModel;
        private string _NewTCName;
        /// <summary>
        /// Computed by GetTheFreakingColorAndCount and returned unchanged by
        /// GetPluginSecurityLevel; starts as Unknown.
        /// </summary>
        private DigitalPersona.Application.SDK.Plugin.SecurityLevel _pluginSecurityLevel;

        public TBMException topLevelException;

        /// <summary>
        /// Set from outside through TheCurrentRunningView; OpenLicense swaps it temporarily, and
        /// Init copies it into _theMotherView.
        /// </summary>
        hpUIFramework.StyleWindow _theCurrentRunningWindow;

        #region constructor and init

        /// <summary>
        /// Builds the shared services and decides the product type; the command-line service is
        /// initialized before classification because HasValidDPCSPath decides between helper and
        /// standalone, and again later whether DPWinAuth is created at all.
        /// </summary>
        public AppHelper(tbmgrMainPlugin plugin)
        {
            _isFirstInstanceGotAnExchange = false;
            topLevelException = null;
            _pluginSecurityLevel = SecurityLevel.Unknown;
            _bailOutNow = false;

            // Assembly simple name, for example "tbmgr" or "tbmgrplugin"; it is compared in lower
            // case, so "TBMGR" classifies the same way.
            string str = Assembly.GetExecutingAssembly().GetName().Name;
            if (str != null) _assemblyName = str;

            _plugin = plugin;

            _TBProxy = TBProxy.Instance;
            _TBProxy.Init(this);
            _LocalizationService = LocalizationService.Instance;
            _TBEventService = TBEventService.Instance;
            _CommandLineService = CommandLineServices.Instance;
            _CommandLineService.Init(this);

            // "tbmgr" becomes the plugin helper when a valid DPCS path was passed and standalone
            // otherwise; "tbmgrplugin" becomes the plugin; any other name is unknown.
            if (str != null)
			{
                if (str.ToLower().Equals("tbmgr"))
                {
                    if (CommandLineService != null)
                    {
                        if (CommandLineService.HasValidDPCSPath)
                        {
                            _ProductType = ProductType.I_AM_HP_PLUGIN_HELPER;
                        }
                        else
                        {
                            _ProductType = ProductType.I_AM_STAND_ALONE;
                        }
                    }
                    else
                    {
                        _ProductType = ProductType.I_AM_STAND_ALONE;
                    }
                }
                else if (str.ToLower().Equals("tbmgrplugin"))
                {
                    _ProductType = ProductType.I_AM_HP_PLUGIN;
                }
                else
                {
                    _ProductType = ProductType.I_AM_UNKNOWN;
                }

            }
           
            _ProductName = LocalizationService.GetString("SettingUC_About_ProductName");

            _MesgBox = MesgBox.Instance;
            _MesgBox.Init(this);

            // Without a valid DPCS path the authentication singleton is never created, so every
            // later use goes through the null checks in WindowsAuthenticationOnDemand.
            if (CommandLineService.HasValidDPCSPath)
            {
                _DpWinAuth = DPWinAuth.Instance;
                _DpWinAuth.Init(this);
            }
        }

        /// <summary>
        /// Second-stage setup called after construction: it snapshots the mother window,
        /// initializes the remaining services, creates the history stacks, logs usage, starts the
        /// authentication timer, enables backend notifications and computes the home-page backup
        /// warning.
        /// </summary>
        public void Init()
        {
            // Copies the window reference held at this moment; a later change to
            // TheCurrentRunningView does not change TheMotherView.
            _theMotherView = _theCurrentRunningWindow;

            _OutlookService = OutlookService.Instance;

            _OAuthContactService = OAuthContactService.Instance;
            _OAuthContactService.Init(this);

            _HPUsageTrackingService = HPUsageTrackingService.Instance;
            _HPUsageTrackingService.Init(this);

            _BackwardList = new Stack<ViewModelBase>();
            _ForwardList = new Stack<ViewModelBase>();

            // Set before StartUpWindowsAuthentication so that the first start skips the immediate
            // authentication command for short timeouts; StartUpWindowsAuthentication clears it
            // again at its end.
            _isFirstInstanceJustOpened = true;

            if (HPUsageTrackingService != null)
            {
                HPUsageTrackingService.LogUsage(enDAttrinbuteAppUsageType.D_2, HPUsageTrackingService.enD_2_SUCCESS.ToString());
            }

            StartUpWindowsAuthentication();

            if (TBProxy != null)
            {
                TBProxy.EnableBackendNotifier();
            }

            SetHomePageBackupWarning();
        }

        /// <summary>
        /// Shows the home-page warning only when no backup password exists and at least one TB
        /// exists; with a backup password, or with no TBs, it is collapsed, and with no proxy the
        /// value is left unchanged.
        /// </summary>
        public void SetHomePageBackupWarning()
        {
            if (TBProxy == null) return;
            if (TBProxy.HasBackupPassword())
            {
                _homeWarningVisibility = System.Windows.Visibility.Collapsed;
                return;
            }

            if (TBProxy.HasTrustBoundaries())
            {
                _homeWarningVisibility = System.Windows.Visibility.Visible;
            }
            else
            {
                _homeWarningVisibility = System.Windows.Visibility.Collapsed;
            }
        }

        #endregion

        #region UI Properties

        /// <summary>
        /// Written only by SetHomePageBackupWarning in this class; it keeps the default Visibility
        /// value until that method finds a proxy.
        /// </summary>
        public Visibility _homeWarningVisibility { get; set; }

        public string AssemblyName
        {
            get { return _assemblyName; }
        }

        public ProductType TBProductType
        {
            get { return _ProductType; }
        }

        public bool CloseWindowByCode
        {
            get;
            set;
        }

        public string UserFullNameEmail
        {
            get;
            set;
        }

        public TBProxy TBProxy
        {
            get
            {
                return _TBProxy;
            }
        }

        public LocalizationService LocalizationService
        {
            get
            {
                return _LocalizationService;
            }
        }

        public CommandLineServices CommandLineService
        {
            get
            {
                return _CommandLineService;
            }
        }


        public TBEventService TBEventService
        {
            get
            {
                return _TBEventService;
            }
        }
        public HPUsageTrackingService HPUsageTrackingService
        {
            get
            {
                return _HPUsageTrackingService;
            }
        }


        public bool JustLaunchedTCSA
        {
            get { return _justLaunchedTCSA; }
            set { _justLaunchedTCSA = value; }
        }

        public MesgBox MesgBox
        {
            get
            {
                return _MesgBox;
            }
        }

        public DPWinAuth WindowsAuthenticate
        {
            get
            {
                return _DpWinAuth;
            }
        }
        
        public string ProductName
        {
            get { return _ProductName; }
            set { _ProductName = value; }
        }
        public string NewTCName
        {
            get { return _NewTCName; }
            set { _NewTCName = value; }
        }


        public tbmgrMainPlugin PlugIn
        {
            get
            {
                return _plugin;
            }
        }

        public StyleWindow TheCurrentRunningView
        {
            get
            {
                return _theCurrentRunningWindow;
            }
            set
            {
                _theCurrentRunningWindow = value;
            }
        }

        /// <summary>
        /// Assigned only in Init, from _theCurrentRunningWindow; AddFolder disables and re-enables
        /// it around the folder dialog.
        /// </summary>
        hpUIFramework.StyleWindow _theMotherView;
        public hpUIFramework.StyleWindow TheMotherView
        {
            get
            {
                return _theMotherView;
            }
        }

        /// <summary>
        /// Asks the proxy only while the cached path is null, so a call that leaves it null is
        /// retried on the next read.
        /// </summary>
        public string InstallDirPath
        {
            get 
            {
                if (_installPath == null && TBProxy != null)
                {
                    TBProxy.GetInstallDirPath(ref _installPath);
                }
                return _installPath;
            }
        }

        public OAuthContactService OAuthContactService
        {
            get
            {
                return _OAuthContactService;
            }
        }


        public bool BailOutNow
        {
            get
            {
                return _bailOutNow;
            }

            set
            {
                _bailOutNow = value;
            }
        }

        public bool IsFirstInstanceGotAnExchange
        {
            get
            {
                return _isFirstInstanceGotAnExchange;
            }

            set
            {
                _isFirstInstanceGotAnExchange = value;			
            }
        }

        /// <summary>
        /// Both conditions are required: a non-empty backward stack and a NavigationService that
        /// can go back.
        /// </summary>
        public bool CanGoBackward
        {
            get
            {
                if (_BackwardList.Count == 0) return false;
                return _navService.CanGoBack;
            }
        }

        /// <summary>
        /// Depends only on the NavigationService, not on _ForwardList.
        /// </summary>
        public bool CanGoForward
        {
            get
            {
                return _navService.CanGoForward;
            }
        }

        public int Authentimeout
        {
            get { return _Authentimeout; }
            set { _Authentimeout = value; }

        }

        public int AuthenON
        {
            get
            {
                return _AuthenON;
            }
            set
            {
                _AuthenON = value;
            }
        }

        public bool HasWinAuthListener
        {
            get
            {
                return _hasWinAuthListener;
            }
            set
            {
                _hasWinAuthListener = value;
            }
        }

        public bool mailSent
        {
            get
            {
                return _mailSent;
            }
            set
            {
                _mailSent = value;
            }

        }

        public bool FirstTimeRun
        {
            get
            {
                return _firstTimeRun;
            }
            set
            {
                _firstTimeRun = value;
            }
        }


        public bool HPPCFirstTimeRun
        {
            get
            {
                return _hppcfirstTimeRun;
            }
            set
            {
                _hppcfirstTimeRun = value;
            }
        }


        public NavigationService NavService
        {
            get
            {
                return _navService;
            }
            set
            {
                _navService = value;
            }
        }

        public ViewModelBase CurrentVM
        {
            get
            {
                return _currentViewModel;
            }
            set
            {
                _currentViewModel = value;
            }
        }

        public hpUIFramework.StyleWindow RunningView
        {
            get
            {
                return _runningView;
            }
            set
            {
                _runningView = value;
            }
        }

        /// <summary>
        /// Same lazy pattern as InstallDirPath: the proxy is queried only while the cached location
        /// is still null.
        /// </summary>
        public string OurUglyUI
        {
            get
            {
                if (_ourUglyUILocation == null && TBProxy != null)
                {
                    TBProxy.GetOurUglyUILocation(ref _ourUglyUILocation);
                }
                return _ourUglyUILocation;
            }
        }

        public bool startupfirstWin
        {
            get;

            set;
        }

        #endregion

        #region Navigation Functions

        /// <summary>
        /// Moves back through the NavigationService journal; the view-model stacks are not touched.
        /// </summary>
        public void NavBackward()
        {
            if (_navService.CanGoBack)
            {
                _navService.GoBack();
            }
        }


        public void NavForward()
        {
            ViewModelBase vm = null;
            StyleWindow theWindow = null;
            if (_ForwardList.Count != 0)
            {
                vm = _ForwardList.Pop();
                vm.ResumeListeners();

                CreateViewByViewModel(vm, ref theWindow);
                theWindow.DataContext = vm;
                ShowWindowInForwardList(theWindow);
            }
        }

        /// <summary>
        /// Passes a fixed page identifier string to SelectPage rather than a page object as NavTo
        /// does.
        /// </summary>
        public void NavToCSHome()
        {
            _plugin.Callback.SelectPage.Execute("{026675C0-6162-4C1E-B9D1-16CA1ADE9E82}");
        }

        public void Close()
        {
        }

        public void NavToShellWorkItems()
        {
        }

        public void DoShellWorkItemsOnStart()
        {
        }

        /// <summary>
        /// Builds a new node for the requested view, hands it the plugin callback, and executes
        /// SelectPage with it; obj reaches only the SMTP, Gmail, TBList, TBDetails,
        /// InvitedTBDetails, MemberDetails and NewTB nodes, and notInHistory is honoured only for
        /// Welcome, WelcomeSelection, WelcomeOutlook, Home, TBList and NewTBCreated.
        /// </summary>
        public void NavTo(ViewID viewID, object obj = null, bool notInHistory = false)
        {
            switch (viewID)
            {
                case ViewID.Welcome:
                    if (notInHistory)
                    {
                        // Wrapping the page in SelectPageArgs with RemoveBackEntry set is how
                        // notInHistory is expressed; the plain branch passes the node itself.
                        SelectPageArgs spa = new SelectPageArgs() { Page = new tbmgrplugin.View.WelcomeNode(_plugin, this) { Callback = _plugin.Callback }, RemoveBackEntry = true };
                        _plugin.Callback.SelectPage.Execute(spa);
                    }
                    else
                    {
                        _plugin.Callback.SelectPage.Execute(new tbmgrplugin.View.WelcomeNode(_plugin, this) { Callback = _plugin.Callback });
                    }
                    break;
                case ViewID.WelcomeSelection:
                    if (notInHistory)
                    {
                        SelectPageArgs spa = new SelectPageArgs() { Page = new tbmgrplugin.View.WelcomeSelectionNode(_plugin, this) { Callback = _plugin.Callback }, RemoveBackEntry = true };
                        _plugin.Callback.SelectPage.Execute(spa);
                    }
                    else
                    {
                        _plugin.Callback.SelectPage.Execute(new tbmgrplugin.View.WelcomeSelectionNode(_plugin, this) { Callback = _plugin.Callback });
                    }
                    break;
                case ViewID.WelcomeOutlook:
                    if (notInHistory)
                    {
                        SelectPageArgs spa = new SelectPageArgs() { Page = new tbmgrplugin.View.WelcomeOutlookNode(_plugin, this) { Callback = _plugin.Callback }, RemoveBackEntry = true };
                        _plugin.Callback.SelectPage.Execute(spa);
                    }
                    else
                    {
                        _plugin.Callback.SelectPage.Execute(new tbmgrplugin.View.WelcomeOutlookNode(_plugin, this) { Callback = _plugin.Callback });
                    }
                    break;
                // SMTP, Gmail, TBDetails, InvitedTBDetails, MemberList, MemberDetails, NewTB and
                // Settings have no notInHistory branch, so that flag is ignored for them.
                case ViewID.SMTP:
                    _plugin.Callback.SelectPage.Execute(new tbmgrplugin.View.SMTPNode(_plugin, this, obj) { Callback = _plugin.Callback });
                    break;
                case ViewID.Gmail:
                    _plugin.Callback.SelectPage.Execute(new tbmgrplugin.View.GmailNode(_plugin, this, obj) { Callback = _plugin.Callback });
                    break;
                case ViewID.Home:
                    if (notInHistory)
                    {
                        SelectPageArgs spa = new SelectPageArgs() { Page = new tbmgrplugin.View.HomeNode(_plugin, this) { Callback = _plugin.Callback }, RemoveBackEntry = true };
                        _plugin.Callback.SelectPage.Execute(spa);
                    }
                    else
                    {
                        _plugin.Callback.SelectPage.Execute(new tbmgrplugin.View.HomeNode(_plugin, this) { Callback = _plugin.Callback });
                    }
                    break;
                case ViewID.TBList://obj as tuple object with tuple.Item1, selectedTBId, tuple.Item2 selectedFolderId, tuple.Item3 event.
                    if (notInHistory)
                    {
                        SelectPageArgs spa = new SelectPageArgs() { Page = new tbmgrplugin.View.TBListNode(_plugin, this, obj) { Callback = _plugin.Callback }, RemoveBackEntry = true };
                        _plugin.Callback.SelectPage.Execute(spa);
                    }
                    else
                    {
                        _plugin.Callback.SelectPage.Execute(new tbmgrplugin.View.TBListNode(_plugin, this, obj) { Callback = _plugin.Callback });
                    }
                    break;
                case ViewID.TBDetails:
                    _plugin.Callback.SelectPage.Execute(new tbmgrplugin.View.TBDetailsNode(_plugin, this, obj) { Callback = _plugin.Callback });
                    break;
                case ViewID.InvitedTBDetails:
                    _plugin.Callback.SelectPage.Execute(new tbmgrplugin.View.InvitedTBDetailsNode(_plugin, this, obj) { Callback = _plugin.Callback });
                    break;
                case ViewID.MemberList:
                    _plugin.Callback.SelectPage.Execute(new tbmgrplugin.View.MemberListNode(_plugin, this) { Callback = _plugin.Callback });
                    break;
                case ViewID.MemberDetails:
                    _plugin.Callback.SelectPage.Execute(new tbmgrplugin.View.MemberDetailsNode(_plugin, this, obj) { Callback = _plugin.Callback });
                    break;
                case ViewID.NewTB:
                    _plugin.Callback.SelectPage.Execute(new tbmgrplugin.View.NewTBNode(_plugin, this, obj) { Callback = _plugin.Callback });
                    break;
                case ViewID.NewTBCreated:
                    if (notInHistory)
                    {
                        SelectPageArgs spa = new SelectPageArgs() { Page = new tbmgrplugin.View.NewTBCreatedNode(_plugin, this) { Callback = _plugin.Callback }, RemoveBackEntry = true };
                        _plugin.Callback.SelectPage.Execute(spa);
                    }
                    else
                    {
                        _plugin.Callback.SelectPage.Execute(new tbmgrplugin.View.NewTBCreatedNode(_plugin, this) { Callback = _plugin.Callback });
                    }
                    break;
                case ViewID.Settings:
                    _plugin.Callback.SelectPage.Execute(new tbmgrplugin.View.SettingsNode(_plugin, this) { Callback = _plugin.Callback });
                    break;
            }
        }

        /// <summary>
        /// Shows the license window modally with a view model that holds a reference to the window;
        /// this call blocks until the dialog closes.
        /// </summary>
        public void OpenLicense(LicenseViewReason reason)
        {
            LicenseWindow win = new LicenseWindow();
            LicenseViewModel vm = new LicenseViewModel(this, reason);
            vm.LicenseView = win;
            win.DataContext = vm;
            win.SizeToContent = SizeToContent.Height;

            // An owner is set only when the current view exists, has content and is active, so an
            // inactive or empty window never becomes the license dialog's owner.
            if (TheCurrentRunningView != null && TheCurrentRunningView.Content != null && TheCurrentRunningView.IsActive)
            {
                win.Owner = TheCurrentRunningView;
            }
            // TheCurrentRunningView points at the license window while it is open, so code reading
            // it during the dialog gets that window; the previous value is restored once
            // ShowDialog returns.
            StyleWindow currRunningWin = TheCurrentRunningView;
            TheCurrentRunningView = win;
            win.ShowDialog();

            TheCurrentRunningView = currRunningWin;
        }

        public void Pluginfirst2Pages()
        {
        }

        #region HPPC Forward Backward

        private void ShowWindowInBackwardList(StyleWindow view)
        {
            view.Show();
            _currentView.Hide();

            _ForwardList.Push((ViewModelBase)_currentView.DataContext);

            CloseWindowByCode = true;
            _currentView.Close();

            _currentView = view;
        }

        private void ShowWindowInForwardList(StyleWindow view)
        {
            view.Show();
            _currentView.Hide();

            _BackwardList.Push((ViewModelBase)_currentView.DataContext);

            CloseWindowByCode = true;
            _currentView.Close();
            _currentView = view;
        }

        private void CreateViewByViewModel(ViewModelBase vm, ref StyleWindow view)
        {
        }

        //HPPC
        public void BackWardClear()
        {
            _BackwardList.Clear();
        }
        #endregion



        #endregion
        public void DoFirstTimeStartup()
        {

        }

        /// <summary>
        /// Adds a notification to the plugin's collection unless one with the same Message text is
        /// already there, in which case the call does nothing and the existing entry keeps its
        /// level.
        /// </summary>
        public void AddNotification(NotificationRepository notification)
        {
            bool foundSameMessage = false;

            // The scan does not stop at the first match; any match anywhere in the collection
            // blocks the add.
            foreach (NotificationRepository nr in PlugIn.Notifications)
            {
                if (nr.Message.Equals(notification.Message))
                {
                    foundSameMessage = true;
                }
            }

            if (!foundSameMessage)
            {
                // Converts the repository's own severity into the SDK level; anything other than
                // Poor, Medium or Good becomes Unknown. For example Medium maps to
                // SecurityLevel.Medium before the item is added.
                switch (notification.SecLevel)
                {
                    case NotificationRepository.SecurityLevel.Poor:
                        notification.Level = DigitalPersona.Application.SDK.Plugin.SecurityLevel.Poor;
                        break;
                    case NotificationRepository.SecurityLevel.Medium:
                        notification.Level = DigitalPersona.Application.SDK.Plugin.SecurityLevel.Medium;
                        break;
                    case NotificationRepository.SecurityLevel.Good:
                        notification.Level = DigitalPersona.Application.SDK.Plugin.SecurityLevel.Good;
                        break;
                    default:
                        notification.Level = DigitalPersona.Application.SDK.Plugin.SecurityLevel.Unknown;
                        break;
                }

                PlugIn.Notifications.Add(notification);
            }
        }

        /// <summary>
        /// Disables every plugin notification whose message is absent from the given list; it never
        /// adds, removes or re-enables items.
        /// </summary>
        public void RefreshNotification(ObservableCollection<NotificationRepository> notificationslist)
        {
            if (notificationslist != null && notificationslist.Count > 0)
            {
                if (PlugIn.Notifications != null && PlugIn.Notifications.Count > 0)
                {                   
                    foreach (NotificationRepository notification in PlugIn.Notifications)
                    {
                        bool foundSameMessage = false;

                        foreach (NotificationRepository nr in notificationslist)
                        {
                            if (notification.Message.Equals(nr.Message))
                            {
                                foundSameMessage = true;
                                break;
                            }
                        }

                        // Example: plugin holds messages A and B, the list holds B and C; A is
                        // disabled, B stays as it was, and C is not added.
                        if (!foundSameMessage)
                        {
                            notification.IsEnabled = false;
                        }
                    }
                }
            }
            else
            {
                // A null or empty list disables every existing plugin notification.
                if (PlugIn.Notifications != null && PlugIn.Notifications.Count > 0)
                {
                    foreach (NotificationRepository notification in PlugIn.Notifications)
                    {
                        notification.IsEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the plugin's collection itself, so items added by AddNotification appear in what
        /// callers already hold.
        /// </summary>
        public ObservableCollection<INotification> GetNotifcationsForPlugin()
        { 
            return PlugIn.Notifications; 
        }


        public DigitalPersona.Application.SDK.Plugin.SecurityLevel GetPluginSecurityLevel()
        {
            return _pluginSecurityLevel;
        }

        /// <summary>
        /// Recomputes the plugin security level from all TB repositories, adding invitation and
        /// acceptance notifications along the way; it resets the level to Unknown first, so a
        /// TBMException part-way leaves Unknown or whatever was set before the throw.
        /// </summary>
        public void GetTheFreakingColorAndCount()
        {
            try
            {
                _pluginSecurityLevel = SecurityLevel.Unknown;
                bool hasError = false;
                bool hasNotificaiton = false;
                List<TBRepository> theList = null;
                if (TBProxy != null)
                {
                    TBProxy.GetAllTBRepositories(out theList);

                    if (theList != null)
                    {
                        // The list is copied into an ObservableCollection only for this iteration;
                        // the copy is not kept.
                        ObservableCollection<TBRepository> tblist = new ObservableCollection<TBRepository>(theList);
                        if (tblist != null && tblist.Count > 0)
                        {
                            foreach (TBRepository tb in tblist)
                            {
                                long tbID = tb.BackendTBRepositoryObj.dbTb.tbId;
                                // Owned TBs only refresh their member count and member-based
                                // notifications here and do not set hasError or hasNotificaiton.
                                if (tb.Ownership == TBOwnership.TBOWNER_ME)
                                {
                                    List<MemberRepository> theList2 = null;
                                    TBProxy.ListUITBMembers(tbID, out theList2);
                                    if (theList2 != null)
                                    {
                                        tb.NumberOfMembers = theList2.Count;
                                        tb.RefreshNotificationRepositoryForOwnTB(theList2);
                                    }
                                }
                                else if (tb.InvitationStatus == MemberStatus.Invited)
                                {
                                    // An invitation is treated as Poor: one notification whose
                                    // text has %1 replaced by the owner name and %2 by the TB
                                    // name.
                                    tb.NotificationSeverity = NotificationRepository.SecurityLevel.Poor;
                                    tb.NumberOfNotifications = 1;
                                    NotificationRepository notificationRepository = new NotificationRepository();
                                    string message = LocalizationService.GetString("TBListVM_ErrMsg_MemExistInTB");
                                    // Placeholders are plain string replacements, so a localized
                                    // string without %1 or %2 is left as it is.
                                    message = message.Replace("%1", tb.OwnerName);
                                    message = message.Replace("%2", tb.Name);
                                    notificationRepository.SetNotification(tb.ID, NotificationRepository.NotificationType.InvitationReceivedNotif, message, -1, "");

                                    AddNotification(notificationRepository);
                                    hasError = true;
                                }
                                else if (tb.InvitationStatus == MemberStatus.Accepted)
                                {
                                    // An accepted TB is raised to Medium but never lowered from
                                    // Poor; its message puts the TB name in %1 and the owner in
                                    // %2, the reverse of the invitation text.
                                    if (tb.NotificationSeverity != NotificationRepository.SecurityLevel.Poor)
                                    {
                                        tb.NotificationSeverity = NotificationRepository.SecurityLevel.Medium;
                                    }
                                    tb.NumberOfNotifications = 1;
                                    NotificationRepository notificationRepository = new NotificationRepository();
                                    string message = LocalizationService.GetString("TBListVM_ErrMsg_AcceptTB");
                                    message = message.Replace("%1", tb.Name);
                                    message = message.Replace("%2", tb.OwnerName);
                                    notificationRepository.SetNotification(tb.ID, NotificationRepository.NotificationType.AcceptanceReceivedNotif, message, -1, "");
                                    AddNotification(notificationRepository);
                                    hasNotificaiton = true;
                                }
                            }
                        }
                    }
                }

                // Order decides precedence: Poor overrides Medium, and an empty notification
                // collection overrides both with Unknown. Example: one invited and one accepted TB
                // give Poor.
                if (PlugIn != null && PlugIn.Notifications != null)
                {
                    if (hasNotificaiton)
                    {
                        _pluginSecurityLevel = SecurityLevel.Medium;
                    }

                    if (hasError)
                    {
                        _pluginSecurityLevel = SecurityLevel.Poor;
                    }

                    if (PlugIn.Notifications.Count <= 0)
                    {
                        _pluginSecurityLevel = SecurityLevel.Unknown;
                    }
                }
            }
            catch (TBMException)
            {
            }
        }
        /// <summary>
        /// Clears all pending shell work items from the proxy, bracketed by TcDebug start and end
        /// calls; its signature matches a command-line event handler.
        /// </summary>
        private void DisableShellWorkItems(object sender, CommandLineEventArgs e)
        {
            TcDebug.Start(null);
            TBProxy.ClearAllShellWorkItems();
            TcDebug.End();
        }

        /// <summary>
        /// Compares only the parent directory strings, so both relative and absolute paths work; a
        /// null argument returns false.
        /// </summary>
        public bool IsSiblingFolders(String f1, String f2)
        {
                // We don't care if the strings are full or relative paths
                // Two siblings cannot be one subpath of the other so we are safe
            bool isSiblings = false;
            if (f1 != null && f2 != null)
            {
                // Example: "C:\a\x" and "C:\a\y" both yield "C:\a" and are siblings, while "C:\a"
                // and "C:\a\x" yield "C:\" and "C:\a" and are not.
                string dirname1 = System.IO.Path.GetDirectoryName(f1);
                string dirname2 = System.IO.Path.GetDirectoryName(f2);
                if (dirname1 == dirname2)
                {
                    isSiblings = true;
                }
            }
            return isSiblings;
        }

        /// <summary>
        /// Walks up the longer path one directory at a time until it equals the shorter one or runs
        /// out; on a match it shows a localized message and returns true. Paths of equal length are
        /// never compared and return false.
        /// </summary>
        public bool IsSubOrParentFolder(string f1, string f2)
        {
                // We don't care if the strings are full or relative paths
            if (f1.Length > f2.Length)
            {
                string path = f1;
                // Example: f1 "C:\a\b\c", f2 "C:\a" gives "C:\a\b", then "C:\a", which matches and
                // shows the parent-folder message naming f2; GetDirectoryName returns null at a
                // root, which ends the loop.
                do
                {
                    path = Path.GetDirectoryName(path);
                    if (path == f2)
                    {
                        String ErrMsg = LocalizationService.GetString("AppHelper_ErrMsg_ParentFolder");
                        ErrMsg = ErrMsg.Replace("%1", f2);
                        MesgBox.Show(ErrMsg);
                        return true;
                    }
                } while (path != null);
            }
            else if (f1.Length < f2.Length)
            {
                // f2 is the longer path here, and the child-folder message also substitutes f2
                // into %1.
                string path = f2;
                do
                {
                    path = Path.GetDirectoryName(path);
                    if (path == f1)
                    {
                        String ErrMsg = LocalizationService.GetString("AppHelper_ErrMsg_ChildFolder");
                        ErrMsg = ErrMsg.Replace("%1", f2);
                        MesgBox.Show(ErrMsg);
                        return true;
                    }
                } while (path != null);
            }

            return false;
        }

        /// <summary>
        /// Lets the user pick a folder, validates it against the proxy's path status and the
        /// existing list, then records it for the TB and appends it to the caller's list, creating
        /// the list through the ref parameter when it is null. Returns success,
        /// TBGUI_ADD_FOLDER_FAILED, or the error code of a caught TBMException.
        /// </summary>
        public TBMgrError AddFolder(long tbId, ref ObservableCollection<FolderRepository> _foldersList)
        {
            TBMgrError swigError = TBMgrError.TBGUI_SUCCESS;
            try
            {
                FolderBrowserDialog dlg = new FolderBrowserDialog();

                // The mother window is disabled while the modal folder dialog is open and
                // re-enabled as soon as it returns, whatever the result.
                TheMotherView.IsEnabled = false;
                DialogResult result = dlg.ShowDialog();
                TheMotherView.IsEnabled = true;

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    string folderString = dlg.SelectedPath;

                    //Workaround: For a corner case when the browser UI returns the root folder of a series of 8.3 names
                    if (!Directory.Exists(folderString))
                    {
                        DirectoryInfo folderParent = Directory.GetParent(folderString);
                        string[] siblings = Directory.GetDirectories(folderParent.FullName);
                        // Picks the most recently created directory under the selected path's
                        // parent; with no subdirectories the original selection is kept.
                        DateTime LastCreationTime = DateTime.MinValue;
                        foreach (string sib in siblings)
                        {
                            DateTime ctime = Directory.GetCreationTime(sib);
                            if (ctime > LastCreationTime)
                            {
                                LastCreationTime = ctime;
                                folderString = sib;
                            }
                        }
                    }

                    FileFolderState pStatus = FileFolderState.PATH_IS_UNKNOWN;
                    {
                        bool PathStatusBumped = false;
                        string errmsg = "";
                        // Each blocking status fills errmsg with a localized text naming the
                        // folder.
                        TBProxy.GetPathStatus(folderString, out pStatus);
                        switch (pStatus)
                        {
                            case FileFolderState.PATH_HAS_A_TB_SUBFOLDER:
                                errmsg = LocalizationService.GetString("AppHelper_PathHasATBSubFolder");
                                errmsg = errmsg.Replace("%1", folderString);
                                break;

                            case FileFolderState.PATH_IS_A_SUBFOLDER_OF_A_TBFOLDER:
                                errmsg = LocalizationService.GetString("AppHelper_PathIsASubFolderOfATBFolder");
                                errmsg = errmsg.Replace("%1", folderString);
                                break;

                            case FileFolderState.PATH_IS_A_TBFOLDER:
                                errmsg = LocalizationService.GetString("AppHelper_PathIsATBFolder");
                                errmsg = errmsg.Replace("%1", folderString);
                                break;

                            case FileFolderState.PATH_IS_ENCRYPTED_IN_A_TBFOLDER:
                                errmsg = LocalizationService.GetString("AppHelper_PathIsEncryptedInATBFolder");
                                errmsg = errmsg.Replace("%1", folderString);
                                break;

                            case FileFolderState.PATH_IS_FOR_A_DIFFERENT_TB:
                                errmsg = LocalizationService.GetString("AppHelper_PathIsForADifferentTB");
                                errmsg = errmsg.Replace("%1", folderString);
                                break;

                            case FileFolderState.PATH_IS_FORBIDDEN:
                                errmsg = LocalizationService.GetString("AppHelper_PathIsForbidden");
                                errmsg = errmsg.Replace("%1", folderString);
                                break;

                            // A regular folder sets PathStatusBumped; the regular-file case leaves
                            // errmsg empty, so it also passes the check below.
                            case FileFolderState.PATH_IS_JUST_A_REGULAR_FOLDER:
                                PathStatusBumped = true;
                                break;

                            case FileFolderState.PATH_IS_UNKNOWN:
                                errmsg = LocalizationService.GetString("AppHelper_PathIsUnknown");
                                errmsg = errmsg.Replace("%1", folderString);
                                break;
                            case FileFolderState.PATH_IS_JUST_A_REGULAR_FILE:
                            break;
                        }

                        // Throwing here sends control to the TBMException handler below, which
                        // shows the message and returns the exception's error code.
                        if (PathStatusBumped == false && errmsg.Length > 0)
                        {
                            throw new TBMException(errmsg);
                        }

                        FolderRepository newFolder = new FolderRepository();
                        DirectoryInfo folder = new DirectoryInfo(folderString);
                        newFolder.DirectoryName = folder.Name;
                        newFolder.FullPath = folderString;

                        bool exists = false;
                        bool isSubFolder = false;
                        // Stops at the first existing entry that is either the same path or, for
                        // non-siblings, a parent or child; a parent or child match shows its
                        // message from IsSubOrParentFolder.
                        if (_foldersList != null)
                        {
                            foreach (FolderRepository FR in _foldersList)
                            {
                                if (FR.FullPath.Equals(folderString))
                                {
                                    exists = true;
                                    String ErrMsg = LocalizationService.GetString("AppHelper_ErrMsg_FolderExist");
                                    ErrMsg = ErrMsg.Replace("%1", folderString);
                                    MesgBox.Show(ErrMsg);
                                    swigError = TBMgrError.TBGUI_ADD_FOLDER_FAILED;
                                    break;
                                }

                                // The sibling test comes first so two folders sharing a parent
                                // skip the ancestor walk.
                                if (IsSiblingFolders(FR.FullPath, folderString) == false  &&
                                    IsSubOrParentFolder(FR.FullPath, folderString) == true)
                                {
                                    isSubFolder = true;
                                    swigError = TBMgrError.TBGUI_ADD_FOLDER_FAILED;
                                    break;
                                }
                            }
                        }

                        if (exists == false && isSubFolder == false)
                        {
                            // Only a positive tbId is written through the proxy; with zero or a
                            // negative id the folder is added to the list alone.
                            if (tbId > 0)
                            {
                                string[] strings = new string[1];
                                strings[0] = folderString;
                                TBProxy.SetTBFolders(tbId, strings);
                            }

                            newFolder.ConversionStatus = FolderConversionStatus.CONV_STATUS_COMPLETED;

                            // Because the list is passed by ref, a newly created collection
                            // replaces the caller's null reference.
                            if (_foldersList == null)
                            {
                                _foldersList = new ObservableCollection<FolderRepository>();
                                _foldersList.Add(newFolder);
                            }
                            else
                            {
                                _foldersList.Add(newFolder);
                            }
                        }
                    }
                }
            }
            catch (TBMException exp)
            {
                MesgBox.Show(exp.ErrorMesg);
                swigError = exp.ErrorCode;
            }
            catch
            {
                
            }

            // Exceptions other than TBMException are caught without a message, so the method then
            // returns whatever swigError held when the exception occurred.
            return swigError;
        }

        /// <summary>
        /// Handles a remove-folder command line: splits it into folder paths, authenticates on
        /// demand, asks for confirmation when configured, removes the folders and announces the
        /// change, then clears shell work items.
        /// </summary>
        public void RemoveFolderFromTB(String commandLine)
        {
            try
            {
                if (!CommandLineService.HasValidDPCSPath)
                {
                    //Not launch from ProtectTools PC Security module, execute the shell workitem can cause problem
                    TBProxy.ClearAllShellWorkItems();
                }

                if (commandLine != null)
                {
                    string[] separators = new string[1];
                    separators[0] = "{5710B31F-DE92-4F8F-861B-B8739DCB0577}";
                    // Example: "cmd{sep}C:\a{sep}C:\b" splits into three parts; the first part,
                    // the text before the first separator, is dropped below, leaving two folders.
                    // Split never returns null, so the null check always passes.
                    string[] entryVerbs = commandLine.Split(separators, StringSplitOptions.None);
                    if (entryVerbs != null)
                    {
                        List<string> folderList = new List<string>(entryVerbs);
                        // With no separator present the split yields one element, so the array
                        // becomes empty and the flow continues with zero folders.
                        folderList.RemoveAt(0);  //Remove the command {5710B31F-DE92-4F8F-861B-B8739DCB0577}
                        string[] folderToBeRemoved = folderList.ToArray();
                        if (folderToBeRemoved != null)
                        {
                            int WinAuthON = 0;
                            // Removal is blocked only when authentication is switched on and the
                            // prompt fails; when it is off the method continues as if
                            // authenticated.
                            bool AuthSuccess = WindowsAuthenticationOnDemand(out WinAuthON);
                            if (WinAuthON == 1 && !AuthSuccess)
                            {
                                TBProxy.ClearAllShellWorkItems();
                            }
                            else
                            {
                                bool choosedToRemove = true;
                                bool MessageboxOn = false;
                                // The confirmation dialog is shown only when this setting reads
                                // false; otherwise removal goes ahead without asking.
                                TBProxy.GetMessageBoxConfirmationSetting(out MessageboxOn);
                                if (MessageboxOn == false)
                                {
                                    string confirmMsg = "";
                                    // The plural text is used for two or more folders, the
                                    // singular text otherwise, including an empty list.
                                    if (folderToBeRemoved.Length > 1)
                                    {
                                        confirmMsg = LocalizationService.GetString("App_ErrMsg_RemoveFolders");
                                    }
                                    else
                                    {
                                        confirmMsg = LocalizationService.GetString("App_ErrMsg_RemoveAFolder");
                                    }


                                    choosedToRemove = MesgBox.ShowConfirmation(confirmMsg);
                                }

                                // The event is sent only after removal; listeners receive a
                                // tbFolderId of -999 rather than a real TB id.
                                if (choosedToRemove == true)
                                {
                                    TBProxy.RemoveTBFolders(folderToBeRemoved);

                                    TBFolderUpdateEventPublisher.FolderUpdateEventArgs args = new TBFolderUpdateEventPublisher.FolderUpdateEventArgs();
                                    args.tbFolderId = -999; // Hack, to make the tbId invalid, since the real TB no longer existed anyway.
                                    TBEventService.tbFolderUpdateEventPublisher.SendEvent(args);
                                }
                                // Work items are cleared whether or not the user confirmed.
                                TBProxy.ClearAllShellWorkItems();
                            }
                        }
                    }
                }
            }
            catch (TBMException exp)
            {
                // Failures are shown with the standard WPF MessageBox prefixed by a localized
                // text; if localization is unavailable nothing is shown.
                if (LocalizationService != null)
                {
                    string msg = LocalizationService.GetString("App_ErrMsg_InitialErr");
                    msg += " ";
                    msg += exp.ErrorMesg;
                    System.Windows.MessageBox.Show(msg);
                }
            }
        }

        /// <summary>
        /// Same flow as RemoveFolderFromTB with its own separator, but it decrypts files and does
        /// not clear shell work items before parsing.
        /// </summary>
        public void RemoveFileFromTB(String commandLine)
        {
            try
            {
                if (commandLine != null)
                {
                    string[] separators = new string[1];
                    separators[0] = "{B843E47D-2EB7-4FCC-B8E0-84071358A280}";
                    string[] entryVerbs = commandLine.Split(separators, StringSplitOptions.None);
                    if (entryVerbs != null)
                    {
                        List<string> fileList = new List<string>(entryVerbs);
                        fileList.RemoveAt(0);  //Remove the command {B843E47D-2EB7-4FCC-B8E0-84071358A280}
                        string[] filesToDecrypt = fileList.ToArray();
                        if (filesToDecrypt != null)
                        {
                            int WinAuthON = 0;
                            bool AuthSuccess = WindowsAuthenticationOnDemand(out WinAuthON);
                            if (WinAuthON == 1 && !AuthSuccess)
                            {
                                TBProxy.ClearAllShellWorkItems();
                            }
                            else
                            {
                                bool choosedToRemove = true;
                                bool MessageboxOn = false;
                                // As with folders, a false setting triggers the singular or plural
                                // confirmation, and DecryptTBFiles runs only on a positive answer.
                                TBProxy.GetMessageBoxConfirmationSetting(out MessageboxOn);
                                if (MessageboxOn == false)
                                {
                                    string confirmMsg = "";
                                    if (filesToDecrypt.Length > 1)
                                    {
                                        confirmMsg = LocalizationService.GetString("App_ErrMsg_DecryptFiles");
                                    }
                                    else
                                    {
                                        confirmMsg = LocalizationService.GetString("App_ErrMsg_DecryptFile");
                                    }

                                    choosedToRemove = MesgBox.ShowConfirmation(confirmMsg);
                                }

                                if (choosedToRemove == true)
                                {
                                    TBProxy.DecryptTBFiles(filesToDecrypt);
                                }
                                TBProxy.ClearAllShellWorkItems();
                            }
                        }
                    }
                }
            }
            catch (TBMException exp)
            {
                if (LocalizationService != null)
                {
                    string msg = LocalizationService.GetString("App_ErrMsg_InitialErr");
                    msg += " ";
                    msg += exp.ErrorMesg;
                    System.Windows.MessageBox.Show(msg);
                }
            }
        }

        /// <summary>
        /// Returns the authentication result together with the setting it read; without a DPWinAuth
        /// instance it returns false with authenOn 0.
        /// </summary>
        public bool WindowsAuthenticationOnDemand(out int authenOn)
        {
            bool isSuccess = false;
            authenOn = 0;
            if (WindowsAuthenticate != null)
            {
                TBProxy.GetAuthenticationSetting(out authenOn);
                // The prompt is shown only when the setting is on; callers only block when
                // authenOn is 1 and this fails.
                if (authenOn == 1)
                {
                    isSuccess = WindowsAuthenticate.ShowButDoNotClose();
                }
            }
            return isSuccess;
        }

        /// <summary>
        /// Reads the authentication switch and timeout, normalises them, may run the authentication
        /// command at once, and starts the 500 ms idle-polling timer.
        /// </summary>
        public void StartUpWindowsAuthentication()
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            // Instantiate and initialize a new Timer
            _winAuthTimer = new System.Timers.Timer();
            if (_winAuthTimer == null) return;
            if (TBProxy == null) return;

            // The read error status comes only from the timeout call; the switch read's result is
            // not checked.
            TBProxy.GetAuthenticationSetting(out _AuthenON);
            error = TBProxy.GetAuthenticationTimeOutSetting(out _Authentimeout);


            if (_AuthenON == 1)
            {
                // A failed timeout read or a zero timeout falls back to 15 minutes in both
                // branches.
                if (error != TBMgrError.TBGUI_SUCCESS)
                {
                    _Authentimeout = 15;
                }

                // When the timeout is zero it becomes 15, and the immediate-command branch is
                // skipped for that call.
                if (_Authentimeout == 0)
                {
                    _Authentimeout = 15;
                }
                else if (_Authentimeout <= 60 && _isFirstInstanceJustOpened == false)
                {
                    //When the time out is set to a value less than 60 minutes, but requires user authentication when first liunch the tc app
                    CommandLineService.ExecuteWinAuthCommand();
                }

            }
            else
            {
                // Any value other than 1 is stored as 0, so PopupNotification, which tests for
                // exactly 1, treats it as off.
                _AuthenON = 0;

                if (error != TBMgrError.TBGUI_SUCCESS)
                {
                    _Authentimeout = 15;
                }

                if (_Authentimeout == 0)
                {
                    _Authentimeout = 15;
                }
            }

            // Set the Interval to 500 miliseconds
            _winAuthTimer.Interval = 500;

            // Connect the Winodws Authentication popup procedure to the timer
            _winAuthTimer.Elapsed += new System.Timers.ElapsedEventHandler(PopupNotification);

            // Start the timer
            _winAuthTimer.Start();

            // Only the first call after Init sees the flag set; later calls may run the immediate
            // authentication command.
            if (_isFirstInstanceJustOpened == true)
            {
                _isFirstInstanceJustOpened = false;
            }
        }

        /// <summary>
        /// Both helpers assume StartUpWindowsAuthentication has already created the timer.
        /// </summary>
        public void StartWinAuthTimer()
        {
            _winAuthTimer.Start();
        }
        public void StopWinAuthTimer()
        {
            _winAuthTimer.Stop();
        }

        /// <summary>
        /// Procedure to be used...
        /// </summary>
        /// <param name="source">The source (ignore)</param>
        /// <param name="e">The ElapsedEvenArgs (ignore)</param>
        private void PopupNotification(Object source, ElapsedEventArgs e)
        {
            try
            {
                // System.Timers.Timer raises Elapsed on a thread-pool thread, so this runs off the
                // UI thread.
                if (1 == this._AuthenON)
                {
                    // Example: a 15-minute timeout gives a threshold of 15 * 60 * 1000 = 900000
                    // compared with the idle time.
                    bool bPopNotificationNow = (WinIdle.GetIdleTime() >= this._Authentimeout * 60 * 1000);
                    if (bPopNotificationNow)
                    {
                        // The timer is stopped while the command runs and the prompt is shown, so
                        // no further ticks fire until StartWinAuthTimer restarts it.
                        this.StopWinAuthTimer();

                        CommandLineService.ExecuteWinAuthCommand();
                        this.WindowsAuthenticate.Show();

                        this.StartWinAuthTimer();
                    }
                }
            }
            catch (System.Exception exp)
            {
                // Any exception is caught and its message is only stored in a local variable.
                String ErrMsg = exp.Message;
            }
        }

    }
}
