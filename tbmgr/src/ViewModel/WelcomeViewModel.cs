/*
 * Collects a display name and e-mail address on a welcome page and sends them on to the
 * mail-server setup step. On load it registers itself as the helper's current view model and fills
 * both fields from the stored profile through the proxy. Name and EmailAddress expose those fields
 * to binding with change notification. Next trims and validates the fields, wraps them in a
 * LoginInfo and lets the proxy's server lookup pick the target page. Cancel chooses between going
 * back, closing and returning to the console home from the product type and navigation state. The
 * remaining properties give the view its localized text.
 */
using System;
using System.Windows.Input;
using hpUIFramework;
using tbmgr.Common;
using tbmgr.Exceptions;
using tbmgr.Model;
using System.Text.RegularExpressions;
using tbmgr.Service;



namespace tbmgr.ViewModel
{
    #region WelcomeViewModel


    /// <summary>
    /// Manual welcome page for name and address without the mail client. Next opens the Gmail setup
    /// for a known mail server, otherwise the SMTP setup.
    /// </summary>
    public class WelcomeViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// Validate writes the trimmed value straight into this field without raising
        /// PropertyChanged, so the view keeps showing the untrimmed text.
        /// </summary>
        private String _name;
        private String _emailAddress;
        private ICommand _nextCommand;
        private ICommand _cancelCommand;
        #endregion

        #region Constructor
        public WelcomeViewModel(AppHelper appHelper)
            : base(appHelper, ListenerType.CommandLineBlocker)
        {
            // Loads the profile at construction; the view's own load later reads it again.
            OnLoadVM(null);
        }

        public override void OnLoadVM(object o)
        {
            base.OnLoadVM(o);

            // Without a helper or proxy both fields stay null, which Validate later treats as
            // empty.
            if (_appHelper != null && _appHelper.TBProxy != null) {
                _appHelper.CurrentVM = this;

                // The out parameters write the fields directly, bypassing the setters, so no
                // change notification is raised for the loaded values.
                _appHelper.TBProxy.GetUserProfileSettings(out _name, out _emailAddress);
                // Only an exactly empty address clears the name; null or whitespace addresses
                // leave it as stored.
                if (_emailAddress == string.Empty) {
                    _name = string.Empty;
                }
            }
        }
        #endregion

