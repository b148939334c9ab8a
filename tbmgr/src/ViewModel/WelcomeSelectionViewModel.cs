/*
 * Drives the first welcome screen, where each of three commands records the user's choice in
 * Selection before acting. Choosing the mail client makes a synchronous account read. When that
 * read fails, LaunchOutlookAddin subscribes CloseWaitingWindow to OutlookService's event, starts
 * an asynchronous read and shows a status window. That handler closes the window and stores
 * Success or Fail, and Outlook then picks the next page from ProcessStatus. The
 * _isLaunchOutlookEventEnabled flag is shared between subscribing and unsubscribing.
 */
using System.Windows.Input;
using hpUIFramework;
using tbmgr.Common;
using tbmgr.Service;
using tbmgcpp;
using tbmgr.Exceptions;
using tbmgr.Model;



namespace tbmgr.ViewModel
{
    #region WelcomeSelectionViewModel
    
    /// <summary>
    /// First welcome screen. The user chooses to use the mail client, not to use it, or to cancel,
    /// which shuts the application down.
    /// </summary>
    public class WelcomeSelectionViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// Each command field is created on first access to its property and then reused.
        /// </summary>
        private ICommand _noOutlookCommand;
        private ICommand _outlookCommand;
        private ICommand _cancelCommand;
        /// <summary>
        /// Set only by LaunchOutlookAddin after a nonzero read, and stays null before that.
        /// </summary>
        private string _startingOutlookMsg;
        private ICommand _closeProcessMessageWindowCommand;
        /// <summary>
        /// Set once LaunchOutlookAddin subscribes CloseWaitingWindow, and checked before
        /// unsubscribing.
        /// </summary>
        private bool _isLaunchOutlookEventEnabled = false;

        #endregion

