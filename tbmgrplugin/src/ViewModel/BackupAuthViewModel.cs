/*
 * Checks a backup password typed into the window against TBProxy.CheckBackupPassword and records
 * the result for the caller. BackupAuthCommand runs the check: on success it marks the password
 * valid and closes the message box by its localized title. On a TBMException it clears CurrentVM,
 * shows the error and marks the password invalid. AuthWinClosedCommand runs the close logic, and
 * the Window attached property stores the last window it is set on in a static field.
 */
using System;
using System.Windows;
using System.Windows.Input;

using tbmgr.Common;
using tbmgr.Exceptions;
using tbmgr.Service;

namespace tbmgr.ViewModel
{
    class BackupAuthViewModel : ViewModelBase
    {
        private string _WrongPassword = "";
       
        public BackupAuthViewModel(AppHelper appHelper)
            : base(appHelper, ListenerType.CommandLineBlocker)
        {
            _isPwdValid = false;
            BackupAuthPassword = "";
        }

        /// <summary>
        /// False until a check succeeds, and set back to false after any failed check, so callers
        /// read it once the window closes.
        /// </summary>
        public bool IsBackupPasswordValid
        {
            get { return _isPwdValid; }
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

#region Localization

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
        public ICommand BackupAuthCommand
        {
            get
            {
                // Built on first read and reused, so every binding gets the same command instance.
                if (_BackupAuthCommand == null)
                {
                    _BackupAuthCommand = new CommandBase(
                        o =>
                        {
                            BackupAuth();
                        }
                        );
                }
                return _BackupAuthCommand;
            }
        }
        private void BackupAuth()
        {
            try
            {
                _appHelper.TBProxy.CheckBackupPassword(BackupAuthPassword);
                _isPwdValid = true;
                // The box is found by its title, so this string has to match the title the window
                // was shown with.
                WinIdle.CloseMessageBox(this.RES_BackupAuthWin_Title);
            }
            catch (TBMException e)
            {
                if (_appHelper != null)
                {
                    // CurrentVM is cleared before the error box is shown, and the flag is still
                    // reset even when _appHelper is null.
                    _appHelper.CurrentVM = null;
                    _appHelper.MesgBox.Show(e.ErrorMesg);
                }
                _isPwdValid = false;
            }
        }
        public ICommand AuthWinClosedCommand
        {
            get
            {
                if (_AuthWinClosedCommand == null)
                {
                    _AuthWinClosedCommand = new CommandBase(
                        o =>
                        {
                            WindowClosed(o);
                        }
                        );
                }
                return _AuthWinClosedCommand;
            }
        }
        private void WindowClosed(object o)
        {
            try
            {
                // Any exception from OnClose is shown in a message box instead of escaping the
                // command.
                this.OnClose();
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }


        public static readonly DependencyProperty WindowProperty =
            DependencyProperty.RegisterAttached("Window", typeof(Window), typeof(ViewModelBase),
            new FrameworkPropertyMetadata(
                               OnWindowChanged));

        public static void SetWindow(DependencyObject element, Window value)
        {
            element.SetValue(WindowProperty, value);
        }
        public static Window GetWindow(DependencyObject element)
        {
            return
               (Window)element.GetValue(WindowProperty);
        }

        /// <summary>
        /// Static, so it is shared by all instances and holds whichever window the attached
        /// property was last set on.
        /// </summary>
        private static Window _window = null;
       
        public static void OnWindowChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            _window = obj as Window;
        }

        #region private Fields

        private string _password;
        private bool _isPwdValid;

        private ICommand _BackupAuthCommand;
        private ICommand _AuthWinClosedCommand;


        #endregion

        #region Localization
        /// <summary>
        /// Joins three localized strings with single spaces and strips every colon; for parts
        /// "Verify", "Backup" and "Password:" it yields "Verify Backup Password".
        /// </summary>
        public string RES_BackupAuthWin_Title
        {
            get
            {
                string tempTitle = _appHelper.LocalizationService.GetString("Common_Content_Verify") + " ";
                tempTitle = tempTitle + _appHelper.LocalizationService.GetString("BackupWin_Title") + " ";
                tempTitle = tempTitle + _appHelper.LocalizationService.GetString("Common_Prompt_Password");
                return tempTitle.Replace(":", "");
            }

        }
        public string RES_AuthWin_Prompt
        {
            get { return _appHelper.LocalizationService.GetString("TBMException_ErrMsg_PasswordReset_Failure"); }
        }

        public string RES_Common_Button_OK
        {
            get { return _appHelper.LocalizationService.GetString("Common_Button_OK"); }
        }
        #endregion

        protected override void OnClose()
        {
            base.OnClose();
        }
    }
}
