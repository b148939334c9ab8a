/*
 * Drives a modal message dialog that is either an error notice or a yes/no confirmation. The
 * constructor resets AppHelper.removeconfirmed, loads the stored do-not-show flag through TCProxy,
 * and picks the title and the first button's text from the message type. The two visibilities the
 * caller passes decide which buttons and which checkbox the view shows. Both buttons close
 * _popupWindow and clear MesgBox.HasWindow. Only the Yes button of a dialog with a visible No
 * button writes the answer and the checkbox state back.
 */
using System.Windows;
using System.Windows.Input;

using tcshext.Common;

namespace tcshext.ViewModel
{
    /// <summary>
    /// Modal message dialog for error and yes/no prompts. A yes/no prompt answers through
    /// AppHelper.removeconfirmed, which is true only after the Yes button.
    /// </summary>
    public class MessageViewModel : ViewModelBase
    {
        private string _message;
        /// <summary>
        /// Bound to the checkbox. It starts from the saved setting and is written back only by the
        /// Yes button of a yes/no dialog.
        /// </summary>
        private bool _doNotShow;
        private Visibility _NoVisibility;
        private Visibility _DoNotShowVisibility;
        private string _MessageWin_Title;
        /// <summary>
        /// Holds Yes or OK, depending on the message type. The No button's text is fixed in
        /// RES_MessageWin_Button_No.
        /// </summary>
        private string _MessageWin_Button_Yes;

        private ICommand _okCommand;
        private ICommand _cancelCommand;

        /// <summary>
        /// With a null appHelper nothing is set, so the message, the visibilities and the texts
        /// keep their defaults. MsgType is matched exactly, so "confirmationmsg" in lower case
        /// takes the error branch.
        /// </summary>
        public MessageViewModel(AppHelper appHelper, string msg, Visibility NoButton_Visibility, Visibility DoNotShow_Visibility, string MsgType)
            : base(appHelper)
        {
            if (null != _appHelper)
            {
                _message = msg;
                // Closing the window any other way than by Yes answers no.
                _appHelper.removeconfirmed = false;
                if (null != _appHelper.TCProxy)
                {
                    // Preloads the saved "do not show" state so the checkbox starts from it.
                    _appHelper.TCProxy.GetMessageBoxConfirmationSetting(out _doNotShow);
                }

                DoNotShowVisibility = DoNotShow_Visibility;
                NoVisibility = NoButton_Visibility;

                // Any type other than "ConfirmationMsg" gets the error style with an OK button.
                switch (MsgType)
                {
                    case "ConfirmationMsg":
                        RES_MessageWin_Title = _appHelper.LocalizationService.GetString("MessageWin_Title_Warning");
                        RES_MessageWin_Button_Yes = _appHelper.LocalizationService.GetString("Common_Button_Yes");
                        break;
                    default:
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

        public ICommand OkCommand
        {
            get { return _okCommand ?? (_okCommand = new CommandBase(o => OkClick(), null)); }
        }

        /// <summary>
        /// The Yes/OK button. The confirmation and the do-not-show choice are saved only when the
        /// No button is visible, that is, for yes/no dialogs.
        /// </summary>
        private void OkClick()
        {
            // The No button's visibility marks a yes/no dialog. For an error dialog, OK only
            // closes, and removeconfirmed stays false as the constructor set it.
            if (Visibility.Visible == NoVisibility)
            {
                _appHelper.removeconfirmed = true;
                _appHelper.TCProxy.SetMessageBoxConfirmationSetting(DoNotShow);
            }

            _popupWindow.Close();
            // Cleared on both buttons, so the flag follows the dialog whichever button closed it.
            _appHelper.MesgBox.HasWindow = false;
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new CommandBase(o => CancelClick(), null)); }
        }

        /// <summary>
        /// Sets removeconfirmed false again and does not save the checkbox, so a change to it is
        /// dropped.
        /// </summary>
        private void CancelClick()
        {
            _appHelper.removeconfirmed = false;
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
        /// Looked up on each read, unlike the title and the first button, which are fixed when the
        /// dialog is built.
        /// </summary>
        public string RES_MessageWin_Checkbox_Content
        {
            get { return _appHelper.LocalizationService.GetString("MessageWin_Checkbox_Content"); }
        }

        public string RES_MessageWin_Button_Yes
        {
            get { return _MessageWin_Button_Yes; }
            set { _MessageWin_Button_Yes = value; OnPropertyChanged("RES_MessageWin_Button_Yes"); }
        }

        public string RES_MessageWin_Button_No
        {
            get { return _appHelper.LocalizationService.GetString("Common_Button_No"); }
        }

        #endregion
    }
}
