/*
 * View model for a password prompt window. Its OK command checks the bound password through
 * WinIdle.CheckAuthPassword and, on success, picks where the app navigates next. Its close command
 * decides whether a failed or abandoned prompt shuts the application down. OnLoadVM resets the
 * state flags, and the outcome is exposed through IsWinPasswordValid and IsExiting. The
 * _clickAuthButton flag links the two commands: a close after a successful click keeps the valid
 * state, while a close without a click clears it when shutdown is off.
 */
using System;
using System.Windows;
using System.Windows.Input;
using tbmgr.Common;
using tbmgr.Service;

namespace tbmgr.ViewModel
{
    public class AuthenticationViewModel : ViewModelBase
    {
        #region Constructor
        public AuthenticationViewModel(AppHelper appHelper)
            : base(appHelper, ListenerType.CommandLineBlocker)
        {

            // Running the reset from the constructor gives a new instance the same starting state
            // as a later load: no valid password and shutdown on failure enabled.
            OnLoadVM(null);

        }

        public override void OnLoadVM(object o)
        {
            base.OnLoadVM(o);
            _isExiting = false;
            _isPwdValid = false;
            // Because every load sets this back to true, a caller that wants a check without
            // shutdown must set IsAppToBeShutdown to false after the load, not before.
            _isAppToBeShutdown = true;
            _clickAuthButton = false;
            _appHelper.CommandLineService.BringThisBabyUp();
            _WrongPassword = "";
        }
        #endregion

        #region Fields
        private string _WrongPassword = "";
        private string _password;
        bool _isPwdValid;
        bool _isAppToBeShutdown;
        bool _isExiting;
        bool _clickAuthButton;
        #endregion

        #region Property for binding
        /// <summary>
        /// Read-only to the view; only Authentication and WindowClosed change the underlying flag.
        /// </summary>
        public bool IsWinPasswordValid
        {
            get
            {
                return _isPwdValid;
            }
        }

        /// <summary>
        /// Becomes true only when WindowClosed has started an application shutdown after a failed
        /// check.
        /// </summary>
        public bool IsExiting
        {
            get
            {
                return _isExiting;
            }
        }

        /// <summary>
        /// if the app is to be shutdown upon password validation attemp fail
        /// True: default; 
        /// False: when request to change password, need to validate password which is not necessarily requiring app shutdown upon failure
        /// </summary>
        public bool IsAppToBeShutdown
        {
            get
            {
                return _isAppToBeShutdown;
            }
            set
            {
                _isAppToBeShutdown = value;
            }
        }
        /// <summary>
        /// Authentication sets this to an empty string after a blank or wrong entry, and the change
        /// notification empties the bound box.
        /// </summary>
        public string AuthenticationPassword
        {
            get { return _password; }
            set
            {
                _password = value;
                OnPropertyChanged("AuthenticationPassword");
            }
        }

        /// <summary>
        /// Localized error text shown under the prompt; an empty string means there is no error to
        /// show.
        /// </summary>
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
        /// <summary>
        /// Created on first read and then reused, so every binding gets the same command instance.
        /// </summary>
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
        /// Tries to open the shell work items and falls back to the Home view if that navigation
        /// throws.
        /// </summary>
        private void DoNormalStartup()
        {
            try
            {
                _appHelper.NavToShellWorkItems();
            }
            catch
            {
                _appHelper.NavTo(AppHelper.ViewID.Home, null, false);
            }
        }

