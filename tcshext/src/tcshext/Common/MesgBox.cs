/*
 * Shows modal message windows through a lazily created single instance: either an error message or
 * a confirmation whose answer is returned. Each call wraps the message and the stored AppHelper in
 * a new MessageViewModel and binds it to a new MessageWindow. The constructor prepares a caption
 * the same way DPWinAuth does, from culture-specific resources with a neutral fallback and
 * placeholder substitution. Init should be called on Instance before anything is shown, because
 * the view models and the confirmation result depend on the AppHelper.
 */
namespace tcshext.Common
{
    using System;
    using System.Reflection;
    using System.Windows;
    using tcshext.Service;
    using tcshext.View;
    using tcshext.ViewModel;

    public class MesgBox
    {
        #region privates
        static MesgBox _instance;
        string _caption = null;
        AppHelper _appHelper = null;
        bool _hasWindow = false;
        #endregion

        #region Constructor
        MesgBox()
        {
            if(_appHelper != null) {
                _caption = _appHelper.ProductName;
            }
            else {
                string asmName = Assembly.GetExecutingAssembly().GetName().Name;
                System.Resources.ResourceManager resourcemanager = null;
                try {
                    // If the culture-specific resource set cannot be read, the catch retries with
                    // Properties.Resources.
                    resourcemanager = new System.Resources.ResourceManager(asmName + ".Resources." + LocalizationService.Instance.theCurrentCulture() + ".Resource", Assembly.GetExecutingAssembly());
                    _caption = resourcemanager.GetString("Common_TBMExcWin_Title");
                }
                catch {
                    resourcemanager = new System.Resources.ResourceManager(asmName + ".Properties.Resources", Assembly.GetExecutingAssembly());
                    _caption = resourcemanager.GetString("Common_TBMExcWin_Title");
                }
                // [TB], [TBM] and [TBS] are each replaced, in every occurrence, by the resource
                // string with the same key.
                if(_caption.IndexOf("[TB]") >= 0) {
                    _caption = _caption.Replace("[TB]", resourcemanager.GetString("TB"));
                }
                if(_caption.IndexOf("[TBM]") >= 0) {
                    _caption = _caption.Replace("[TBM]", resourcemanager.GetString("TBM"));
                }
                if(_caption.IndexOf("[TBS]") >= 0) {
                    _caption = _caption.Replace("[TBS]", resourcemanager.GetString("TBS"));
                }
            }
        }
        #endregion

        #region Public_Methods
        public void Init(AppHelper appHelper)
        {
            _appHelper = appHelper;
        }
        #endregion

        #region Static_Public_Method
        public static MesgBox Instance
        {
            get { 
                // Created on first access and reused afterward.
                if(_instance == null)
			    {
                    _instance = new MesgBox();
			    }
			    return _instance;
            }
        }
        #endregion

        public bool HasWindow
        {
            get { return _hasWindow; }
            set { _hasWindow = value; }
        }

        public void Show(string mesg)
        {
            // Both visibility arguments are Hidden and the tag is "ErrorMsg", while
            // ShowConfirmation passes Visible for both and "ConfirmationMsg".
            MessageViewModel mvm = new MessageViewModel(_appHelper, mesg, Visibility.Hidden, Visibility.Hidden, "ErrorMsg");
            MessageWindow msgWindow = new MessageWindow();
            msgWindow.DataContext = mvm;
            // The window sizes itself to the message, stays above other windows and takes focus,
            // and ShowDialog blocks until it closes.
            msgWindow.SizeToContent = SizeToContent.WidthAndHeight;
            msgWindow.Topmost = true;
            msgWindow.ShowActivated = true;
            msgWindow.ShowDialog();
        }
        public bool ShowConfirmation(string mesg)
        {
            bool isconfirmed = false;
            MessageViewModel mvm = new MessageViewModel(_appHelper, mesg, Visibility.Visible, Visibility.Visible, "ConfirmationMsg");
            MessageWindow msgWindow = new MessageWindow();
            msgWindow.DataContext = mvm;
            msgWindow.SizeToContent = SizeToContent.WidthAndHeight;
            msgWindow.Topmost = true;
            msgWindow.ShowActivated = true;
            msgWindow.ShowDialog();
            // The answer is not taken from ShowDialog but read from the shared AppHelper after the
            // window closes, so it reflects whatever set removeconfirmed in the meantime. Without
            // Init, _appHelper is null and this line throws.
            isconfirmed = _appHelper.removeconfirmed;
            return isconfirmed;
        }
    }
}
