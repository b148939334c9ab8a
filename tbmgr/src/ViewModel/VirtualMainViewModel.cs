/*
 * Sets a window's first size and state from the user preferences held by the shared AppHelper and
 * supplies localized strings for binding. Each string is looked up by key on every read, so
 * nothing is cached here.
 */
using System.Windows;
using hpUIFramework;
using tbmgr.Common;
using tbmgr.Model;
using tbmgr.Service;
using tbmgr.Exceptions;

using hpUIFramework.Common;

namespace tbmgr.ViewModel {
    #region Virtual Main Page

    public class VirtualMainViewModel {
        private AppHelper _appHelper = null;

        public VirtualMainViewModel(AppHelper appHelper) {
            _appHelper = appHelper;
        }

        /// <summary>
        /// The window is passed by ref but never replaced. Only its properties are set: height,
        /// width and state come from stored preferences, and the start position is always the
        /// screen centre.
        /// </summary>
        public void SetFirstPosition(ref StyleWindow view) {
            view.Height = _appHelper.UserPrefs.WindowHeight;
            view.Width = _appHelper.UserPrefs.WindowWidth;
            view.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            view.WindowState = _appHelper.UserPrefs.WindowState;
        }

        #region UI Resource part
        #region Virtual Main part

        public string RES_HomeWin_Title {
            get { return _appHelper.LocalizationService.GetString("Common_Window_Title"); }
        }

        public string RES_HomeWin_Label_TB {
            get { return _appHelper.LocalizationService.GetString("Common_Label_TB"); }
        }

        public string RES_Cymevel_Powered {
            get { return _appHelper.LocalizationService.GetString("Cymevel_Powered"); }
        }

        public string RES_Nav_Home {
            get { return _appHelper.LocalizationService.GetString("Common_NavHyperL_Home"); }
        }

        #endregion

        #endregion
    }
    #endregion
}
