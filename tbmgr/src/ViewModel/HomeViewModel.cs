/*
 * Backs the home screen. Loading refreshes the licence display, subscribes to licensing updates
 * and, in plugin mode, either works through pending work items or routes to a welcome page. It
 * then fills the notification list from the repository list; the notification indicator becomes
 * visible only in stand-alone mode with a non-empty list. Commands are built on first read and
 * cached in private fields. Licence type reaches the view through ShowUpgrade, which keeps two
 * Visibility properties opposite. Handlers are attached by clearing a publisher with
 * RemoveAllEvents and then adding this object's handler, and OpenLicense brackets the licence view
 * with UnsubscribeListeners and ResumeListeners.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;

using tbmgr.Common;
using tbmgr.Model;
using tbmgr.Service;
using tbmgr.Exceptions;

using tbmgcpp;

namespace tbmgr.ViewModel
{
    /// <summary>
    /// The base receives ListenerType.CommandLineListener, but ResumeListeners here adds the
    /// command-line handler only when the distribution method is TBDIST_OUTLOOKADDIN.
    /// </summary>
    public class HomeViewModel : ViewModelBase
    {
        private string _TBsNumber = null;
        private string _MembersNumber = null;
        /// <summary>
        /// Returns true unless GetLicenceType reports
        /// TBGUI_PWDDPAPI_MADE_BACKUP_ASK_USER_TO_RECOVER. Only in that case is the user asked for
        /// the backup password, and the result is true only if a dialog leaves
        /// IsBackupPasswordValid set. The licence type read here is discarded and only the error
        /// code is used. RefreshLicensingStatus calls this first in plugin mode and stops when it
        /// returns false.
        /// </summary>
        private bool VerifyDPAPIStatus()
        {
            bool dpapiPwdVerified = false;

            TBProxy.LicenseType licType = TBProxy.LicenseType.LICENCE_FREEMIUM;

            TBMgrError error = _appHelper.TBProxy.GetLicenceType(out licType);
                      
            if (TBMgrError.TBGUI_PWDDPAPI_MADE_BACKUP_ASK_USER_TO_RECOVER == error)
            {
                // One view model serves every attempt, so any state it holds carries over from one
                // dialog to the next.
                BackupAuthViewModel vm = new BackupAuthViewModel(_appHelper);
                
                // A new dialog is shown, up to three times, until the view model reports a
                // valid backup password. Closing it three times without one leaves the status
                // unverified.
                int num_tries = 3;
                for (int i = 0; i < num_tries; ++i)
                {
                    View.BackupAuthWindow authwin = new View.BackupAuthWindow();
                    authwin.DataContext = vm;
                    authwin.SizeToContent = SizeToContent.Height;
                    // ShowDialog blocks until the window closes, so the check below sees the
                    // outcome of this attempt.
                    authwin.ShowDialog();
                    
                    if (vm.IsBackupPasswordValid)
                    {
                        dpapiPwdVerified = true;
                        break;
                    }
                }                        
            }
            else
                dpapiPwdVerified = true;

            return dpapiPwdVerified;
        }
        /// <summary>
        /// The setter raises PropertyChanged after storing, with no equality check, so assigning
        /// the same text still notifies bindings.
        /// </summary>
        public string TBsNumber  
        {
            get 
            {
                return _TBsNumber; 
            }
            set 
            {
                _TBsNumber = value;
                OnPropertyChanged("TBsNumber");
            }
        }
        /// <summary>
        /// Same store-then-notify pattern as TBsNumber.
        /// </summary>
        public string MembersNumber 
        {
            get 
            {
                return _MembersNumber; 
            }
            set 
            {
                _MembersNumber = value;
                OnPropertyChanged("MembersNumber");
            
            }
        }
        private ICommand _ToNewTBWindowCommand;
        private ICommand _ToTBListCommand;
        private ICommand _ToMemberListCommand;
        private ICommand _openLicenseCommand;
        private ICommand _ToBackup;
        private static bool _ButtonIsEnabled = false;
        /// <summary>
        /// Static, so the flag is shared by every HomeViewModel and readable without an instance.
        /// OnLoadVM sets it to true and nothing in this class sets it back. Unlike the instance
        /// properties, the setter raises no change notification.
        /// </summary>
        public static bool HomeButtonIsEnabled
        {
            get
            {
                return _ButtonIsEnabled;
            }
            set
            {
                _ButtonIsEnabled = value;
            }
        }
         
        /// <summary>
        /// The constructor runs the full load sequence at once. Constructing this object can
        /// therefore show backup-password dialogs in plugin mode and navigate elsewhere through
        /// DecideWhichPagePluginHasToGo.
        /// </summary>
        public HomeViewModel(AppHelper appHelper)
            : base(appHelper,ListenerType.CommandLineListener)
        {
            OnLoadVM(null) ;
        }

        public override void OnLoadVM(object o)
        {
            base.OnLoadVM(o);
         
            //if use cancels crypto screen we don't want to try and refresh this 
            if (_appHelper.TBProductType != AppHelper.ProductType.I_AM_HP_PLUGIN)
            {
                RefreshLicensingStatus();
            }
            else
            {            
                // Outside plugin mode a TBMException from the refresh reaches the caller. In
                // plugin mode it is swallowed so the rest of loading still runs.
                try
                {
                    RefreshLicensingStatus();
                }
                catch (Exceptions.TBMException)
                {
                    //do nothing  
                }
            }          

            if (_appHelper != null)
            {
                // Set before the dialogs, navigation and message boxes that follow.
                _appHelper.CurrentVM = this;
            }

            //Subscribe' to the licensing update events
            if ((_appHelper != null) && (_appHelper.TBEventService != null) && (_appHelper.TBEventService.licensingUpdateEventPublisher != null))
            {
                // RemoveAllEvents comes before the add, the same pairing ResumeListeners uses, so
                // each load re-registers OnLicensingUpdate instead of only adding to earlier
                // subscriptions.
                _appHelper.TBEventService.licensingUpdateEventPublisher.RemoveAllEvents();
                _appHelper.TBEventService.licensingUpdateEventPublisher.licensingUpdateEvent += new Service.LicensingUpdateEventPublisher.LicensingUpdateEventDelegate(OnLicensingUpdate);
            }
            //decide in plugin mode what page needs to drawn

            DecideWhichPagePluginHasToGo();
            CheckBackupPassword();
            
            HomeButtonIsEnabled = true;
            // Reset before reloading, so if GetAllTBRepositories yields null the list stays null
            // rather than keeping an earlier load's notifications.
            NotificationsList = null;

            List<TBRepository> tbList = null;            
            // The returned error code is ignored. A null list leaves _TBsList unchanged and
            // NotificationsList null.
            _appHelper.TBProxy.GetAllTBRepositories(out tbList);
            if (tbList != null)
            {
                //set tb file item list for list box to use
                _TBsList = new ObservableCollection<TBRepository>(tbList);
                UpdateNotificationList(_TBsList, null);                
            }
            // Collapsed unless both conditions below hold. Example: stand-alone with 2
            // notifications gives Visible; plugin mode with 5 stays Collapsed.
            HaveNotification = Visibility.Collapsed;
            if (_appHelper.TBProductType == AppHelper.ProductType.I_AM_STAND_ALONE)
            {
                // This return is already the last step, so it only skips the Count check on a null
                // list.
                if (NotificationsList == null)
                    return;
                if (NotificationsList.Count > 0)
                {
                    HaveNotification = Visibility.Visible;
                } 
            }
        }
        
        /// <summary>
        /// Built on first read and cached, so every binding shares one instance. The same pattern
        /// is used for the other commands below.
        /// </summary>
        public ICommand ToNewTBWindowCommand
        {
            get
            {
                if (_ToNewTBWindowCommand == null)
                {
                    _ToNewTBWindowCommand = new CommandBase((o) => ToNewTBWindow(), null);
                }
                return _ToNewTBWindowCommand;
            }
        }
        /// <summary>
        /// Asks whether one more repository may be created. If not, the licence view opens with
        /// reason AddTB, listeners are re-registered and no navigation happens.
        /// </summary>
        private void ToNewTBWindow()
        {
            //check to see if user is allowed to make more if not trigger notification
            if (_appHelper != null)
            {
                if (false == _appHelper.TBProxy.CanCreateTBs(1))
                {
                   
                    _appHelper.OpenLicense(LicenseViewReason.AddTB);
                    ResumeListeners();
                    return;
                }

                // Every NavTo in this class passes false as the third argument, except the welcome
                // routes in HomeToDecideNextPage, which pass true.
                _appHelper.NavTo(AppHelper.ViewID.NewTB, null, false);
            }   
        }

        public ICommand ToTBListWindowCommand
        {
            get
            {
                if (_ToTBListCommand == null)
                {
                    _ToTBListCommand = new CommandBase((o) => ToTBListWindow(), null);
                }
                return _ToTBListCommand;
            }
        }
        private void ToTBListWindow()
        {
            if (_appHelper != null)
            {
                _appHelper.NavTo(AppHelper.ViewID.TBList, null, false);
            }
        }

        public ICommand ToMemberListWindowCommand
        {
            get
            {
                if (_ToMemberListCommand == null)
                {
                    _ToMemberListCommand = new CommandBase((o) => ToMemberListWindow(), null);
                }
                return _ToMemberListCommand;
            }
        }
        private void ToMemberListWindow()
        {
            if (_appHelper != null)
            {
                _appHelper.NavTo(AppHelper.ViewID.MemberList, null, false);
            }
        }

        public ICommand OpenLicenseCommand
        {
            get
            {
                if (_openLicenseCommand == null)
                {
                    _openLicenseCommand = new CommandBase((o) => OpenLicense(), null);
                }
                return _openLicenseCommand;
            }
        }
        /// <summary>
        /// Needed to cross use license window declared in another project.
        /// </summary>
        private void OpenLicense()
        {
            //Unsubscribe' to the listeners if subscribed
            UnsubscribeListeners();

            _appHelper.OpenLicense(LicenseViewReason.UserClickedUpgrade);
            // Refreshes the upgrade/registered display once OpenLicense returns, then
            // ResumeListeners restores the handlers removed above.
            RefreshLicensingStatus();           
            ResumeListeners();
        }

        public ICommand ToBackup
        {
            get
            {
                if (_ToBackup == null)
                {
                    _ToBackup = new CommandBase((o) => NavToBackup(o), null);
                }
                return _ToBackup;
            }
        }
        private void NavToBackup(object o)
        {
            if (_appHelper != null)
            {
               // Set before NavTo, so it is already true when the Settings view is navigated to.
               BackupSelected = true;               
               _appHelper.NavTo(AppHelper.ViewID.Settings, null, false);              
            }          
        }

        /// <summary>
        /// Both visibility fields start Collapsed, so neither element shows until ShowUpgrade is
        /// first assigned.
        /// </summary>
        private Visibility _UpgradeEnabled = Visibility.Collapsed;
        public Visibility UpgradeEnabled
        {
            set
            {
                _UpgradeEnabled = value;
                OnPropertyChanged("UpgradeEnabled");
            }
            get
            {
                return _UpgradeEnabled;
            }
        }

        private Visibility _RegisteredTextEnabled = Visibility.Collapsed;
        public Visibility RegisteredTextEnabled
        {
            set
            {
                _RegisteredTextEnabled = value;
                OnPropertyChanged("RegisteredTextEnabled");
            }
            get
            {
                return _RegisteredTextEnabled;
            }
        }

        /// <summary>
        /// A write-only switch that keeps the two visibilities opposite. True makes UpgradeEnabled
        /// Visible and RegisteredTextEnabled Collapsed; false does the reverse. Each setter raises
        /// its own PropertyChanged.
        /// </summary>
        public bool ShowUpgrade
        {
            set
            {
                UpgradeEnabled = (value == true) ? Visibility.Visible : Visibility.Collapsed;
                RegisteredTextEnabled = (value == false) ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Licensing-update handler attached in OnLoadVM and ResumeListeners. It re-runs the full
        /// refresh, including the plugin password check.
        /// </summary>
        private void OnLicensingUpdate(object sender, EventArgs e)
        {
            RefreshLicensingStatus();
        }

        /// <summary>
        /// In plugin mode a failed backup-password check returns early and leaves both visibilities
        /// as they were. Otherwise the licence type decides ShowUpgrade.
        /// </summary>
        public void RefreshLicensingStatus()
        {
            // Check DPAPI needs to be checked first for plugin.
            if ((_appHelper.TBProductType == AppHelper.ProductType.I_AM_HP_PLUGIN) && (false == VerifyDPAPIStatus()))
                return;                                 
       
            TBProxy.LicenseType licType = TBProxy.LicenseType.LICENCE_FREEMIUM;
            // Unlike the call in VerifyDPAPIStatus, this passes true as a second argument. The
            // returned error code is ignored.
            _appHelper.TBProxy.GetLicenceType(out licType, true);

            // FREEMIUM and READER show the upgrade element. PRO and any unlisted type show the
            // registered text.
            switch (licType)
            {
                case TBProxy.LicenseType.LICENCE_FREEMIUM:
                     ShowUpgrade = true;
                     break;
                 
                case TBProxy.LicenseType.LICENCE_READER:
                    ShowUpgrade = true;
                    break;

                case TBProxy.LicenseType.LICENCE_PRO:
                    ShowUpgrade = false;
                    break;
                
                default:
                    ShowUpgrade = false;
                    break;
            }
        }
        #region UI Display Strings
        /// <summary>
        /// Each getter reads LocalizationService on every access rather than caching. A changed
        /// string appears only when the binding reads the property again.
        /// </summary>
        public string RES_HomeUC_Label_Content
        {
            get
            {
                return _appHelper.LocalizationService.GetString("GmailUC_Label_Content");
            }
        }
        public string RES_HomeUC_Button_Preferences
        {
            get
            {
                return _appHelper.LocalizationService.GetString("HomeUC_Button_Preferences");
            }
        }
        public string RES_HomeUC_Label_ProRegistered
        {
            get
            {
                return _appHelper.LocalizationService.GetString("HomeUC_Label_ProRegistered");
            }
        }
        public string RES_HomeUC_Hyperlink_UpdateToPro
        {
            get
            {
                return _appHelper.LocalizationService.GetString("HomeUC_Hyperlink_UpdateToPro");
            }
        }
        public string RES_HomeUC_Hyperlink_Width
        {
            get
            {
                return _appHelper.LocalizationService.GetString("HomeUC_Hyperlink_Width");
            }
        }
        public string RES_HomeUC_Button_CreateTB
        {
            get
            {
                return _appHelper.LocalizationService.GetString("HomeUC_Button_CreateTB");
            }
        }
        public string RES_HomeUC_Button_YourTB
        {
            get
            {
                return _appHelper.LocalizationService.GetString("HomeUC_Button_YourTB");
            }
        }
        public string RES_HomeUC_Button_Members
        {
            get
            {
                return _appHelper.LocalizationService.GetString("HomeUC_Button_Members");
            }
        }
        public string RES_HomeWin_Title
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Window_Title");
            }
        }
        public string RES_HomeWin_Label_TB
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Label_TB");
            }
        }
        public string RES_Cymevel_Powered
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Cymevel_Powered");
            }
        }
        /// <summary>
        /// The empty setter accepts an assignment from a binding and discards the value.
        /// </summary>
        public string RES_Nav_Home
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_NavHyperL_Home");
            }
            set
            {

            }
        }
        public string Res_HomeUC_CommentsWelcome
        {
            get
            {
                return _appHelper.LocalizationService.GetString("WelcomeOutlookWin_Prompt_WelcomeToHP");

            }
        }
        public string Res_HomeUC_CommentsBody
        {
            get
            {
                // Joins four resource strings in this order, separated by newline characters.
                return _appHelper.LocalizationService.GetString("Welcome_Video_Section1")+"\n"+_appHelper.LocalizationService.GetString("Welcome_Video_Section2") + "\n" + _appHelper.LocalizationService.GetString("HomeUC_Prompt_Description") + "\n" + _appHelper.LocalizationService.GetString("NewTBCreatedUC_Prompt_Instruction");

            }
        }


        /// <summary>
        /// Splits HomeUC_Warning_BackupDB at its first marker, either the ASCII percent sign or the
        /// full-width one, and returns the text before it. Example: "Back up %s now" gives "Back up
        /// ". With no marker the result is empty, and Res_HomeUC_Warning2 returns the whole string
        /// instead.
        /// </summary>
        public string Res_HomeUC_Warning1
        {
            get
            {
                string resString = _appHelper.LocalizationService.GetString("HomeUC_Warning_BackupDB");

                // The ASCII sign is tested first, so a string holding both is split at the ASCII
                // one even when the full-width one comes earlier.
                if (resString.IndexOf("%") != -1)
                {
                    return resString.Substring(0, resString.IndexOf("%"));
                }
                else if (resString.Contains("％"))
                {
                    return resString.Substring(0, resString.IndexOf("％"));
                }
                return "";
            }
            set
            {

            }
        }




        /// <summary>
        /// Returns the text after the marker, skipping two characters: the marker and the one after
        /// it. Example: in "Back up %s now" (length 14) the marker is at index 8, so Substring(10,
        /// 14 - 8 - 2 = 4) gives " now".
        /// </summary>
        public string Res_HomeUC_Warning2
        {
            get
            {
                string resString = _appHelper.LocalizationService.GetString("HomeUC_Warning_BackupDB");
                if (resString.IndexOf("%") != -1)
                {
                    return resString.Substring(resString.IndexOf("%") + 2, resString.Length - resString.IndexOf("%") - 2);
                }
                else if (resString.Contains("％"))
                {
                    return resString.Substring(resString.IndexOf("％") + 2, resString.Length - resString.IndexOf("％") - 2);
                }
                return resString;
            }
            set
            {

            }
        }

        public string Res_HomeUC_Warning_Here
        {
            get
            {

                return _appHelper.LocalizationService.GetString("HomeUC_Warning_Here");
            }
            set
            {

            }
        }

        public string HomeVideo
        {
            get
            {

                // Plain concatenation adds no separator, so the path is only well formed if
                // OurUglyUI ends with a directory separator.
                return _appHelper.OurUglyUI + "Video\\Welcome Page.wmv";
            }
        }

        #endregion

        #region Event Listeners

        /// <summary>
        /// Clears only the command-line publisher. The licensing handler stays registered, so
        /// licensing updates can still refresh the display while listeners are paused.
        /// </summary>
        public void UnsubscribeListeners()
        {
            //Unsubscribe from the command line listeners
            if ((_appHelper != null) && (_appHelper.TBEventService != null)
                && (_appHelper.TBEventService.commandLineEventPublisher != null))
            {
                _appHelper.TBEventService.commandLineEventPublisher.RemoveAllEvents();
            }
        }
        /// <summary>
        /// Command-line event handler. It reloads the repositories and rebuilds notifications from
        /// a fresh collection without replacing _TBsList. The indicator then follows the same rule
        /// as OnLoadVM. A null list leaves the indicator untouched.
        /// </summary>
        public void GetDesignatedNotifications(object sender, Service.CommandLineEventArgs e)
        {
            try
            {
                List<TBRepository> tbList = null;
                _appHelper.TBProxy.GetAllTBRepositories(out tbList);
                if (tbList != null)
                {
                    ObservableCollection<TBRepository> toDoListObservableCollection = new ObservableCollection<TBRepository>(tbList);
                    UpdateNotificationList(toDoListObservableCollection, null);

                    if ((NotificationsList != null) && (NotificationsList.Count > 0) && (_appHelper.TBProductType == AppHelper.ProductType.I_AM_STAND_ALONE))
                    {
                        
                        HaveNotification = Visibility.Visible;
                    }
                    else
                    {
                        HaveNotification = Visibility.Collapsed;
                    }
                }

            }
            catch (Exceptions.TBMException ex)
            {
                // This view model is made current before its error message is shown.
                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(ex.ErrorMesg);
            }
        }

        /// <summary>
        /// Re-registers the licensing handler unconditionally. The command-line handler is
        /// re-registered only for the TBDIST_OUTLOOKADDIN distribution method; any other method
        /// leaves that publisher's handlers as they are.
        /// </summary>
        public override void ResumeListeners()
        {
            base.ResumeListeners();
            //Subscribe' to the licensing update events
            if ((_appHelper != null) && (_appHelper.TBEventService != null) && (_appHelper.TBEventService.licensingUpdateEventPublisher != null))
            {
                _appHelper.TBEventService.licensingUpdateEventPublisher.RemoveAllEvents();
                _appHelper.TBEventService.licensingUpdateEventPublisher.licensingUpdateEvent += new Service.LicensingUpdateEventPublisher.LicensingUpdateEventDelegate(OnLicensingUpdate);
            }
            if ((_appHelper != null) && (_appHelper.TBEventService != null))
            {

                TBProxy.tbDistributionMethod distMethod;
                // The error code from GetDistributionSettings is ignored.
                _appHelper.TBProxy.GetDistributionSettings(out distMethod);
                if ((_appHelper.TBEventService.commandLineEventPublisher != null) && (distMethod == TBProxy.tbDistributionMethod.TBDIST_OUTLOOKADDIN))
                {
                    _appHelper.TBEventService.commandLineEventPublisher.RemoveAllEvents();
                    _appHelper.TBEventService.commandLineEventPublisher.commandLineEvent += new Service.CommandLineEventPublisher.CommandLineEventDelegate(GetDesignatedNotifications);
                }

            }
        }

        #endregion
        /// <summary>
        /// Dispatches each listed work item by type, in array order. Folder items open NewTB with
        /// the item; fileshare and drive items open TBList with the item; list and lock changes
        /// call CommandLineService.Fire. Any other type is skipped.
        /// </summary>
        private void PluginToAttendToAllWorkItems()
        {
            dBWorkItem[] workItems = null;
            // The first argument passed to ListWorkItems is 0.
            _appHelper.TBProxy.ListWorkItems(0, ref workItems);
            if (workItems != null)
            {
                if (workItems.Length == 0)
                    return;

                foreach (dBWorkItem workItem in workItems)
                {
                    switch (workItem.type)
                    {
                        case tbmgcpp.enWorkItemType.WIT_FOLDER:
                            _appHelper.NavTo(AppHelper.ViewID.NewTB, workItem, false);
                            break;
                        case tbmgcpp.enWorkItemType.WIT_FILESHARE:
                            _appHelper.NavTo(AppHelper.ViewID.TBList, workItem, false);
                            break;
                        case tbmgcpp.enWorkItemType.WIT_LIST_CHANGED:
                            _appHelper.CommandLineService.Fire();
                            break;
                        case tbmgcpp.enWorkItemType.WIT_LOCK_CHANGED:
                            _appHelper.CommandLineService.Fire();
                            break;
                        case tbmgcpp.enWorkItemType.WIT_DRIVE:
                            _appHelper.NavTo(AppHelper.ViewID.TBList, workItem, false);
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Picks the welcome route. If SystemHasOutlookInstalled is true and GetOutlookAccounts
        /// returns 0, it opens WelcomeOutlook. If the flag is true but the call returns non-zero,
        /// it opens WelcomeSelection. If the flag is false it opens Welcome, and short-circuiting
        /// &amp;&amp; means GetOutlookAccounts is never called.
        /// </summary>
        public void HomeToDecideNextPage()
        {
            try
            {
                    uiOutlookAccount[] outlookAccounts = null;

                    // See if outlook is actually installed, the _appHelper.TBProxy.SystemHasOutlookInstalled is set during
                    // initialization where the failure is ignored. This is so we can go to Welcome screen.
                    if (_appHelper.TBProxy.SystemHasOutlookInstalled == true
                        && _appHelper.TBProxy.GetOutlookAccounts(ref outlookAccounts) == 0)
                    {
                        //will be outlook because unless included crypto version designated not essential
                        _appHelper.NavTo(AppHelper.ViewID.WelcomeOutlook, null, true);
                    }
                    else if(_appHelper.TBProxy.SystemHasOutlookInstalled == true)
                    {
                        _appHelper.NavTo(AppHelper.ViewID.WelcomeSelection, null, true);
                    }
                    else
                    {
                        _appHelper.NavTo(AppHelper.ViewID.Welcome, null, true);
                    }
            }
            catch (Exceptions.TBMException ex)
            {
                // With no _appHelper, a plain MessageBox shows a fixed prefix followed by the
                // exception's ErrorMesg.
                if (_appHelper != null)
                {
                    _appHelper.MesgBox.Show(ex.ErrorMesg);
                }
                else
                {
                    string msg = "Error occurred initializing Contoso Trust Circle application.";
                    msg += " ";
                    msg += ex.ErrorMesg;
                    MessageBox.Show(msg);
                }
            }
        }
        /// <summary>
        /// Runs only in plugin mode. When both profile IDs are non-empty, pending work items are
        /// handled and the home page stays. If either is empty, both first-run flags are set and
        /// the welcome routing runs. Example: tbID "" with vaultID non-empty takes the first-run
        /// path.
        /// </summary>
        public void DecideWhichPagePluginHasToGo()
        {
            // if plugin has to display something, decide here about which page has to be displayed
            if (_appHelper.TBProductType == AppHelper.ProductType.I_AM_HP_PLUGIN)
            {

                string tbID, vaultID;
                _appHelper.TBProxy.GetUserProfileSettings(out tbID, out vaultID);

                //plugin will stay in this page if it has attended to all workItems
                if (0 < tbID.Length && 0 < vaultID.Length)
                {
                    PluginToAttendToAllWorkItems();
                }
                else
                {
                    // Both flags are set before HomeToDecideNextPage, so they are already true
                    // when a welcome view is navigated to.
                    _appHelper.FirstTimeRun = true;
                    _appHelper.HPPCFirstTimeRun = true;
                    HomeToDecideNextPage();
                }

            }
        }
        /// <summary>
        /// Adds nothing to the base close behaviour.
        /// </summary>
        protected override void OnClose()
        {
            base.OnClose();
        }
    }
}
