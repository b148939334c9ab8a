/*
 * View model for a prompt that verifies a backup password through TBProxy.CheckBackupPassword.
 * That call signals a wrong password by throwing TBMException. BackupAuth therefore marks the
 * password valid only when the call returns, then closes the prompt found by its computed
 * localized title. On failure it shows the exception's message instead. Closing the window runs
 * only the base close handling, with no recheck and no shutdown.
 */
using tbmgr.Common;
using tbmgr.Service;
using tbmgr.Exceptions;
using System;
using System.Windows;
using System.Windows.Input;

namespace tbmgr.ViewModel
{
    class BackupAuthViewModel : ViewModelBase
    {
        #region Constructor
        public BackupAuthViewModel(AppHelper appHelper)
            : base(appHelper, ListenerType.CommandLineBlocker)
        {
            // Starts invalid, and the empty password goes through the setter so the bound box is
            // notified and shows blank.
            _isPwdValid = false;
            BackupAuthPassword = "";
        }
        #endregion

        #region Fields
        private string _WrongPassword = "";
        private string _password;
        bool _isPwdValid;
        #endregion

        #region Property for binding
        public bool IsBackupPasswordValid
        {
            get
            {
                return _isPwdValid;
            }
        }

        public string BackupAuthPassword
        {
            get { return _password; }
            set
            {
                _password = value;
                OnPropertyChanged("BackupAuthPassword");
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
        ICommand _BackupAuthCommand;
        public ICommand BackupAuthCommand
        {
            get
            {
                if (_BackupAuthCommand == null)
                {
                    _BackupAuthCommand = new CommandBase(
                         (o) => BackupAuth()
                        , null);
                }
                return _BackupAuthCommand;
            }
        }
        private void BackupAuth()
        {
            try
            {
                // There is no return value: success means the call did not throw. Exceptions of
                // other types are not caught here and leave _isPwdValid unchanged.
                _appHelper.TBProxy.CheckBackupPassword(BackupAuthPassword);
                _isPwdValid = true;
                // The message box is located by the same computed title string that
                // RES_BackupAuthWin_Title returns.
                WinIdle.CloseMessageBox(RES_BackupAuthWin_Title);
            }
            catch (TBMException tbe)
            {            
                if (_appHelper != null)
                {
                    // CurrentVM is left null after the error is shown. If _appHelper is null, no
                    // message appears, but the flag below is still cleared.
                    _appHelper.CurrentVM = null; // disable any datagrid query listeners
                    _appHelper.MesgBox.Show(tbe.ErrorMesg);                    
                }
                _isPwdValid = false;
            }
        }

        ICommand _AuthWinClosedCommand;
        public ICommand AuthWinClosedCommand
        {
            get
            {
                if (_AuthWinClosedCommand == null)
                {
                    _AuthWinClosedCommand = new CommandBase(
                         (o) => WindowClosed(o)
                        , null);
                }
                return _AuthWinClosedCommand;
            }
        }
        /// <summary>
        /// Unlike the authentication prompt's close handler, this one never rechecks the password
        /// and never shuts the application down.
        /// </summary>
        private void WindowClosed(object o)
        {
            try
            {
                OnClose();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region Attached Properties - Window object
        // for binding to wire window event to viewmodel's handler
        public static readonly DependencyProperty WindowProperty = DependencyProperty.RegisterAttached(
            "Window", typeof(Window), typeof(BackupAuthViewModel), new FrameworkPropertyMetadata(OnWindowChanged));
        /// <summary>
        /// Static, so every instance shares it; it holds the last element whose attached Window
        /// value changed.
        /// </summary>
        static private Window _window = null;

        // Gets the Window  
        public static Window GetWindow(DependencyObject element)
        {
            return (Window)element.GetValue(WindowProperty);
        }

        // Sets the Window  
        public static void SetWindow(DependencyObject element, Window value)
        {
            element.SetValue(WindowProperty, value);
        }

        // Handles changes to the Window property.  
        public static void OnWindowChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            _window = obj as Window;
        }
        #endregion

        #region Resource Strings
        public string RES_BackupAuthWin_Title
        {
            // Joins three localized strings with spaces and then removes every colon. For example,
            // "Verify", "Backup" and "Password:" give "Verify Backup Password".
            get { return (_appHelper.LocalizationService.GetString("Common_Content_Verify") + " " +
                                _appHelper.LocalizationService.GetString("BackupWin_Title") + " " +
                                _appHelper.LocalizationService.GetString("Common_Prompt_Password")).Replace(":","");
            }
        }

        /// <summary>
        /// The prompt text comes from the password reset failure message resource.
        /// </summary>
        public string RES_AuthWin_Prompt
        {
            get { return _appHelper.LocalizationService.GetString("TBMException_ErrMsg_PasswordReset_Failure"); }
        }

        public string RES_Common_Button_OK
        {
            get { return _appHelper.LocalizationService.GetString("Common_Button_OK"); }
        }

        #endregion

        /// <summary>
        /// Unlike the authentication view model, this does not resume the current view model's
        /// listeners when closing.
        /// </summary>
        protected override void OnClose()
        {
            base.OnClose();
        }
    }
}
