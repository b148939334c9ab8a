/*
 * Shows an authentication dialog from DPVerifyIdentity.ProSDK through a lazily created single
 * instance and reports whether the user was confirmed. The constructor builds a caption from the
 * executing assembly's resources. It tries the current culture's set first, falls back to the
 * neutral set, and fills in the [TB], [TBM] and [TBS] placeholders. Callers reach it through
 * Instance, may pass an AppHelper with Init, and then call Show.
 */
namespace tcshext.Common
{
    using System;
    using System.Reflection;
    using tcshext.Service;

    public class DPWinAuth
    {
        #region privates
        static DPWinAuth _instance;
        string _caption = null;
        AppHelper _appHelper = null;
        bool _hasWindow = false;
        #endregion

        #region Constructor
        DPWinAuth()
        {
            if(_appHelper != null) {
                _caption = _appHelper.ProductName;
            }
            else {
                string asmName = Assembly.GetExecutingAssembly().GetName().Name;
                System.Resources.ResourceManager resourcemanager = null;
                try {
                    // The resource base name joins the assembly name with the culture from
                    // LocalizationService. If building it or reading the title throws, the catch
                    // retries with Properties.Resources.
                    resourcemanager = new System.Resources.ResourceManager(asmName + ".Resources." + LocalizationService.Instance.theCurrentCulture() + ".Resource", Assembly.GetExecutingAssembly());
                    _caption = resourcemanager.GetString("Common_TBMExcWin_Title");
                }
                catch {
                    resourcemanager = new System.Resources.ResourceManager(asmName + ".Properties.Resources", Assembly.GetExecutingAssembly());
                    _caption = resourcemanager.GetString("Common_TBMExcWin_Title");
                }
                // Each placeholder is replaced, in every occurrence, by the resource string with
                // the same key. A title holding both [TB] and [TBS] gets both filled in, and
                // "[TB]" never matches inside "[TBM]".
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
        public static DPWinAuth Instance
        {
            get { 
                // Created on first access, and later reads return that same object, so values set
                // through Init and HasWindow persist.
                if(_instance == null)
			    {
                    _instance = new DPWinAuth();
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

        public bool Show()
        {
            bool isconfirmed = false;
            // Any exception in this block is caught, so Show returns false instead of throwing.
            try
            {
                IntPtr parentWindow = IntPtr.Zero;
                // The main window becomes the dialog's parent only when it exists, has content and
                // is active. Otherwise the dialog opens with a zero parent handle.
                if (System.Windows.Application.Current.MainWindow != null &&
                    System.Windows.Application.Current.MainWindow.Content != null &&
                    System.Windows.Application.Current.MainWindow.IsActive)
                {
                    System.Windows.Interop.WindowInteropHelper wih = new System.Windows.Interop.WindowInteropHelper(System.Windows.Application.Current.MainWindow);
                    parentWindow = wih.Handle;
                }
                DPVerifyIdentity.ProSDK.AuthenticationDialog adlg = new DPVerifyIdentity.ProSDK.AuthenticationDialog();
                adlg.ParentWindow = parentWindow;

                isconfirmed = adlg.ShowDialog();
            }
            catch(Exception ex)
            {
                string msg = ex.Message;
            }
            return isconfirmed;
        }
    }
}
