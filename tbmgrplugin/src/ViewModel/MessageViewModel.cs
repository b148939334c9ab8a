/*
 * Drives a modal message box whose icon, title and first button text depend on the message type,
 * and which closes itself when outside events arrive. The constructor detaches earlier handlers
 * from the command-line, handshake and individual message box publishers and subscribes its own
 * close handlers. It also reads the shared "do not show" setting and picks the box's look. OK,
 * Cancel and each event handler all run OnClose, which detaches the publishers, then close
 * _popupWindow and clear MesgBox.HasWindow. OK also sets Confirmed and saves DoNotShow when the No
 * button is visible.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Input;
using tbmgr.Common;
using tbmgr.Exceptions;
using tbmgr.Service;
using tbmgcpp;
using System.Runtime.Remoting.Messaging;

namespace tbmgr.ViewModel
{
    class MessageViewModel : ViewModelBase
    {
        /// <summary>
        /// NoButton_Visibility and DoNotShow_Visibility are stored as given, while MsgType picks
        /// the icon, the title and the first button label.
        /// </summary>
        public MessageViewModel(AppHelper appHelper, String msg, Visibility NoButton_Visibility, Visibility DoNotShow_Visibility, string MsgType)
            : base(appHelper, ListenerType.LocalListener)
        {
            // When _appHelper is null nothing is set: message, image, title and visibilities keep
            // their defaults.
            if (_appHelper != null)
            {
                if (_appHelper.TBEventService != null) {
                    if ((_appHelper.TBEventService.commandLineEventPublisher != null)) {
                        // Existing subscribers are removed first, so this box's handler does not
                        // pile onto ones from earlier boxes.
                        _appHelper.TBEventService.commandLineEventPublisher.RemoveAllEvents();
                        _appHelper.TBEventService.commandLineEventPublisher.commandLineEvent += new CommandLineEventPublisher.CommandLineEventDelegate(CloseModalAndHandleShellWorkItems);
                    }

                    if ((_appHelper.TBEventService.handShakeEventPublisher != null)) {
                        _appHelper.TBEventService.handShakeEventPublisher.RemoveAllEvents();
                        _appHelper.TBEventService.handShakeEventPublisher.HandshakeEvent += new HandshakeEventPublisher.HandshakeEventDelegate(CloseModalAndHandleHandshake);
                    }

                    // The individual message box event closes this box only when HasValidDPCSPath
                    // is true.
                    if ((_appHelper.CommandLineService.HasValidDPCSPath) && (_appHelper.TBEventService.individualMsgBoxEventPublisher != null)) {
                        _appHelper.TBEventService.individualMsgBoxEventPublisher.RemoveAllEvents();
                        _appHelper.TBEventService.individualMsgBoxEventPublisher.individualMsgBoxEvent += new IndividualMsgBoxEventPublisher.IndividualMsgBoxEventDelegate(CloseModalAndDoNothing);
                    }
                }

                _message = msg;
                if (_appHelper != null && _appHelper.TBProxy != null)
                {
                    // Preloads the checkbox from the shared setting; if TBProxy is null, DoNotShow
                    // stays false.
                    _appHelper.TBProxy.GetMessageBoxConfirmationSetting(out _doNotShow);
                }
                DoNotShowVisibility = DoNotShow_Visibility;
                NoVisibility = NoButton_Visibility;

                // Matching is exact and case-sensitive. "Caution" gets the yellow icon, the
                // caution title and the Yes label, while an unrecognized type such as "errormsg"
                // falls to default and looks the same as "ErrorMsg".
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
            set
            {
                _message = value;
                OnPropertyChanged("Message");
            }
        }
        public bool DoNotShow
        {
            get { return _doNotShow; }
            set
            {
                _doNotShow = value;
                OnPropertyChanged("DoNotShow");
            }
        }
        /// <summary>
        /// Set to true only by OkClick, and only when the No button is visible; nothing here sets
        /// it back to false.
        /// </summary>
        public bool Confirmed
        {
            get { return _confirmed; }
            set
            {
                _confirmed = value;
                OnPropertyChanged("Confirmed");
            }
        }

        /// <summary>
        /// A visible No button also switches OK into confirming mode in OkClick.
        /// </summary>
        public Visibility NoVisibility
        {
            get { return _NoVisibility; }
            set
            {
                _NoVisibility = value;
                OnPropertyChanged("NoVisibility");
            }
        }

        public Visibility DoNotShowVisibility
        {
            get { return _DoNotShowVisibility; }
            set
            {
                _DoNotShowVisibility = value;
                OnPropertyChanged("DoNotShowVisibility");
            }
        }
        public String MsgImage
        {
            get { return _MsgImage; }
            set
            {
                _MsgImage = value;
                OnPropertyChanged("MsgImage");
            }
        }
#region Localization
        public string RES_MessageWin_Title
        {
            get { return _MessageWin_Title; }
            set
            {
                _MessageWin_Title = value;
                OnPropertyChanged("RES_MessageWin_Title");
            }
        }
        /// <summary>
        /// Read fresh from localization on every get, with no change notification.
        /// </summary>
        public string RES_MessageWin_Checkbox_Content
        {
            get { return _appHelper.LocalizationService.GetString("MessageWin_Checkbox_Content"); }
        }
        public string RES_MessageWin_Button_Yes
        {
            get { return _MessageWin_Button_Yes; }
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
        #region ICommand
        /// <summary>
        /// Commands are created on first read and then reused.
        /// </summary>
        public ICommand OkCommand
        {
            get
            {
                if (_okCommand == null)
                {
                    _okCommand = new CommandBase(
                        o =>
                        {
                            OkClick();
                        }
                        );
                }

                return _okCommand;
            }
        }


        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new CommandBase(
                        o =>
                        {
                            CancelClick();
                        }
                        );
                }

                return _cancelCommand;
            }
        }
        #endregion

        /// <summary>
        /// Besides closing the box as Cancel does, a handshake event navigates to the TBList view.
        /// </summary>
        public void CloseModalAndHandleHandshake(Object sender, HandshakeEventArgs e) {
            OnClose();
            _popupWindow.Close();

            _appHelper.MesgBox.HasWindow = false;
            _appHelper.NavTo(AppHelper.ViewID.TBList, null, false);
        }

        public void CloseModalAndHandleShellWorkItems(Object sender, CommandLineEventArgs e) {
            dBWorkItem worItemID;

            // The latest shell work item is fetched from TBProxy before the box closes.
            _appHelper.TBProxy.GetLatestShellWorkItem(out worItemID);

            OnClose();
            _popupWindow.Close();
            _appHelper.MesgBox.HasWindow = false;
        }

        /// <summary>
        /// Closes the box without any other action when an individual message box event arrives.
        /// </summary>
        public void CloseModalAndDoNothing(Object sender, IndividualMsgBoxEventArgs e) {
            OnClose();
            _popupWindow.Close();
            _appHelper.MesgBox.HasWindow = false;
        }
        #region Private
        private void OkClick()
        {
            // A visible No button marks a two-choice box. Only then does OK count as confirmation
            // and persist the checkbox value, while single-button boxes just close.
            if (this.NoVisibility == System.Windows.Visibility.Visible)
            {
                this.Confirmed = true;
                // User has changed the shared settings of "do not show" by modifying the 
                //  check box "Don't show this dialog"
                _appHelper.TBProxy.SetMessageBoxConfirmationSetting(this.DoNotShow);
            }
            
            // OnClose runs before the window closes, so the publishers lose their handlers before
            // the box is gone and later events do not call back into it.
            OnClose();
            _popupWindow.Close();
            // Tells MesgBox that no message window is open any more.
            _appHelper.MesgBox.HasWindow = false;
        }

        private void CancelClick()
        {
            OnClose();
            _popupWindow.Close();
            _appHelper.MesgBox.HasWindow = false;
        }
        /// <summary>
        /// Runs the base close logic, then, when TBEventService is set, clears handlers from each
        /// of the three publishers that exists. This includes the individual message box publisher
        /// even when it was not subscribed to because HasValidDPCSPath was false.
        /// </summary>
        protected override void OnClose()
        {
            base.OnClose();
            if (_appHelper != null && _appHelper.TBEventService != null) {
                if ((_appHelper.TBEventService.commandLineEventPublisher != null)) {
                    _appHelper.TBEventService.commandLineEventPublisher.RemoveAllEvents();
                }

                if ((_appHelper.TBEventService.handShakeEventPublisher != null)) {
                    _appHelper.TBEventService.handShakeEventPublisher.RemoveAllEvents();
                }

                if ((_appHelper.TBEventService.individualMsgBoxEventPublisher != null)) {
                    _appHelper.TBEventService.individualMsgBoxEventPublisher.RemoveAllEvents();
                }
            }
        }
#endregion

        #region Member Var 
        /// <summary>
        /// _doNotShow and _confirmed back the bindable properties; _confirmed stays false unless OK
        /// confirms.
        /// </summary>
        string _message;
        bool _doNotShow;
        bool _confirmed;
        private Visibility _NoVisibility;
        private Visibility _DoNotShowVisibility;
        private string _MsgImage;

       
        private ICommand _okCommand;
        private ICommand _cancelCommand;

        private string _MessageWin_Title;
        private string _MessageWin_Button_Yes;
        #endregion
    }
}
