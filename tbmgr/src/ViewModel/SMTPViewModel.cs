/*
 * Drives a setup screen where the user enters an outbound SMTP server, password, port and SSL
 * choice, then proves them by sending a test email to their own address. Next checks the server
 * and port format, subscribes CloseOtherSMTPWindow to the test-SMTP event publisher, opens a
 * processing window and asks TBProxy to send the test mail. When the result is published, the
 * handler saves the profile and SMTP settings on success, or stores the error text and link and
 * reveals the port field on failure, then unsubscribes. Closing the processing window navigates
 * onward after a success, cancels a pending send, or resets a failure. The
 * _isOtherSMTPEventEnabled flag records whether the handler is attached, and Next, the handler,
 * the close logic and ResumeListeners all read or reset it.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using tbmgr.Model;
using System.Windows.Input;
using tbmgr.Common;
using tbmgr.Exceptions;
using System.Web;
using tbmgr.Service;
using System.Text.RegularExpressions;
using tbmgr.View;
using System.Threading;

namespace tbmgr.ViewModel
{
    public class SMTPViewModel : ViewModelBase
    {
        /// <summary>
        /// Builds the view model without login data, so _password and _mailServer stay null until
        /// the UI sets them; Next then reports them as empty instead of testing.
        /// </summary>
        public SMTPViewModel(AppHelper appHelper) : base(appHelper, ListenerType.CommandLineBlocker)
        {
            if (_appHelper != null)
            { 
                _appHelper.CurrentVM = this; 
            }
            _name = "";
            _emailAddress = "";
        }

        /// <summary>
        /// Expects a LoginInfo; any other non-null object fails the cast. Each load clears the
        /// password, defaults to port 25 with SSL on and marks no result handler as attached,
        /// without touching the publisher itself.
        /// </summary>
        public override void OnLoadVM(Object o)
        {
            base.OnLoadVM(o);
            if (o == null) { return; }

            LoginInfo login = (LoginInfo)o;
            _name = login.Name;
            _emailAddress = login.EmailAddress;
            _password = "";

            _port = 25;
            _useSSL = true;

            _isOtherSMTPEventEnabled = false;

            // Starts with the plain server label; CloseOtherSMTPWindow swaps it for the longer
            // guidance text after a failed test.
            RES_SMTPServer = _appHelper.LocalizationService.GetString("SMTPVM_Msg_OutboundMailServer");
        }

        /// <summary>
        /// Registers as the current view model before loading, so OnLoadVM runs with the helper
        /// already pointing at this instance.
        /// </summary>
        public SMTPViewModel(AppHelper appHelper, Object o) : base(appHelper, ListenerType.CommandLineBlocker)
        {
            if (_appHelper != null)
            { 
                _appHelper.CurrentVM = this;
            }
            OnLoadVM(o);
           
        }

        #region Private Fields
        
        private string _name;
        private string _emailAddress;
        private string _password;
        private bool _useSSL;
        private int _port;
        private string _mailServer;
        private bool _isUsageTracked;

        /// <summary>
        /// Holds the failure explanation from the test result; RES_Welcome_Fail shows it, or falls
        /// back to generic text when it is empty.
        /// </summary>
        private string _processErrorStr;
        /// <summary>
        /// Holds the extra failure parameter, which is exposed as Hyperlink_Website and opened by
        /// GotoWebLink.
        /// </summary>
        private string _processErrorPara1;

        private bool _showPort;

        private ProcessingMessageWindow _win;

        #endregion

        #region Public Properties
        
        /// <summary>
        /// For showing the email address of user on screen
        /// </summary>
        public string EmailAddress
        {
            get { return _emailAddress; }
            set 
            { 
                _emailAddress = value;
                OnPropertyChanged("EmailAddress");
            }
        }

        /// <summary>
        /// For showing the enetered password on screen
        /// </summary>
        public string Password
        {
            get { return _password; }
            set 
            { 
                _password = value;
                OnPropertyChanged("Password");
            }
        }

        /// <summary>
        /// For showing the mail server address of a user's email account on screen
        /// </summary>
        public string MailServer
        {
            get { return _mailServer; }
            set 
            { 
                _mailServer = value;
                OnPropertyChanged("MailServer");
            }
        }

        /// <summary>
        /// For showing the port number of a user's email account on screen
        /// </summary>
        public int Port
        {
            get { return _port; }
            set
            {
                _port = value;
                OnPropertyChanged("Port");
            }
        }

        /// <summary>
        /// For showing whether a user active or not on SSL
        /// </summary>
        public bool UseSSL
        {
            get { return _useSSL; }
            set
            {
                _useSSL = value;
                OnPropertyChanged("UseSSL");
            }
        }

        /// <summary>
        /// For showing the user's choice of anonymous tracking on screen
        /// </summary>
        public bool IsUsageTracked
        {
            get { return _isUsageTracked; }
            set
            {
                _isUsageTracked = value;
                OnPropertyChanged("IsUsageTracked");
            }
        }

        /// <summary>
        /// For showing the port textbox on screen
        /// </summary>
        public bool ShowPort
        {
            get { return _showPort; }
            set
            {
                _showPort = value;
                OnPropertyChanged("ShowPort");
            }
        }
        #endregion
        #region smtp pending/success/failed

        /// <summary>
        /// True only while CloseOtherSMTPWindow is attached to the publisher's testSMTPEvent, so
        /// detaching and re-attaching happen only when this view model subscribed.
        /// </summary>
        bool _isOtherSMTPEventEnabled;

        /// <summary>
        /// Receives the asynchronous result of the test email started in Next and turns it into a
        /// Success or Fail process status.
        /// </summary>
        private void CloseOtherSMTPWindow(object sender, TestSMTPEventArgs e)
        {
       
            if (e.isSuccess == true)
            {

                // Profile and SMTP settings are written only after a successful test, so settings
                // that failed are never stored.
                _appHelper.TBProxy.SaveUserProfileSettings(_name, _emailAddress);
                _appHelper.TBProxy.SaveSMTPSettings(_mailServer, _emailAddress, _password, _useSSL, _port);
                ProcessStatus = ProcessStatusEnum.Success;
            }
            else
            {
                _processErrorStr = e.explanation;
                _processErrorPara1 = e.param1;
                ProcessStatus = ProcessStatusEnum.Fail;


                // After a failure the label changes and the port box appears, so the user can
                // change the port, for example away from the default 25, before retrying.
                RES_SMTPServer = _appHelper.LocalizationService.GetString("SMTPVM_Msg_OutboundMailInfo");
                ShowPort = true;
            }

            // Detaches after any result, so later test-SMTP events do not reach this view model;
            // the flag is cleared to match.
            if (_appHelper != null && _appHelper.TBEventService != null && _appHelper.TBEventService.testSMTPEventPublisher != null && _isOtherSMTPEventEnabled == true)
            {
                _appHelper.TBEventService.testSMTPEventPublisher.RemoveAllEvents(); ;
                _isOtherSMTPEventEnabled = false;
            }
        }


        #endregion
        #region Button Commands

        private ICommand _nextCommand;
        public ICommand NextCommand
        {
            get
            {
                if (_nextCommand == null)
                {
                    _nextCommand = new CommandBase((o) => Next(), null);
                }
                return _nextCommand;
            }
        }

        /// <summary>
        /// Validates input, then starts the test send. Every error path ends in a message box,
        /// either directly or through the two catch blocks.
        /// </summary>
        private void Next()
        {
            try
            {
                if (_appHelper == null) { throw new TBMAppException(_appHelper.LocalizationService.GetString("GmailViewModel_TBMAppEXC_FatalErr")); }

                //
                // Get info from UI
                // --------------------
                if (MailServer != null && Password != null)
                {

                    #region Check for Format

                    Regex domainregex = new Regex(@"^((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,}|[0-9]{1,3})(\]?)$");
                    if (domainregex.IsMatch(MailServer) == true)
                    {
                        // Requires a positive integer without a leading zero. Because Port is an
                        // int, 0 gives "0" and -5 gives "-5", and both fail, while 587 passes. No
                        // upper limit is checked, so 70000 also passes.
                        Regex portnoregex = new Regex(@"^[1-9][0-9]*$");

                        if (portnoregex.IsMatch(Port.ToString()) == true)
                        {

                            // Clears every existing handler before attaching this one, so exactly
                            // one receiver gets the coming result.
                            if (_appHelper != null && _appHelper.TBEventService != null && _appHelper.TBEventService.testSMTPEventPublisher != null)
                            {
                                _appHelper.TBEventService.testSMTPEventPublisher.RemoveAllEvents();
                                _appHelper.TBEventService.testSMTPEventPublisher.testSMTPEvent += CloseOtherSMTPWindow;
                                _isOtherSMTPEventEnabled = true;
                            }


                            //
                            // Call SDK to send a test email
                            // -----------------------
                            _processStatus = ProcessStatusEnum.Pending;
                            // The status is set to Pending through the field, without
                            // notification. The error parameter and link are then cleared so a
                            // link from an earlier failure is not offered.
                            _processErrorPara1 = "";
                            Hyperlink_Website = "";
                            TBMgrError status;

                            // The processing window opens before the send call; closing it later
                            // runs closePMWinCommand.
                            InitProcessStatusWindow();

                            // Uses the user's address as both sender and recipient. The return
                            // value only reports whether the request started; the real outcome
                            // arrives through testSMTPEvent.
                            status = _appHelper.TBProxy.SendTestSMTPEmail(_emailAddress, _emailAddress,_password, _mailServer, _useSSL, _port);
                            if (status != TBMgrError.TBGUI_SUCCESS)
                            {
                                // If the request could not start, no result event will follow, so
                                // the window is removed before the error surfaces through the
                                // TBMException catch.
                                DisposeProcessWindow();
                                throw new TBMException(TBMgrError.TBGUI_SMTP_TEST_EMAIL_FAILED, _appHelper.ProductName);
                            }

                            // Returns after showing the status window, so the invalid-server
                            // message below is reached only when the server or port check fails.
                            DisplayStatusWindow();
                            return;
                        }
                    }

                    // Re-registers this view model as current before showing the box, so the
                    // message is attached to this screen.
                    _appHelper.CurrentVM = this;
                    _appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("SMTPVM_Msg_InvalidOutboundMailSever"));
                    #endregion
                }
                else
                {
                    _appHelper.CurrentVM = this;
                    _appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("SMTPVM_Msg_EmptyPSWServer"));
                }
            }
            catch (TBMException ex)
            {
                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(ex.ErrorMesg);
            }
            catch (TBMAppException ex)
            {
                ex.Show();
            }
        }


        private ICommand _usageTrackCommand;
        public ICommand UsageTrackCommand
        {
            get
            {
                if (_usageTrackCommand == null)
                {
                    _usageTrackCommand = new CommandBase((o) => UsageTrack(), null);
                }
                return _usageTrackCommand;
            }
        }
        
        /// <summary>
        /// Sends the current IsUsageTracked value to the proxy. A TBMException is shown to the
        /// user, and the bound value is left as it is.
        /// </summary>
        private void UsageTrack()
        {
            try
            {
                _appHelper.TBProxy.SetUsageTrackingSetting(_isUsageTracked);
            }
            catch (TBMException ex)
            {
                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(ex.ErrorMesg);
            }
        }

        private ICommand _infoCommand;
        public ICommand InfoCommand
        {
            get
            {
                if (_infoCommand == null)
                {
                    _infoCommand = new CommandBase((o) => Info(), null);
                }
                return _infoCommand;
            }
        }

        private void Info()
        {
            string[] parts = _emailAddress.Split('@');
            if (parts.Length < 2) { return; }
            string domain = parts[1].Trim();
            string url = "https://www.google.ca/search?q=setting+up+SMTP+for+" + HttpUtility.UrlEncode(domain);
            System.Diagnostics.Process.Start(url);
        }

        private ICommand _GotoWebsite;
        public ICommand GotoWebsite
        {
            get
            {
                if (_GotoWebsite == null)
                {
                    _GotoWebsite = new CommandBase((o) => GotoWebLink(), null);
                }
                return _GotoWebsite;
            }
        }

        /// <summary>
        /// Opens the link stored from a failed test. An empty string means the failure carried no
        /// link.
        /// </summary>
        private void GotoWebLink()
        {
            if (_processErrorPara1 != string.Empty)
            {
                System.Diagnostics.Process.Start(_processErrorPara1);
            }
        }

        private ICommand _closeProcessMessageWindowCommand;
        public ICommand CloseProcessMessageWindowCommand
        {
            get
            {
                if (_closeProcessMessageWindowCommand == null)
                {
                    _closeProcessMessageWindowCommand = new CommandBase((o) => CloseProcessMessageWindow(), null);
                }
                return _closeProcessMessageWindowCommand;
            }
        }

        private void CloseProcessMessageWindow()
        {
            DisposeProcessWindow();
        }
        /// <summary>
        /// Lazily creates the command so the window's close button runs this class's
        /// closePMWinCommand override.
        /// </summary>
        public override ICommand ClosePMWindowCommand
        {
            get
            {
                if(_ClosePMWindowCommand == null)
                {
                    this._ClosePMWindowCommand = new CommandBase((o) => closePMWinCommand(), null);
                }
                return _ClosePMWindowCommand;
            }
        }
        /// <summary>
        /// Runs when the processing window closes and acts on the current status. After success it
        /// navigates, while pending it cancels the send, and after failure it resets.
        /// </summary>
        protected override void closePMWinCommand()
        {
            base.closePMWinCommand();

            // Blocks the calling thread for 50 ms after the base close, before ProcessStatus and
            // mailSent are read.
            Thread.Sleep(50);

            // Navigation happens only when the handler reported success and the helper marks the
            // mail as sent.
            if (ProcessStatus == ProcessStatusEnum.Success && _appHelper.mailSent == true)
            {
                if (_appHelper != null && _appHelper.TBProxy != null)
                {
                    TBProxy.LicenseType licenseType = TBProxy.LicenseType.LICENCE_FREEMIUM;
                    _appHelper.TBProxy.GetLicenceType(out licenseType);
                    // On a later run the user simply returns Home. On the first run, freemium and
                    // pro licences go to NewTB with the login info, while reader or any other
                    // licence goes Home.
                    if (_appHelper.FirstTimeRun == false) //set default auth timeout value for first run
                    {
                        _appHelper.NavTo(AppHelper.ViewID.Home, null, true);
                       
                    }
                    else
                    {
                        _appHelper.TBProxy.SetDefaultAuthTimeOutAtFirstRun();
                        LoginInfo info = new LoginInfo(_name, _emailAddress);

                        switch (licenseType)
                        {
                            case TBProxy.LicenseType.LICENCE_FREEMIUM:
                                _appHelper.NavTo(AppHelper.ViewID.NewTB, info, true);
                                break;
                            case TBProxy.LicenseType.LICENCE_READER:
                                _appHelper.NavTo(AppHelper.ViewID.Home, null, true);
                                break;
                            case TBProxy.LicenseType.LICENCE_PRO:
                                _appHelper.NavTo(AppHelper.ViewID.NewTB, info, true);
                                break;
                            default:
                                _appHelper.NavTo(AppHelper.ViewID.Home, null, true);
                                break;
                        }
                        // Clears the first-run flag and the back history once first-run navigation
                        // is done, so the user cannot step back into setup.
                        _appHelper.FirstTimeRun = false;
                        _appHelper.BackWardClear();
                    }
                }
            }
            else if (ProcessStatus == ProcessStatusEnum.Pending)
            {
                // A close while still pending cancels the send and detaches the handler, so a late
                // result cannot save settings or change status.
                if (_appHelper != null && _appHelper.mailSent == false)
                {
                    if (_appHelper.TBProxy != null)
                    {
                        _appHelper.TBProxy.CancelSMTPSendEmail();
                    }
                    if (_appHelper.TBEventService != null && _appHelper.TBEventService.testSMTPEventPublisher != null && _isOtherSMTPEventEnabled == true)
                    {
                        _appHelper.TBEventService.testSMTPEventPublisher.RemoveAllEvents();
                        _isOtherSMTPEventEnabled = false;
                        return;
                    }
                }
            }
            else if (ProcessStatus == ProcessStatusEnum.Fail)
            {
                // Resetting from Fail to Pending lets the user correct the fields and press Next
                // again.
                ProcessStatus = ProcessStatusEnum.Pending;
            }
        }


        #endregion

        #region Methods
        /// <summary>
        /// To check if a user is gong to set his/her TB in first time
        /// </summary>
        private bool FirsttimeRun()
        {
        	// Reports first run unless the stored profile has a non-empty name or email. If the
        	// proxy is unavailable, both stay empty and the result is true.
        	bool firstTime = true;
        	string outName = string.Empty;
        	string outEmail = string.Empty;
        	
        	if (_appHelper != null && _appHelper.TBProxy != null)
            {
        		        		
        	    _appHelper.TBProxy.GetUserProfileSettings(out outName, out outEmail);
        	    
            }
        	
        	if(outName != string.Empty || outEmail != string.Empty)
        	{
        		firstTime = false;
        	}
        	
        	return firstTime;
        }
        #endregion

        #region strings
        #region resources
        public string RES_Common_OK
        {
            get { return _appHelper.LocalizationService.GetString("Common_Button_OK"); }
        }
        public string RES_Common_Cancel
        {
            get { return _appHelper.LocalizationService.GetString("Common_Button_Cancel"); }
        }
        public string RES_Welcome_Pending
        {
            get { return _appHelper.LocalizationService.GetString("GmailViewModel_Prompt_SendingTestEmail"); }
        }
        public string RES_Welcome_Success
        {
            get { return _appHelper.LocalizationService.GetString("GmailViewModel_Prompt_TestEmailSend"); }
        }

        public string RES_SMTPWin_CurrentPageName
        {
            get { return _appHelper.LocalizationService.GetString("WelcomWin_Breadcrumbs_Welcome"); }
        }
        #endregion
        /// <summary>
        /// Prefers the explanation stored from the failed test and uses the localized generic
        /// failure text only when that explanation is null or empty.
        /// </summary>
        public string RES_Welcome_Fail
        {
            get
            {
                string fullString = _processErrorStr;
                if (string.IsNullOrEmpty(fullString))
                {
                    fullString = _appHelper.LocalizationService.GetString("GmailViewModel_Prompt_TestEmailFailed");
                }
                return fullString;
            }
        }

        /// <summary>
        /// Shares _processErrorPara1 with GotoWebLink, so setting this property also changes the
        /// link that command opens.
        /// </summary>
        public  string Hyperlink_Website
        {
            get { return _processErrorPara1; }
            set
            {
                _processErrorPara1 = value;
                OnPropertyChanged("Hyperlink_Website");
            }
        }

        private string _resSMTPServer;

        /// <summary>
        /// Unlike the other resource strings, this one is stored and notified, because the failure
        /// handler replaces its text while the screen is open.
        /// </summary>
        public string RES_SMTPServer
        {
            get { return _resSMTPServer; }
            set 
            {
                _resSMTPServer = value;
                OnPropertyChanged("RES_SMTPServer");
            }
        }
       
        public string RES_SmtpWin_Title
        {
            get { return _appHelper.LocalizationService.GetString("Common_Window_Title"); }
        }
        public string RES_SmtpWin_Label_TB
        {
            get { return _appHelper.LocalizationService.GetString("Common_Label_TB"); }
        }
        public string RES_SmtpUC_Label_Content
        {
            get { return _appHelper.LocalizationService.GetString("GmailUC_Label_Content"); }
        }
        public string RES_SmtpUC_CheckBox_AnonyTracking
        {
            get { return _appHelper.LocalizationService.GetString("SettingUC_CheckBox_EmailSetting_AnonyTracking"); }
        }
        public string RES_SmtpUC_Button_UnknowMailServer
        {
            get { return _appHelper.LocalizationService.GetString("SmtpUC_Button_UnknowMailServer"); }
        }
        public string RES_SmtpUC_Button_Next
        {
            get { return _appHelper.LocalizationService.GetString("Common_Button_Next"); }
        }
        public string RES_SmtpUC_Prompt_PressNext
        {
            get { return _appHelper.LocalizationService.GetString("GmailUC_Prompt_PressNext"); }
        }
        public string RES_SmtpUC_Textblock_EnterInfo
        {
            get { return _appHelper.LocalizationService.GetString("SmtpUC_Textblock_EnterInfo"); ; }
        }
        public string RES_SmtpUC_Prompt_EmailAddress
        {
            get { return _appHelper.LocalizationService.GetString("Welcome_EmailAddress"); }
        }
        public string RES_SmtpUC_Prompt_Password
        {
            get { return _appHelper.LocalizationService.GetString("Common_Prompt_Password"); }
        }

        #endregion
        #region videos
        public string SMTPUCVideo
        {
            // Appends the relative video path to the folder string returned by OurUglyUI; no
            // separator is added between them.
            get { return _appHelper.OurUglyUI + @"Video\Password Page.wmv"; }
        }
        #endregion


        #region resuble/close listenr
        /// <summary>
        /// Re-attaches the result handler only if it was attached before the listeners were paused.
        /// Other handlers are cleared first so a pending test still reports here.
        /// </summary>
        public override void ResumeListeners()
        {
            base.ResumeListeners();
            if (_appHelper != null && _appHelper.TBEventService != null && _appHelper.TBEventService.testSMTPEventPublisher != null && _isOtherSMTPEventEnabled == true)
            {
                _appHelper.TBEventService.testSMTPEventPublisher.RemoveAllEvents();
                _appHelper.TBEventService.testSMTPEventPublisher.testSMTPEvent += CloseOtherSMTPWindow;
                _isOtherSMTPEventEnabled = true;
            }
        }
 
        /// <summary>
        /// Only defers to the base close logic and does not detach the test-SMTP handler itself.
        /// </summary>
        protected override void OnClose()
        {
            base.OnClose();         
        }
        #endregion
    }
}
