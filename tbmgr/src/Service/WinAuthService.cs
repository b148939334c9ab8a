using System;
using System.Text;
using tbmgr.ViewModel;
using tbmgr.View;
using tbmgr.Exceptions;
using System.Windows;

namespace tbmgr.Service
{
    /// <summary>
    /// Shows at most one Windows sign-in dialog at a time and reports whether the user chose to
    /// exit. Init must be given a helper before Prompt can show anything.
    /// </summary>
    public class WinAuthService
    {
        /// <summary>
        /// Singleton control instance
        /// </summary>
        private static WinAuthService _instance;

        /// <summary>
        /// Authentication window
        /// </summary>
        private AuthenticationWindow _authenticationWindow;
        /// <summary>
        /// Authentication View Model
        /// </summary>
        private AuthenticationViewModel _authenticationViewModel;

        /// <summary>
        /// This flag will be used for checking if prompt is already shown
        /// </summary>
        private bool _isPromptShown;

        /// <summary>
        /// AppHelper
        /// </summary>
        private AppHelper _appHelper;

        /// <summary>
        /// Constructor of this WinAuthService
        /// </summary>
        private WinAuthService()
        {
            _authenticationWindow = null;
            _authenticationViewModel = null;
            _isPromptShown = false;
        }

        /// <summary>
        /// Static Control instance
        /// </summary>
        public static WinAuthService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new WinAuthService();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Initialization method for initializing the authentication service
        /// </summary>
        /// <param name="appHelper">AppHelper</param>
        /// <returns>Returns 0 on success</returns>
        public int Init(AppHelper appHelper)
        {
            // Returns 0 in every case. When appHelper is null, the helper stored earlier is left
            // unchanged.
            int result = 0;
            try
            {
                if (appHelper == null)
                {
                    throw new TBMAppException(_appHelper.LocalizationService.GetString("GmailViewModel_TBMAppEXC_FatalErr"));
                }
                _appHelper = appHelper;
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Prompt method which shows up the Windows authentication popup
        /// </summary>
        /// <returns>Returns 1 if the user exits otherwise it returns 0</returns>
        public int Prompt()
        {
            // -1 means no answer: a prompt is already open, or showing the dialog threw.
            int result = -1;
            try
            {
                // ShowDialog runs a nested message loop, so Prompt can be called again while the
                // dialog is open. That call returns -1 instead of opening a second window.
                if (_isPromptShown)
                {
                    return result;
                }

                if (_appHelper == null)
                {
                    throw new TBMAppException(_appHelper.LocalizationService.GetString("GmailViewModel_TBMAppEXC_FatalErr"));
                }

                _authenticationWindow = new AuthenticationWindow();
                // The owner keeps the dialog above the current view and centred on it.
                _authenticationWindow.Owner = _appHelper.TheCurrentRunningView;
                // The flag is set before the dialog is shown and cleared after ShowDialog returns
                // and in the catch, so one failure does not block later prompts.
                _isPromptShown = true;
                _authenticationViewModel = _appHelper.VMservice.AuthenticationVM;
                // The view model is shared through VMService, so the password from the previous
                // prompt is cleared before reuse.
                _authenticationViewModel.AuthenticationPassword = String.Empty;
                _authenticationViewModel.OnLoadVM(null);
                _authenticationWindow.DataContext = _authenticationViewModel;
                // Height follows the content while the width stays as the window defines it.
                _authenticationWindow.SizeToContent = SizeToContent.Height;
                _authenticationWindow.ShowDialog();
                _isPromptShown = false;

                // IsExiting is read after the dialog has closed. It gives 1 when the user quit the
                // dialog and 0 otherwise.
                if (_authenticationViewModel.IsExiting)
                {
                    result = 1;
                }
                else
                {
                    result = 0;
                }
            }
            catch
            {
                _isPromptShown = false;
            }

            return result;
        }
    }
}