        #region Properties
        public String Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }
        public String EmailAddress
        {
            get { return _emailAddress; }
            set
            {
                _emailAddress = value;
                OnPropertyChanged("EmailAddress");
            }
        }
        #endregion

        #region NextCommand
        public ICommand NextCommand
        {
            get
            {
                // Created on first read and cached, so every binding shares one command instance.
                return _nextCommand ?? (_nextCommand = new CommandBase(o => Next(), null));
            }
        }
        private void Next()
        {
            if (_appHelper == null)
            {
                return;
            }

            // Validation must come first because it also normalizes the fields that LoginInfo and
            // the server lookup receive.
            if (!Validate())
            {
                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("WelcomeOutlookWin_ErrMsg_InvalidNameEmail"));
                return;
            }

            LoginInfo li = new LoginInfo(_name, _emailAddress);
            if (li == null)
            {
                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("WelcomeWin_ErrMsg_NotMatchLoginInfo"));
                return;
            }

            try
            {
                // The lookup uses the trimmed address. Any exception from it or from either NavTo
                // lands in the catch below, which always reports the server as unknown.
                if (IsWellKnownSMTPServer(_emailAddress))
                {
                    _appHelper.NavTo(AppHelper.ViewID.Gmail, li);
                }
                else
                {
                    _appHelper.NavTo(AppHelper.ViewID.SMTP, li);
                }
            }
            catch
            {
                // The product name is passed in so the unknown-server message can name the
                // product.
                TBMException tbe = new TBMException(TBMgrError.TBGUI_SMTP_SERVER_IS_UNKNOWN, _appHelper.ProductName);
                _appHelper.MesgBox.Show(tbe.ErrorMesg);
            }
        }
        #endregion

        #region CancelCommand
        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new CommandBase(o => Cancel(), null));
            }
        }
        /// <summary>
        /// Same branches as the mail-client page, except that the stand-alone close runs OnClose
        /// first.
        /// </summary>
        private void Cancel()
        {
            if (_appHelper != null)
            {
                if (_appHelper.TBProductType == AppHelper.ProductType.I_AM_STAND_ALONE)
                {
                    // CanGoBackward is true only when AppHelper's back stack is non-empty and its
                    // navigation service can go back; that service must already be assigned, or
                    // the read throws.
                    if (_appHelper.CanGoBackward)
                    {
                        _appHelper.NavBackward();
                        return;
                    }
                    else
                    {
                        OnClose();
                        _appHelper.Close();
                    }
                 }
                else
                {
                    // In the plug-in on a first run there is no earlier page of this product to
                    // return to, so control goes to the console home page.
                    if (_appHelper.FirstTimeRun)
                    {
                        _appHelper.NavToCSHome();
                        return;
                    }
                    else
                    {
                        _appHelper.NavBackward();
                    }
                }
            }
        }
        #endregion

        #region FirsttimeRun
        /// <summary>
        /// Counts as first run only when both stored values equal string.Empty; a null value counts
        /// as set.
        /// </summary>
        private bool FirsttimeRun()
        {
            bool isFirstTime = true;
            string UserProfileName = string.Empty;
            string UserProfileEmail = string.Empty;
            _appHelper.TBProxy.GetUserProfileSettings(out UserProfileName, out UserProfileEmail);
            if (UserProfileName != string.Empty || UserProfileEmail != string.Empty)
            {
                isFirstTime = false;
            }
            return isFirstTime;
        }
        #endregion

        #region Validate
        /// <summary>
        /// Trims both fields in place; a null field is treated as empty. Every failure gives the
        /// caller the same invalid name or e-mail message.
        /// </summary>
        private bool Validate()
        {
            // Check to see if user entered valid information
            // Verify Full name is not empty 
            // Verify email address has proper format eg. has @ and .
            bool isValid = true;

            // Example: "  Ann  " becomes "Ann", and a null name becomes "", so later checks never
            // see null.
            _name = (_name ?? String.Empty).Trim();
            _emailAddress = (_emailAddress ?? String.Empty).Trim();
            // The empty test short-circuits, so an empty name never reaches the pattern match.
            if (_name == "" || !IsValidName(_name))
            {
                isValid = false;
            }
            else if (_emailAddress == "")
            {
                isValid = false;
            }
            else if (!IsValidEmail(_emailAddress))
            {
                isValid = false;
            }
            return isValid;
        }

        private bool IsValidEmail(string email)
        {
            return Regex.IsMatch(email,
               @"^[a-zA-Z0-9_\-]+(.[a-zA-Z0-9_\-]+)*@((\[[0-9]{1,3}" +
               @"\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\" +
               @".)+))([a-zA-Z]{2,}|[0-9]{1,3})(\]?)$");
        }

        // Verify that name follow the correct format: 
        private bool IsValidName(string name)
        {
            // Regex.IsMatch succeeds on a match anywhere in the string unless FullnamePattern is
            // anchored.
            return Regex.IsMatch(name, FullnamePattern);
        }

        /// <summary>
        /// Every result other than TBGUI_SMTP_SERVER_IS_UNKNOWN counts as known, including other
        /// error codes. wks is not used.
        /// </summary>
        private bool IsWellKnownSMTPServer(string email)
        {
            TBProxy.WellKnownSmtpServer wks = null;
            // The server details returned in wks are not read here; only the error code decides
            // the branch.
            TBMgrError ret = _appHelper.TBProxy.GetWellKnownSMTPServer(email, out wks);
            if (ret == TBMgrError.TBGUI_SMTP_SERVER_IS_UNKNOWN)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region UI Resource part

        public string RES_WelcomeWin_Title
        {
            // Each resource property queries the localization service on every read; none of them
            // caches the string.
            get { return _appHelper.LocalizationService.GetString("Common_Window_Title"); }
        }

        public string RES_WelcomeWin_Label_TB
        {
            get { return _appHelper.LocalizationService.GetString("Common_Label_TB"); }
        }

        public string RES_WelcomeWin_Textblock_PrivacyStatement
        {
            get { return _appHelper.LocalizationService.GetString("SettingUC_About_PrivacyStatement"); }
        }

        public string RES_Welcome_FullName
        {
            get { return _appHelper.LocalizationService.GetString("Welcome_FullName"); }
        }

        public string RES_SMTPUC_Label_SMTPEmail
        {
            get { return _appHelper.LocalizationService.GetString("SMTPUC_Label_SMTPEmail"); }
        }

        public string RES_Welcome_Next
        {
            get { return _appHelper.LocalizationService.GetString("Common_Button_Next"); }
        }

        public string RES_Welcome_Cancel
        {
            get { return _appHelper.LocalizationService.GetString("Common_Button_Cancel"); }
        }

        public string RES_WelcomeWin_CurrentPageName
        {
            get { return _appHelper.LocalizationService.GetString("WelcomWin_Breadcrumbs_Welcome"); }
        }

        public string RES_WelcomeUC_Prompt_WelcomeToHP
        {
            get { return _appHelper.LocalizationService.GetString("WelcomeOutlookWin_Prompt_WelcomeToHP"); }
        }

        public string RES_WelcomeWin_Prompt_WithHPTB
        {
            get { return _appHelper.LocalizationService.GetString("WelcomeOutlookWin_Prompt_WithHPTB"); }
        }

        public string RES_WelcomeWin_Prompt_EasilyCreate
        {
            get { return _appHelper.LocalizationService.GetString("WelcomeOutlookWin_Prompt_EasilyCreate"); }
        }

        public string RES_WelcomeWin_Prompt_ProtectFiles
        {
            get { return _appHelper.LocalizationService.GetString("WelcomeOutlookWin_Prompt_ProtectFiles"); }
        }

        public string RES_WelcomeWin_Prompt_EasilyInvite
        {
            get { return _appHelper.LocalizationService.GetString("WelcomeWin_Prompt_EasilyInvite"); }
        }
        
        /// <summary>
        /// Read the same way as the other labels; the key is passed through unchanged.
        /// </summary>
        public string RES_Cymevel_Powered
        {
            get { return _appHelper.LocalizationService.GetString("Cymevel_Powered"); }
        }

        public string WelcomeUCVideo
        {
            get 
            {
                // The folder is joined without a separator, so OurUglyUI must end with one.
                return _appHelper.OurUglyUI + "Video\\Welcome Page.wmv";
                
            }
        }
        #endregion


        #region Listener
        /// <summary>
        /// Only defers to the base class. The listener type passed to the base in the constructor
        /// governs what is resumed.
        /// </summary>
        public override void ResumeListeners()
        {
            base.ResumeListeners();
        }

        /// <summary>
        /// Cancel calls this before AppHelper.Close in the stand-alone branch; it adds nothing
        /// beyond the base behaviour.
        /// </summary>
        protected override void OnClose()
        {
            base.OnClose();
        }
        #endregion
    }
    #endregion
}
