/*
 * Drives the licence upgrade dialog. The constructor picks which prompt text is visible. Get-code
 * opens a licensing page in the browser. Upgrade checks the entered code and starts a
 * BackgroundWorker that sends the code through TBProxy, while a modal processing window bound to
 * this same view model shows pending, success or failure text. When the worker completes it
 * records the status and any TBMException. DoneUpgarde then closes the processing window and
 * publishes a licensing update event, except on failure, when the window stays open to show the
 * error.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using hpUIFramework;
using tbmgr.View;
using tbmgr.Common;
using tbmgr.Exceptions;
using tbmgr.Service;
using System.Diagnostics;

namespace tbmgr.ViewModel
{
    /// <summary>
    /// View model for the licence window; the base is given ListenerType.CommandLineBlocker.
    /// </summary>
    internal class LicenseViewModel : ViewModelBase
    {
        #region Private Data

        /// <summary>
        /// Code typed by the user; UpgradeLicense and the worker both treat null and empty as no
        /// code.
        /// </summary>
        private string _licenseCode;

        private ICommand _getLicenseCodeCommand;
        private ICommand _upgradeLicenseCommand;
        private ICommand _cancelLicenseUpgradeCommand;
        private ICommand _closeProcessMessageWindowCommand;
        private ICommand _closePMWindowCommand;
        private ProcessingMessageWindow _processingWindow;
        /// <summary>
        /// Exception from the last failed upgrade, cleared before each run; RES_Welcome_Fail shows
        /// its message instead of the generic text.
        /// </summary>
        private TBMException _licExc;
        private LicenseWindow _licWindow;
        /// <summary>
        /// One worker for the life of this view model; its handlers are attached per upgrade and
        /// detached when it completes.
        /// </summary>
        private BackgroundWorker _aFknAsyncWorker = new BackgroundWorker();
        /// <summary>
        /// All three prompt texts start collapsed; the constructor makes at most one visible.
        /// </summary>
        private Visibility _addTBTextVisible = Visibility.Collapsed;
        private Visibility _addTBMembersTextVisible = Visibility.Collapsed;
        private Visibility _acceptInvitationTextVisible = Visibility.Collapsed;
        #endregion

        #region Public Properties

        public LicenseViewModel(AppHelper appHelper, LicenseViewReason reason)
            : base(appHelper, ListenerType.CommandLineBlocker)
        {
            // Registers this view model as the current one, when there is a helper to register it
            // with.
            if (_appHelper != null) _appHelper.CurrentVM = this;
           
            switch (reason)
            {
                // A user-initiated upgrade shares the add-TB prompt rather than having its own
                // text.
                case LicenseViewReason.UserClickedUpgrade:
                    AddTBTextVisible = Visibility.Visible;
                    break;
                case LicenseViewReason.AddTB:
                    AddTBTextVisible = Visibility.Visible;
                    break;
                case LicenseViewReason.AddTBMember:
                    AddTBMembersTextVisible = Visibility.Visible;
                    break;
                case LicenseViewReason.AcceptInvitation:
                    AcceptInvitationTextVisible = Visibility.Visible;
                    break;
                // Any other reason leaves all three prompts collapsed.
                default:
                    break;
            }
        }
        public LicenseWindow LicenseView
        {
            get { return _licWindow; }
            set { _licWindow = value; }
        }

        public string LicenseCode
        {
            get { return _licenseCode; }
            set { _licenseCode = value; OnPropertyChanged("LicenseCode");}
        }  
        /// <summary>
        /// Each command property builds its CommandBase on the first read and returns the same
        /// instance afterwards.
        /// </summary>
        public ICommand GetLicenseCodeCommand
        {
            get
            {
                if (_getLicenseCodeCommand == null)
                    _getLicenseCodeCommand = new CommandBase(o => GetLicenseCode());
                return _getLicenseCodeCommand;
            }
        }
        private void GetLicenseCode()
        {
            string url;
            // The FREEMIUM start value is always overwritten, since GetLicenceType assigns t
            // through an out parameter.
            TBProxy.LicenseType t= TBProxy.LicenseType.LICENCE_FREEMIUM;
            _appHelper.TBProxy.GetLicenceType(out t);
            // Reader licences get one licensing page; every other type, including FREEMIUM and
            // PRO, gets the other.
            if (t == TBProxy.LicenseType.LICENCE_READER)
            {
                url = @"https://licensing.example/#home/VC9HRKwsm7l1bbvVWm";
            }
            else
            {
                url = @"https://licensing.example/#home/H5DPrTgam2UYzzHPzz";
            }
            // Passing a URL to Process.Start hands it to the system's default handler, normally
            // the browser.
            Process.Start(new ProcessStartInfo(url));
        }
          
        public ICommand UpgradeLicenseCommand
        {
            get
            {
                if (_upgradeLicenseCommand == null)
                    _upgradeLicenseCommand = new CommandBase(o => UpgradeLicense());
                return _upgradeLicenseCommand;
            }
        }
        /// <summary>
        /// Wires the three handlers into the worker. It must run before RunWorkerAsync, because
        /// DoWork is attached here.
        /// </summary>
        private void MakeAFknBackgroundWorker()
        {
            _aFknAsyncWorker.WorkerReportsProgress = true;
            _aFknAsyncWorker.WorkerSupportsCancellation = true;
            _aFknAsyncWorker.ProgressChanged += _fknLiceAsync_ProgressChanged;
            _aFknAsyncWorker.RunWorkerCompleted += _fknLiceAsync_RunWorkerCompleted;
            _aFknAsyncWorker.DoWork += _fknLiceAsync_DoWork;
        }

        /// <summary>
        /// Undoes MakeAFknBackgroundWorker, so a later upgrade attaches exactly one set of handlers
        /// again.
        /// </summary>
        private void DisposeAFknBackgroundWorker()
        {
            _aFknAsyncWorker.ProgressChanged -= _fknLiceAsync_ProgressChanged;
            _aFknAsyncWorker.RunWorkerCompleted -= _fknLiceAsync_RunWorkerCompleted;
            _aFknAsyncWorker.DoWork -= _fknLiceAsync_DoWork;

            _aFknAsyncWorker.Dispose();
        }

        private void UpgradeLicense()
        {
            try
            {
                // With no code the worker is never wired or started; the error path below only
                // shows a message box.
                if (LicenseCode != null && LicenseCode != string.Empty)
                {
                    MakeAFknBackgroundWorker();
                    OnStartOrEndTheFknAsyncWorker();
                }
                else
                {
                    throw new TBMException(
                        TBMgrError.TBGUI_INVALID_LICENSE_CODE, _appHelper.ProductName);
                }
            }
            catch (TBMException e)
            {
                // The invalid-code exception is caught locally, so the user sees the message and
                // the licence window stays open.
                ShowLicenseErrorMessage(e);
            }
        }
        public ICommand CancelLicenseUpgradeCommand
        {
            get
            {
                if (_cancelLicenseUpgradeCommand == null)
                    _cancelLicenseUpgradeCommand = new CommandBase(o => CancelLicenseUpgrade());
                return _cancelLicenseUpgradeCommand;
            }
        }
        /// <summary>
        /// Closing the licence window is all that cancelling does; it does not touch a running
        /// worker.
        /// </summary>
        private void CancelLicenseUpgrade()
        {
            OnClose();
        }

        public ICommand CloseProcessMessageWindowCommand
        {
            get
            {
                if (_closeProcessMessageWindowCommand == null)
                    _closeProcessMessageWindowCommand = 
                        new CommandBase(o => CloseProcessMessageWindow());
                return _closeProcessMessageWindowCommand;
            }
        }

        /// <summary>
        /// Shares the start/stop toggle. While the worker is busy this requests cancellation;
        /// otherwise it closes an active processing window.
        /// </summary>
        private void CloseProcessMessageWindow()
        {
            OnStartOrEndTheFknAsyncWorker();
        }

        public ICommand ClosePMWindowCommand
        {
            get
            {
                if (_closePMWindowCommand == null)
                    _closePMWindowCommand = new CommandBase(o => closePMWinCommand());
                return _closePMWindowCommand;
            }
        }
          
        /// <summary>
        /// Gives the current-view slot back to the parent view, and closes the licence window only
        /// after a successful upgrade.
        /// </summary>
        private void  closePMWinCommand()
        {
            if (_parentView != null)
            {
                _appHelper.TheCurrentRunningView = _parentView;
            }
            if (ProcessStatus == ProcessStatusEnum.Success)
                 OnClose();
        }
        #endregion

        #region Public properties
        public Visibility AddTBTextVisible
        {
            get { return _addTBTextVisible; }
            set { _addTBTextVisible = value; OnPropertyChanged("AddTBTextVisible"); }
        }
        public Visibility AddTBMembersTextVisible
        {
            get { return _addTBMembersTextVisible; }
            set { _addTBMembersTextVisible = value; OnPropertyChanged("AddTBMembersTextVisible"); }
        }
        public Visibility AcceptInvitationTextVisible
        {
            get { return _acceptInvitationTextVisible;}
            set { _acceptInvitationTextVisible = value; OnPropertyChanged("AcceptInvitationTextVisible"); }
        }
        #endregion

        /// <summary>
        /// On Fail it returns at once, so the processing window stays open to show RES_Welcome_Fail
        /// and no update event is sent.
        /// </summary>
        private void DoneUpgarde()
        {
            if (ProcessStatus == ProcessStatusEnum.Fail)
                return;

            // The parent view becomes current again only if it still has content and is the active
            // window.
            if (_parentView != null && _parentView.Content != null && 
                _parentView.IsActive == true)
            {
                _appHelper.TheCurrentRunningView = _parentView;
            }

            // Here to close process license window view
            if (_processingWindow != null)
                _processingWindow.Close();
            if (_appHelper != null && _appHelper.TBEventService != null
                    && _appHelper.TBEventService.licensingUpdateEventPublisher != null)
            {
                // Subscribers get an empty EventArgs; the event itself is the signal that the
                // licence changed.
                var e = new EventArgs();
                _appHelper.TBEventService.licensingUpdateEventPublisher.SendEvent(e);
            }
        }

        /// <summary>
        /// A single entry point that acts by state. A busy worker gets a cancel request. An idle
        /// worker with an active processing window gets the window closed. Otherwise a new run
        /// starts.
        /// </summary>
        private void OnStartOrEndTheFknAsyncWorker()
        {
            if (_aFknAsyncWorker.IsBusy)
                _aFknAsyncWorker.CancelAsync();
            else
            {
                if (_processingWindow != null && _processingWindow.IsActive == true)
                    _processingWindow.Close();
                else
                {
                    // Status and the old exception are reset before the worker starts, so the
                    // processing window first shows the pending text.
                    _processStatus = ProcessStatusEnum.Pending;
                    _licExc = null;
                    _aFknAsyncWorker.RunWorkerAsync();
                    // Shown after RunWorkerAsync because ShowDialog blocks until the window
                    // closes.
                    ShowLicenseProcessingWindow();                    
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread. SetLicence is a single blocking call, so cancellation is
        /// checked only after it returns; a pending cancel then asks TBProxy to cancel the licence.
        /// </summary>
        private void _fknLiceAsync_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker helperBC = sender as BackgroundWorker;

            if (LicenseCode != string.Empty && LicenseCode != null)
            {
                string aLiceCode = this.LicenseCode;
                _appHelper.TBProxy.SetLicence(aLiceCode);
                if (helperBC.CancellationPending)
                {
                    if (_appHelper != null && _appHelper.TBProxy != null)
                    {
                        _appHelper.TBProxy.CancelLicence();
                    }
                    // Setting e.Cancel makes RunWorkerCompleted see Cancelled as true.
                    e.Cancel = true;
                    return;
                }                
                else ProcessStatus = ProcessStatusEnum.Success;
            }
            // Progress 100 is reported even when no code is present, and the ProgressChanged
            // handler ignores it.
            helperBC.ReportProgress(100);
        }

        /// <summary>
        /// Runs when DoWork ends, including when DoWork throws; a thrown TBMException is kept so
        /// its message can be shown.
        /// </summary>
        private void _fknLiceAsync_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                if (e.Error is TBMException)
                    _licExc = (TBMException)e.Error;
                // Any error marks the run as failed, even one that is not a TBMException, and then
                // the generic failure text is used.
                ProcessStatus = ProcessStatusEnum.Fail;
                DoneUpgarde();
            }
            else if (e.Cancelled == true)
            {
                // A cancelled run is recorded as Success, so DoneUpgarde still closes the window
                // and publishes the update event.
                ProcessStatus = ProcessStatusEnum.Success;
                DoneUpgarde();
            }
            else
            {
                ProcessStatus = ProcessStatusEnum.Success;                                   
                DoneUpgarde();
            }
            // Handlers are removed after every outcome, so the next upgrade starts from an unwired
            // worker.
            DisposeAFknBackgroundWorker();
        }

        private void _fknLiceAsync_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            
        }
        #region Resource Strings

        public string RES_Common_OK
        {
            get
            {
                // Reading this label also makes the processing cancel button visible, and reading
                // RES_Common_Cancel collapses it, so the order of bindings decides the final
                // state.
                ProcessingCancleButtonVisible = Visibility.Visible;
                return _appHelper.LocalizationService.GetString("Common_Button_OK");
            }
        }

        public string RES_Common_Cancel
        {
            get
            {
                ProcessingCancleButtonVisible = Visibility.Collapsed;
                return _appHelper.LocalizationService.GetString("Common_Button_Cancel");
            }
        }
        /// <summary>
        /// Builds the title from the current licence type. For example, FREEMIUM gives the
        /// LicenseWin_Title string, then the TBM string, then " Standard"; PRO and unknown types
        /// add nothing.
        /// </summary>
        public string RES_LicenseWin_Title
        {
            get
            {
                string Appendix;
                TBProxy.LicenseType t = TBProxy.LicenseType.LICENCE_FREEMIUM;
                _appHelper.TBProxy.GetLicenceType(out t);
                switch (t)
                {
                    case TBProxy.LicenseType.LICENCE_FREEMIUM:
                        Appendix = " Standard";
                        break;
                    case TBProxy.LicenseType.LICENCE_READER:
                        Appendix = " Basic";
                        break;
                    case TBProxy.LicenseType.LICENCE_PRO:
                        Appendix = "";
                        break;
                    default:
                        Appendix = "";
                        break;
                }
                // The parts are joined with no separator, so the leading space in Appendix is the
                // only spacing added.
                return _appHelper.LocalizationService.GetString("LicenseWin_Title") 
                        + _appHelper.LocalizationService.GetString("TBM") 
                        + Appendix;
            }
        }
        public string  RES_LicenseWin_Prompt_AddTBUpgradeToPro
        {
            get
            {
                return  _appHelper.LocalizationService.GetString("LicenseWin_Prompt_AddTBUpgradeToPro");
            }
        }

        public string RES_LicenseWin_Prompt_AddMBUpgradeToPro
        {
            get
            {
                return _appHelper.LocalizationService.GetString("LicenseWin_Prompt_AddMBUpgradeToPro");
            }
        }

        public string RES_LicenseWin_Prompt_AcceptInvUpgradeToPro
        {
            get
            {
                return _appHelper.LocalizationService.GetString("LicenseWin_Prompt_AcceptInvUpgradeToPro");
            }
        }

        public string RES_LicenseWin_Button_GetLicenseCode
        {
            get
            {
                return _appHelper.LocalizationService.GetString("LicenseWin_Button_GetLicenseCode");
            }
        }

        public string RES_LicenseWin_Button_Upgrade
        {
            get
            {
                return _appHelper.LocalizationService.GetString("LicenseWin_Button_Upgrade");
            }
        }

        /// <summary>
        /// Uses the shared Common_Button_Cancel string rather than a licence-specific key.
        /// </summary>
        public string RES_LicenseWin_Button_Cancel
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Button_Cancel");
            }
        }

        public string RES_Welcome_Pending
        {
            get
            {
                return _appHelper.LocalizationService.GetString("LicenseViewModel_ConnectToServer");
            }
        }

        public string RES_Welcome_Success
        {
            get { return _appHelper.LocalizationService.GetString("LicenseViewModel_UpgradeSuccessfull"); }
        }

        public string RES_Welcome_Fail
        {
            get 
            {
                // With no stored exception, for example after a non-TBM error, the generic failure
                // text is returned.
                if (_licExc == null)
                    return _appHelper.LocalizationService.GetString("LicenseViewModel_UpgradeFailed");
                else return _licExc.ErrorMesg;
            }
        }
        #endregion
        public override void ResumeListeners()
        {
            base.ResumeListeners();
        }
        /// <summary>
        /// Closes the popup window before the base close logic runs.
        /// </summary>
        protected override void OnClose()
        {
            _popupWindow.Close();
            base.OnClose();
        }

        private void ShowLicenseErrorMessage(TBMException e)
        {
            // Re-registers this view model as current before showing the message box.
            _appHelper.CurrentVM = this;

            // Keeps _popupWindow pointing at the window it held before the message box, which
            // OnClose later closes.
            Window parentPopupWindow = _popupWindow;
            _appHelper.MesgBox.Show(e.ErrorMesg);
            _popupWindow = parentPopupWindow;
        }

        /// <summary>
        /// Shows the processing window modally, owned by the current running view, with this view
        /// model as its data source for the status texts.
        /// </summary>
        private void ShowLicenseProcessingWindow()
        {
            _processingWindow = new ProcessingMessageWindow();
            _processingWindow.SizeToContent = SizeToContent.WidthAndHeight;
            _processingWindow.DataContext = this;         
            // The cast assumes the current running view is a Window.
            _processingWindow.Owner = (Window)_appHelper.TheCurrentRunningView;

            StyleWindow parentWindow = _appHelper.TheCurrentRunningView;

            // While the dialog is open it is the current running view. The previous view is
            // restored after ShowDialog returns, that is, once the window has closed.
            _appHelper.TheCurrentRunningView = _processingWindow;

            _processingWindow.ShowDialog();
            _appHelper.TheCurrentRunningView = parentWindow;
        }
    }
}
