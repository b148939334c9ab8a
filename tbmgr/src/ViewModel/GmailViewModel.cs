/*
 * Runs the password step of SMTP account setup. OnLoadVM takes a LoginInfo, asks TBProxy for the
 * well-known SMTP server that matches the email address, and builds a localized password prompt
 * naming that server. The Next command subscribes CloseGMailWindow to the test-SMTP event
 * publisher, marks the status Pending, opens the processing window and asks TBProxy to send a test
 * message. The event handler records success, saving the profile and SMTP settings, or failure,
 * keeping the explanation and link for display. Closing the processing window then navigates on,
 * cancels a pending send, or refocuses the password box, depending on ProcessStatus and
 * _appHelper.mailSent.
 */
using System;
using System.Net.Mail;
using System.Windows.Input;
using System.Windows;
using System.Text;
using System.Threading;

using tbmgr.Common;
using tbmgr.Exceptions;
using tbmgr.Service;
using tbmgr.View;
using tbmgr.ViewModel;
using tbmgr.Model;
using System.Windows.Controls;

namespace tbmgr.ViewModel
{
    /// <summary>
    /// The PasswordBox used for refocusing is held in a static field set through an attached
    /// property, so all instances share the last box that property was attached to.
    /// </summary>
    public class GmailViewModel : ViewModelBase
    {
        private int _port;
        private string _serverName;
        private string _name;
        private string _emailAddress;
        private string _password;
        private string _PasswordPrompt;
        private bool _useSSL;
        private bool _isUsageTracked;
        /// <summary>
        /// Failure text taken from the test-SMTP event; when it is null or empty, RES_Welcome_Fail
        /// falls back to the localized default message.
        /// </summary>
        private string _processErrorStr;
        /// <summary>
        /// Link taken from a failed test event, exposed as Hyperlink_Website and opened by
        /// GotoWebLink; Next resets it to the empty string before each attempt.
        /// </summary>
        private string _processErrorPara1;
        ICommand _nextCommand;
        ICommand _usageTrackCommand;
        ICommand _closeProcessMessageWindowCommand;
        ICommand _GotoWebsite;
        ProcessingMessageWindow _win = null;
        

        /// <summary>
        /// Leaves name, address and server empty and the port at zero; the server fields only get
        /// real values once OnLoadVM runs with a LoginInfo.
        /// </summary>
        public GmailViewModel(AppHelper appHelper)
            :
            base(appHelper, ListenerType.CommandLineBlocker)
        {
            if (_appHelper != null)
            {
                _appHelper.CurrentVM = this;
            }
            _name = ""; 
            _emailAddress = ""; 
            _serverName = ""; 
            _port = 0; 
        }

        /// <summary>
        /// A null argument returns right after the base call and keeps the current field values;
        /// any other object must be a LoginInfo, or the cast throws InvalidCastException.
        /// </summary>
        public override void OnLoadVM(object o)
        {
            base.OnLoadVM(o);
            if (o == null)
            {
                return;
            }
            LoginInfo loginInfo = (LoginInfo)o;
            _name = loginInfo.Name;
            _emailAddress = loginInfo.EmailAddress;
            string userName;
            string serverName;
            string password;
            bool useSSL;
            ushort port;
            TBProxy.WellKnownSmtpServer server;
            _appHelper.TBProxy.GetWellKnownSMTPServer(_emailAddress, out server);
            // When no known server matches the address, the user sees a message and a TBMException
            // is thrown; the server fields keep their earlier values.
            if (server == null)
            {
                _appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("GmailViewModel_Msg_GetWellKnownSMTPServer"));
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }
            _serverName = server.serverName;
            _useSSL = server.useSSL;
            _port = server.port;
            _password = "";
            // The localized prompt carries %1 for the server's display name and %2 for its host
            // name, both uppercased, so a name "abc" appears as "ABC".
            _PasswordPrompt = _appHelper.LocalizationService.GetString("GmailUC_Prompt_EnterPassword");
            _PasswordPrompt = _PasswordPrompt.Replace("%1", server.name.ToUpper());
            _PasswordPrompt = _PasswordPrompt.Replace("%2", server.serverName.ToUpper());
        }

