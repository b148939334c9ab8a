/*
 * Collects a name and email address for mail setup, starting from the stored user profile that
 * OnLoadVM reads through TBProxy. NextCommand trims and checks both values, wraps them in a
 * LoginInfo and opens the Gmail or the SMTP page depending on the proxy's server lookup for the
 * address. CancelCommand depends on the product type: it steps back, closes the app or goes to the
 * console home. The remaining properties return localized text for the view. _name and
 * _emailAddress are shared by OnLoadVM, the bound setters and Validate.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Security.Cryptography;
using tbmgr.Common;
using tbmgr.Exceptions;
using tbmgr.Model;
using tbmgr.Service;
using tbmgr.View;
using tbmgcpp;

namespace tbmgr.ViewModel
{
    /// <summary>
    /// Manual-entry welcome page. The typed name and email are passed on to mail-server setup, and
    /// the next page depends on whether the address belongs to a well-known server.
    /// </summary>
    public class WelcomeViewModel : ViewModelBase
    {
        private string _name;
        private string _emailAddress;
        private ICommand _nextCommand;
        private ICommand _cancelCommand;

        public WelcomeViewModel(AppHelper appHelper)
            : base (appHelper, ListenerType.CommandLineBlocker)
        {
            // The constructor runs OnLoadVM itself, so the fields are filled and base.OnLoadVM has
            // run before the framework loads the page.
            OnLoadVM(null);
        }

        public override void OnLoadVM(object o)
        {
            base.OnLoadVM(o);
            if (_appHelper != null && _appHelper.TBProxy != null)
            {
                _appHelper.CurrentVM = this;
                // Both out parameters overwrite the fields, so values typed earlier are lost
                // whenever the page reloads.
                _appHelper.TBProxy.GetUserProfileSettings(out _name , out _emailAddress);
                // A saved name without an email is discarded, so the page never starts half
                // filled. Only an exactly empty email triggers this; a null email leaves the name.
                if (_emailAddress == String.Empty)
                {
                    _name = String.Empty;
                }
            }
        }

        public String Name
        {
            get { return _name; }
            set 
            {
                _name = value;
                // The string passed must equal the property name, or controls bound to Name will
                // not refresh.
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

        public ICommand NextCommand 
        {
            get
            {
                // The command is created on first read and reused, so every binding gets the same
                // instance.
                if (_nextCommand == null)
                    _nextCommand = new CommandBase((o) => Next());
                return _nextCommand;
            }
        }

        private void Next()
        {
            // Without a helper, Next returns silently and shows no message.
            if (_appHelper == null)
            {
                return;
            }

            // Nothing is saved on this page. The name and email travel onward only inside
            // loginInfo.
            if (!Validate())
            {
                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("WelcomeOutlookWin_ErrMsg_InvalidNameEmail"));
                return;
            }

            LoginInfo loginInfo = new LoginInfo(_name, _emailAddress);
            if (loginInfo == null)
            {
                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("WelcomeWin_ErrMsg_NotMatchLoginInfo"));
                return ;
            }

            try
            {
                // A well-known server leads to the Gmail page and any other address to the generic
                // SMTP page.
                if (IsWellKnownSMTPServer(_emailAddress))
                {
                    _appHelper.NavTo(AppHelper.ViewID.Gmail, loginInfo, false);                    
                }
                else
                {
                    _appHelper.NavTo(AppHelper.ViewID.SMTP, loginInfo, false);
                }
            }
            catch
            {
                TBMException tbmgre = new TBMException(TBMgrError.TBGUI_SMTP_SERVER_IS_UNKNOWN, _appHelper.ProductName);
                _appHelper.MesgBox.Show(tbmgre.ErrorMesg);
            }
        }
     
        public ICommand CancelCommand 
        {
            get 
            {
                if (_cancelCommand == null)
                    _cancelCommand = new CommandBase((o) => Cancel());
                return _cancelCommand;
            }
        }

        private void Cancel()
        {
            if (_appHelper != null)
            {
                // The standalone product steps back while there is history, and closes only from
                // the first page.
                if (_appHelper.TBProductType == AppHelper.ProductType.I_AM_STAND_ALONE)
                {
                    if (_appHelper.CanGoBackward)
                        _appHelper.NavBackward();
                    else
                    {
                        // OnClose runs before the app closes, and only on this branch.
                        OnClose();
                        _appHelper.Close();
                    }
                        
                }
                else // AppHelper.ProductType.I_AM_PARTNER_WITH_SMB
                {
                    // The other product goes to the console home on first run and steps back
                    // otherwise.
                    if (_appHelper.FirstTimeRun)
                        _appHelper.NavToCSHome();
                    else
                        _appHelper.NavBackward();
                }
            }
        }

        /// <summary>
        /// Returns true only when both stored values are exactly empty. For example, ("", "") gives
        /// true and ("Ann", "") gives false. A null from the proxy also counts as not the first
        /// run, because null differs from string.Empty.
        /// </summary>
        private bool FirsttimeRun()
        {
            bool ret = true;

            string username = string.Empty;
            string email = string.Empty;
            _appHelper.TBProxy.GetUserProfileSettings(out username, out email);
            if (username != string.Empty || email != string.Empty)
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// This is stricter than the mail-client page: there is no "not use" exception, and the
        /// name must be non-empty and match the pattern.
        /// </summary>
        private bool Validate()
        {
            bool ret = true;

            _name = (_name ?? String.Empty).Trim();
            _emailAddress = (_emailAddress ?? String.Empty).Trim();
            // The name is checked before the email. Every failure returns false, and Next then
            // shows one shared message, so the user is not told which field is wrong.
            if (_name == "" || !IsValidName(_name))
            {
                ret = false;
            }
            else if (_emailAddress == "")
            {
                ret = false;
            }
            else if (!IsValidEmail(_emailAddress))
            {
                ret = false;
            }
            
            return ret; 
        }

        private bool IsValidEmail(string email)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(email, "^[a-zA-Z0-9_+\\-]+(\\.[a-zA-Z0-9_+\\-]+)*@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.)|(([a-zA-Z0-9\\-]+\\.)+))([a-zA-Z]{2,}|[0-9]{1,3})(\\]?)$");
        }
        private bool IsValidName(string name)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(name, FullnamePattern);
        }

        /// <summary>
        /// Only TBGUI_SMTP_SERVER_IS_UNKNOWN counts as unknown. Every other returned code,
        /// including other errors, is treated as a known server.
        /// </summary>
        private bool IsWellKnownSMTPServer(string email)
        {
            TBProxy.WellKnownSmtpServer smtp = null;
            TBMgrError err = _appHelper.TBProxy.GetWellKnownSMTPServer(email, out smtp);
            // A result of TBGUI_SMTP_SERVER_IS_UNKNOWN sends Next to the SMTP page. Success or any
            // other code sends it to the Gmail page.
            if (err == TBMgrError.TBGUI_SMTP_SERVER_IS_UNKNOWN)
            {
                return false;
            }
            return true;
        }

        #region UI strings
        
        /// <summary>
        /// Each getter in this region looks its key up on every read. Nothing is cached.
        /// </summary>
        public string RES_WelcomeWin_Title
        {
            get { return _appHelper.LocalizationService.GetString("Common_Window_Title"); }
        }

        public string RES_WelcomeWin_Label_TB
        {
            get { return _appHelper.LocalizationService.GetString("Common_Label_TB"); }
        }

        public string RES_WelcomeWin_Textblock_PrivacyStatement
        {
            get
            {
                return _appHelper.LocalizationService.GetString("SettingUC_About_PrivacyStatement");
            }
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
            get 
            { 
                return _appHelper.LocalizationService.GetString("WelcomeOutlookWin_Prompt_WelcomeToHP"); 
            }
        }

        public string RES_WelcomeWin_Prompt_WithHPTB
        {
            get 
            { 
                return _appHelper.LocalizationService.GetString("WelcomeOutlookWin_Prompt_WithHPTB"); 
            }
        }

        public string RES_WelcomeWin_Prompt_EasilyCreate
        {
            get 
            { 
                return _appHelper.LocalizationService.GetString("WelcomeOutlookWin_Prompt_EasilyCreate"); 
            }
        }

        public string RES_WelcomeWin_Prompt_ProtectFiles
        {
            get 
            { 
                return _appHelper.LocalizationService.GetString("WelcomeOutlookWin_Prompt_ProtectFiles"); 
            }
        }

        public string RES_WelcomeWin_Prompt_EasilyInvite
        {
            get 
            { 
                return _appHelper.LocalizationService.GetString("WelcomeWin_Prompt_EasilyInvite"); 
            }
        }

        public string RES_Cymevel_Powered
        {
            get 
            { 
                return _appHelper.LocalizationService.GetString("Cymevel_Powered"); 
            }
        }

        public string WelcomeUCVideo
        {
            get 
            {
                // The folder is joined without a separator, so OurUglyUI must end with one. For
                // example, "C:\App\" gives "C:\App\Video\Welcome Page.wmv".
                return _appHelper.OurUglyUI + "Video\\Welcome Page.wmv";
            }
        }
        #endregion UI strings

        public override void ResumeListeners()
        {
            // Adds nothing to the base behaviour.
            base.ResumeListeners();
        }

		protected override void OnClose ()
		{
			// Cancel reaches this override only on the standalone path that has no page to go back
			// to, just before the app closes.
			base.OnClose ();
		}
    }
}