        #region Constructor
        /// <summary>
        /// The base receives ListenerType.CommandLineBlocker, and a null appHelper skips the
        /// CurrentVM registration.
        /// </summary>
        public WelcomeSelectionViewModel(AppHelper appHelper)
            : base(appHelper, ListenerType.CommandLineBlocker)
        {
            if (_appHelper != null) {
                _appHelper.CurrentVM = this;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Written by each command before it acts, so it holds the most recent choice.
        /// </summary>
        public WelcomeSelection Selection
        {
            get;
            set;
        }

        #endregion

        #region CloseWaitingWindow
        /// <summary>
        /// Handler for the end of the asynchronous account request. It unsubscribes only if
        /// LaunchOutlookAddin subscribed. With null event arguments ProcessStatus keeps its current
        /// value.
        /// </summary>
        private void CloseWaitingWindow(object sender, LaunchOutlookEventArgs e) {
            if (_isLaunchOutlookEventEnabled) {
                OutlookService.Instance.launchOutlookEvent -= new OutlookService.LaunchOutlookEventDelegate(CloseWaitingWindow);
            }
            // Runs whether or not a subscription existed, so the waiting window closes on every
            // completion.
            DisposeProcessWindow();
            if (e != null) {
                ProcessStatus = e.isSuccess ? ProcessStatusEnum.Success : ProcessStatusEnum.Fail;
            }
        }
        #endregion

        #region LaunchOutlookAddin

        #region OutlookCommand

        public ICommand OutlookCommand
        {
            get
            {
                // The command calls Outlook and ignores its parameter, and CommandBase gets null
                // as its second argument.
                return _outlookCommand ?? (_outlookCommand = new CommandBase(o => Outlook(), null));
            }
        }

        /// <summary>
        /// A nonzero result from the first account read starts an asynchronous retry behind a
        /// waiting window. Zero counts as success at once.
        /// </summary>
        private void LaunchOutlookAddin() {
            tbmgcpp.uiOutlookAccount[] buiOutlookAccount = null;
            // The call's result is cast to int, and only zero is treated as a successful read.
            int ret = (int)_appHelper.TBProxy.GetOutlookAccounts(ref buiOutlookAccount);

            if (ret != 0) {

                // Forces an integration check when the add-in is not reported as installed.
                if (!_appHelper.TBProxy.SystemHasOutlookAddinInstalled) {
                    tbmgr.Service.TBProxy.Instance.ForceOutlookIntegrationCheck();
                }
                // A running client gets the restart message; otherwise the starting message is
                // used, and RES_Welcome_Pending shows it.
                if (_appHelper.TBProxy.IsOutlookRunning) {
                    _startingOutlookMsg = _appHelper.LocalizationService.GetString("WelcomeSelectionVM_Msg_RestartOutlook");
                }
                else {
                    _startingOutlookMsg = _appHelper.LocalizationService.GetString("WelcomeSelectionVM_Msg_OutlookStarting");
                }
                // The backing field is set directly, so no change notification is raised for
                // Pending.
                _processStatus = ProcessStatusEnum.Pending;

                // The handler is attached before the request starts, so a quick completion is not
                // missed.
                _isLaunchOutlookEventEnabled = true;
                OutlookService.Instance.launchOutlookEvent += new OutlookService.LaunchOutlookEventDelegate(CloseWaitingWindow);
                // Passing this gives the asynchronous request access to this view model.
                OutlookService.Instance.GetOutlookAccountsAsync(this);

                // If the window closes before CloseWaitingWindow runs, for example through
                // CloseProcessMessageWindowCommand, ProcessStatus stays Pending.
                ShowProcessStatusWindow();
                // Any account request still running once the status window returns is cancelled.
                OutlookService.Instance.CancelGetOutlookAccount();
            }
            else {
                // With no asynchronous step, no status window or event subscription is involved.
                _processStatus = ProcessStatusEnum.Success;
            }
        }

        /// <summary>
        /// Any status other than Success, including one still Pending, falls back to the manual
        /// entry page.
        /// </summary>
        private void Outlook() {
            Selection = WelcomeSelection.UseOutlook;
            LaunchOutlookAddin();

            // Pending or Fail after LaunchOutlookAddin both lead to the Welcome page, and only
            // Success leads to WelcomeOutlook.
            if (ProcessStatus ==  ProcessStatusEnum.Success) {
                _appHelper.NavTo(AppHelper.ViewID.WelcomeOutlook);
            }
            else {
                _appHelper.NavTo(AppHelper.ViewID.Welcome);
            }
        
        }
        #endregion

        #endregion

        #region NoOutlookCommand
        public ICommand NoOutlookCommand
        {
            get
            {
                // Lazily created once, just like OutlookCommand.
                return _noOutlookCommand ?? (_noOutlookCommand = new CommandBase(o => NoOutlook(), null));
            }
        }
        private void NoOutlook()
        {
            // No account read happens on this path, and the user goes straight to the Welcome
            // page.
            Selection = WelcomeSelection.NotUseOutlook;
            _appHelper.NavTo(AppHelper.ViewID.Welcome);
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
        /// Cancels a pending account request before shutting the application down.
        /// </summary>
        private void Cancel()
        {
            Selection = WelcomeSelection.Cancel;
            // The cancel call comes before Shutdown, so it runs whether or not a request was
            // started.
            OutlookService.Instance.CancelGetOutlookAccount();
            System.Windows.Application.Current.Shutdown();
        }
        #endregion

        #region CloseProcessMessageWindowCommand
        public ICommand CloseProcessMessageWindowCommand {
            // Closes the status window without changing ProcessStatus.
            get { return _closeProcessMessageWindowCommand ?? (_closeProcessMessageWindowCommand = new CommandBase(o => this.CloseProcessMessageWindow(), null)); }
        }

        /// <summary>
        /// Gives the status window a way to close itself, and the command above binds to it.
        /// </summary>
        private void CloseProcessMessageWindow()
        {
            DisposeProcessWindow();
        }
        #endregion

        #region UI Resource part

        public string RES_WelcomeSelectionWin_Title
        {
            get { return _appHelper.LocalizationService.GetString("WelcomeSelectionWin_Title"); }
        }

        public string RES_WelcomeOutlookWin_Prompt_WelcomeToHP
        {
            get { return _appHelper.LocalizationService.GetString("WelcomeOutlookWin_Prompt_WelcomeToHP"); }
        }

        public string RES_Welcome_Video_Section1
        {
            get { return _appHelper.LocalizationService.GetString("Welcome_Video_Section1"); }
        }

        public string RES_Welcome_Video_Section2
        {
            get { return _appHelper.LocalizationService.GetString("Welcome_Video_Section2"); }
        }

        public string RES_Welcome_Video_Section3
        {
            get { return _appHelper.LocalizationService.GetString("Welcome_Video_Section3"); }
        }

        public string RES_CommonNote_InfoForAnyPurpose
        {
            get { return _appHelper.LocalizationService.GetString("CommonNote_InfoForAnyPurpose"); }
        }

        public string RES_WelcomeSelectionWin_Button_NotUseOutlook
        {
            get { return _appHelper.LocalizationService.GetString("WelcomeOutlookWin_ComboBoxItem_NotUseOutlook"); }
        }

        public string RES_WelcomeSelectionWin_Button_UseOutlook
        {
            get { return _appHelper.LocalizationService.GetString("WelcomeSelectionWin_Button_UseOutlook"); }
        }

        public string RES_WelcomeSelectionWin_Button_Cancel
        {
            get { return _appHelper.LocalizationService.GetString("Common_Button_Cancel"); }
        }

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
            // Returns the text chosen in LaunchOutlookAddin, or null if no failed read has
            // happened yet.
            get { return _startingOutlookMsg; }
        }

        public string RES_Welcome_Success
        {
            // Always returns the empty string.
            get { return ""; }
        }

        public string RES_Welcome_Fail
        {
            // Reads from LocalizationService.Instance instead of _appHelper.LocalizationService,
            // which the other resource properties use.
            get { return LocalizationService.Instance.GetString("WelcomeSelectionVM_Msg_OutlookNoAccount"); }
        }


        #endregion

        #region Listener
        /// <summary>
        /// Adds nothing to the base behaviour.
        /// </summary>
        public override void ResumeListeners()
        {
            base.ResumeListeners();
        }

        /// <summary>
        /// Only calls the base implementation.
        /// </summary>
        protected override void OnClose()
        {
            base.OnClose();
        }
        #endregion
    }
    #endregion
}