        /// <summary>
        /// Loads the login data immediately, so any exception from OnLoadVM, such as an unknown
        /// server, propagates out of this constructor.
        /// </summary>
        public GmailViewModel(AppHelper appHelper, object o)
            :
            base(appHelper, ListenerType.CommandLineBlocker)
        {
            if (_appHelper != null)
            {
                _appHelper.CurrentVM = this;
            }
            OnLoadVM(o);
        }

        public string EmailAddress { get { return _emailAddress; } set { _emailAddress = value; OnPropertyChanged("EmailAddress"); } }
        public string RES_GmailUC_PasswordPrompt { get { return _PasswordPrompt;} set { _PasswordPrompt = value; OnPropertyChanged("RES_GmailUC_PasswordPrompt"); } }
        public string Password { get { return _password; } set { _password = value; OnPropertyChanged("Password"); } }
        public bool IsUsageTracked { get { return _isUsageTracked; } set { _isUsageTracked = value; OnPropertyChanged("IsUsageTracked"); } }

        /// <summary>
        /// Created on first access and cached, so the view always binds to the same command
        /// instance; the other command properties follow the same pattern.
        /// </summary>
        public ICommand NextCommand
        {
            get
            {
                if (_nextCommand == null)
                {
                    _nextCommand = new CommandBase((o) => Next());
                }
                return _nextCommand;
            }
        }

