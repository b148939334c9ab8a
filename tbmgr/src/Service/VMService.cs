namespace tbmgr.Service
{
    using tbmgr.ViewModel;
    using tbmgr.Exceptions;

    /// <summary>
    /// This is a singleton class holding the ViewModel object the application uses
    /// </summary>
    public class VMService
    {
        /// <summary>
        /// Singleton control instance
        /// </summary>
        private static VMService _instance;

        /// <summary>
        /// Welcome view model
        /// </summary>
        private WelcomeViewModel _welcomeViewModel;

        /// <summary>
        /// Welcome outlook view model
        /// </summary>
        private WelcomeOutlookViewModel _welcomeOutlookViewModel;

        /// <summary>
        /// SMTP view model
        /// </summary>
        private SMTPViewModel _smtpViewModel;

        /// <summary>
        /// Gmail view model
        /// </summary>
        private GmailViewModel _gmailViewModel;

        /// <summary>
        /// Home view model
        /// </summary>
        private HomeViewModel _homeViewModel;

        /// <summary>
        /// TB List view model
        /// </summary>
        private TBListViewModel _tbListViewModel;

        /// <summary>
        /// TB Details view model
        /// </summary>
        private TBDetailsViewModel _tbDetailsViewModel;

        /// <summary>
        /// Invited TB Details view model
        /// </summary>
        private InvitedTBDetailsViewModel _invitedTBDetailsViewModel;

        /// <summary>
        /// Member list view model
        /// </summary>
        private MemberListViewModel _memberListViewModel;

        /// <summary>
        /// Member details view model
        /// </summary>
        private MemberDetailsViewModel _memberDetailsViewModel;

        /// <summary>
        /// New TB view model
        /// </summary>
        private NewTBViewModel _newTBViewModel;

        /// <summary>
        /// New TB created view model
        /// </summary>
        private NewTBCreatedViewModel _newTBCreatedViewModel;

        /// <summary>
        /// Settings view model
        /// </summary>
        private SettingsViewModel _settingsViewModel;

        /// <summary>
        /// Welcome selection view model
        /// </summary>
        private WelcomeSelectionViewModel _welcomeSelectionViewModel;

        /// <summary>
        /// Authentication view model
        /// </summary>
        private AuthenticationViewModel _AuthenticationViewModel;

        /// <summary>
        /// AppHelper
        /// </summary>
        private AppHelper _appHelper;

        /// <summary>
        /// Constructor of this VMService
        /// </summary>
        public VMService()
        {
          // The constructor leaves every view model null, so each VM property returns null until
          // Init has run.
          _welcomeViewModel = null;
          _welcomeOutlookViewModel = null;
          _smtpViewModel = null;
          _gmailViewModel = null;
          _homeViewModel = null;
          _tbListViewModel = null;
          _tbDetailsViewModel = null;
          _invitedTBDetailsViewModel = null;
          _memberListViewModel = null;
          _memberDetailsViewModel = null;
          _newTBViewModel = null;
          _newTBCreatedViewModel = null;
          _settingsViewModel = null;
          _welcomeSelectionViewModel = null;
        }

        /// <summary>
        /// Create all VMs for this application
        /// </summary>
        private void createAllViewModels()
        {
          // Every view model gets the same AppHelper, which Init must store first, because this
          // method reads _appHelper at the time it is called.
          _welcomeViewModel = new WelcomeViewModel(_appHelper);
          _welcomeOutlookViewModel = new WelcomeOutlookViewModel(_appHelper);
          _smtpViewModel = new SMTPViewModel(_appHelper);
          _gmailViewModel = new GmailViewModel(_appHelper);
          _homeViewModel = new HomeViewModel(_appHelper);
          _tbListViewModel = new TBListViewModel(_appHelper);
          _tbDetailsViewModel = new TBDetailsViewModel(_appHelper);
          _invitedTBDetailsViewModel = new InvitedTBDetailsViewModel(_appHelper);
          _memberListViewModel = new MemberListViewModel(_appHelper);
          _memberDetailsViewModel = new MemberDetailsViewModel(_appHelper);
          _newTBViewModel = new NewTBViewModel(_appHelper);
          _newTBCreatedViewModel = new NewTBCreatedViewModel(_appHelper);
          _settingsViewModel = new SettingsViewModel(_appHelper);
          _welcomeSelectionViewModel = new WelcomeSelectionViewModel(_appHelper);
          // This instance is the one WinAuthService.Prompt reuses for every sign-in dialog, so its
          // state carries over from one prompt to the next.
          _AuthenticationViewModel = new AuthenticationViewModel(_appHelper);
        }

        /// <summary>
        /// Static Control instance
        /// </summary>
        public static VMService Instance
        {
            get
            {
                // The instance is created on first access, but it holds no view models until Init
                // is called on it.
                if (_instance == null)
                {
                    _instance = new VMService();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Initialize this VM Service
        /// </summary>
        /// <param name="appHelper">AppHelper for this application</param>
        public void Init(AppHelper appHelper)
        {
            // The helper is stored before the view models are built, since createAllViewModels
            // passes _appHelper to each constructor. In the other order, on the first call, each
            // view model would receive null.
            _appHelper = appHelper;

            // Each call builds a new set of view models. References taken from the VM properties
            // before the call keep pointing at the old objects.
            this.createAllViewModels();
        }

        /// <summary>
        /// WelcomeVM property which just returns the actual class.
        /// </summary>
        public WelcomeViewModel WelcomeVM
        {
            // This returns the instance built by the last Init call, or null if Init has not run.
            get
            {
                return _welcomeViewModel;
            }
        }

        /// <summary>
        /// WelcomeOutlookVM property which just returns the actual class.
        /// </summary>
        public WelcomeOutlookViewModel WelcomeOutlookVM
        {
            get
            {
                return _welcomeOutlookViewModel;
            }
        }

        /// <summary>
        /// SMTPVM property which just returns the actual class.
        /// </summary>
        public SMTPViewModel SMTPVM
        {
            get
            {
                return _smtpViewModel;
            }
        }

        /// <summary>
        /// GmailVM property which just returns the actual class.
        /// </summary>
        public GmailViewModel GmailVM
        {
            get
            {
                return _gmailViewModel;
            }
        }

        /// <summary>
        /// HomeVM property which just returns the actual class.
        /// </summary>
        public HomeViewModel HomeVM
        {
            get
            {
                return _homeViewModel;
            }
        }

        /// <summary>
        /// TBListVM property which just returns the actual class.
        /// </summary>
        public TBListViewModel TBListVM
        {
            get
            {
                return _tbListViewModel;
            }
        }

        /// <summary>
        /// TBDetailsVM property which just returns the actual class.
        /// </summary>
        public TBDetailsViewModel TBDetailsVM
        {
            get
            {
                return _tbDetailsViewModel;
            }
        }

        /// <summary>
        /// InvitedTBDetailsVM property which just returns the actual class.
        /// </summary>
        public InvitedTBDetailsViewModel InvitedTBDetailsVM
        {
            get
            {
                return _invitedTBDetailsViewModel;
            }
        }

        /// <summary>
        /// MemberListVM property which just returns the actual class.
        /// </summary>
        public MemberListViewModel MemberListVM
        {
            get
            {
                return _memberListViewModel;
            }
        }

        /// <summary>
        /// MemberDetailsVM property which just returns the actual class.
        /// </summary>
        public MemberDetailsViewModel MemberDetailsVM
        {
            get
            {
                return _memberDetailsViewModel;
            }
        }

        /// <summary>
        /// NewTBVM property which just returns the actual class.
        /// </summary>
        public NewTBViewModel NewTBVM
        {
            get
            {
                return _newTBViewModel;
            }
        }

        /// <summary>
        /// NewTBCreatedVM property which just returns the actual class.
        /// </summary>
        public NewTBCreatedViewModel NewTBCreatedVM
        {
            get
            {
                return _newTBCreatedViewModel;
            }
        }

        /// <summary>
        /// SettingsVM property which just returns the actual class.
        /// </summary>
        public SettingsViewModel SettingsVM
        {
            get
            {
                return _settingsViewModel;
            }
        }

        /// <summary>
        /// WelcomeSelectionVM property which just returns the actual class.
        /// </summary>
        public WelcomeSelectionViewModel WelcomeSelectionVM
        {
            get
            {
                return _welcomeSelectionViewModel;
            }
        }

        /// <summary>
        /// Property Authentication VM returns viewmodel
        /// </summary>
        public AuthenticationViewModel AuthenticationVM
        {
          get
          {
            // This is the same object WinAuthService.Prompt binds to its dialog, so its values
            // reflect the last prompt shown.
            return _AuthenticationViewModel;
          }
        }
    }
}
