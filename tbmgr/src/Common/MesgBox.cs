/*
 * Shows the application's modal message dialogs through one lazily created shared instance. The
 * constructor builds a localized dialog caption from embedded resources, and Init must then supply
 * the AppHelper, because Display reads its current view model and windows. Show, ShowConfirmation
 * and ShowConfirmationCaution store the text and call Display. Display builds a MessageViewModel
 * for the chosen kind, opens a MessageWindow modally and returns whether the user confirmed.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Windows;
using tbmgr.Service;
using tbmgr.View;
using tbmgr.ViewModel;

namespace tbmgr.Common
{
    /// <summary>
    /// This class  provides helper methods to display different MessageBoxes
    /// This is a singleton 
    /// </summary>
    public class MesgBox
    {
        /// <summary>
        /// Created on the first read of Instance; the getter does no locking.
        /// </summary>
        private static MesgBox _instance = null;

        private string _caption;
        private string _displayMessage;
        private AppHelper _appHelper;

        /// <summary>
        /// While true, Display opens no window and returns false.
        /// </summary>
        private bool _hasWindow = false;

        private MesgBox()
        {
            _hasWindow = false;
            if(_appHelper != null)
            {
                _caption = _appHelper.ProductName;
                return;
            }
 
			// The resource base name joins the assembly name and the current culture, so assembly
			// X with culture C gives X.Resources.C.Resource.
			string ProjName = Assembly.GetExecutingAssembly().GetName().Name;
            ResourceManager theResourceManager;
            string ResourceFile = ProjName + ".Resources." + LocalizationService.Instance.theCurrentCulture() + ".Resource";
            try
            {
                theResourceManager = new ResourceManager(ResourceFile, Assembly.GetExecutingAssembly());
				_caption = theResourceManager.GetString("Common_TBMExcWin_Title");
            }
            catch
            {
                // If reading the culture-specific caption throws, the default Properties.Resources
                // set is used instead; an exception here propagates out of the constructor and so
                // out of Instance.
                ResourceFile = ProjName + ".Properties.Resources";
                theResourceManager = new ResourceManager(ResourceFile, Assembly.GetExecutingAssembly());
                _caption = theResourceManager.GetString("Common_TBMExcWin_Title");
            }
            //update Tape backup with localized version....
            if (_caption.IndexOf("[TB]") >= 0)
            {
                // Each [TB], [TBM] or [TBS] token in the caption is replaced by the same-named
                // string from whichever resource set succeeded, so a caption "[TBM] Error" becomes
                // the TBM value followed by " Error".
                _caption = _caption.Replace("[TB]", theResourceManager.GetString("TB"));

            }
            if (_caption.IndexOf("[TBM]") >= 0)
            {
                _caption = _caption.Replace("[TBM]", theResourceManager.GetString("TBM"));
            }
            if (_caption.IndexOf("[TBS]") >= 0)
            {
                _caption = _caption.Replace("[TBS]", theResourceManager.GetString("TBS"));

            }

        }

        /// <summary>
        /// Must be called before any Show method, because Display dereferences _appHelper without a
        /// null check.
        /// </summary>
        public void Init(AppHelper appHelper)
        {
            _appHelper = appHelper;
        }

        public static MesgBox Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MesgBox();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Setting this to true makes the next Display call show nothing and return false; that
        /// call also clears the flag again.
        /// </summary>
        public bool HasWindow
        {
            get
            {
                return _hasWindow;
            }
            set
            {
                _hasWindow = value;
            }
        }
        /// <summary>
        /// The confirmation result is discarded here.
        /// </summary>
        public void Show(string mesg)
        {
            _displayMessage = mesg;
            Display("ErrorMsg");
        }

        public bool ShowConfirmation(string mesg)
        {
            _displayMessage = mesg;
            return Display("ConfirmationMsg");
        }

        public bool ShowConfirmationCaution(string mesg)
        {
            _displayMessage = mesg;
            return Display("Caution");
        }

        /// <summary>
        /// Returns false without showing anything when the flag says a dialog is open. Otherwise it
        /// blocks in ShowDialog and returns the view model's Confirmed value once the window
        /// closes.
        /// </summary>
        private bool Display(string msgType)
        {
            bool retVal = false;

            if (!_hasWindow)
            {
                _hasWindow = true;
                MessageViewModel messageView = null;
                // Captured before the dialog opens, so the same view model gets ResumeListeners
                // after it closes.
                var vm = _appHelper.CurrentVM;

                // The two Visibility arguments differ per kind: both Visible for ConfirmationMsg,
                // Visible then Hidden for Caution, and both Hidden for ErrorMsg; any unknown kind
                // falls back to the ErrorMsg setup.
                switch (msgType)
                {
                    case "ErrorMsg":
                        messageView = new MessageViewModel(_appHelper, _displayMessage, Visibility.Hidden, Visibility.Hidden, "ErrorMsg");
                        break;
                    case "ConfirmationMsg":
                        messageView = new MessageViewModel(_appHelper, _displayMessage, Visibility.Visible, Visibility.Visible, "ConfirmationMsg");
                        break;
                    case "Caution":
                        messageView = new MessageViewModel(_appHelper, _displayMessage, Visibility.Visible, Visibility.Hidden, "Caution");
                        break;
                    default:
                        messageView = new MessageViewModel(_appHelper, _displayMessage, Visibility.Hidden, Visibility.Hidden, "ErrorMsg");
                        break;
                }

                MessageWindow MsgControl = new MessageWindow();
                MsgControl.DataContext = messageView;
                MsgControl.SizeToContent = SizeToContent.WidthAndHeight;
                
                // The running view points at the message window while it is open; the previous
                // view is restored only in the branch where it served as owner.
                var mw = _appHelper.TheCurrentRunningView;
                _appHelper.TheCurrentRunningView = MsgControl;

                // The previous view becomes the owner only if it exists, is active and has
                // content; otherwise the mother view owns the dialog.
                if (mw != null && mw.IsActive && mw.Content != null)
                {
                    MsgControl.Owner = mw;
                    MsgControl.ShowDialog();
                    _appHelper.TheCurrentRunningView = mw;
                }
                else//, it might be mother window itself, somecase, there is no owner windows exist
                {
                    MsgControl.Owner = _appHelper.TheMotherView;
                    MsgControl.ShowDialog();
                }
                if(vm!=null)
                    vm.ResumeListeners();
                retVal = messageView.Confirmed;
            }
            
            // Cleared on every return, including the case where no window was shown.
            _hasWindow = false;
            return retVal;
        }

    }


}
