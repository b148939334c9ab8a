/*
 * Acts as the shared context for the shell-extension helper process. The constructor sets up
 * singleton services and passes itself to each, and it fixes the product type by whether the proxy
 * reports a plugin path. RemoveFolderFromTB and RemoveFileFromTB share one sequence: split the
 * command line, keep the folder or file list in fields, build the prompt and tooltip text, confirm
 * in plugin mode, authenticate, then call the proxy. Other processes learn of results only through
 * named system events, which SetTheFknEvent opens and signals; it may first grant the current user
 * rights on the event.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using tcshext;
using tcshext.Common;
using tcshext.Exceptions;
using tcshext.View;
using tcshext.ViewModel;
using tcshext.Service;

using hpUIFramework;

namespace tcshext
{
    public class AppHelper
    {
        /// <summary>
        /// Members carry explicit numeric values, so code that stores or compares the raw numbers
        /// depends on them staying unchanged.
        /// </summary>
        public enum ProductType
        {
            I_AM_UNKNOWN = 0,
            I_AM_STAND_ALONE = 222,
            I_AM_HP_PLUGIN = 223,
            I_AM_HP_PLUGIN_HELPER = 224,
            I_AM_STAND_ALONE_HELPER = 225,
            I_AM_READER = 226
        };

        /// <summary>
        /// Set only in the constructor, to I_AM_HP_PLUGIN_HELPER or I_AM_STAND_ALONE_HELPER. It
        /// later chooses both the confirmation path and the authentication path.
        /// </summary>
        private ProductType _ProductType;
        private string _ProductName;
        private string _assemblyName;
		
        private LocalizationService _LocalizationService;
        private CommandLineServices _CommandLineService;
        private TCShellProxy _TCProxy;
        private TBEventService _TBEventService;
        private MesgBox _MesgBox;
        private DPWinAuth _DpWinAuth;

        /// <summary>
        /// Both stay null until their property getter first asks the proxy. A value the proxy
        /// leaves null is requested again on the next read.
        /// </summary>
        private string _installPath = null;
        private string _ourUglyUILocation = null;

        private bool _mailSent = false; 
		
		/// <summary>
		/// Only stored and returned through IsAutoConfirming; nothing in this class reads it to
		/// change behavior.
		/// </summary>
		private bool _isAutoConfirming;

        public string AssemblyName { get { return _assemblyName; } }

		/// <summary>
		/// Auto-property that this class never reads or writes; its meaning is set by whoever uses
		/// it.
		/// </summary>
		public bool CloseWindowByCode
        {
            get;
            set;
        }
        /// <summary>
        /// The proxy is initialized first because GetDPPath needs it. Each later service receives
        /// this instance through Init before use.
        /// </summary>
        public AppHelper()
        {
			_isAutoConfirming = false;

            _TCProxy = TCShellProxy.Instance;
            _TCProxy.Init(this);

            string assemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
            if (assemblyName != null)
            {
                _assemblyName = assemblyName;
            }

            string pluginPath = "";
            // A true result means plugin-helper mode. The same flag later decides whether
            // DPWinAuth is created, so in stand-alone mode _DpWinAuth stays null.
            bool bIamHpPlugin = _TCProxy.GetDPPath(ref pluginPath);
            if (bIamHpPlugin)
            {
                _ProductType = ProductType.I_AM_HP_PLUGIN_HELPER;
            }
            else
            {
                _ProductType = ProductType.I_AM_STAND_ALONE_HELPER;
            }
            _LocalizationService = LocalizationService.Instance;
            _ProductName = LocalizationService.GetString("SettingUC_About_ProductName");
            _TBEventService = TBEventService.Instance;
            _CommandLineService = CommandLineServices.Instance;
            _CommandLineService.Init(this);
            _MesgBox = MesgBox.Instance;
            _MesgBox.Init(this);
            if (bIamHpPlugin)
            {
                _DpWinAuth = DPWinAuth.Instance;
                _DpWinAuth.Init(this);
            }
            // Cleared at construction; the two remove methods set it to true as soon as they
            // receive a non-null command line.
            this.RemoveFolderFileOperation = false;
        }

        public bool removeconfirmed
        {
            get;
            set;
        }

        /// <summary>
        /// Reset to TBGUI_SUCCESS before the plugin-mode confirmation and checked right after it.
        /// Anything that sets it during the confirmation dialog aborts the operation.
        /// </summary>
        public TBMgrError FolderFileShellOperationError
        {
            get;
            set;
        }

        public bool RemoveFolderFileOperation
        {
            get;
            set;
        }

        public ProductType TBProductType
        {
            get { return _ProductType; }
        }

        /// <summary>
        /// Only the exact culture strings "ar" and "he" give right-to-left layout; every other
        /// value gives left-to-right.
        /// </summary>
        public static void setFlowDirection(ref StyleWindow view)
        {
            if (LocalizationService.Instance.theCurrentCulture() == "ar" || LocalizationService.Instance.theCurrentCulture() == "he")
            {
                view.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }
            else
            {
                view.FlowDirection = System.Windows.FlowDirection.LeftToRight;
            }
        }

		public TCShellProxy TCProxy
        {
            get { return _TCProxy; }
        }
		
		public TBEventService TBEventService
        {
            get { return _TBEventService; }
        }
		
		public LocalizationService LocalizationService
        {
            get { return _LocalizationService; }
        }

		public CommandLineServices CommandLineService
        {
            get { return _CommandLineService; }
        }

        public MesgBox MesgBox
        {
            get { return _MesgBox; }
        }

        public DPWinAuth WindowsAuthenticate
        {
            get { return _DpWinAuth; }
        }

        public string ProductName
        {
            get { return _ProductName; }
        }

        public bool IsAutoConfirming
        {
            get
            {
                return _isAutoConfirming;
            }
            set
            {
                _isAutoConfirming = value;
            }
        }

        /// <summary>
        /// Lazily fetched from the proxy and cached in _installPath; returns null if the proxy is
        /// null or supplies nothing.
        /// </summary>
        public string InstallDirPath
        {
            get
            {
                if ((_installPath == null) && (TCProxy != null) )
                {
                    TCProxy.GetInstallDirPath(ref _installPath);
                }
                return _installPath;
            }
        }

        public bool mailSent
        {
            get { return _mailSent; }
            set { _mailSent = value; }
        }


        /// <summary>
        /// Same lazy pattern as InstallDirPath, cached in _ourUglyUILocation.
        /// </summary>
        public string OurUglyUI
        {
            get
            {
                if ((_ourUglyUILocation == null) && (TCProxy != null))
                {
                    TCProxy.GetOurUglyUILocation(ref _ourUglyUILocation);
                }
                return _ourUglyUILocation;
            }
        }

        /// <summary>
        /// Filled by the remove methods and reused by Remove_UpdateFolders, so the last parsed
        /// lists persist between calls.
        /// </summary>
        private string[] folders;
        private string[] files;
        /// <summary>
        /// Caps how many entries are listed in a tooltip. Longer lists end with an extra "..."
        /// line.
        /// </summary>
        private int maxfolderscount = 10;
        /// <summary>
        /// Public text built by the remove and confirm methods. Each call overwrites the previous
        /// prompt and tooltip.
        /// </summary>
        public string _AuthWin_Prompt = string.Empty;
        public string _AuthWin_Prompt_ToolTip = string.Empty;

        /// <summary>
        /// Returns true without showing a dialog when the proxy's confirmation setting comes back
        /// true. Otherwise it asks the user and overwrites _AuthWin_Prompt_ToolTip with the folder
        /// list.
        /// </summary>
        private bool ConfirmFolderRemovalFromTB(string[] folders)
        {
            bool removeconfirmed = true;
            bool bCheckState = false;
            this.TCProxy.GetMessageBoxConfirmationSetting(out bCheckState);
            if (!bCheckState)
            {
                string prompt = "";
                if (folders.Length > 1)
                {
                    prompt = LocalizationService.GetString("App_ErrMsg_RemoveFolders");
                    string tmp = "   " + folders[0];
                    // The loop bound is min(count, 10). With 12 folders, indices 1 to 9 are
                    // appended after folder 0, so ten names appear, each on its own line with
                    // three-space padding.
                    for (int i = 1; i < (folders.Count() < maxfolderscount ? folders.Count() : maxfolderscount); i++)
                    {
                        tmp += "   " + "\r" + "   " + folders[i];
                    }
                    // Ellipsis only when count exceeds the cap: 10 folders give no "...", 11 do.
                    tmp = folders.Count() <= maxfolderscount ? tmp : tmp + "   " + "\r" + "   " + "...   ";
                    _AuthWin_Prompt_ToolTip = tmp + "   "; 
                }
                else
                {
                    _AuthWin_Prompt_ToolTip = "   " + folders[0] + "   ";
                    prompt = LocalizationService.GetString("App_ErrMsg_RemoveAFolder");
                }
                removeconfirmed = MesgBox.ShowConfirmation(prompt);
            }

            return removeconfirmed;
        }

        /// <summary>
        /// Mirrors ConfirmFolderRemovalFromTB, using the file-decryption resource strings.
        /// </summary>
        private bool ConfirmFileDecryption(string[] files)
        {
            bool removeconfirmed = true;
            bool bCheckState = false;
            this.TCProxy.GetMessageBoxConfirmationSetting(out bCheckState);
            if (!bCheckState)
            {
                string prompt = "";
                if (files.Length > 1)
                {
                    prompt = LocalizationService.GetString("App_ErrMsg_DecryptFiles");
                    string tmp = "   " + files[0];
                    for (int i = 1; i < (files.Count() < maxfolderscount ? files.Count() : maxfolderscount); i++)
                    {
                        tmp += "   " + "\r" + "   " + files[i];
                    }
                    tmp = files.Count() <= maxfolderscount ? tmp : tmp + "   " + "\r" + "   " + "...   ";
                    _AuthWin_Prompt_ToolTip = tmp + "   ";
                }
                else
                {
                    _AuthWin_Prompt_ToolTip = "   " + files[0] + "   ";
                    prompt = LocalizationService.GetString("App_ErrMsg_DecryptFile");
                }
                removeconfirmed = MesgBox.ShowConfirmation(prompt);
            }

            return removeconfirmed;
        }

        /// <summary>
        /// Plugin helpers authenticate through DPWinAuth and stand-alone helpers through the WPF
        /// dialog; any other product type counts as authenticated without a prompt.
        /// </summary>
        public bool PromptWindowsAuthentication()
        {
            bool bAuthenticated = false;
            if (ProductType.I_AM_HP_PLUGIN_HELPER == this._ProductType)
            {
                bAuthenticated = WindowsAuthenticationOnDemandForHPCS();
            }
            else if (ProductType.I_AM_STAND_ALONE_HELPER == this._ProductType)
            {
                bAuthenticated = WindowsAuthenticationOnDemand();
            }
            else
            {
                return true;
            }
            return bAuthenticated;
        }

        /// <summary>
        /// Confirmation (plugin mode only) comes before authentication. The proxy removes folders
        /// only when both pass, and then the folder-refresh event is signaled.
        /// </summary>
        public void RemoveFolderFromTB(string commandLine)
        {
            try
            {
                if (commandLine != null)
                {
                    RemoveFolderFileOperation = true;
                    // The GUID-like token is a delimiter. Text before the first token is not a
                    // folder, which is why element 0 is removed below.
                    string[] tmpFolders = commandLine.Split(new string[] { "{5710B31F-DE92-4F8F-861B-B8739DCB0577}" }, StringSplitOptions.None);
                    if (tmpFolders != null)
                    {
                        var listFolders = new List<string>(tmpFolders);
                        // Split always returns at least one element, so removing index 0 leaves an
                        // empty list when no delimiter is present.
                        listFolders.RemoveAt(0);
                        folders = listFolders.ToArray();

                        if (folders != null)
                        {
                            if (folders.Count() > 1)
                            {
                                _AuthWin_Prompt = LocalizationService.GetString("Tcshext_Msg_RemoveFolders");
                                string tmp = "   " + folders[0];
                                for (int i = 1; i < (folders.Count() < maxfolderscount ? folders.Count() : maxfolderscount); i++)
                                {
                                    tmp += "   " + "\r" + "   " + folders[i];
                                }
                                tmp = folders.Count() <= maxfolderscount ? tmp : tmp + "   " + "\r" + "   " + "...   ";
                                _AuthWin_Prompt_ToolTip = tmp + "   ";
                            }
                            else
                            {
                                // Replace substitutes every "%1" in the resource string with the
                                // single folder path.
                                _AuthWin_Prompt = LocalizationService.GetString("Tcshext_Msg_RemoveAFolder");
                                _AuthWin_Prompt = _AuthWin_Prompt.Replace("%1", folders[0]);
                            }

                            // Defaults to true so stand-alone helpers, which skip the confirmation
                            // dialog, go straight to authentication.
                            bool removeconfirmed = true;
                            FolderFileShellOperationError = TBMgrError.TBGUI_SUCCESS;
                            if (ProductType.I_AM_HP_PLUGIN_HELPER == this._ProductType)
                            {
                                removeconfirmed = ConfirmFolderRemovalFromTB(folders);
                                if (FolderFileShellOperationError != TBMgrError.TBGUI_SUCCESS)
                                    throw new TBMException(TBMgrError.TBGUI_REMOVE_FOLDER_FAILED, ProductName);
                            }

                            // Do Windows Authentication on Demand
                            bool bAuthenticated = PromptWindowsAuthentication();

                            // Only perform actions if ok/authenticated
                            if (bAuthenticated)
                            {
                                if (removeconfirmed)
                                {
                                    // A non-success result is turned into a TBMException; the
                                    // refresh event below is then not signaled.
                                    TBMgrError response = TCProxy.RemoveTBFolders(folders);
                                    if (response != TBMgrError.TBGUI_SUCCESS)
                                        throw new TBMException(TBMgrError.TBGUI_REMOVE_FOLDER_FAILED, ProductName);
                                    this.SetFolderUpdateEvent();
                                }
                            }
                        }
                    }
                }
                // Work items are cleared on normal completion, including declined or
                // unauthenticated cases. A thrown TBMException skips this line and goes to the
                // handler.
                TCProxy.ClearAllShellWorkItems();
            }
            catch (TBMException e)
            {
                // Shows the localized initial-error text, a space, and the exception's ErrorMesg.
                // The exception is not rethrown.
                if (LocalizationService != null)
                {
                    string str = LocalizationService.GetString("App_ErrMsg_InitialErr");
                    str += " ";
                    str += e.ErrorMesg;
                    MesgBox.Show(str);
                }
            }
        }

        /// <summary>
        /// Runs the folder removal and the file decryption when their stored lists are non-null.
        /// The returned error is from the last call made, and the refresh event is signaled
        /// regardless of result.
        /// </summary>
        public TBMgrError Remove_UpdateFolders()
        {
            TBMgrError response = TBMgrError.TBGUI_SUCCESS;

            if (folders != null)
            {
                response = TCProxy.RemoveTBFolders(folders);
            }

            if (files != null)
            {
                response = TCProxy.DecryptTBFiles(files);
            }
            this.SetFolderUpdateEvent();

            return response;
        }

        /// <summary>
        /// Same flow as RemoveFolderFromTB with a different delimiter and decryption instead of
        /// removal. No refresh event is signaled after success.
        /// </summary>
        public void RemoveFileFromTB(string commandLine)
        {
            try
            {
                if (commandLine != null)
                {
                    RemoveFolderFileOperation = true;
                    string[] tmpFiles = commandLine.Split(new string[] { "{B843E47D-2EB7-4FCC-B8E0-84071358A280}" }, StringSplitOptions.None);
                    if (tmpFiles != null)
                    {
                        var listFiles = new List<string>(tmpFiles);
                        listFiles.RemoveAt(0);
                        files = listFiles.ToArray();

                        if (files != null)
                        {
                            if (files.Count() > 1)
                            {
                                _AuthWin_Prompt = LocalizationService.GetString("Tcshext_Msg_RemoveFiles");
                                string tmp = "   " + files[0];
                                for (int i = 1; i < (files.Count() < maxfolderscount ? files.Count() : maxfolderscount); i++)
                                {
                                    tmp += "   " + "\r" + "   " + files[i];
                                }
                                tmp = files.Count() <= maxfolderscount ? tmp : tmp + "   " + "\r" + "   " + "...   ";
                                _AuthWin_Prompt_ToolTip = tmp + "   ";

                            }
                            else
                            {
                                _AuthWin_Prompt = LocalizationService.GetString("Tcshext_Msg_RemoveAFile");
                                // Splices the file path in place of the first "%1" only, keeping
                                // the text before and after it. For "Remove %1?" and "a.txt" this
                                // gives "Remove a.txt?".
                                _AuthWin_Prompt = _AuthWin_Prompt.Substring(0, _AuthWin_Prompt.IndexOf("%1")) + files[0] + _AuthWin_Prompt.Substring(_AuthWin_Prompt.IndexOf("%1") + 2, _AuthWin_Prompt.Length - _AuthWin_Prompt.IndexOf("%1") - 2);
                            }

                            bool removeconfirmed = true;
                            FolderFileShellOperationError = TBMgrError.TBGUI_SUCCESS;
                            if (ProductType.I_AM_HP_PLUGIN_HELPER == this._ProductType)
                            {
                                removeconfirmed = ConfirmFileDecryption(files);
                                if (FolderFileShellOperationError != TBMgrError.TBGUI_SUCCESS)
                                    throw new TBMException(TBMgrError.TBGUI_SPOT_DECRYPT_FAILED, ProductName);

                            }

                            // Do Windows Authentication on Demand
                            bool bAuthenticated = PromptWindowsAuthentication();

                            // Only perform actions if ok/authenticated
                            if (bAuthenticated)
                            {
                                if (removeconfirmed)
                                {
                                    TBMgrError response = TCProxy.DecryptTBFiles(files);
                                    if (response != TBMgrError.TBGUI_SUCCESS)
                                        throw new TBMException(TBMgrError.TBGUI_SPOT_DECRYPT_FAILED, ProductName);
                                }
                            }
                        }
                    }
                }
                TCProxy.ClearAllShellWorkItems();
            }
            catch (TBMException e)
            {
                if (LocalizationService != null)
                {
                    string str = LocalizationService.GetString("App_ErrMsg_InitialErr");
                    str += " ";
                    str += e.ErrorMesg;
                    MesgBox.Show(str);
                }
            }
        }

        /// <summary>
        /// ShowDialog blocks until the window closes. The result is then read from the view model's
        /// IsWinPasswordValid.
        /// </summary>
        public bool WindowsAuthenticationOnDemand()
        {
            bool bSuccess = false;

            AuthenticationWindow AuthWin = new AuthenticationWindow();
            AuthenticationViewModel AuthVM = new AuthenticationViewModel(this);

            AuthWin.DataContext = AuthVM;
            AuthWin.SizeToContent = System.Windows.SizeToContent.Height;
            AuthWin.ShowActivated = true;
            AuthWin.ShowDialog();

            if (AuthVM != null)
            {
                bSuccess = AuthVM.IsWinPasswordValid;
            }

            return bSuccess;
        }
        /// <summary>
        /// Returns false when DPWinAuth was not created, which happens in stand-alone mode.
        /// </summary>
        public bool WindowsAuthenticationOnDemandForHPCS()
        {
            bool bSuccess = false;

            if (WindowsAuthenticate != null)
            {
                bSuccess = WindowsAuthenticate.Show();
            }
            return bSuccess;
        }


        /// <summary>
        /// Each of these four setters signals one fixed, named cross-process event through
        /// SetTheFknEvent.
        /// </summary>
        public void SetCommandLineEvent()
        {
            SetTheFknEvent("TBMgr_v1_CommandLineWaitHandler_9C7E57E7-6DEF-43FC-892B-775F914C50FB");
        }

        public void SetCloseMesgBoxEvent()
        {
            SetTheFknEvent("TBMgr_v1_IndividualMsgBoxWaitHandler_D0C0ED25-7B18-43FB-8C92-B68F05439A07");
        }

        public void SetHandshakeEvent()
        {
            SetTheFknEvent("TBMgr_v1_HandshakeWaitHandler_77056F47-B91D-474E-8362-B4B22B73277C");
        }

        public void SetFolderUpdateEvent()
        {
            SetTheFknEvent("TBMgr_v1_FolderRefreshWaitHandler_AFD12C6F-0F49-46EF-8E34-DEA2182307F0");
        }

        /// <summary>
        /// Missing events are ignored. An access-denied open triggers one attempt to change the
        /// event's rights, and every later failure returns or is swallowed, so callers never see an
        /// exception from here.
        /// </summary>
        private void SetTheFknEvent(String ewhName)
        {
            EventWaitHandle ewh = null;
            bool bWasError = false;
            bool bNullIssue = false;

            try
            {
                // Opening with default rights needs Synchronize and Modify. A deny entry for the
                // user makes this throw UnauthorizedAccessException.
                ewh = System.Threading.EventWaitHandle.OpenExisting(ewhName);
            }
            catch (System.Threading.WaitHandleCannotBeOpenedException)
            {
                bWasError = true;
            }
            catch (System.UnauthorizedAccessException sce1)
            {
                string anyLogging = sce1.Message;
                bNullIssue = true;
            }

            if (bWasError)
            {
                return;
            }

            if (bNullIssue)
            {
                try
                {
                    // Only ReadPermissions and ChangePermissions are requested, enough to read and
                    // rewrite the event's access list.
                    ewh = EventWaitHandle.OpenExisting(ewhName, EventWaitHandleRights.ReadPermissions | EventWaitHandleRights.ChangePermissions);
                    EventWaitHandleSecurity ewhs = ewh.GetAccessControl();
                    string usrName = System.Environment.UserDomainName + "\\" + System.Environment.UserName;

                    // Remove deny rule for the current user
                    EventWaitHandleAccessRule ewhar = new EventWaitHandleAccessRule(
                        usrName,
                        EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize,
                        AccessControlType.Deny);
                    // RemoveAccessRule drops only the Modify and Synchronize rights from matching
                    // deny entries, leaving other denied rights in place.
                    ewhs.RemoveAccessRule(ewhar);

                    // Create allow all rule for current user
                    ewhar = new EventWaitHandleAccessRule(
                        usrName,
                        EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize,
                        AccessControlType.Allow);
                    ewhs.AddAccessRule(ewhar);

                    // The rewritten access list must be applied before reopening, or the next
                    // OpenExisting would be denied again.
                    ewh.SetAccessControl(ewhs);

                    // Reopened with default rights because the handle above lacks the right needed
                    // to Set.
                    ewh = EventWaitHandle.OpenExisting(ewhName);
                }
                catch
                {
                    // Runtime permissions are messed up, return
                    return;
                }
            }

            try
            {
                // Any exception from Set is ignored, so the signal can be lost for this call.
                ewh.Set();
            }
            catch
            {
                // We can proceed without setting it.. next time around we'll try
                // to update it
            }

        }

        /// <summary>
        /// Has no body; calling it releases nothing held by this instance.
        /// </summary>
        public void Close()
        {
        }
    }
}
