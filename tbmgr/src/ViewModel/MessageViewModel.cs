/*
 * Backs a modal message popup. The constructor picks the icon, title and affirmative button text
 * from a message-type string and reads the stored "do not show" choice from the proxy. It also
 * attaches handlers so that command-line, handshake or individual message-box events close the
 * popup. OK and Cancel close it too, and OK records Confirmed and saves DoNotShow only when the No
 * button is visible. Each close path calls OnClose, then closes the inherited _popupWindow, then
 * sets MesgBox.HasWindow to false.
 */
using System.Windows;
using System.Windows.Input;

using tbmgr.Common;
using tbmgr.Service;

namespace tbmgr.ViewModel
{
    class MessageViewModel : ViewModelBase
    {

        private string _message;
        /// <summary>
        /// Starts from the proxy's stored setting and is written back to the proxy only by OK in
        /// yes/no mode.
        /// </summary>
        private bool _doNotShow;
        /// <summary>
        /// Set to true only by OkClick when the No button is visible; it stays false after Cancel
        /// and after any event-driven close.
        /// </summary>
        private bool _confirmed;
        private Visibility _NoVisibility;
        private Visibility _DoNotShowVisibility;
        private string _MsgImage;
        private string _MessageWin_Title;
        private string _MessageWin_Button_Yes;

        private ICommand _okCommand;
        private ICommand _cancelCommand;
        
        /// <summary>
        /// Every assignment happens inside the _appHelper null check, so a null helper leaves all
        /// properties at their defaults. Before attaching this popup's handler, each publisher is
        /// cleared with RemoveAllEvents.
        /// </summary>
        public MessageViewModel(AppHelper appHelper, string msg, Visibility NoButton_Visibility, Visibility DoNotShow_Visibility, string MsgType)
            : base(appHelper, ListenerType.LocalListener)
        {
            if (null != _appHelper)
            {
                if (null != _appHelper.TBEventService)
                {
                    if (null != _appHelper.TBEventService.commandLineEventPublisher)
                    {
                        _appHelper.TBEventService.commandLineEventPublisher.RemoveAllEvents();
                        _appHelper.TBEventService.commandLineEventPublisher.commandLineEvent += new CommandLineEventPublisher.CommandLineEventDelegate(CloseModalAndHandleShellWorkItems);
                    }

                    if (null != _appHelper.TBEventService.handShakeEventPublisher)
                    {
                        _appHelper.TBEventService.handShakeEventPublisher.RemoveAllEvents();
                        _appHelper.TBEventService.handShakeEventPublisher.HandshakeEvent += new HandshakeEventPublisher.HandshakeEventDelegate(CloseModalAndHandleHandshake);
                    }

                    //In official dp certified system, we can run only one ui.
                    //For this reason, there is no need to subscribe the below event.
                    if ((_appHelper.CommandLineService.HasValidDPCSPath) &&
                        (null != _appHelper.TBEventService.individualMsgBoxEventPublisher))
                        {
                            // This block runs only when HasValidDPCSPath is true and the publisher
                            // exists. Otherwise the publisher's existing handlers are neither
                            // cleared nor joined.
                            _appHelper.TBEventService.individualMsgBoxEventPublisher.RemoveAllEvents();
                            _appHelper.TBEventService.individualMsgBoxEventPublisher.individualMsgBoxEvent += 
                                new IndividualMsgBoxEventPublisher.IndividualMsgBoxEventDelegate(CloseModalAndDoNothing);
                        }
                }

                _message = msg;
                if ((null != _appHelper) && (null != _appHelper.TBProxy))
                {
                    // If TBProxy is null, _doNotShow stays false.
                    _appHelper.TBProxy.GetMessageBoxConfirmationSetting(out _doNotShow);
                }

                // These values go through the properties so that bound controls are notified.
                DoNotShowVisibility = DoNotShow_Visibility;                
                NoVisibility = NoButton_Visibility;

                // The match is case-sensitive. "ErrorMsg" and any unknown value, such as
                // "errormsg", both get the red image, the error title and OK. "ConfirmationMsg"
                // and "Caution" share the yellow image and Yes, but use different titles.
                switch (MsgType)
                {
                    case "ErrorMsg":
                        MsgImage = "..\\image\\Alert_Red_RGB_gray_NT.png";
                        RES_MessageWin_Title = _appHelper.LocalizationService.GetString("MessageWin_Title_Err");
                        RES_MessageWin_Button_Yes = _appHelper.LocalizationService.GetString("Common_Button_OK");
                        break;
                    case "ConfirmationMsg":
                        MsgImage = "..\\image\\Alert_Yellow_RGB_gray_NT.png";
                        RES_MessageWin_Title = _appHelper.LocalizationService.GetString("MessageWin_Title_Warning");
                        RES_MessageWin_Button_Yes = _appHelper.LocalizationService.GetString("Common_Button_Yes");
                        break;
                    case "Caution":
                        MsgImage = "..\\image\\Alert_Yellow_RGB_gray_NT.png";
                        RES_MessageWin_Title = _appHelper.LocalizationService.GetString("MessageWin_Title_Caution");
                        RES_MessageWin_Button_Yes = _appHelper.LocalizationService.GetString("Common_Button_Yes");
                        break;
                    default:
                        MsgImage = "..\\image\\Alert_Red_RGB_gray_NT.png";
                        RES_MessageWin_Title = _appHelper.LocalizationService.GetString("MessageWin_Title_Err");
                        RES_MessageWin_Button_Yes = _appHelper.LocalizationService.GetString("Common_Button_OK");
                        break;
                }
            }
        }

