/*
 * A welcome page view model that lets the user choose between setting up with Outlook or without
 * it. The Outlook path first tries to read accounts. If that fails, it shows a modal
 * ProcessingMessageWindow bound to this object, subscribes CloseWaitingWindow to OutlookService's
 * launch event and starts an asynchronous account fetch. The event handler or the window's close
 * command ends the dialog, and Outlook() moves to WelcomeOutlookNode only if _processStatus ended
 * as Success. _processStatus, _waitWin and _isOutlookEventEnabled are the state shared across
 * these steps.
 */
using System.Text;
using System.Windows.Input;
using tbmgr.Common;
using tbmgr.View;
using tbmgr.Service;
using HP.SupportFramework.Types;
using System.Windows;
using tbmgr;
using tbmgrplugin;
using tbmgrplugin.View;
using tbmgcpp;

namespace tbmgr.ViewModel
{
    class WelcomeSelectionViewModel : ViewModelBase
    {
        private tbmgrMainPlugin _plugin;
        private WelcomeSelectionPage _win;

        private ICommand _noOutlookCommand;
        private ICommand _outlookCommand;
        private ICommand _cancelCommand;

        private ProcessingMessageWindow _waitWin = null;
        private string _startingOutlookMsg;
        private ICommand _closeProcessMessageWindowCommand;

        /// <summary>
        /// Set once the handler is subscribed, so CloseWaitingWindow only tries to unsubscribe
        /// after a subscription has been made.
        /// </summary>
        private bool _isOutlookEventEnabled;

        public WelcomeSelectionViewModel(AppHelper appHelper, tbmgrMainPlugin plugin)
            : base (appHelper, ListenerType.CommandLineBlocker)
        {
            _plugin = plugin;
            _isOutlookEventEnabled = false;
        }
        /// <summary>
        /// Raised by OutlookService when its launch attempt ends. Closing the window here ends the
        /// ShowDialog call in LaunchOutlookAddin. With a null argument the status stays Pending, so
        /// Outlook() will not navigate.
        /// </summary>
        private void CloseWaitingWindow(object sender, LaunchOutlookEventArgs e)
        {
            if (_isOutlookEventEnabled)
                OutlookService.Instance.launchOutlookEvent -= new OutlookService.LaunchOutlookEventDelegate(CloseWaitingWindow);

            if (_waitWin != null)
            {
                _waitWin.Close();
            }


            if (e != null)
            {
                // This goes through the ProcessStatus property, while LaunchOutlookAddin writes
                // the _processStatus field directly.
                ProcessStatus = e.isSuccess == true ? ProcessStatusEnum.Success : ProcessStatusEnum.Fail;
            }
        }

        #region Outlook command

        public ICommand OutlookCommand 
        {
            get
            {
                if (_outlookCommand == null)
                    _outlookCommand = new CommandBase((o) => Outlook());
                return _outlookCommand;
            }
        }
        private void LaunchOutlookAddin()
        {
            uiOutlookAccount[] myoutlookaccount = null;
            var errMsg = _appHelper.TBProxy.GetOutlookAccounts(ref myoutlookaccount);
            // Any result other than APP_SUCCESS means accounts could not be read yet, so the wait
            // dialog path is taken. On success the status is set to Success at once and no window
            // appears.
            if (errMsg != tbmgr.Exceptions.TBMgrError.APP_SUCCESS) // Outlook is not ready
            {
                if (!_appHelper.TBProxy.SystemHasOutlookAddinInstalled)
                {
                    TBProxy.Instance.ForceOutlookIntegrationCheck();
                }

                // The message depends on whether Outlook is already running: a running instance
                // gets the restart text, otherwise the starting text.
                if (_appHelper.TBProxy.IsOutlookRunning)
                {
                    _startingOutlookMsg = _appHelper.LocalizationService.GetString("WelcomeSelectionVM_Msg_RestartOutlook");
                }
                else
                {
                    _startingOutlookMsg = _appHelper.LocalizationService.GetString("WelcomeSelectionVM_Msg_OutlookStarting");
                }

                _processStatus = ProcessStatusEnum.Pending;
                
                _waitWin = new ProcessingMessageWindow();
                // Binding the window to this object lets it show RES_Welcome_Pending and the other
                // status strings, and use CloseProcessMessageWindowCommand.
                _waitWin.DataContext = this;
                _waitWin.SizeToContent = SizeToContent.Height;

                // The handler is attached before the fetch starts, so an early completion still
                // reaches it.
                OutlookService.Instance.launchOutlookEvent += new OutlookService.LaunchOutlookEventDelegate(CloseWaitingWindow);
                _isOutlookEventEnabled = true;
                OutlookService.Instance.GetOutlookAccountsAsync(this);
                if (_waitWin != null)
                {
                    // Blocks until the window is closed by the event handler or the close command.
                    // The cancel afterwards stops a fetch that may still be running when the user
                    // closed the window.
                    _waitWin.ShowDialog();
                    OutlookService.Instance.CancelGetOutlookAccount();
                }

            }
            else
            {
                _processStatus = ProcessStatusEnum.Success;
            }
        }
        private void Outlook()
        {
            LaunchOutlookAddin();

            // Success here means either accounts were readable at once or the launch event
            // reported success. A user close resets the status to Pending, so no navigation
            // happens.
            if (_processStatus == ProcessStatusEnum.Success)
            {
                //Navigate to WelcomeOutlookNode
                SelectPageArgs args = new SelectPageArgs()
                {
                    Page = new WelcomeOutlookNode(_plugin, _appHelper)
                    {
                        Callback = _plugin.Callback
                    },
                    RemoveBackEntry = true
                };
                // RemoveBackEntry drops this selection page from history, so back navigation does
                // not return to it.
                _plugin.Callback.SelectPage.Execute(args);
            }
        }
        #endregion Outlook command