        void Next()
        {
            try
            {
                if (_appHelper == null)
                {
                    throw new TBMAppException(_appHelper.LocalizationService.GetString("GmailViewModel_TBMAppEXC_FatalErr"));
                }
                // Only a null password is refused here; an empty string still goes through to the
                // send attempt.
                if (Password != null)
                {
                    // The handler is attached on each Next press, after RemoveAllEvents is called
                    // on the publisher.
                    _appHelper.TBEventService.testSMTPEventPublisher.RemoveAllEvents();
                    _appHelper.TBEventService.testSMTPEventPublisher.testSMTPEvent += new TestSMTPEventPublisher.TestSMTPEventDelegate(CloseGMailWindow);
                   
                    // The field is written directly, not through the ProcessStatus property that
                    // the event handler and close logic use.
                    _processStatus = ProcessStatusEnum.Pending;
                    _processErrorPara1 = String.Empty;
                    Hyperlink_Website = String.Empty;


                    // The processing window is set up before the send call so it exists when the
                    // result event arrives.
                    InitProcessStatusWindow();
                    
                    // Sender and recipient are both the user's own address. This return value only
                    // says whether the send could be started; the actual outcome arrives later
                    // through CloseGMailWindow.
                    TBMgrError error = _appHelper.TBProxy.SendTestSMTPEmail(_emailAddress, _emailAddress, _password, _serverName, _useSSL, _port);
                    if (error != TBMgrError.TBGUI_SUCCESS)
                    {
                        // The window is disposed before throwing, so the catch below shows the
                        // generic SMTP-test failure with no processing window left open.
                        DisposeProcessWindow();
                        throw new TBMException(TBMgrError.TBGUI_SMTP_TEST_EMAIL_FAILED, _appHelper.ProductName);
                    }
                    DisplayStatusWindow();
                }
                else
                {
                    _appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("GmailViewModel_ErrMsg_ProvidePassword"));
                }
            }
            catch (TBMException e)
            {
                // Failures carrying a TBMgrError are reported by their ErrorMesg text in a message
                // box.
                _appHelper.MesgBox.Show(e.ErrorMesg);
            }
            catch (TBMAppException e1)
            {
                e1.Show();
            }
        }

        public ICommand UsageTrackCommand
        {
            get
            {
                if (_usageTrackCommand == null)
                {
                    _usageTrackCommand = new CommandBase((o) => UsageTrack());
                }
                return _usageTrackCommand;
            }
        }

        /// <summary>
        /// Sends the current IsUsageTracked value, so it relies on the checkbox binding having
        /// updated the property before the command runs.
        /// </summary>
        void UsageTrack()
        {
            try
            {
                _appHelper.TBProxy.SetUsageTrackingSetting(_isUsageTracked);
            }
            catch (TBMException e)
            {
                _appHelper.MesgBox.Show(e.ErrorMesg);
            }
        }
        
        public ICommand GotoWebsite
        {
            get
            {
                if (_GotoWebsite == null)
                {
                    _GotoWebsite = new CommandBase((o) => GotoWebLink());

                }
                return _GotoWebsite;
            }
        }

        /// <summary>
        /// Opens the link through Process.Start, leaving the shell to pick the handler; it does
        /// nothing while the link is the empty string set by Next.
        /// </summary>
        private void GotoWebLink()
        {
            if (_processErrorPara1 != string.Empty)
            {
                System.Diagnostics.Process.Start(_processErrorPara1);
            }
          
        }
        public ICommand CloseProcessMessageWindowCommand
        {
            get
            {
                if (_closeProcessMessageWindowCommand == null)
                {
                    _closeProcessMessageWindowCommand = new CommandBase((o) => CloseProcessMessageWindow());
                }
                return _closeProcessMessageWindowCommand;
            }
        }

        /// <summary>
        /// Only disposes the window; none of the navigation or cancel logic in closePMWinCommand
        /// runs on this path.
        /// </summary>
        private void CloseProcessMessageWindow()
        {
            DisposeProcessWindow();
        }


        /// <summary>
        /// Overrides the base command so the processing window's close button runs this class's
        /// closePMWinCommand.
        /// </summary>
        public override ICommand ClosePMWindowCommand
        {
            get
            {
                if (this._ClosePMWindowCommand == null)
                {
                    this._ClosePMWindowCommand = new CommandBase((o) => this.closePMWinCommand());
                }
                return this._ClosePMWindowCommand;
            }
        }



        /// <summary>
        /// this function is called when ProcessClose button of ProcessingMessage window is clicked.
        /// If the smtp setting is successful, the system navigates on to the next window.
        /// If sending is still pending, it is cancelled; if it failed, the password box gets the focus.
        /// </summary>
        protected override void closePMWinCommand()
        {
            base.closePMWinCommand();
            // Blocks the calling thread for 50 ms after the base close and before ProcessStatus
            // and mailSent are read.
            Thread.Sleep(50);
            // Moving on requires both a Success status and the mailSent flag; Success alone is not
            // enough.
            if (this.ProcessStatus == ProcessStatusEnum.Success && _appHelper.mailSent)
            {

                if (_appHelper != null)
                {
                    TBProxy.LicenseType licType = TBProxy.LicenseType.LICENCE_FREEMIUM;
                    _appHelper.TBProxy.GetLicenceType(out licType);
                    // Outside the first run this goes straight Home and returns, so FirstTimeRun
                    // and the back history are left untouched.
                    if (!_appHelper.FirstTimeRun)
                    {
                        _appHelper.NavTo(AppHelper.ViewID.Home, null, true);
                        return;
                    }
                    else
                    {  
                        // On the first run, the default auth timeout is set before choosing a view
                        // by licence: Freemium and Pro open NewTB with the user's LoginInfo, while
                        // Reader and any other value go Home with no data.
                        _appHelper.TBProxy.SetDefaultAuthTimeOutAtFirstRun();
                        LoginInfo LoginInfo = new LoginInfo(_name, _emailAddress);
                        switch(licType)
                        {
                            case TBProxy.LicenseType.LICENCE_FREEMIUM:

                                _appHelper.NavTo(AppHelper.ViewID.NewTB,LoginInfo,true );
                            break;

                            case TBProxy.LicenseType.LICENCE_READER:

                                _appHelper.NavTo(AppHelper.ViewID.Home,null,true );
                            break;

                            case TBProxy.LicenseType.LICENCE_PRO:

                                _appHelper.NavTo(AppHelper.ViewID.NewTB, LoginInfo,true);
                            break;
                            
                         default:

                                _appHelper.NavTo(AppHelper.ViewID.Home,null,true );
                            break;

                        }
                       
                    }

                    // Only reached on the first-run path; clearing the flag makes a later success
                    // go straight Home, and BackWardClear drops the history of the setup screens.
                    _appHelper.FirstTimeRun = false;
                    _appHelper.BackWardClear();
                }
            }
            
            else if (this.ProcessStatus == ProcessStatusEnum.Pending && !_appHelper.mailSent)
            {
                // A still-pending send is cancelled and the handlers removed, so a result arriving
                // later does not update this view model.
                _appHelper.TBProxy.CancelSMTPSendEmail();
                if (_appHelper != null && _appHelper.TBEventService != null && _appHelper.TBEventService.testSMTPEventPublisher != null)
                {
                    _appHelper.TBEventService.testSMTPEventPublisher.RemoveAllEvents();
                }
              
            }
            else if (this.ProcessStatus == ProcessStatusEnum.Fail)
            {
                // After a failure the shared PasswordBox gets focus and the status returns to
                // Pending, ready for another Next press.
                _passwordTextBox.Focus();
                this.ProcessStatus = ProcessStatusEnum.Pending;
            }
        }

        /// <summary>
        /// Returns true only when both the stored profile name and email address are empty; either
        /// one being set counts as an existing profile.
        /// </summary>
        private bool FirsttimeRun()
        {
            bool isFirstTime = true;
            string name = string.Empty;
            string emailAddress = string.Empty;
            _appHelper.TBProxy.GetUserProfileSettings(out name, out emailAddress);
            if (name != string.Empty || emailAddress != string.Empty)
            {
                isFirstTime = false;
            }

            return isFirstTime;
        }
         
        // Resource strings
        public String RES_Common_OK { get { return _appHelper.LocalizationService.GetString("Common_Button_OK"); } }
        public String RES_Common_Cancel { get { return _appHelper.LocalizationService.GetString("Common_Button_Cancel"); } }
        public String RES_GmailUC_Button_Next { get { return _appHelper.LocalizationService.GetString("Common_Button_Next"); } }
        public String RES_GmailUC_CheckBox_Prompt { get { return _appHelper.LocalizationService.GetString("GmailUC_CheckBox_Prompt"); } }
        public String RES_GmailUC_Label_Content { get { return _appHelper.LocalizationService.GetString("GmailUC_Label_Content"); } }
        public String RES_GmailUC_Prompt_EmailAddress { get { return _appHelper.LocalizationService.GetString("Welcome_EmailAddress"); } }
        public String RES_GmailUC_Prompt_Password { get { return _appHelper.LocalizationService.GetString("Common_Prompt_Password"); } }
        public String RES_GmailUC_Prompt_PressNext { get { return _appHelper.LocalizationService.GetString("GmailUC_Prompt_PressNext"); } }
        public String RES_GmailWin_Title { get { return _appHelper.LocalizationService.GetString("Common_Window_Title"); } }
        public String RES_GmailWin_Label_TB { get { return _appHelper.LocalizationService.GetString("Common_Label_TB"); } }
        public String RES_Welcome_Pending { get { return _appHelper.LocalizationService.GetString("GmailViewModel_Prompt_SendingTestEmail"); } }
        public String RES_Welcome_Success { get { return _appHelper.LocalizationService.GetString("GmailViewModel_Prompt_TestEmailSend"); } }
        public String RES_GmailWin_CurrentPageName { get { return _appHelper.LocalizationService.GetString("WelcomWin_Breadcrumbs_Welcome"); } }
        /// <summary>
        /// Shows the explanation from the failed test event when there is one, otherwise the
        /// localized default failure text.
        /// </summary>
        public String RES_Welcome_Fail 
        {
            get 
            {
                string res = _processErrorStr;
                if (res == null || res.Length == 0)
                {
                    res = _appHelper.LocalizationService.GetString("GmailViewModel_Prompt_TestEmailFailed"); 
                }
                return res;
            } 
        }
        public String Hyperlink_Website { get { return _processErrorPara1; } set{ _processErrorPara1 = value; OnPropertyChanged("Hyperlink_Website");} }
        /// <summary>
        /// Plain string concatenation with no separator added, so OurUglyUI must already end with a
        /// backslash for the video path to be valid.
        /// </summary>
        public String GmilUCVideo 
        {
            get 
            { 
                return _appHelper.OurUglyUI + "Video\\Password Page.wmv";
            }
            
        }



        /// <summary>
        /// Handles the test-SMTP result event. On success, the profile and SMTP settings are saved
        /// with the server values from OnLoadVM and the typed password. On failure, the explanation
        /// and link are kept for the failure view.
        /// </summary>
        void CloseGMailWindow(object sender, TestSMTPEventArgs args)
        {
            try
            {
                if (args == null || _appHelper == null || _appHelper.TBProxy == null)
                {
                    throw new TBMAppException(_appHelper.LocalizationService.GetString("GmailViewModel_TBMAppEXC_FatalErr"));
                }
                if (args.isSuccess)
                {
                    this.ProcessStatus = ProcessStatusEnum.Success;
                    _appHelper.TBProxy.SaveUserProfileSettings(_name, _emailAddress);
                    _appHelper.TBProxy.SaveSMTPSettings(_serverName, _emailAddress, _password, _useSSL, _port);
                }
                else
                {
                    _processErrorStr = args.explanation;
                    _processErrorPara1 = args.param1;
                    Hyperlink_Website = args.param1;
                    this.ProcessStatus = ProcessStatusEnum.Fail;
                }
              
                if (args.isSuccess && _appHelper != null)
                {
                    _appHelper.TBProxy.SaveUserProfileSettings(_name, _emailAddress);
                    _appHelper.TBProxy.SaveSMTPSettings(_serverName, _emailAddress, _password, _useSSL, _port);
                    this.ProcessStatus = ProcessStatusEnum.Success;
                }
                else
                {
                    this.ProcessStatus = ProcessStatusEnum.Fail;
                }
                // Handlers are removed once a result has been handled.
                if (_appHelper != null && _appHelper.TBEventService != null && _appHelper.TBEventService.testSMTPEventPublisher != null)
                {
                    _appHelper.TBEventService.testSMTPEventPublisher.RemoveAllEvents();
                }

                


            }
            catch (TBMException e)
            {
                _appHelper.MesgBox.Show(e.ErrorMesg);
            }
            catch (TBMAppException e1)
            {
                e1.Show();
            }
            finally
            {
                // OnClose runs in all cases, including when one of the caught exceptions was
                // shown.
                OnClose();
            }
        }


        /// <summary>
        /// Static, so every GmailViewModel instance refocuses the same box, whichever one was last
        /// attached.
        /// </summary>
        static PasswordBox _passwordTextBox = null;

        /// <summary>
        /// Attached property whose change callback captures the PasswordBox; it is declared on
        /// GmailViewModel so XAML can attach it to a password field.
        /// </summary>
        public static readonly DependencyProperty PasswordTextBoxProperty =
            DependencyProperty.RegisterAttached("PasswordTextBox", typeof(PasswordBox), typeof(GmailViewModel), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnPasswordTextBoxChanged)));

        public static void SetPasswordTextBox(DependencyObject element, PasswordBox value)
        {
            element.SetValue(PasswordTextBoxProperty, value);
        }

        public static PasswordBox GetPasswordTextBox(DependencyObject element)
        {
            return (PasswordBox)element.GetValue(PasswordTextBoxProperty);
        }

        /// <summary>
        /// Stores the element the property is set on, not the new value, so the property must be
        /// attached to the PasswordBox itself; on any other element the field becomes null.
        /// </summary>
        public static void OnPasswordTextBoxChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            _passwordTextBox = obj as PasswordBox;
        }
        /// <summary>
        /// Passes straight through to the base listeners with no extra behaviour.
        /// </summary>
        public override void ResumeListeners()
        {           
            base.ResumeListeners();
        }

        /// <summary>
        /// Passes straight through to the base close; CloseGMailWindow calls it from its finally
        /// block.
        /// </summary>
        protected override void OnClose()
        {
            base.OnClose();
        }
    }
}