        public string Message
        {
            get { return _message; }
            set { _message = value; OnPropertyChanged("Message"); }
        }

        public bool DoNotShow
        {
            get { return _doNotShow; }
            set { _doNotShow = value; OnPropertyChanged("DoNotShow"); }
        }

        public bool Confirmed
        {
            get { return _confirmed; }
            set { _confirmed = value; OnPropertyChanged("Confirmed"); }
        }

        public Visibility NoVisibility
        {
            get { return _NoVisibility;  }
            set { _NoVisibility = value;  OnPropertyChanged("NoVisibility"); }
        }

        public Visibility DoNotShowVisibility
        {
            get { return _DoNotShowVisibility;  }
            set { _DoNotShowVisibility = value;  OnPropertyChanged("DoNotShowVisibility"); }
        }

        public string MsgImage
        {
            get { return _MsgImage;  }
            set { _MsgImage = value;  OnPropertyChanged("MsgImage"); }
        }

        public ICommand OkCommand
        {
            get { return _okCommand ?? (_okCommand = new CommandBase(o => OkClick())); }
        }

        /// <summary>
        /// In OK-only mode (No collapsed), neither Confirmed nor the stored setting changes and the
        /// popup simply closes.
        /// </summary>
        private void OkClick()
        {
            //NoVisibility == Visibility.Visible ==> Yes/No message box
            //NoVisibility == Visibility.Collapsed ==> ok message box
            if (Visibility.Visible == NoVisibility)
            {
                Confirmed = true;
                _appHelper.TBProxy.SetMessageBoxConfirmationSetting(DoNotShow);
            }

            // OnClose detaches the publisher handlers first, so no event can reach this popup once
            // the window is closed and HasWindow is cleared.
            OnClose();
            _popupWindow.Close();
            _appHelper.MesgBox.HasWindow = false;
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new CommandBase(o => CancelClick())); }
        }

        /// <summary>
        /// Leaves Confirmed false and does not persist DoNotShow, even if the user changed it.
        /// </summary>
        private void CancelClick()
        {
            OnClose();
            _popupWindow.Close();
            _appHelper.MesgBox.HasWindow = false;
        }

        #region RES Properties

        public string RES_MessageWin_Title
        {
            get { return _MessageWin_Title; }
            set { _MessageWin_Title = value; OnPropertyChanged("RES_MessageWin_Title"); }
        }

        /// <summary>
        /// Read from the localization service on every get, unlike the title and Yes text, which
        /// are fixed in the constructor.
        /// </summary>
        public string RES_MessageWin_Checkbox_Content
        {
            get { return _appHelper.LocalizationService.GetString("MessageWin_Checkbox_Content"); }
        }

        public string RES_MessageWin_Button_Yes
        {
            get 
            { 
                return _MessageWin_Button_Yes; 
            }
            set 
            { 
                _MessageWin_Button_Yes = value; 
                OnPropertyChanged("RES_MessageWin_Button_Yes"); 
            }
        }

        public string RES_MessageWin_Button_No
        {
            get { return _appHelper.LocalizationService.GetString("Common_Button_No"); }
        }

        #endregion

        /// <summary>
        /// Closes the popup the same way as Cancel, then navigates to the TBList view with no
        /// argument.
        /// </summary>
        public void CloseModalAndHandleHandshake(object sender, HandshakeEventArgs e)
        {
            OnClose();
            _popupWindow.Close();
            _appHelper.MesgBox.HasWindow = false;

            _appHelper.NavTo(AppHelper.ViewID.TBList, null, false);
        }

        /// <summary>
        /// Asks the proxy for the latest shell work item, then closes the popup the same way as
        /// CancelClick.
        /// </summary>
        public void CloseModalAndHandleShellWorkItems(object sender, CommandLineEventArgs e)
        {
            tbmgcpp.dBWorkItem SWI = null;
            _appHelper.TBProxy.GetLatestShellWorkItem(out SWI);

            OnClose();
            _popupWindow.Close();
            _appHelper.MesgBox.HasWindow = false;
        }

        /// <summary>
        /// Closes the popup without navigating or touching Confirmed.
        /// </summary>
        public void CloseModalAndDoNothing(object sender, IndividualMsgBoxEventArgs e)
        {
            OnClose();
            _popupWindow.Close();
            _appHelper.MesgBox.HasWindow = false;
        }

        /// <summary>
        /// Clears all three publishers without checking HasValidDPCSPath, so handlers on
        /// individualMsgBoxEventPublisher are removed even when the constructor never subscribed to
        /// it.
        /// </summary>
        protected override void OnClose()
        {
            base.OnClose();

            if (_appHelper != null)
            {
                if (null != _appHelper.TBEventService)
                {
                    if (null != _appHelper.TBEventService.commandLineEventPublisher)
                    {
                        _appHelper.TBEventService.commandLineEventPublisher.RemoveAllEvents();
                    }

                    if (null != _appHelper.TBEventService.handShakeEventPublisher)
                    {
                        _appHelper.TBEventService.handShakeEventPublisher.RemoveAllEvents();
                    }

                    if (null != _appHelper.TBEventService.individualMsgBoxEventPublisher)
                    {
                        _appHelper.TBEventService.individualMsgBoxEventPublisher.RemoveAllEvents();
                    }
                }
            }
        }
    }
}