        /// <summary>
        /// Has three outcomes: a blank entry, a valid password that decides the next view, or a
        /// wrong password that clears the box and shows an error.
        /// </summary>
        private void Authentication()
        {
            try
            {
                _clickAuthButton = true;
                // Both null and empty count as blank and never reach CheckAuthPassword, so the
                // user sees a different message than for a wrong password.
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
                    

                    // close the message box due to password change request trigger
                    if (!WinIdle.FindWin(_appHelper.LocalizationService.GetString("AuthWin_Title")))
                    {
                        // No window with the prompt's title was found, so this is treated as a
                        // startup prompt; the product type and the first-run state choose the next
                        // view.
                        try
                        {
                            if (_appHelper.TBProductType == AppHelper.ProductType.I_AM_STAND_ALONE)
                            {                                
                                if (_appHelper.FirstTimeRun)
                                {
                                    string name, email;
                                    _appHelper.TBProxy.GetUserProfileSettings(out name, out email);

                                    // A null name or email throws here and lands in the catch
                                    // below, which navigates Home. For example, name "x" and email
                                    // "y@z" give a UserFullNameEmail of "x\ry@z".
                                    if (name.Length > 0 && email.Length > 0) //already done first time setup
                                    {
                                        _appHelper.UserFullNameEmail = name + "\r" + email;
                                        DoNormalStartup();
                                    }
                                    else
                                    {
                                        _appHelper.DoFirstTimeStartup(); //to be processed in main window OnLoadVM
                                    }
                                }
                                else
                                {
                                    if (_appHelper.JustLaunchedTCSA)
                                        _appHelper.DoShellWorkItemsOnStart();
                                    else // pw change from menu in tb list view
                                        _appHelper.NavTo(AppHelper.ViewID.Home, null, false);       
                                }
                            }
                            else // connected to LBase
                                _appHelper.NavToShellWorkItems();
                            return;
                        }
                        catch
                        {
                            // Any exception during startup routing falls back to the Home view
                            // instead of leaving the user on the prompt.
                            _appHelper.NavTo(AppHelper.ViewID.Home, null, false);
                        }
                    }
                    else
                    {
                        // A window with the prompt's title exists, so it is closed. The TB list
                        // view is reopened only when this view model's UCName says it came from
                        // there.
                        WinIdle.CloseMessageBox(_appHelper.LocalizationService.GetString("AuthWin_Title"));

                        // change password case
                        if (UCName == UCNameEnum.TBList)
                        {
                            _appHelper.NavTo(AppHelper.ViewID.TBList, null, false);
                        }
                    }
                }
                else
                {
                    // _clickAuthButton stays true after a wrong entry, so a later close is still
                    // treated as following a click.
                    _isPwdValid = false;
                    AuthenticationPassword = "";
                    RES_AuthWin_WrongPassword = _appHelper.LocalizationService.GetString("AuthWin_WrongPassword");
                }
            }
            catch (Exception ex)
            {
                // Errors are shown in a message box instead of escaping the command.
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region Commands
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
        /// Runs when the window closes, whether or not the button was used, so the password is
        /// checked again here rather than trusting _isPwdValid.
        /// </summary>
        private void WindowClosed(object o)
        {
            try
            {
                // Resumes the current view model's listeners before any shutdown is started.
                OnClose();

                // After a failed click the box was set to an empty string, so this check receives
                // the empty value, not the text that was typed.
                if (!WinIdle.CheckAuthPassword(AuthenticationPassword)) // invalid login - exit app
                {
                    _isPwdValid = false;

                    // With shutdown turned off, a failed check only leaves the password marked
                    // invalid and the app keeps running.
                    if (_isAppToBeShutdown)
                    {
                        _isExiting = true;
                        System.Windows.Application.Current.Shutdown();
                    }
                }
                else // valid login
                {
                    // A correct password typed without pressing the button counts as valid only in
                    // shutdown mode; otherwise it is treated as not validated.
                    if (! _clickAuthButton && ! _isAppToBeShutdown) 
                    {
                        _isPwdValid = false;
                    }
                }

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
            "Window", typeof(Window), typeof(ViewModelBase), new FrameworkPropertyMetadata(OnWindowChanged));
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
            // The as-cast yields null when the element carrying the attached property is not a
            // Window.
            _window = obj as Window;
        }
        #endregion

        #region Resource Strings
        /// <summary>
        /// Each read fetches the string again from the localization service; nothing is cached.
        /// </summary>
        public string RES_AuthWin_Title
        {
            get { return _appHelper.LocalizationService.GetString("AuthWin_Title"); }
        }

        public string RES_AuthWin_Prompt
        {
            get { return _appHelper.LocalizationService.GetString("AuthWin_Prompt"); }
        }

        public string RES_Common_Button_OK
        {
            get { return _appHelper.LocalizationService.GetString("Common_Button_OK"); }
        }

        #endregion

        public override void ResumeListeners()
        {
            base.ResumeListeners();
        }
        /// <summary>
        /// Hands control back to the current view model by resuming its listeners. This step is
        /// skipped when either the helper or CurrentVM is null.
        /// </summary>
        protected override void OnClose()
        {
            base.OnClose();

            // any cleanup if window is being closed
            if (_appHelper != null && _appHelper.CurrentVM != null)
            {
                _appHelper.CurrentVM.ResumeListeners();
            }

        }
    }
}
