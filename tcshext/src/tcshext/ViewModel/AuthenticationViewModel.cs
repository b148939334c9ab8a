using System.Windows.Input;
using tcshext.Common;
using tcshext.Service;

namespace tcshext.ViewModel
{
    /// <summary>
    /// View model for the Windows password prompt shown before folders or files leave a trust
    /// boundary. IsWinPasswordValid is read by the caller after the window closes; closing the
    /// window without a checked password leaves it false.
    /// </summary>
    public class AuthenticationViewModel : ViewModelBase
    {
        #region Constructor
        public AuthenticationViewModel(AppHelper appHelper)
            : base(appHelper)
        {
            _isPwdValid = false;
        }
        #endregion

        #region Fields
        private string _WrongPassword = "";
        private string _password;
        bool _isPwdValid;
        #endregion

        #region Property for binding
        public bool IsWinPasswordValid
        {
            get
            {
                return _isPwdValid;
            }
        }

        public string AuthenticationPassword
        {
            get { return _password; }
            set
            {
                _password = value;
                OnPropertyChanged("AuthenticationPassword");
            }
        }

        public string RES_AuthWin_WrongPassword
        {
            get { return _WrongPassword; }
            set
            {
                _WrongPassword = value;
                OnPropertyChanged("RES_AuthWin_WrongPassword");
            }
        }
        #endregion

        #region Commands
        ICommand _authenticationCommand;
        public ICommand AuthenticationCommand
        {
            get
            {
                if (_authenticationCommand == null)
                {
                    _authenticationCommand = new CommandBase(
                        (o) => Authentication()
                        , null);
                }
                return _authenticationCommand;
            }
        }

        /// <summary>
        /// A valid password closes the prompt; a blank or wrong one clears the entry and says why.
        /// </summary>
        private void Authentication()
        {
            if (_password == "" || _password == null)
            {
                _isPwdValid = false;
                AuthenticationPassword = "";
                RES_AuthWin_WrongPassword = _appHelper.LocalizationService.GetString("WinAuthBlankPasswordDetected");
            }
            else if (WinIdle.CheckAuthPassword(_password))
            {
                _isPwdValid = true;
                RES_AuthWin_WrongPassword = "";
                _popupWindow.Close();
            }
            else
            {
                _isPwdValid = false;
                AuthenticationPassword = "";
                RES_AuthWin_WrongPassword = _appHelper.LocalizationService.GetString("AuthWin_WrongPassword");
            }
        }
        #endregion

        #region Resource Strings
        public string RES_AuthWin_Title
        {
            get { return _appHelper.LocalizationService.GetString("AuthWin_Title"); }
        }

        /// <summary>
        /// The prompt and its tooltip name the folders or files, as AppHelper set them for this
        /// operation.
        /// </summary>
        public string RES_AuthWin_Prompt
        {
            get { return _appHelper._AuthWin_Prompt; }
        }

        public string RES_AuthWin_Prompt_ToolTip
        {
            get { return _appHelper._AuthWin_Prompt_ToolTip; }
        }

        public string RES_Common_Button_OK
        {
            get { return _appHelper.LocalizationService.GetString("Common_Button_OK"); }
        }
        #endregion
    }
}
