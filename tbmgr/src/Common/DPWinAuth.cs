/*
 * Wraps a third-party identity verification dialog in a lazily created single instance and keeps
 * the dialog from being opened twice at once. Init supplies the application helper, which supplies
 * the current view model and the event service. Show and ShowButDoNotClose both set the shared
 * _hasWindow flag, open the dialog modally, resume listeners on the previously current view model,
 * and clear the flag before returning. Show exits the process when verification fails, while
 * ShowButDoNotClose only returns false.
 */
using DPVerifyIdentity.ProSDK;
using System;
using System.Reflection;
using System.Resources;
using tbmgr.Service;
using tbmgr.ViewModel;
using System.Windows;
using System.Windows.Interop;

namespace tbmgr.Common
{
    public class DPWinAuth
    {
        private static DPWinAuth _instance = null;
        private string _caption;
        private AppHelper _appHelper = null;
        /// <summary>
        /// True while one of the two methods has a dialog open; either method returns false at once
        /// if it is set.
        /// </summary>
        private bool _hasWindow;

        #region singleton instance

        /// <summary>
        /// Builds the caption from the culture-specific resource set; if building the manager or
        /// reading the title throws, it reads the default resources instead.
        /// </summary>
        private DPWinAuth()
        {
            _hasWindow = false;
            if(_appHelper != null)
            {
                _caption = _appHelper.ProductName;
            }
            else
            {
                string assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
                ResourceManager rm;
                try
                {
                    rm = new ResourceManager(assemblyName + ".Resources." + LocalizationService.Instance.theCurrentCulture() + ".Resource", Assembly.GetExecutingAssembly());
                    _caption = rm.GetString("Common_TBMExcWin_Title");
                }
                catch
                {
                    rm = new ResourceManager(assemblyName + ".Properties.Resources", Assembly.GetExecutingAssembly());
                    _caption = rm.GetString("Common_TBMExcWin_Title");
                }

                // Each placeholder found in the title is replaced by the resource string with the
                // same key, from whichever resource manager succeeded.
                if(_caption.IndexOf("[TB]") >= 0)
                {
                    _caption = _caption.Replace("[TB]", rm.GetString("TB"));
                }

                if (_caption.IndexOf("[TBM]") >= 0)
                {
                    _caption = _caption.Replace("[TBM]", rm.GetString("TBM"));
                }

                if (_caption.IndexOf("[TBS]") >= 0)
                {
                    _caption = _caption.Replace("[TBS]", rm.GetString("TBS"));
                }
            }
        }

        /// <summary>
        /// Must be called before Show, which reads CurrentVM and TBEventService from this helper.
        /// </summary>
        public void Init(AppHelper appHelper)
        {
            _appHelper = appHelper;
        }

        /// <summary>
        /// Creates the instance on first access and returns the same object afterwards.
        /// </summary>
        public static DPWinAuth Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DPWinAuth();
                }
                return _instance;
            }
        }
        public bool HasWindow
        {
            get { return _hasWindow; }
            set { _hasWindow = value; }
        }
        #endregion

        public bool Show()
        {
            bool success = false;
            ViewModelBase vmBefore = null;
            bool isOK = false;
            ViewModelBase vmAfter = null;
            try
            {
                // Returning here skips the reset below, so the flag stays set for the dialog
                // already open.
                if (_hasWindow)//there is already a showing windows, should not show another window
                {
                    return false;
                }

                if (_appHelper != null)
                {
                    vmBefore = _appHelper.CurrentVM;
                }

                if (!_hasWindow)
                {
                    _hasWindow = true;
                    IntPtr mainWindowHandle = IntPtr.Zero;
                    bool shouldEnable = false;
                    bool shouldEnableMainWindow = false;

                    if (mainWindowHandle == IntPtr.Zero)
                    {
                        string windowText = "HP Client Security";
                        // Looks up a top-level window by its title to parent the dialog; if none
                        // is found, the handle stays zero.
                        mainWindowHandle = Service.WinIdle.FindWindow(null, windowText);
                    }

                    DPVerifyIdentity.ProSDK.AuthenticationDialog dlg = new DPVerifyIdentity.ProSDK.AuthenticationDialog();
                    dlg.ParentWindow = mainWindowHandle;
                    // Blocks until the dialog closes; true means the identity was verified.
                    isOK = dlg.ShowDialog();

                    // Read after the dialog closes, so a view change made while it was open is
                    // seen.
                    vmAfter = _appHelper.CurrentVM;

                    if (shouldEnable)
                    {
                        _appHelper.TheCurrentRunningView.IsEnabled = true;
                    }
                    if (shouldEnableMainWindow)
                    {
                        System.Windows.Application.Current.MainWindow.IsEnabled = true;
                    }
                    if (isOK)
                    {
                        success = true;
                        // Calls WinIdle.KeyUp with the Shift key code after a successful
                        // verification.
                        WinIdle.KeyUp(WinIdle.GetKeySHIFT);
                    }
                    else
                    {
                        success = false;
                        // A failed or cancelled verification ends the whole process with exit code
                        // 0.
                        System.Environment.Exit(0);
                    }
                }

                // The listeners of the view model that was current before the dialog are resumed,
                // whether or not the view changed.
                if(vmBefore != null)
                {
                    vmBefore.ResumeListeners();
                }

                //if the view was changed, means that login success and the TBListView was refreshed
                if (isOK && vmAfter != null && vmAfter is TBListViewModel)
                {
                    HandshakeEventArgs handshake = new HandshakeEventArgs();
                    _appHelper.TBEventService.handShakeEventPublisher.SendEvent(handshake);
                }

            }
            catch (Exception)
            {
                //re-throw is not good, just eat the exception
            }
            // Reached after success and after a swallowed exception, so a later call can open a
            // dialog again.
            _hasWindow = false;

            return success;
        }

        /// <summary>
        /// Same guard and flag handling as Show, but failure only returns false: there is no exit,
        /// key-up or handshake event.
        /// </summary>
        public bool ShowButDoNotClose()
        {
            bool success = false;
            ViewModelBase vmBefore = null;

            try
            {
                if (_hasWindow)//there is already a showing windows, should not show another window
                {
                    return false;
                }

                if (_appHelper != null)
                {
                    vmBefore = _appHelper.CurrentVM;
                }

                if (!_hasWindow)
                {
                    _hasWindow = true;

                    // Handle is zero when the main window has no native handle yet; a null
                    // MainWindow makes this constructor throw, which the catch below turns into
                    // false.
                    IntPtr mainWindowHandle = (new WindowInteropHelper(Application.Current.MainWindow)).Handle;
                    if(mainWindowHandle == IntPtr.Zero)
                    {
                        // Falls back to the desktop window so the dialog always gets a non-zero
                        // parent.
                        mainWindowHandle = Service.WinIdle.GetDesktopWindow();
                    }

                    DPVerifyIdentity.ProSDK.AuthenticationDialog dlg = new DPVerifyIdentity.ProSDK.AuthenticationDialog();
                    dlg.ParentWindow = mainWindowHandle;
                    if (dlg.ShowDialog())
                    {
                        success = true;
                    }
                    else
                    {
                        success = false;
                    }
                }

                if (vmBefore != null)
                {
                    vmBefore.ResumeListeners();
                }

            }
            catch (Exception)
            {
            }
            _hasWindow = false;

            return success;
        }
    }
}