        #region No outlook command

        public ICommand NoOutlookCommand
        {
            get
            {
                if (_noOutlookCommand == null)
                    _noOutlookCommand = new CommandBase((o) => NoOutlook());
                return _noOutlookCommand;
            }
        }

        private void NoOutlook()
        {
            //Navigate to WelcomeNode
            SelectPageArgs args = new SelectPageArgs()
            {
                Page = new WelcomeNode (_plugin, _appHelper)
                {
                    Callback = _plugin.Callback
                }, 
                RemoveBackEntry = true
            };
            // Replaces this page in history the same way as the Outlook path, without touching
            // Outlook at all.
            _plugin.Callback.SelectPage.Execute(args);
        }

        #endregion No outlook command

        #region Cancel command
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
            OutlookService.Instance.CancelGetOutlookAccount();
            // A pending account fetch is cancelled first, then SelectPage gets the fixed id string
            // instead of SelectPageArgs.
            _plugin.Callback.SelectPage.Execute("{026675C0-6162-4C1E-B9D1-16CA1ADE9E82}");//close wizard page.
        }

        #endregion Cancel command

        #region Close process message window command

        public ICommand CloseProcessMessageWindowCommand
        {
            get
            {
                if (_closeProcessMessageWindowCommand == null)
                    _closeProcessMessageWindowCommand = new CommandBase((o) => CloseProcessMessageWindow());
                return _closeProcessMessageWindowCommand;
            }
        }

        private void CloseProcessMessageWindow()
        {
            if (_waitWin != null)
            {
                _waitWin.Close();
                _waitWin = null;
            }
            // Resetting to Pending after a manual close keeps Outlook() from navigating when the
            // user gives up waiting.
            _processStatus = ProcessStatusEnum.Pending;
        }

        #endregion

        #region UI strings

        public string RES_WelcomeSelectionWin_Title
        {
            get { return _appHelper.LocalizationService.GetString("WelcomeSelectionWin_Title"); }
        }
        
        public string RES_WelcomeSelectionWin_Textblock_OutlookInfo 
        {
            get { return _appHelper.LocalizationService.GetString("WelcomeSelectionWin_Textblock_OutlookInfo"); }
        }

        public string RES_WelcomeOutlookWin_Prompt_WelcomeToHP
        {
            get {
                return _appHelper.LocalizationService.GetString("WelcomeOutlookWin_Prompt_WelcomeToHP");
            }
        }
        public string RES_Welcome_Video_Section1
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Welcome_Video_Section1");
            }
        }
        public string RES_Welcome_Video_Section2
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Welcome_Video_Section2");
            }
        }
        public string RES_Welcome_Video_Section3
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Welcome_Video_Section3");
            }
        }

        public string RES_CommonNote_InfoForAnyPurpose 
        { 
            get 
            { 
                return _appHelper.LocalizationService.GetString("CommonNote_InfoForAnyPurpose"); 
            } 
        }

        /// <summary>
        /// Uses the same resource key that WelcomeOutlookViewModel treats as its no-Outlook marker.
        /// </summary>
        public string RES_WelcomeSelectionWin_Button_NotUseOutlook
        {
            get
            {
                return _appHelper.LocalizationService.GetString("WelcomeOutlookWin_ComboBoxItem_NotUseOutlook");
            }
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

        /// <summary>
        /// Holds the message chosen in LaunchOutlookAddin and is null until that method has run
        /// once.
        /// </summary>
        public string RES_Welcome_Pending
        {
            get { return _startingOutlookMsg; }
        }

        public string RES_Welcome_Success
        {
            get { return ""; }
        }

        public string RES_Welcome_Fail
        {
            // Reads through LocalizationService.Instance rather than the helper's
            // LocalizationService like the other strings.
            get { return LocalizationService.Instance.GetString("WelcomeSelectionVM_Msg_OutlookNoAccount"); }
        }

        #endregion UI strings

		protected override void OnClose ()
		{
			base.OnClose ();
		}
    }
}
