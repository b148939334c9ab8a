/*
 * Coordinates the application: the constructor fixes the product type and binds the proxy,
 * localization and DPWinAuth singletons, then Init and PostInit bind the remaining services and
 * create the navigation stacks. NavTo hands a ViewID to a ViewUC_ method, which takes a shared
 * view model from VMService, loads it, sets static chrome values on ViewModelBase and rebinds the
 * single main window's DataContext. Back and forward history live in two stacks fed from
 * ViewModelBase.UCName. The Prepare methods set _commandParameter and the first shell work item,
 * which the startup routines read, sometimes after a Windows authentication check, to pick the
 * first view. Shell-driven folder removal, file decryption and folder adding go through TBProxy,
 * with dialogs from MesgBox.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Collections;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Media.Animation;
using hpUIFramework;
using tbmgcpp;
using tbmgr.Common;
using tbmgr.Exceptions;
using tbmgr.Model;
using tbmgr.Service;
using tbmgr.View;
using tbmgr.ViewModel;

namespace tbmgr
{
    /// <summary>
    /// Holds the service singletons, the main window, the navigation history and the startup flags;
    /// services get a reference to this object through their Init(this) calls, so they all share
    /// one set of this state.
    /// </summary>
    public class AppHelper
    {
        /// <summary>
        /// Start from 222 to avoid the risk of 0
        /// </summary>
        public enum ProductType
        {
            /// <summary>
            /// Value held until the constructor's assembly-name test; a nonzero value is assigned
            /// only when the executing assembly is named tbmgr, compared case-insensitively.
            /// </summary>
            I_AM_UNKNOWN = 0,
            I_AM_STAND_ALONE = 222,  // TCSA
            /// <summary>
            /// Within this class only I_AM_UNKNOWN, I_AM_STAND_ALONE and I_AM_USELESS are ever
            /// assigned; the remaining members are never set here.
            /// </summary>
            I_AM_HP_PLUGIN = 223,    // DP PC
            I_AM_HP_PLUGIN_HELPER = 224,
            I_AM_STAND_ALONE_HELPER = 225,
            I_AM_READER = 226,
            I_AM_USELESS = 227
        };


        ///<summary>
        ///Parameter passed when starting it. Initialized to non-sense value
        ///</summary>
        public enum CommandParameter
        {
            /// <summary>
            /// Value set by the constructor and restored by PrepareFirstShellWorkItem whenever the
            /// work item cannot be read, so in both cases the startup routing lands on Home.
            /// </summary>
            COMMANDPARAM_IS_TCHOME = 0,
            /// <summary>
            /// Set by PrepareFirstShellWorkItem before it fetches the work item; it survives only
            /// if that fetch reports TBGUI_SUCCESS.
            /// </summary>
            COMMANDPARAM_IS_TCSHELL = 444,
            /// <summary>
            /// Set by PrepareFirstExchangeWorkItem; DoShellWorkItemsOnStart then opens TBList, and
            /// NavToShellWorkItems does too when there is no first work item.
            /// </summary>
            COMMANDPARAM_IS_TCEXCAHNGE = 555
        };

        /// <summary>
        /// History entries are made by casting ViewModelBase.UCName (a UCNameEnum) to ViewID, and
        /// the cast converts by numeric value, so these members must keep the same values as the
        /// matching UCNameEnum members for back and forward to reach the intended view.
        /// </summary>
        public enum ViewID // Also referenced by the command line
        {
            /// <summary>
            /// NavTo's switch has no case for None, so NavTo(None) only re-enables the Settings,
            /// Backward and Forward buttons and changes no view.
            /// </summary>
            None,
            Home,
            TBList,
            TBDetails,
            InvitedTBDetails,
            MemberList,
            MemberDetails,
            NewTB,
            NewTBCreated,
            WelcomeOutlook,
            Welcome,
            Gmail,
            SMTP,
            Settings,
            WelcomeSelection,
            Authentication

        };
        #region ATTRIBUTES_PLUGIN

        public class tbmgrMainPlugin
        {
            public string _mesg;
            ObservableCollection<NotificationRepository> _notifications;
            public ObservableCollection<NotificationRepository> Notifications
            {
                get
                {
                    return this._notifications;
                }
            }
        }

        #endregion ATTRIBUTES_PLUGIN

        #region ATTRIBUTES_GLOBAL

        /// <summary>
        /// Startup routing reads it in DoShellWorkItemsOnStart and NavToShellWorkItems; only the
        /// constructor and the two Prepare methods write it.
        /// </summary>
        private CommandParameter _commandParameter;   //1) Parameter passed. 2) Any error met within DoShellWorkItemsOnStart()

        /// <summary>
        /// Filled only by PrepareFirstShellWorkItem through an out parameter and null otherwise;
        /// NavToShellWorkItems tests it for null before switching on its type, while
        /// DoShellWorkItemsOnStart reads it only in the TCSHELL branch.
        /// </summary>
        private dBWorkItem _firstWorkItemOnLaunch;
        

        /// <summary>
        /// Stays null if the executing assembly reports no name.
        /// </summary>
        private string _assemblyName;

        private ProductType _ProductType;

        private tbmgrMainPlugin _plugin;

        /// <summary>
        /// Created in PostInit, so PostInit must run before any navigation, CanGoBackward or
        /// BackWardClear, because each of these dereferences the stack.
        /// </summary>
        private Stack<ViewID> _BackwardList;

        /// <summary>
        /// NavToEvent and ViewUC_NewTBCreated clear this whenever they push a new entry on the
        /// backward stack, so it holds only views left through NavBackward.
        /// </summary>
        private Stack<ViewID> _ForwardList;

        /// <summary>
        /// SetInitialWindowsAuthSettings normalizes this to 0 or 1: any stored setting other than 1
        /// counts as off.
        /// </summary>
        private int _AuthenON;
        /// <summary>
        /// Falls back to 15 when the read fails or yields 0; StartUpWindowsAuthentication compares
        /// it with 60 to decide whether authentication runs at startup.
        /// </summary>
        private int _Authentimeout;
        #region ATTRIBUTES_Service

        /// <summary>
        /// Bound first in the constructor because the product-type test, and later InstallDirPath
        /// and OurUglyUI, call into it.
        /// </summary>
        private TBProxy _TBProxy;
        private LocalizationService _LocalizationService;
        private CommandLineServices _CommandLineService;
        private TBEventService _TBEventService;
        
        private UserPreferences _userPrefs;
        
        /// <summary>
        /// Read once in the constructor from the localization service; it does not follow a later
        /// culture change.
        /// </summary>
        private string _ProductName;
        private MesgBox _MesgBox;
        private OutlookService _OutlookService;
        private OAuthContactService _OAuthContactService;
        private HelpService _HelpService;
        /// <summary>
        /// Bound in the constructor, before the services in Init; StartUpWindowsAuthentication
        /// calls Show on it through WindowsAuthenticate.
        /// </summary>
        private DPWinAuth _DpWinAuth;
        private HPUsageTrackingService _HPUsageTrackingService;
        private WinAuthService _WinAuthService;
        private VMService _VMService;
        #endregion ATTRIBUTES_Service
        
        /// <summary>
        /// Init sets it false and nothing else in this class writes it; IsMainViewStillStyleWindow
        /// exposes it read-only.
        /// </summary>
        bool _isMainViewStillStyleWindow;// non-sense to create a StyleWindow if already success in current view
        
        /// <summary>
        /// Init sets it true; afterwards only the public setter changes it.
        /// </summary>
        private bool _isFirstInstanceGotAnExchange;

        /// <summary>
        /// Filled lazily by the first InstallDirPath read that finds it null.
        /// </summary>
        private string _installPath;

        /// <summary>
        /// Filled lazily by the first OurUglyUI read that finds it null.
        /// </summary>
        private string _ourUglyUILocation;

        /// <summary>
        /// Init sets it false; afterwards only the BailOutNow setter changes it.
        /// </summary>
        private bool _bailOutNow;//true: Current instance concludes that it has violated the rule of only 1 instance
        private bool _mailSent; 
        /// <summary>
        /// When true, Close shuts down the whole application instead of doing nothing.
        /// </summary>
        private bool _firstTimeRun;
        private bool _hppcfirstTimeRun;
        /// <summary>
        /// True from construction until UpdateUserControlView binds a view whose UCName is not
        /// Authentication.
        /// </summary>
        private bool _justLaunchedTCSA;
        
        

        

        private string _NewTCName;

        /// <summary>
        /// RemoveFolderFromTB and RemoveFileFromTB read it to resume that view model's listeners
        /// after the on-demand authentication dialog closes.
        /// </summary>
        private ViewModelBase _currentViewModel;

        private bool _hasWinAuthListener;
        #endregion ATTRIBUTES_GLOBAL

        #region UI_OBJECT

        /// <summary>
        /// Uses right-to-left layout only when the culture string equals "ar" or "he" exactly; any
        /// other string, including a region-qualified form such as "ar-SA", gives left-to-right.
        /// </summary>
        public static void setFlowDirection(ref StyleWindow view)
        {
            if ((tbmgr.Service.LocalizationService.Instance.theCurrentCulture() == "ar") || (tbmgr.Service.LocalizationService.Instance.theCurrentCulture() == "he"))
            {
                view.FlowDirection = FlowDirection.RightToLeft;
            }
            else
            {
                view.FlowDirection = FlowDirection.LeftToRight;
            }
        }

        /// <summary>
        /// The single main window made by CreateApplicationMainWindow; in-window navigation never
        /// creates a new window and only swaps this window's DataContext.
        /// </summary>
        StyleWindow _view;
        /// <summary>
        /// View model most recently chosen by a ViewUC_ method; UpdateUserControlView binds it to
        /// _view.
        /// </summary>
        ViewModelBase _vm;

        #endregion UI_OBJECT

        #region UI_WINDOW

        /// <summary>
        /// Window used as owner for the authentication dialog and as the ownership test in
        /// OpenLicense; OpenLicense swaps it for the license window, and UpdateUserControlView
        /// resets it to the mother view.
        /// </summary>
        private StyleWindow _theCurrentRunningWindow;
        /// <summary>
        /// Also becomes Application.Current.MainWindow; AddFolder disables it while the folder
        /// browser is open.
        /// </summary>
        private StyleWindow _theMotherView; //It is the main webview. CloseWindowByCode==false means it is the target to close.

        #endregion UI_WINDOW

        #region UI_TIMER

        /// <summary>
        /// Supplied by SetAppTimer; WindowsAuthenticationOnDemand stops it while its modal dialog
        /// is open and starts it again afterwards.
        /// </summary>
        private System.Timers.Timer _tbmgrAppTimer;

        #endregion UI_TIMER


        /////////////////////////////////////////////////////////////////////////////////////////

        //AppHelper constructor

        public AppHelper()
        {

            // Starting at TCHOME means that, if neither Prepare method is called, the startup
            // routing opens Home.
            _commandParameter = AppHelper.CommandParameter.COMMANDPARAM_IS_TCHOME;
            _justLaunchedTCSA = true;

            _TBProxy = TBProxy.Instance;
            // The proxy receives this instance before anything else, because the GetDPPath call in
            // the product-type test below goes through it.
            _TBProxy.Init(this);

            // GetExecutingAssembly returns the assembly that contains AppHelper, which may differ
            // from the host executable.
            string thisAssemblyName = Assembly.GetExecutingAssembly().GetName().Name;

            if (thisAssemblyName != null)
            {
                _assemblyName = thisAssemblyName;

            }

            _ProductType = ProductType.I_AM_UNKNOWN;

            // ToLower makes the test case-insensitive, so "TbMgr" also matches; GetDPPath
            // returning true gives I_AM_USELESS and false gives I_AM_STAND_ALONE, and the location
            // it writes into appDataLocation is discarded. Example: assembly "tbmgr" with
            // GetDPPath false gives I_AM_STAND_ALONE; any other assembly name keeps I_AM_UNKNOWN.
            if (thisAssemblyName.ToLower().Equals("tbmgr"))
            {
                string appDataLocation = "";
                _ProductType = _TBProxy.GetDPPath(ref appDataLocation) ? ProductType.I_AM_USELESS : ProductType.I_AM_STAND_ALONE;
            }


            //////////////////////////////////////////////////////////////////////////

            //First GetString from _LocalizationService OR GetError from MesgBox, must have ONLY ONE Instance, or LocalizationMgr will be instantiated twice!!!
            //First GetString from _LocalizationService OR GetError from MesgBox. Must have ONLY ONE Instance. or LocalizationMgr will be instantiated twice!!!

            _LocalizationService = LocalizationService.Instance;

            _ProductName = LocalizationService.GetString("SettingUC_About_ProductName");

            // Each AppHelper creates its own preferences object instead of taking a shared
            // instance.
            _userPrefs = new UserPreferences();

            _plugin = new AppHelper.tbmgrMainPlugin();


            _DpWinAuth = DPWinAuth.Instance;
            // DPWinAuth gets this instance here in the constructor, earlier than the services
            // bound in Init and PostInit.
            _DpWinAuth.Init(this);

        }

        /////////////////////////////////////////////////////////////////////////////////////////

        public void CreateApplicationMainWindow()
        {
            // A new main window is created on every call; Application.Current.MainWindow,
            // _theMotherView and the current running window all point at it afterwards.
            _view = new View.TCMRWindow();
            Application.Current.MainWindow = _view;
            _theMotherView = _view;
            _theCurrentRunningWindow = _theMotherView;

            _view.ShowInTaskbar = true;
            _view.ShowActivated = true;
            // Because the window starts minimized, the minimized check in UpdateUserControlView
            // maximizes it when the first view is bound.
            _view.WindowState = WindowState.Minimized;//Suppress view at the beginning

            // Showing it while minimized puts it in the taskbar before any view model is bound;
            // UpdateUserControlView returns early until _view is set, so this call must precede
            // navigation for anything to appear.
            _view.Show();
        }

        /////////////////////////////////////////////////////////////////////////////////////////

        public void Init()
        {
            /// For /onstart & /onstackend, TCSystemTray sends command much faster than backgroundCS.exe does
            /// We need to delay here, so the windows auto authentication can be popup after tbwebservices registry is finished.
            /// Otherwise, BackgroundCS will execute DoShellworkItems() before TCsystemtray finished the registry access.
            int sleep = TBProxy.GetSleepValue(@"SOFTWARE\MellaDor\HP Trust Circles", @"SleepMS1");
            // When the first registry path yields zero or less, the Wow6432Node path is tried; if
            // both yield zero or less, no pause happens. Example: no value under the first key and
            // 500 under the second gives a 500 ms pause.
            if (sleep <= 0)
            {
                sleep = TBProxy.GetSleepValue(@"SOFTWARE\Wow6432Node\MellaDor\HP Trust Circles", @"SleepMS1");  // support old version
            }
            if (sleep > 0)
            {
                // Thread.Sleep blocks the calling thread for the whole interval, so every step
                // after it in Init waits too.
                System.Threading.Thread.Sleep(sleep);
            }
            /// End of delay

            _isMainViewStillStyleWindow = false;
            _isFirstInstanceGotAnExchange = true;
            _bailOutNow = false;

            // From here on the services are bound in a fixed order, and each except TBEventService
            // gets this instance through Init.
            _TBEventService = TBEventService.Instance;

            _CommandLineService = CommandLineServices.Instance;
            _CommandLineService.Init(this);

            _HelpService = HelpService.Instance;
            _HelpService.Init(this);

            
            _MesgBox = MesgBox.Instance;
            // MesgBox is bound here, so the confirmation and error dialogs used by CancelNewTB,
            // AddFolder and the shell removal methods need Init to have run.
            _MesgBox.Init(this);

            _WinAuthService = WinAuthService.Instance;
            _WinAuthService.Init(this);

            _VMService = VMService.Instance;
            // VMService supplies every view model the ViewUC_ methods and
            // WindowsAuthenticationOnDemand load, so navigation also depends on Init.
            _VMService.Init(this);





            /////////////////////////////////////////////////////
        }


        /// <summary>
        /// Must run after Init: it binds the remaining services, creates the history stacks, logs a
        /// usage event and loads the authentication settings through SetInitialWindowsAuthSettings.
        /// </summary>
        public void PostInit()
        {
            #region POSTINIT


            /////////////////////////////////////////////////////

            _OutlookService = OutlookService.Instance;
            _OAuthContactService = OAuthContactService.Instance;
            _OAuthContactService.Init(this);
            _HPUsageTrackingService = HPUsageTrackingService.Instance;
            // OutlookService is only fetched, while OAuthContactService and HPUsageTrackingService
            // also get this instance through Init.
            _HPUsageTrackingService.Init(this);

            /////////////////////////////////////////////////////

            _BackwardList = new Stack<ViewID>();
            // Fresh stacks are created on each call, so calling PostInit again discards any
            // existing back and forward history.
            _ForwardList = new Stack<ViewID>();

            ////////////////////////////////////////////////

            ViewModelBase.UCName = UCNameEnum.None;


            /////////////////////////////////////HP SAUSAGE

            if (HPUsageTrackingService != null)
            {
                // Logs the D_1 usage type with the service's enD_1_SUCCESS value as text; the null
                // check on the property guards against a missing service instance.
                this.HPUsageTrackingService.LogUsage(enDAttrinbuteAppUsageType.D_1, this.HPUsageTrackingService.enD_1_SUCCESS.ToString());
            }
            ///

            SetInitialWindowsAuthSettings();

            #endregion POSTINIT

        }

        #region PROPERTIES

        public string AssemblyName
        {
            get
            {
                return _assemblyName;
            }
        }

        public bool CloseWindowByCode
        {
            get;
            set;
        }

        public ProductType TBProductType
        {
            get
            {
                return _ProductType;
            }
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

        public UserPreferences UserPrefs
        {
            get
            {
                return _userPrefs;
            }
        }

        public VMService VMservice
        {
            get
            {
                return _VMService;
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

        public WinAuthService WinAuthenticationService
        {
            get
            {
            return _WinAuthService;
            }
        }

        public tbmgrMainPlugin PlugIn
        {
            get
            {
                return null;
            }
        }

        public CommandParameter CommandLineParameter
        {
            get
            {
                return this._commandParameter;
            }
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
            get
            {
                return _ProductName;
            }
        }

        public string NewTCName
        {
            get
            {
                return _NewTCName;
            }
            set
            {
                _NewTCName = value;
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

        public StyleWindow TheMotherView
        {
            get
            {
                return _theMotherView;
            }
        }

        public string InstallDirPath
        {
            get
            {
                // When the proxy leaves the path null, each later read asks the proxy again
                // instead of caching a value.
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

        public bool CanGoBackward
        {
            get
            {
                // Needs PostInit to have created the stack; the same holds for CanGoForward.
                return !(_BackwardList.Count == 0);
            }
        }

        public bool CanGoForward
        {
            get
            {
                return !(_ForwardList.Count == 0);
            }
        }

        public int Authentimeout
        {
            get
            {
                return _Authentimeout;
            }
            set
            {
                _Authentimeout = value;
            }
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

        public bool JustLaunchedTCSA
        {
            get
            {
                return _justLaunchedTCSA;
            }
            set
            {
                _justLaunchedTCSA = value;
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

        public ViewModelBase CurrentVM
        {
            get
            {
                return this._currentViewModel;
            }
            set
            {
                _currentViewModel = value;
            }
        }

        public string UserFullNameEmail
        {
            get;
            set;
        }

        public string OurUglyUI
        {
            get
            {
                // Same lazy pattern as InstallDirPath: the proxy is asked only while the cached
                // value is still null.
                if (_ourUglyUILocation == null && TBProxy != null)
                {
                    TBProxy.GetOurUglyUILocation(ref _ourUglyUILocation);
                }
                return _ourUglyUILocation;
            }
        }
        #endregion PROPERTIES

        

        ///////////////// NAVIGATION PART /////////////////////////////////////////////////////////////////////////////////////////////////

        //Navigation part
        #region NAVIGATION_PART

        #region NAV_BACK_AND_FORWARD
        public void NavBackward()
        {
            // Gives the user a chance to keep a started new TB draft; if they decline leaving, the
            // history stacks stay untouched.
            if (CancelNewTB())
                return;
            if (_BackwardList.Count == 0)
                return;

            // The current view goes onto the forward stack before the target is popped, so
            // NavForward can return to it. Example: backward [Home], current TBList gives forward
            // [TBList], backward [] and the Home view.
            _ForwardList.Push((ViewID)ViewModelBase.UCName);
            // With UCName reset to None, NavToEvent in the destination's ViewUC_ method pushes
            // nothing onto the backward stack, and the destination's CancelNewTB check cannot
            // prompt again because UCName is no longer NewTB.
            ViewModelBase.UCName = UCNameEnum.None; //This is to make sure, no cancelation for back, because we just publish one this like this.
            var to = _BackwardList.Pop();
            NavTo(to);
        }

        public void NavForward()
        {
            if (CancelNewTB())
                return;
            if (_ForwardList.Count == 0)
                return;
            // Mirror of NavBackward: the current view moves to the backward stack, and the UCName
            // reset stops NavToEvent from pushing it a second time.
            _BackwardList.Push((ViewID)ViewModelBase.UCName);
            ViewModelBase.UCName = UCNameEnum.None;
            var to = _ForwardList.Pop();
            NavTo(to);
        }
        #endregion NAV_BACK_AND_FORWARD

        #region AppHelper.NavTo
        public void NavToCSHome()
        {
        }

        /// <summary>
        /// Has no effect unless FirstTimeRun is true.
        /// </summary>
        public void Close()
        {
            // If this the first time run, should be closed whole program.
            if (FirstTimeRun)
            {
                // Shutdown ends the whole WPF application, not just the current window.
                Application.Current.Shutdown();
            }
        }
        #endregion AppHelper.NavTo

        #region UPDATE_VIEW

        /// <summary>
        /// Every ViewUC_ method ends here. If _view is still null, the method returns after the
        /// caller has already changed the static ViewModelBase values, so the window state and
        /// those values can differ.
        /// </summary>
        void UpdateUserControlView()
        {
            if (null == _view)
            {
                return;
            }

            // JustLaunchedTCSA stays true while the Authentication page is the one shown, and is
            // cleared by the first other view.
            if (ViewModelBase.UCName != UCNameEnum.Authentication)
            {
                JustLaunchedTCSA = false;
            }

            _view.DataContext = _vm;
            // Any window swapped in by OpenLicense is replaced here by the mother view, because
            // the mother view is where the new view model is bound.
            _theCurrentRunningWindow = _theMotherView;

            if (_view.WindowState == WindowState.Minimized)
            {
                //View can be minimized in last season,restore it 
                _view.WindowState = WindowState.Maximized;
            }
        }
        #endregion UPDATE_VIEW

        #region VIEWUC

        /// <summary>
        /// Do not mark this view to Backward list, because its invisible.
        /// </summary>
        void ViewUC_Welcome()
        {
            if (CancelNewTB())
                return;
            // Most ViewUC_ methods follow this order: the CancelNewTB check, NavToEvent to record
            // the outgoing view, loading the view model, setting the static chrome values and then
            // UpdateUserControlView. NavToEvent must run before UCName is overwritten, because it
            // records the old UCName.
            NavToEvent();
            // VMService hands back the same view model on every visit, so OnLoadVM is what
            // refreshes it; this view never passes on a navigation argument.
            _vm = _VMService.WelcomeVM;
            _vm.OnLoadVM(null);

            ViewModelBase.HelpEntryCode = "1003";

            ViewModelBase.SearchBoxVisibility = Visibility.Collapsed;
            ViewModelBase.UCName = UCNameEnum.Welcome;


            ViewModelBase.RES_Breadcrumbs_CurrentPageName = LocalizationService.Instance.GetString("WelcomWin_Breadcrumbs_Welcome");
            ViewModelBase.RES_Breadcrumbs_L1PageName = "";
            ViewModelBase.BreadcrumbsL0Visibility = Visibility.Collapsed;
            ViewModelBase.BreadcrumbsL1Visibility = Visibility.Collapsed;
            ViewModelBase.UserInfoVisibility = Visibility.Collapsed;
            // NavTo enabled the Settings button before dispatching; welcome-type views turn it off
            // again here.
            ViewModelBase.SettingButtonIsEnable = false;

            UpdateUserControlView();
        }
        /// <summary>
        /// Do not mark this view to Backward list, because its invisible.
        /// </summary>
        void ViewUC_WelcomeOutlook()
        {
            
            if (CancelNewTB())
                return;
            NavToEvent();

            // Same pattern as ViewUC_Welcome with the WelcomeOutlook view model; leaving this view
            // later records it on the backward stack, since NavToEvent does not exclude it.
            _vm = _VMService.WelcomeOutlookVM;
            _vm.OnLoadVM(null);

            ViewModelBase.HelpEntryCode = "1003";

            ViewModelBase.SearchBoxVisibility = Visibility.Collapsed;
            ViewModelBase.UCName = UCNameEnum.WelcomeOutlook;


            ViewModelBase.RES_Breadcrumbs_CurrentPageName = LocalizationService.Instance.GetString("WelcomWin_Breadcrumbs_Welcome");
            ViewModelBase.RES_Breadcrumbs_L1PageName = "";
            ViewModelBase.BreadcrumbsL0Visibility = Visibility.Collapsed;
            ViewModelBase.BreadcrumbsL1Visibility = Visibility.Collapsed;
            ViewModelBase.UserInfoVisibility = Visibility.Collapsed;
            ViewModelBase.SettingButtonIsEnable = false;

            UpdateUserControlView();
        }

        void ViewUC_SMTP(object o)
        {
            if (CancelNewTB())
                return;
            NavToEvent();

            _vm = _VMService.SMTPVM;
            // The navigation argument is passed through to the SMTP view model unchanged.
            _vm.OnLoadVM(o);

            ViewModelBase.HelpEntryCode = "1003";

            ViewModelBase.SearchBoxVisibility = Visibility.Collapsed;
            // Once UCName is SMTP, the next NavToEvent clears the whole backward stack instead of
            // pushing, so back cannot return here or to anything before.
            ViewModelBase.UCName = UCNameEnum.SMTP;

            ViewModelBase.RES_Breadcrumbs_CurrentPageName = LocalizationService.Instance.GetString("WelcomWin_Breadcrumbs_Welcome");
            ViewModelBase.RES_Breadcrumbs_L1PageName = "";
            ViewModelBase.BreadcrumbsL0Visibility = Visibility.Collapsed;
            ViewModelBase.BreadcrumbsL1Visibility = Visibility.Collapsed;
            ViewModelBase.UserInfoVisibility = Visibility.Collapsed;
            ViewModelBase.SettingButtonIsEnable = false;

            UpdateUserControlView();
        }

        void ViewUC_GMail(object o)
        {
            if (CancelNewTB())
                return;
            NavToEvent();

            _vm = _VMService.GmailVM;
            // Like SMTP, the argument goes straight to the view model, and leaving Gmail through
            // NavToEvent clears the backward history.
            _vm.OnLoadVM(o);

            ViewModelBase.HelpEntryCode = "1003";

            ViewModelBase.SearchBoxVisibility = Visibility.Collapsed;
            ViewModelBase.UCName = UCNameEnum.Gmail;

            ViewModelBase.RES_Breadcrumbs_CurrentPageName = LocalizationService.Instance.GetString("WelcomWin_Breadcrumbs_Welcome");
            ViewModelBase.RES_Breadcrumbs_L1PageName = "";
            ViewModelBase.BreadcrumbsL0Visibility = Visibility.Collapsed;
            ViewModelBase.BreadcrumbsL1Visibility = Visibility.Collapsed;
            ViewModelBase.UserInfoVisibility = Visibility.Collapsed;
            ViewModelBase.SettingButtonIsEnable = false;
            UpdateUserControlView();
        }

        void ViewUC_Home(object o)
        {
            if (CancelNewTB())
                return;
            NavToEvent();
            _vm = _VMService.HomeVM;
            // The argument o is ignored: the Home view model always loads with null.
            _vm.OnLoadVM(null);

            ViewModelBase.HelpEntryCode = "1001";

            ViewModelBase.SearchBoxVisibility = Visibility.Collapsed;
            ViewModelBase.UCName = UCNameEnum.Home;


            ViewModelBase.RES_Breadcrumbs_CurrentPageName = LocalizationService.Instance.GetString("Common_NavHyperL_Home");
            ViewModelBase.RES_Breadcrumbs_L1PageName = "";
            ViewModelBase.BreadcrumbsL0Visibility = Visibility.Collapsed;
            ViewModelBase.BreadcrumbsL1Visibility = Visibility.Collapsed;
            // SettingButtonIsEnable is not touched here, so it keeps the true value NavTo set.
            ViewModelBase.UserInfoVisibility = Visibility.Visible;

            UpdateUserControlView();
        }

        void ViewUC_TBList(object o)
        {
            if (CancelNewTB())
                return;
            NavToEvent();

            _vm = _VMService.TBListVM;
            // The argument, such as a shell work item from NavToShellWorkItems, goes to the TB
            // list view model; the search box is shown only for TBList and MemberList.
            _vm.OnLoadVM(o);

            ViewModelBase.HelpEntryCode = "1005";

            ViewModelBase.SearchBoxVisibility = Visibility.Visible;
            ViewModelBase.UCName = UCNameEnum.TBList;

            ViewModelBase.RES_Breadcrumbs_CurrentPageName = LocalizationService.Instance.GetString("HomeUC_Button_YourTB");
            ViewModelBase.RES_Breadcrumbs_L1PageName = "";
            ViewModelBase.BreadcrumbsL0Visibility = Visibility.Visible;
            ViewModelBase.BreadcrumbsL1Visibility = Visibility.Collapsed;
            ViewModelBase.UserInfoVisibility = Visibility.Visible;

            UpdateUserControlView();
        }

        void ViewUC_TBDetails(object o)
        {
            if (CancelNewTB())
                return;
            NavToEvent();

            _vm = _VMService.TBDetailsVM;
            _vm.OnLoadVM(o);

            ViewModelBase.HelpEntryCode = "1001";

            ViewModelBase.SearchBoxVisibility = Visibility.Collapsed;
            ViewModelBase.UCName = UCNameEnum.TBDetails;


            ViewModelBase.RES_Breadcrumbs_CurrentPageName = LocalizationService.Instance.GetString("MemberDetailWin_NavHistory_MemDetails");
            // A detail page uses two breadcrumb levels, so L1 names the TB list it belongs under
            // and both breadcrumb levels are visible.
            ViewModelBase.RES_Breadcrumbs_L1PageName = LocalizationService.Instance.GetString("HomeUC_Button_YourTB");
            ViewModelBase.BreadcrumbsL0Visibility = Visibility.Visible;
            ViewModelBase.BreadcrumbsL1Visibility = Visibility.Visible;
            ViewModelBase.UserInfoVisibility = Visibility.Visible;
            UpdateUserControlView();
        }

        void ViewUC_InvitedTBDetails(object o)
        {
            if (CancelNewTB())
                return;
            NavToEvent();
            _vm = _VMService.InvitedTBDetailsVM;
            // Same layout as TBDetails but with the invited-TB view model, which receives the
            // argument unchanged.
            _vm.OnLoadVM(o);

            ViewModelBase.HelpEntryCode = "1001";

            ViewModelBase.SearchBoxVisibility = Visibility.Collapsed;
            ViewModelBase.UCName = UCNameEnum.InvitedTBDetails;

            ViewModelBase.RES_Breadcrumbs_CurrentPageName = LocalizationService.Instance.GetString("MemberDetailWin_NavHistory_MemDetails");
            ViewModelBase.RES_Breadcrumbs_L1PageName = LocalizationService.Instance.GetString("HomeUC_Button_YourTB");
            ViewModelBase.BreadcrumbsL0Visibility = Visibility.Visible;
            ViewModelBase.BreadcrumbsL1Visibility = Visibility.Visible;
            ViewModelBase.UserInfoVisibility = Visibility.Visible;
            UpdateUserControlView();
        }

        void ViewUC_MemberList(object o)
        {
            if (CancelNewTB())
                return;
            NavToEvent();

            _vm = _VMService.MemberListVM;
            // As with Home, the argument is ignored and the member list loads with null.
            _vm.OnLoadVM(null);

            ViewModelBase.HelpEntryCode = "1009";

            ViewModelBase.SearchBoxVisibility = Visibility.Visible;
            ViewModelBase.UCName = UCNameEnum.MemberList;

            ViewModelBase.RES_Breadcrumbs_CurrentPageName = LocalizationService.Instance.GetString("Common_Label_Members");
            ViewModelBase.RES_Breadcrumbs_L1PageName = "";
            ViewModelBase.BreadcrumbsL0Visibility = Visibility.Visible;
            ViewModelBase.BreadcrumbsL1Visibility = Visibility.Collapsed;
            ViewModelBase.UserInfoVisibility = Visibility.Visible;

            UpdateUserControlView();
        }

        void ViewUC_MemberDetails(object o)
        {
            if (CancelNewTB())
                return;
            NavToEvent();

            _vm = _VMService.MemberDetailsVM;
            // Back and forward call NavTo without an argument, so a null o falls back to the m
            // field of MemberListVM for those moves.
            if (o == null)
                o = _VMService.MemberListVM.m;// for back/forward
            _vm.OnLoadVM(o);

            ViewModelBase.HelpEntryCode = "1001";

            ViewModelBase.SearchBoxVisibility = Visibility.Collapsed;
            ViewModelBase.UCName = UCNameEnum.MemberDetails;


            ViewModelBase.RES_Breadcrumbs_CurrentPageName = LocalizationService.Instance.GetString("MemberDetailWin_NavHistory_MemDetails");
            ViewModelBase.RES_Breadcrumbs_L1PageName = LocalizationService.Instance.GetString("Common_Label_Members");
            ViewModelBase.BreadcrumbsL0Visibility = Visibility.Visible;
            ViewModelBase.BreadcrumbsL1Visibility = Visibility.Visible;
            ViewModelBase.UserInfoVisibility = Visibility.Visible;
            UpdateUserControlView();
        }

        /// <summary>
        /// There is no CancelNewTB check here, so moving from one NewTB view to another, for
        /// example for a second encrypt work item, reloads the view model without asking about the
        /// current draft.
        /// </summary>
        void ViewUC_NewTB(object o)
        {
            NavToEvent();

            _vm = _VMService.NewTBVM;
            _vm.OnLoadVM(o);

            ViewModelBase.HelpEntryCode = "1005";

            ViewModelBase.SearchBoxVisibility = Visibility.Collapsed;
            ViewModelBase.UCName = UCNameEnum.NewTB;

            ViewModelBase.RES_Breadcrumbs_CurrentPageName = LocalizationService.Instance.GetString("NewTBWin_NavHistory_NewTB");
            ViewModelBase.RES_Breadcrumbs_L1PageName = "";
            ViewModelBase.BreadcrumbsL0Visibility = Visibility.Visible;
            ViewModelBase.BreadcrumbsL1Visibility = Visibility.Collapsed;
            ViewModelBase.UserInfoVisibility = Visibility.Visible;

            UpdateUserControlView();
        }

        void ViewUC_NewTBCreated(object o)
        {
            // Records history itself instead of calling NavToEvent: the exclusion list is the
            // same, but there is no SMTP or Gmail branch, so leaving those views pushes them
            // instead of clearing the stack. There is also no CancelNewTB check, so finishing a
            // draft reaches this view without a prompt.
            if ((ViewModelBase.UCName != UCNameEnum.WelcomeSelection) &&
                (ViewModelBase.UCName != UCNameEnum.Authentication) &&
                (ViewModelBase.UCName != UCNameEnum.NewTBCreated) &&
                (ViewModelBase.UCName != UCNameEnum.None))
            {
                _BackwardList.Push((ViewID)ViewModelBase.UCName);
                _ForwardList.Clear(); //Clear NextStack
            }

            _vm = _VMService.NewTBCreatedVM;
            _vm.OnLoadVM(o);

            ViewModelBase.HelpEntryCode = "1001";

            ViewModelBase.SearchBoxVisibility = Visibility.Collapsed;
            ViewModelBase.UCName = UCNameEnum.NewTBCreated;

            // The page name is the two localized strings joined with " : ".
            ViewModelBase.RES_Breadcrumbs_CurrentPageName = LocalizationService.Instance.GetString("NewTBWin_NavHistory_NewTB") + " : " + LocalizationService.Instance.GetString("NewTBCreatedWin_NavHistory_NewTBCompleted");
            ViewModelBase.RES_Breadcrumbs_L1PageName = "";
            ViewModelBase.BreadcrumbsL0Visibility = Visibility.Visible;
            ViewModelBase.BreadcrumbsL1Visibility = Visibility.Collapsed;
            ViewModelBase.UserInfoVisibility = Visibility.Visible;

            UpdateUserControlView();
        }

        void ViewUC_Settings()
        {
            if (CancelNewTB())
                return;
            NavToEvent();// Settings view needs some CurrentWindow for invocation, hard code it here

            _vm = _VMService.SettingsVM;
            _vm.OnLoadVM(null);
            // The Settings view model gets the main window as CurrentView after it is loaded.
            _vm.CurrentView = _view;
            ViewModelBase.HelpEntryCode = "1017";

            ViewModelBase.SearchBoxVisibility = Visibility.Collapsed;
            ViewModelBase.UCName = UCNameEnum.Settings;


            ViewModelBase.RES_Breadcrumbs_CurrentPageName = LocalizationService.Instance.GetString("HomeUC_Button_Preferences");
            ViewModelBase.RES_Breadcrumbs_L1PageName = "";
            ViewModelBase.BreadcrumbsL0Visibility = Visibility.Visible;
            ViewModelBase.BreadcrumbsL1Visibility = Visibility.Collapsed;
            ViewModelBase.SettingButtonIsEnable = false;
            ViewModelBase.UserInfoVisibility = Visibility.Visible;

            UpdateUserControlView();
        }

        /// <summary>
        /// Neither CancelNewTB nor NavToEvent runs, so the outgoing view is not recorded and the
        /// forward stack is kept.
        /// </summary>
        void ViewUC_WelcomeSelection()
        {
            _vm = _VMService.WelcomeSelectionVM;
            _vm.OnLoadVM(null);

            ViewModelBase.HelpEntryCode = "1001";

            ViewModelBase.SearchBoxVisibility = Visibility.Collapsed;
            ViewModelBase.UCName = UCNameEnum.WelcomeSelection;


            ViewModelBase.RES_Breadcrumbs_CurrentPageName = LocalizationService.Instance.GetString("WelcomWin_Breadcrumbs_Welcome");
            ViewModelBase.RES_Breadcrumbs_L1PageName = "";
            ViewModelBase.BreadcrumbsL0Visibility = Visibility.Collapsed;
            ViewModelBase.BreadcrumbsL1Visibility = Visibility.Collapsed;
            ViewModelBase.SettingButtonIsEnable = false;
            ViewModelBase.UserInfoVisibility = Visibility.Collapsed;

            UpdateUserControlView();
        }

        /// <summary>
        /// Like WelcomeSelection, it records no history; this view alone sets
        /// AuthenticationUCvisibility to Visible.
        /// </summary>
        void ViewUC_Authentication()
        {
            _vm = _VMService.AuthenticationVM;
            _vm.OnLoadVM(null);

            ViewModelBase.HelpEntryCode = "1001";

            ViewModelBase.SearchBoxVisibility = Visibility.Collapsed;
            ViewModelBase.UCName = UCNameEnum.Authentication;

            ViewModelBase.RES_Breadcrumbs_CurrentPageName = LocalizationService.Instance.GetString("WelcomWin_Breadcrumbs_Welcome");
            ViewModelBase.RES_Breadcrumbs_L1PageName = "";
            ViewModelBase.BreadcrumbsL0Visibility = Visibility.Collapsed;
            ViewModelBase.BreadcrumbsL1Visibility = Visibility.Collapsed;
            ViewModelBase.UserInfoVisibility = Visibility.Visible;
            ViewModelBase.SettingButtonIsEnable = false;
            ViewModelBase.AuthenticationUCvisibility = Visibility.Visible;

            UpdateUserControlView();
        }
        #endregion VIEWUC

        #region NAVIGATION_PROCESS

        /// <summary>
        /// Leaving SMTP or Gmail empties the backward stack and pushes nothing; WelcomeSelection,
        /// Authentication, NewTBCreated and None are never pushed. Example: at TBList, going to
        /// TBDetails pushes TBList and clears the forward stack.
        /// </summary>
        void NavToEvent()
        {
            //if UCName have been setting, then fire back
            if (ViewModelBase.UCName == UCNameEnum.SMTP ||  ViewModelBase.UCName == UCNameEnum.Gmail)
            { 
                _BackwardList.Clear();
                return;
            }

            if ((ViewModelBase.UCName != UCNameEnum.WelcomeSelection) &&
                (ViewModelBase.UCName != UCNameEnum.Authentication) &&
                (ViewModelBase.UCName != UCNameEnum.NewTBCreated) &&
                (ViewModelBase.UCName != UCNameEnum.None))
            {
                _BackwardList.Push((ViewID)ViewModelBase.UCName);
                _ForwardList.Clear(); //Clear NextStack
            }
        }
        #endregion NAVIGATION_PROCESS

        #region CANCEL_NEW_TB 
          
        /// <returns> True: Cancel to navigate. False: navigate is ok. </returns>
        public bool CancelNewTB()
        {
            bool cancel = false;
            // Prompts only when the NewTB view is the current one; every other view returns false
            // at once.
            if (ViewModelBase.UCName == UCNameEnum.NewTB)
            {
                bool isConfirmationNeeded = false;
                bool isFirstConfirmation = true;

                // Check if the current proccess of creating TB has started already
                if (!(_VMService.NewTBVM.Name == ""
                    && _VMService.NewTBVM.MembersList.Count == 0
                    && _VMService.NewTBVM.FoldersList.Count == 0))
                {
                    // The prompt appears only when this setting comes back false; when it comes
                    // back true, navigation goes ahead and the draft fields stay as they are.
                    TBProxy.GetMessageBoxConfirmationSetting(out isConfirmationNeeded);
                    if (!isConfirmationNeeded)
                    {
                        // Yes empties the draft so the next NewTB visit starts blank; No sets
                        // cancel, and the caller then stays on NewTB.
                        isFirstConfirmation = MesgBox.ShowConfirmation(LocalizationService.GetString("NewTBVM_Msg_CancelTB"));
                        if (isFirstConfirmation == true)
                        {
                            _VMService.NewTBVM.Name = "";
                            _VMService.NewTBVM.MembersList.Clear();
                            _VMService.NewTBVM.FoldersList.Clear();
                        }
                        else
                        {
                            cancel = true;
                        }
                    }
                }
            }
            return cancel;
        }
        #endregion CANCEL_NEW_TB

        public void NavTo(ViewID ToViewID, object o = null, bool notInHistory = false)
        {
            TcDebug.Start();
            {
                // These flags are reset before every dispatch, so a view that turns Settings off
                // does it after this; Backward and Forward are enabled whatever the stacks hold.
                ViewModelBase.SettingButtonIsEnable = true;
                ViewModelBase.BackwardIsenabled = true;
                ViewModelBase.ForwardIsenabled = true;
            }

            // Values with no case here, including None, show no view and touch no history.
            switch (ToViewID)
            {
                case ViewID.Welcome:
                    TcDebug.WriteLine("ViewUC_Welcome");
                    ViewUC_Welcome();
                    break;
                case ViewID.WelcomeOutlook:
                    TcDebug.WriteLine("ViewUC_WelcomeOutlook");
                    ViewUC_WelcomeOutlook();
                    break;
                case ViewID.SMTP:
                    TcDebug.WriteLine("ViewUC_SMTP");
                    ViewUC_SMTP(o);
                    break;

                case ViewID.Gmail:
                    TcDebug.WriteLine("ViewUC_GMail");
                    ViewUC_GMail(o);
                    break;

                case ViewID.Home:
                    TcDebug.WriteLine("ViewUC_Home");
                    ViewUC_Home(o);
                    break;

                case ViewID.TBList:
                    TcDebug.WriteLine("ViewUC_TBList");
                    ViewUC_TBList(o);
                    break;

                case ViewID.TBDetails:
                    TcDebug.WriteLine("ViewUC_TBDetails");
                    ViewUC_TBDetails(o);
                    break;

                case ViewID.InvitedTBDetails:
                    TcDebug.WriteLine("ViewUC_InvitedTBDetails");
                    ViewUC_InvitedTBDetails(o);
                    break;

                case ViewID.MemberList:
                    TcDebug.WriteLine("ViewUC_MemberList");
                    ViewUC_MemberList(o);
                    break;

                case ViewID.MemberDetails:
                    TcDebug.WriteLine("ViewUC_MemberDetails");
                    ViewUC_MemberDetails(o);
                    break;

                case ViewID.NewTB:
                    TcDebug.WriteLine("ViewUC_NewTB");
                    ViewUC_NewTB(o);
                    break;

                case ViewID.NewTBCreated:
                    TcDebug.WriteLine("ViewUC_NewTBCreated");
                    ViewUC_NewTBCreated(o);
                    break;

                case ViewID.Settings:
                    TcDebug.WriteLine("ViewUC_Settings");
                    ViewUC_Settings();
                    break;

                case ViewID.WelcomeSelection:
                    TcDebug.WriteLine("ViewUC_WelcomeSelection");
                    ViewUC_WelcomeSelection();
                    break;

                case ViewID.Authentication:
                    TcDebug.WriteLine("ViewUC_Authentication");
                    ViewUC_Authentication();
                    break;
            }
            
            TcDebug.End();
        }

        #region NAV_TO_VIEWUC

        /// <summary>
        /// Clears the backward navigation history.
        /// </summary>
        public void BackWardClear()
        {
            _BackwardList.Clear();
        }
        #endregion NAV_TO_VIEWUC

        #region NAV_LICENSE

        public void OpenLicense(LicenseViewReason reason)
        {
            // Each call builds a new license window and view model, which keeps no state from one
            // call to the next.
            var licenseView = new View.LicenseWindow();
            var vm = new LicenseViewModel(this, reason);
            vm.LicenseView = licenseView;
            licenseView.DataContext = vm;
            licenseView.SizeToContent = SizeToContent.Height;

           // An owner is set only if the current view exists, has content and is active, so a
           // minimized or inactive main window does not become the dialog's owner.
           if (TheCurrentRunningView != null && TheCurrentRunningView.Content != null && TheCurrentRunningView.IsActive)
            {
                licenseView.Owner = TheCurrentRunningView;
            }// set Owner only when the owner exists to fix issue, that license maximize window to 
            // the top level.

            var lastrunningView = TheCurrentRunningView;
            // While the modal dialog runs, the license window is the current running view, so code
            // looking for the current view finds it; the previous value is restored once
            // ShowDialog returns.
            TheCurrentRunningView = licenseView;
            licenseView.ShowDialog();
            TheCurrentRunningView = lastrunningView;
        }

        #endregion NAV_LICENSE
        public bool IsMainViewStillStyleWindow
        {
            get
            {
                return _isMainViewStillStyleWindow;
            }
        }

        #region NAV_USING_STYLEVIEW
        /// <summary>
        /// Copies the size, position and window state of one window onto another; there is no
        /// caller in this class.
        /// </summary>
        void SetWindowSize(StyleWindow fromView, StyleWindow toView)
        {
            toView.Height = fromView.Height;
            toView.Width = fromView.Width;
            toView.Top = fromView.Top;
            toView.Left = fromView.Left;
            toView.WindowState = fromView.WindowState;
        }

        #endregion NAV_USING_STYLEVIEW

        #endregion NAVIGATION_PART



        ///////////////// NOTIFICATION PART /////////////////////////////////////////////////////////////////////////////////////////////////

        #region NOTIFICATION

        public void AddNotification(NotificationRepository notification)
        {
        }

        public void RefreshNotification(ObservableCollection<NotificationRepository> notificationslist)
        {
        }

        #region OnStart

        /// <summary>
        /// Chooses the first view from _commandParameter: exchange opens TBList, shell picks a view
        /// by the first work item's type, and anything else opens Home.
        /// </summary>
        public void DoShellWorkItemsOnStart()
        {
            TcDebug.Start();

            {
                if (_commandParameter == CommandParameter.COMMANDPARAM_IS_TCEXCAHNGE)
                {
                    NavTo(ViewID.TBList);
                }
                else if (_commandParameter == CommandParameter.COMMANDPARAM_IS_TCSHELL)
                {
                    // Reaching this branch means PrepareFirstShellWorkItem's fetch reported
                    // success. Unlike NavToShellWorkItems, added, config-change and deleted items
                    // fall to default here and open Home.
                    switch (_firstWorkItemOnLaunch.type)
                    {
                        case enWorkItemType.TBW_ENCRYPT:
                            NavTo(ViewID.NewTB, _firstWorkItemOnLaunch);
                            break;
                        case enWorkItemType.TBW_EMAIL:
                            NavTo(ViewID.TBList, _firstWorkItemOnLaunch);
                            break;
                        case enWorkItemType.TBW_INVITE_TO_OWNTB:
                            NavTo(ViewID.TBList, _firstWorkItemOnLaunch);
                            break;
                        default:
                            NavTo(ViewID.Home);
                            break;
                    }
                }
                else
                {
                    NavTo(ViewID.Home);
                }
            }

            TcDebug.End();
        }

        #endregion OnStart

        /// <summary>
        /// Has the signature of a command-line event handler; both arguments are ignored and all
        /// pending shell work items are cleared through the proxy.
        /// </summary>
        void DisableShellWorkItems(object sender, CommandLineEventArgs e)
        {
            TcDebug.Start();

            {
                TBProxy.ClearAllShellWorkItems();
            }

            TcDebug.End();
        }
        #endregion NOTIFICATION



        /////////////////// ADD FOLDER PART  /////////////////////////////////////////////////////////////////////////////////////////////////

        #region ADDFOLDER
        // Uses a folder browser

        public bool IsSiblingFolders(string f1, string f2)
        {
            // Compares the parent directories by exact, case-sensitive string equality. Example:
            // "C:\a\x" and "C:\a\y" both give "C:\a", so the result is true; a null argument gives
            // false, and two root paths both give null and also count as siblings.
            var isSibling = false;

            if (f1 != null && f2 != null)
            {
                string s1 = Path.GetDirectoryName(f1);
                string s2 = Path.GetDirectoryName(f2);
                if (s1 == s2)
                {
                    isSibling = true;
                }
            }
            return isSibling;
        }

        public bool IsSubOrParentFolder(string f1, string f2)
        {
            // Walks up the longer path's ancestors until GetDirectoryName returns null past the
            // root, and matches each one against the shorter path with case-sensitive equality;
            // paths of equal length return false without a walk. Both arguments must be non-null
            // because Length is read at once.
            if (f1.Length > f2.Length)
            {
                string parent = f1;
                do
                {
                    parent = Path.GetDirectoryName(parent);
                    // Example: f1 "C:\a\b\c" and f2 "C:\a" give the ancestors "C:\a\b" and then
                    // "C:\a", which matches, so the parent-folder message with f2 is shown and
                    // true is returned.
                    if (parent == f2)
                    {
                        /// There is some kind of parent child relationship between these two folders
                        string s1 = LocalizationService.GetString("AppHelper_ErrMsg_ParentFolder");
                        s1 = s1.Replace("%1", f2);
                        this.MesgBox.Show(s1);
                        return true; // f2 is a parent folder
                    }
                } while (parent != null);
            }
            else if (f1.Length < f2.Length)
            {
                string child = f2;
                do
                {
                    child = Path.GetDirectoryName(child);
                    // Example: f1 "C:\data" and f2 "C:\data\x" give the ancestor "C:\data", so the
                    // child-folder message is shown; in both branches %1 is filled with f2, and
                    // showing the message is a side effect of the check.
                    if (child == f1)
                    {
                        /// There is some kind of parent child relationship between these two folders
                        string s2 = LocalizationService.GetString("AppHelper_ErrMsg_ChildFolder");
                        s2 = s2.Replace("%1", f2);
                        this.MesgBox.Show(s2);
                        return true; // f2 is a child folder
                    }
                } while (child != null);
            }
            return false;
        }

		public TBMgrError AddFolder(long tbId, ref ObservableCollection<FolderRepository> _foldersList)
		{
            // Success is also returned when the user cancels the browser, since nothing changes in
            // that case.
            TBMgrError ret = TBMgrError.TBGUI_SUCCESS;
			try
			{
				// A Windows Forms folder browser is used from this WPF code; it returns a
				// DialogResult, not a nullable bool.
				System.Windows.Forms.FolderBrowserDialog fd = new System.Windows.Forms.FolderBrowserDialog();
				TheMotherView.IsEnabled = false; //Prevent focus moved to AppteamExchange
				System.Windows.Forms.DialogResult result = fd.ShowDialog();
				// The main window is enabled again as soon as the dialog returns, whatever the
				// user chose.
				TheMotherView.IsEnabled = true;
				if (result == System.Windows.Forms.DialogResult.OK)
				{
					String s = fd.SelectedPath;
					if (!Directory.Exists(s))
					{
						// Fix for 93069
						// If we selected something that is not a directory
						// then try with the parent, and then select the most
						// recently created folder.
						DirectoryInfo d;
						// Example: if the parent holds folders created at 09:00 and 10:00, the
						// 10:00 folder replaces the selection; if it holds no folders, the
						// selection stays as it was.
						d = Directory.GetParent(s);
						String[] directories = Directory.GetDirectories(d.FullName);
						DateTime mostRecent = DateTime.MinValue;
						foreach (String folder in directories)
						{
							DateTime testDate = Directory.GetCreationTime(folder);
							if (testDate > mostRecent)
							{
								mostRecent = testDate;
								s = folder;
							}
						}
					}
                    {// remove redundant declare
                        FileFolderState pathState = FileFolderState.PATH_IS_UNKNOWN;
                        bool canSetFolderOk = false;
                        {// remove redundant declare
                            string msg = "";
                            // The proxy's classification decides the outcome: only
                            // PATH_IS_JUST_A_REGULAR_FOLDER approves the path, and each other
                            // known state except a regular file gives a localized message with the
                            // path in %1.
                            this.TBProxy.GetPathStatus(s, out pathState);
                            {// remove redundant declare
                                {
                                    switch (pathState)
                                    {
                                        case FileFolderState.PATH_HAS_A_TB_SUBFOLDER:
                                            msg = LocalizationService.GetString("AppHelper_PathHasATBSubFolder");
                                            msg = msg.Replace("%1", s);
                                            break;
                                        case FileFolderState.PATH_IS_A_SUBFOLDER_OF_A_TBFOLDER:
                                            msg = LocalizationService.GetString("AppHelper_PathIsASubFolderOfATBFolder");
                                            msg = msg.Replace("%1", s);
                                            break;
                                        case FileFolderState.PATH_IS_A_TBFOLDER:
                                            msg = LocalizationService.GetString("AppHelper_PathIsATBFolder");
                                            msg = msg.Replace("%1", s);
                                            break;
                                        case FileFolderState.PATH_IS_ENCRYPTED_IN_A_TBFOLDER:
                                            msg = LocalizationService.GetString("AppHelper_PathIsEncryptedInATBFolder");
                                            msg = msg.Replace("%1", s);
                                            break;
                                        case FileFolderState.PATH_IS_FOR_A_DIFFERENT_TB:
                                            msg = LocalizationService.GetString("AppHelper_PathIsForADifferentTB");
                                            msg = msg.Replace("%1", s);
                                            break;
                                        case FileFolderState.PATH_IS_FORBIDDEN:
                                            msg = LocalizationService.GetString("AppHelper_PathIsForbidden");
                                            msg = msg.Replace("%1", s);
                                            break;
                                        case FileFolderState.PATH_IS_JUST_A_REGULAR_FOLDER:
                                            canSetFolderOk = true;
                                            break;
                                        case FileFolderState.PATH_IS_UNKNOWN:
                                            msg = LocalizationService.GetString("AppHelper_PathIsUnknown");
                                            msg = msg.Replace("%1", s);
                                            break;
                                        case FileFolderState.PATH_IS_JUST_A_REGULAR_FILE:
                                            // A regular file gives neither a message nor approval,
                                            // so the throw below does not fire and the path goes
                                            // on to the duplicate checks.
                                            break;
                                    };
                                    if ((!canSetFolderOk) && (msg.Length > 0))
                                    {
                                        // The TBMException is caught below, where its message is
                                        // shown and its ErrorCode becomes the return value.
                                        throw new TBMException(msg);
                                    };

                                    FolderRepository newFolder = new FolderRepository();
                                    DirectoryInfo diFolder = new DirectoryInfo(s);
                                    // DirectoryName gets only the last path segment, while
                                    // FullPath keeps the whole path.
                                    newFolder.DirectoryName = diFolder.Name;
                                    newFolder.FullPath = s;
                                    bool exact_same_folder_exist = false;
                                    bool sub_or_parent_folder_exist = false;
                                    if (_foldersList != null)
                                    {
                                        foreach (FolderRepository folder in _foldersList)
                                        {
                                            // An exact, case-sensitive match shows the
                                            // folder-exists message and stops the scan; otherwise
                                            // a folder that is not a sibling is checked for a
                                            // parent or child relation, and IsSubOrParentFolder
                                            // has already shown its own message when it returns
                                            // true.
                                            if (folder.FullPath.Equals(s))
                                            {
                                                exact_same_folder_exist = true;
                                                string msgFolderAdded = LocalizationService.GetString("AppHelper_ErrMsg_FolderExist");
                                                msgFolderAdded = msgFolderAdded.Replace("%1", s);
                                                this.MesgBox.Show(msgFolderAdded);
                                                ret = TBMgrError.TBGUI_ADD_FOLDER_FAILED;
                                                break;
                                            }
                                            else if (!(this.IsSiblingFolders(folder.FullPath, s))
                                                && this.IsSubOrParentFolder(folder.FullPath, s))
                                            {
                                                sub_or_parent_folder_exist = true;
                                                ret = TBMgrError.TBGUI_ADD_FOLDER_FAILED;
                                                break;
                                            }
                                        }
                                    }
                                    // Example: with "C:\data" in the list, adding "C:\data\x"
                                    // fails as a child, while adding "C:\other" passes both checks
                                    // and is appended.
                                    if ((!exact_same_folder_exist) && (!sub_or_parent_folder_exist))
                                    {
                                        // tbId==-999 for NewTBVM which this Listener has benn catched in handlechange()
                                        // so exclude it from DBUpdate via AddToDB().
                                        if (tbId > 0)
                                        {
                                            string[] folders = new string[1];
                                            folders[0] = s;
                                            this.TBProxy.SetTBFolders(tbId, folders);
                                        }
                                        // A newly added folder is marked completed straight away,
                                        // with no conversion step here.
                                        newFolder.ConversionStatus = FolderConversionStatus.CONV_STATUS_COMPLETED;
                                        if (_foldersList == null)
                                        {
                                            // The list is passed by ref, so the caller sees the
                                            // collection created here when it passed null.
                                            _foldersList = new ObservableCollection<FolderRepository>();
                                        }
                                        _foldersList.Add(newFolder);
                                    }
                                }
                            }
                        }
                    }
				}
			}
			catch (TBMException exception)
			{
				// The user sees the exception's message, and its ErrorCode becomes the result; any
				// other exception is swallowed and leaves ret as it was.
				MesgBox.Show(exception.ErrorMesg);
                ret = exception.ErrorCode;
			}
			catch (Exception) { }
            return ret;
        }
        #endregion ADDFOLDER
       


        ///////////////// SHELLWORKITEMS PART ///////////////////////////////////////////////////////////////////////////////////////////////

        //ShellWorkitems
        #region SHELLWORKITEMS

        public void NavToShellWorkItems()
        {
            // Existing Installation -- don't want to change the database or backgroundcs yet
            #region EXISTING_INSTALLATION
            if (CommandLineService != null)
            {
                // With no work items from the command line, the outlook add-in distribution check
                // runs first, and then the view is chosen from the first work item set at launch.
                if (CommandLineService.WorkItems == null || CommandLineService.WorkItems.Length == 0)
                {
                    // If we are using outlook distribution method
                    // check the outlook accounts if they changed
                    TBProxy.tbDistributionMethod dMethod;
                    TBProxy.GetDistributionSettings(out dMethod);
                    if (dMethod == TBProxy.tbDistributionMethod.TBDIST_OUTLOOKADDIN)
                    {
                        // Under the TBDIST_OUTLOOKADDIN distribution method, a profile change
                        // opens WelcomeOutlook, shows a notice and skips all work-item routing.
                        if (TBProxy.MustChangeProfile())
                        {
                            NavTo(ViewID.WelcomeOutlook);
                            MesgBox.Show(LocalizationService.GetString("App_Msg_OutlookAccountsChanged"));
                            return;
                        }
                    }
                    if (_firstWorkItemOnLaunch != null)
                    {
					    switch (_firstWorkItemOnLaunch.type)
                        {
                            // These three types navigate nowhere, so the view that was already
                            // showing stays.
                            case enWorkItemType.TBW_ADDED:
                            case enWorkItemType.TBW_CONFIG_CHANGE:
                            case enWorkItemType.TBW_DELETED:
                                break;
                            case enWorkItemType.TBW_ENCRYPT:
                                NavTo(ViewID.NewTB, _firstWorkItemOnLaunch);
                                break;
                            case enWorkItemType.TBW_EMAIL:
                                NavTo(ViewID.TBList, _firstWorkItemOnLaunch);
                                break;
                            case enWorkItemType.TBW_INVITE_TO_OWNTB:
                                NavTo(ViewID.TBList, _firstWorkItemOnLaunch);
                                break;
                            default:
                                NavTo(ViewID.Home);
                                break;
                        }
                    }
                    else
                    {
                        // An exchange start (-ex) has no work item and opens the TB list.
                        NavTo(_commandParameter == CommandParameter.COMMANDPARAM_IS_TCEXCAHNGE ? ViewID.TBList : ViewID.Home); //work item null
                    }
                    return;    //Add and idle startup,then we do no other work
                }
            }
            #endregion EXISTING_INSTALLATION

            // Each encrypt, email or invite item calls NavTo in list order, so the last such item
            // decides the final view and earlier ones end up in the back history. Example: [EMAIL,
            // ENCRYPT] opens TBList and then NewTB, and back returns to TBList.
            bool theOneProcessWorkitemFound = false;
            foreach (dBWorkItem wi in CommandLineService.WorkItems)
            {
                switch (wi.type)
                {
                    case enWorkItemType.TBW_ADDED:
                    case enWorkItemType.TBW_CONFIG_CHANGE:
                    case enWorkItemType.TBW_DELETED:
                        continue;

                    case enWorkItemType.TBW_ENCRYPT:
                        NavTo(ViewID.NewTB, wi);
                        theOneProcessWorkitemFound = true;
                        break;

                    case enWorkItemType.TBW_EMAIL:
                    case enWorkItemType.TBW_INVITE_TO_OWNTB:
					    NavTo(ViewID.TBList, wi);
					    theOneProcessWorkitemFound = true;
					    break;
                    default:
                        continue;
                }
            }
            // Home is the fallback when the list holds only skipped or unknown types.
            if (!theOneProcessWorkitemFound)
            {
                NavTo(ViewID.Home);
            }
        }

        #region COMMANAD_LINE_SERVCIE_PART

        public void PrepareFirstShellWorkItem()
        {
            try
            {
                // TCSHELL is set before the fetch so that it stays only when the fetch succeeds; a
                // non-success code or any exception resets it to TCHOME.
                _commandParameter = CommandParameter.COMMANDPARAM_IS_TCSHELL;
                if (TBMgrError.TBGUI_SUCCESS != TBProxy.GetLatestStandAloneShellWorkItem(out _firstWorkItemOnLaunch))
                {
                    _commandParameter = CommandParameter.COMMANDPARAM_IS_TCHOME;//Work item corrrupted,go to TC home page
                }
            }
            catch //For no shellworkitem but trsutcircleshell.exe(/onstart) is invoked
            {
                _commandParameter = CommandParameter.COMMANDPARAM_IS_TCHOME;//Work item invalid,go to TC home page

            }
        }

        public void PrepareFirstExchangeWorkItem()
        {
            // No work item is read for an exchange start; the parameter alone steers routing to
            // TBList.
            _commandParameter = CommandParameter.COMMANDPARAM_IS_TCEXCAHNGE;
        }

        public void SetInitialWindowsAuthSettings()
        {
            // Example: a stored setting of 2 is treated as off and becomes 0.
            TBProxy.GetAuthenticationSetting(out _AuthenON);
            if (_AuthenON != 1)
            {
                _AuthenON = 0;
            }


            //Get Authentication timeout setting. once? if changed, needs a restart to take update effect.
            if (TBProxy.GetAuthenticationTimeOutSetting(out _Authentimeout) != TBMgrError.TBGUI_SUCCESS)
            {
                // A failed read and a zero value both give 15; any other value read, including a
                // negative one, is kept as it is.
                Authentimeout = 15;
                _Authentimeout = 15;
            }
            else
            {
                if (_Authentimeout == 0)
                {
                    Authentimeout = 15;
                    _Authentimeout = 15;
                }
                    
            }
        }
        /// <summary>
        /// Example outcomes with authentication on: timeout 30 with a valid DPCS path and Show
        /// returning true goes to the work items; Show returning false or no valid path opens the
        /// Authentication page; timeout 90 skips the check. With authentication off, the work items
        /// always follow.
        /// </summary>
        public void StartUpWindowsAuthentication()
        {
            TBProxy.GetAuthenticationSetting(out _AuthenON);
            if (_AuthenON == 1)
            {
                AuthenON = 1;
                _AuthenON = 1;
                //Get Authentication timeout setting. once? if changed, needs a restart to take update effect.
                if (TBProxy.GetAuthenticationTimeOutSetting(out _Authentimeout) != TBMgrError.TBGUI_SUCCESS)
                {
                    // A failed timeout read falls back to 15 but goes straight to the work items
                    // without any authentication check, unlike a successful read of 15.
                    Authentimeout = 15;
                    _Authentimeout = 15;
                    NavToShellWorkItems();
                }
                else
                {
                    if (_Authentimeout == 0)
                    {
                        Authentimeout = 15;
                        _Authentimeout = 15;
                        NavToShellWorkItems();
                        return;
                    }

                    Authentimeout = _Authentimeout;
                    // The limit is inclusive, so a timeout of exactly 60 still triggers the
                    // startup check.
                    if (_Authentimeout <= 60)
                    {
                        // With the host console installed, its identity dialog stands for the page.
                        if (CommandLineService.HasValidDPCSPath && WindowsAuthenticate.Show())
                        {
                            NavToShellWorkItems();
                        }
                        else
                        {
                            NavTo(ViewID.Authentication);
                        }
                    }
                    else
                    {
                        NavToShellWorkItems();
                    }
                }
            }
            else
            {
                AuthenON = 0;
                _AuthenON = 0;
                //Get Authentication timeout setting. once? if changed, needs a restart to take update effect.
                if (TBProxy.GetAuthenticationTimeOutSetting(out _Authentimeout) != TBMgrError.TBGUI_SUCCESS)
                {
                    Authentimeout = 15;
                    _Authentimeout = 15;
                }
                else if (_Authentimeout == 0)
                {
                    Authentimeout = 15;
                    _Authentimeout = 15;
                }
                else
                {
                    // The timeout is normalized the same way as in the on branch, but routing does
                    // not depend on it here.
                    Authentimeout = _Authentimeout;
                }
                //Nevertheless navigate to NavToShellWorkItems()  anyway.
                NavToShellWorkItems();
            }
        }

        public void RemoveFolderFromTB(String commandLine)
        {
            // Existing Installation...remove folder(s) from tb using context menu (Remove Folder x from TB)
            try
            {
                // When the DPCS path is not valid, pending shell work items are cleared before
                // anything else, whether or not removal follows.
                if (this.CommandLineService.HasValidDPCSPath == false) // for startup and database not ready
                {
                    TcDebug.Start();
                    {
                        TBProxy.ClearAllShellWorkItems();
                    }
                    TcDebug.End();
                }

                // Nothing happens when the command line is null or an authentication window is
                // already open, which stops a second dialog from stacking on the first.
                if (commandLine != null
                    && !this.IsWinAuthWindowShown())
                {
                    // The first piece, before the first separator token, is dropped and the rest
                    // are folder paths. Example: "X<sep>C:\a<sep>C:\b" gives the folders C:\a and
                    // C:\b; a command line without the token gives an empty array, which still
                    // goes through authentication and confirmation.
                    string[] folderList = commandLine.Split(new string[] { "{5710B31F-DE92-4F8F-861B-B8739DCB0577}" }, StringSplitOptions.None);
                    if (folderList != null)
                    {
                        List<string> paths = new List<string>(folderList);
                        paths.RemoveAt(0);
                        string[] folders = paths.ToArray();
                        if (folders != null)
                        {
                            ViewModelBase currentVM = this.CurrentVM;
                            int authenOn = 0;
                            // The authentication dialog is shown whether or not the setting is on;
                            // authenOn reports the setting so the result can be ignored when it is
                            // off.
                            bool authResult = this.WindowsAuthenticationOnDemand(out authenOn);
                            if (currentVM != null)
                            {
                                // Listeners of the current view model are resumed before the
                                // authentication check, so they resume even when removal is then
                                // abandoned.
                                currentVM.ResumeListeners();
                            }
                            if (1 == authenOn && false == authResult)
                            {
                                return ;
                            }

                            bool yesselected = true;
                            bool isConfirmationNeeded = false;
                            // As in CancelNewTB, the prompt appears only when the setting comes
                            // back false, with plural or singular wording chosen by the number of
                            // paths.
                            TBProxy.GetMessageBoxConfirmationSetting(out isConfirmationNeeded);
                            if (!isConfirmationNeeded)
                            {
                                string confirmMsg = "";
                                if (folders.Length > 1)
                                {
                                    confirmMsg = LocalizationService.GetString("App_ErrMsg_RemoveFolders");
                                }
                                else
                                {
                                    confirmMsg = LocalizationService.GetString("App_ErrMsg_RemoveAFolder");
                                }
                                yesselected = MesgBox.ShowConfirmation(confirmMsg);
                            }
                            if (yesselected)
                            {
                                this.TBProxy.RemoveTBFolders(folders);
                                TBFolderUpdateEventPublisher.FolderUpdateEventArgs fue = new TBFolderUpdateEventPublisher.FolderUpdateEventArgs();
                                // The update event carries the fixed id -999 instead of one TB's
                                // id.
                                fue.tbFolderId = -999;
                                TBEventService.tbFolderUpdateEventPublisher.SendEvent(fue);
                            }
                            TcDebug.Start();
                            {
                                // Work items are cleared after a confirmed or declined removal
                                // alike; a failed authentication returned earlier and skips this.
                                this.TBProxy.ClearAllShellWorkItems();
                            }
                            TcDebug.End();
                        }
                    }
                }
            }
            catch (TBMException exception)
            {
                // Only TBMException is handled, shown after a localized prefix; other exceptions
                // pass on to the caller.
                if (this.LocalizationService != null)
                {
                    string msg = LocalizationService.GetString("App_ErrMsg_InitialErr");
                    msg += " ";
                    msg += exception.ErrorMesg;
                    MesgBox.Show(msg);
                }
            }
        }

        /// <summary>
        /// Detection goes by window title, comparing against the localized AuthWin_Title through
        /// WinIdle.FindWin.
        /// </summary>
        public bool IsWinAuthWindowShown()
        {
            bool ret = false;
            // first check for the windows authentication screen, if it is
            // already up no need to invoke another just skip
            if (WinIdle.FindWin(LocalizationService.GetString("AuthWin_Title")))
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Follows RemoveFolderFromTB with three differences: work items are always cleared first,
        /// the paths are split on another token, and confirmed files are decrypted with no update
        /// event published.
        /// </summary>
        public void RemoveFileFromTB(String commandLine)
        {
            // Existing Installation...remove file(s) from tb using context menu (Decrypt File x)
            try
            {
                TcDebug.Start();
                {
                    this.TBProxy.ClearAllShellWorkItems();
                }
                TcDebug.End();
                if (commandLine != null
                    && !this.IsWinAuthWindowShown())
                {
                    // As with folders, the piece before the first token is dropped and the
                    // remaining pieces are file paths.
                    string[] itemList = commandLine.Split(new string[] { "{B843E47D-2EB7-4FCC-B8E0-84071358A280}" }, StringSplitOptions.None);
                    if (itemList != null)
                    {
                        List<string> paths = new List<string>(itemList);
                        paths.RemoveAt(0);
                        string[] files = paths.ToArray();
                        if (files != null)
                        {
                            ViewModelBase currentVM = this.CurrentVM;
                            int authenOn = 0;
                            bool authResult = this.WindowsAuthenticationOnDemand(out authenOn);
                            if (currentVM != null)
                            {
                                currentVM.ResumeListeners();
                            }
                            if (1 == authenOn && false == authResult)
                            {
                                return;
                            }

                            bool yesselected = true;
                            bool isConfirmationNeeded = false;
                            TBProxy.GetMessageBoxConfirmationSetting(out isConfirmationNeeded);
                            if (!isConfirmationNeeded)
                            {
                                string confirmMsg = "";
                                if (files.Length > 1)
                                {
                                    confirmMsg = LocalizationService.GetString("App_ErrMsg_DecryptFiles");
                                }
                                else
                                {
                                    confirmMsg = LocalizationService.GetString("App_ErrMsg_DecryptFile");
                                }
                                yesselected = MesgBox.ShowConfirmation(confirmMsg);
                            }
                            if (yesselected)
                            {
                                this.TBProxy.DecryptTBFiles(files);
                            }

                            TcDebug.Start();
                            {
                                this.TBProxy.ClearAllShellWorkItems();
                            }
                            TcDebug.End();
                        }
                    }
                }
            }
            catch (TBMException exception)
            {
                if (this.LocalizationService != null)
                {
                    string msg = LocalizationService.GetString("App_ErrMsg_InitialErr");
                    msg += " ";
                    msg += exception.ErrorMesg;
                    MesgBox.Show(msg);
                }
            }
        }
        #region TCSA APP TIMER
        public void SetAppTimer(ref System.Timers.Timer mtimer)
        {
            // Only the reference is stored; the timer keeps running until
            // WindowsAuthenticationOnDemand stops it.
            _tbmgrAppTimer = mtimer;
        }

        
        /// <summary>
        /// Shows the authentication dialog modally whatever the setting, reusing the shared
        /// AuthenticationVM; the return value is its IsWinPasswordValid after the dialog closes,
        /// and authenOn reports the stored setting.
        /// </summary>
        public bool WindowsAuthenticationOnDemand(out int authenOn)
        {
            bool result = false;
            authenOn = 0;
            TBProxy.GetAuthenticationSetting(out authenOn);
            if (_tbmgrAppTimer != null)
            {
                _tbmgrAppTimer.Stop();
            }

            AuthenticationWindow authView = new View.AuthenticationWindow();

            AuthenticationViewModel vm;
            vm = _VMService.AuthenticationVM;
            // The password is cleared before loading so text from an earlier attempt is not
            // reused.
            vm.AuthenticationPassword = "";
            vm.OnLoadVM(null);
            // Set after OnLoadVM, so it is false whatever OnLoadVM left in it.
            vm.IsAppToBeShutdown = false;
            authView.DataContext = vm;
            vm.CurrentView = authView;
            authView.SizeToContent = SizeToContent.Height;
            // The current running view is the owner, so the dialog stays above the window the user
            // was using.
            authView.Owner = TheCurrentRunningView;
            authView.ShowDialog();
            if (_tbmgrAppTimer != null)
            {
                // The timer restarts only after ShowDialog returns, so it does not fire while the
                // dialog is open.
                _tbmgrAppTimer.Start();
            }

            if (vm != null)
            {
                result = vm.IsWinPasswordValid;
            }
            return result;
        }

        public void StartWinAuthTimer()
        {

        }

        public void StopWinAuthTimer()
        {

        }

        void PopupNotification(object source, System.Timers.ElapsedEventArgs e)
        {

        }
        #endregion TCSA APP TIMER
        #endregion COMMAND_LINE_SERVCIE_PART

        #endregion SHELLWORKITEMS




        //////////////////////////// MAIN PART ////////////////////////////////////////////////////////////////////////////////

        //main
        #region AppHelperMain

        public bool IsTbMgrSecondInstance()
        {
            bool determined = false;

            var currentProcess = Process.GetCurrentProcess();
            // Looks for another process in the same session with the same process name, compared
            // ordinally and case-sensitively. Example: two instances in the same session give
            // true, while one in another user's session gives false.
            var siblingProcess = Process.GetProcesses().Where(process => process.Id != currentProcess.Id)
                        .Where(process => process.SessionId == currentProcess.SessionId)
                        .Where(process => process.ProcessName.Equals(currentProcess.ProcessName, StringComparison.Ordinal))
                        .FirstOrDefault();

            if (siblingProcess != null)
                determined = true;

            return determined;
        }

        #endregion AppHelperMain

        #region MAIN_FIRST_RUNNING

        public void DoFirstTimeStartup()
        {
            // Chooses the first welcome page: outlook support present with a successful account
            // read opens WelcomeOutlook, a failed read opens WelcomeSelection, and no outlook
            // support opens Welcome.
            if(this.TBProxy.SystemHasOutlookInstalled)
            {
                TBMgrError rv;
                uiOutlookAccount[] oAccounts = null;
                rv = this.TBProxy.GetOutlookAccounts(ref oAccounts);
                // Only the return code is tested; the accounts array itself is never checked, so a
                // successful read that yields no accounts still opens WelcomeOutlook.
                if (rv == TBMgrError.TBGUI_SUCCESS)
                {
                    //Should navTo(StartupOutlook) if there is ONE or MORE Outlook accounts.
                    NavTo(ViewID.WelcomeOutlook);
                }
                else
                {
                    NavTo(ViewID.WelcomeSelection);
                }
            }
            else
            {
                NavTo(ViewID.Welcome);
            }
        }
        #endregion MAIN_FIRST_RUNNING
    }
}
