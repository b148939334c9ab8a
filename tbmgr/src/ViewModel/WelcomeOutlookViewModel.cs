/*
 * Drives a first-run screen where the user picks one of their Outlook accounts, or a localized "no
 * Outlook" entry, and confirms a name and email. The account list is built from the proxy's stored
 * profile and Outlook accounts, both at construction and again each time the view loads, and it
 * always ends with the "no Outlook" entry. Next trims and validates the fields. It then either
 * goes to the plain welcome view or saves the profile, starts the Outlook service and navigates by
 * first-run flag and licence type. The backing fields _name and _emailAddress are shared by
 * loading, selection, validation and saving.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using hpUIFramework;
using tbmgr.Common;
using tbmgr.Exceptions;
using tbmgr.Model;
using tbmgr.Service;
using tbmgcpp;
using System.Text.RegularExpressions;



namespace tbmgr.ViewModel {
    #region WelcomeOutlookViewModel

    public class WelcomeOutlookViewModel : ViewModelBase {
        #region Fields

        private String _name;
        private String _emailAddress;

        private ObservableCollection<OutlookAccount> _emailList;

        private ICommand _nextCommand;
        private ICommand _cancelCommand;
        private ICommand _emailChangedCommand;


        /// <summary>
        /// Target of the proxy's ref call; holds the raw accounts from the latest fetch.
        /// </summary>
        private uiOutlookAccount[] _myoutlookaccount;

        #endregion

        #region Constructor
        /// <summary>
        /// All setup depends on the inherited _appHelper being non-null; otherwise the fields and
        /// the list stay null.
        /// </summary>
        public WelcomeOutlookViewModel(AppHelper appHelper)
            : base(appHelper, ListenerType.CommandLineBlocker) {
            if (_appHelper != null) {
                _appHelper.CurrentVM = this;

                // The out arguments write the backing fields directly, so no change notification
                // fires. These stored values stand unless a default account or the fallback below
                // replaces them.
                _appHelper.TBProxy.GetUserProfileSettings(out _name, out _emailAddress);

                var l = new List<OutlookAccount>();
                try {
                    // Accounts with a blank name or email are dropped. A kept account marked
                    // Default == 1 overrides the stored profile, and if several are marked, the
                    // last one wins.
                    _appHelper.TBProxy.GetOutlookAccounts(ref _myoutlookaccount);
                    if (_myoutlookaccount != null) {
                        foreach (var account in _myoutlookaccount) {
                            OutlookAccount reOutlookAccount = new OutlookAccount {
                                Default = (account.Default == 1) ? true : false,
                                Name = account.Name,
                                Email = account.Email
                            };
                            if (!String.IsNullOrWhiteSpace(reOutlookAccount.Name) && !String.IsNullOrWhiteSpace(reOutlookAccount.Email)) {
                                l.Add(reOutlookAccount);
                                if (account.Default == 1) {
                                    EmailAddress = account.Email;
                                    Name = account.Name;
                                }
                            }
                        }
                    }
                }
                catch (Exception e) {
                    _appHelper.CurrentVM = this;
                    // A failure to read the accounts is shown to the user, but construction goes
                    // on, so the list still gets the "no Outlook" entry.
                    _appHelper.MesgBox.Show(e.Message);
                }

                // This entry carries only the localized text as Email and no Name. Because it is
                // appended last, the list is never empty and l[0] below is always valid.
                var aOutlookAccount = new OutlookAccount { Email = Welcome_NoOutlook };
                l.Add(aOutlookAccount);

                // If either field is still blank, the first list entry is used. Example: with no
                // stored profile and no usable accounts, l[0] is the "no Outlook" entry, so
                // EmailAddress becomes that text and Name becomes null.
                if (String.IsNullOrWhiteSpace(_emailAddress) || String.IsNullOrWhiteSpace(_name)) {
                    EmailAddress = l[0].Email;
                    Name = l[0].Name;
                }

                _emailList = new ObservableCollection<OutlookAccount>(l);

            }
        }

        #endregion

        #region Properties

        public String Name {
            get { return _name; }
            set {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public String EmailAddress {
            get { return _emailAddress; }
            set {
                _emailAddress = value;
                OnPropertyChanged("EmailAddress");
            }
        }

        public ObservableCollection<OutlookAccount> EmailList {
            get { return _emailList; }
            set {
                _emailList = value;
                OnPropertyChanged("EmailList");
            }
        }

        /// <summary>
        /// Repeats the constructor's list building so that accounts changed since construction show
        /// up. Keep the two copies in step when changing either.
        /// </summary>
        public void refreshOutlookAccounts() {
            _appHelper.TBProxy.GetUserProfileSettings(out _name, out _emailAddress);

            var l = new List<OutlookAccount>();
            try {
                _appHelper.TBProxy.GetOutlookAccounts(ref _myoutlookaccount);
                if (_myoutlookaccount != null) {
                    foreach (var account in _myoutlookaccount) {
                        OutlookAccount reOutlookAccount = new OutlookAccount {
                            Default = (account.Default == 1) ? true : false,
                            Name = account.Name,
                            Email = account.Email
                        };
                        if (!String.IsNullOrWhiteSpace(reOutlookAccount.Name) && !String.IsNullOrWhiteSpace(reOutlookAccount.Email)) {
                            l.Add(reOutlookAccount);
                            if (account.Default == 1) {
                                EmailAddress = account.Email;
                                Name = account.Name;
                            }
                        }
                    }
                }
            }
            catch (Exception e) {
                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(e.Message);
            }

            var aOutlookAccount = new OutlookAccount { Email = Welcome_NoOutlook };
            l.Add(aOutlookAccount);

            if (String.IsNullOrWhiteSpace(_emailAddress) || String.IsNullOrWhiteSpace(_name)) {
                EmailAddress = l[0].Email;
                Name = l[0].Name;
            }

            // Set through the property here, unlike the constructor, so the bound list is told
            // that a new collection replaced the old one.
            EmailList = new ObservableCollection<OutlookAccount>(l);

        }


        public override void OnLoadVM(object o) {

            // Refreshed before the base handling runs, so the list and fields are current by the
            // time it does.
            refreshOutlookAccounts();

            base.OnLoadVM(o);
        }

        #endregion

        #region NextCommand
        public ICommand NextCommand {
            get {
                // The command is created on first access and then reused.
                return _nextCommand ?? (_nextCommand = new CommandBase(o => Next(), null));
            }
        }
        private void Next() {
            if (_appHelper == null) {
                return;
            }

            // Validate also trims _name and _emailAddress, so everything below sees the trimmed
            // values.
            if (!Validate()) {
                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("WelcomeOutlookWin_ErrMsg_InvalidNameEmail"));
                return;
            }

            // Choosing "no Outlook" saves nothing and goes to the Welcome view.
            if (_emailAddress == Welcome_NoOutlook) {
                _appHelper.NavTo(AppHelper.ViewID.Welcome);
                return;
            }

            try {
                _appHelper.TBProxy.SaveUserProfileSettings(_name, _emailAddress);
                // Stores whether the proxy reports that the Outlook add-in is installed.
                _appHelper.TBProxy.SaveOutlookSettings(_appHelper.TBProxy.SystemHasOutlookAddinInstalled);
                OutlookService.Instance.StartService();
                TBProxy.LicenseType licenseType = TBProxy.LicenseType.LICENCE_FREEMIUM;
                _appHelper.TBProxy.GetLicenceType(out licenseType);
                // On a later run the user goes straight to Home, and the first-run steps below are
                // skipped.
                if (_appHelper.FirstTimeRun == false) {
                    _appHelper.NavTo(AppHelper.ViewID.Home, null, true);
                    return;
                }
                _appHelper.TBProxy.SetDefaultAuthTimeOutAtFirstRun();
                LoginInfo li = new LoginInfo(_name, _emailAddress);
                // A reader licence goes to Home. Freemium, pro and any other value go to NewTB,
                // carrying the entered name and email.
                switch (licenseType) {
                    case TBProxy.LicenseType.LICENCE_FREEMIUM:
                        _appHelper.NavTo(AppHelper.ViewID.NewTB, li, true);
                        break;
                    case TBProxy.LicenseType.LICENCE_READER:
                        _appHelper.NavTo(AppHelper.ViewID.Home, null, true);
                        break;
                    case TBProxy.LicenseType.LICENCE_PRO:
                        _appHelper.NavTo(AppHelper.ViewID.NewTB, li, true);
                        break;
                    default:
                        _appHelper.NavTo(AppHelper.ViewID.NewTB, li, true);
                        break;
                }
                // Reached only if no TBMException was thrown above. After a failure the flag stays
                // set, so the next Next repeats the first-run path.
                _appHelper.FirstTimeRun = false;
                _appHelper.BackWardClear();

            }
            catch (TBMException tbe) {
                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(tbe.ErrorMesg);
            }
        }
        #endregion

        #region CancelCommand
        public ICommand CancelCommand {
            get {
                return _cancelCommand ?? (_cancelCommand = new CommandBase(o => Cancel(), null));
            }
        }
        /// <summary>
        /// For a stand-alone product, Cancel goes back if there is history and closes otherwise.
        /// For any other product it goes to NavToCSHome on the first run and goes back on later
        /// runs. It does nothing when _appHelper is null.
        /// </summary>
        private void Cancel() {

            if (_appHelper != null) {
                if (_appHelper.TBProductType == AppHelper.ProductType.I_AM_STAND_ALONE) {
                    if (_appHelper.CanGoBackward) {
                        _appHelper.NavBackward();
                        return;
                    }
                    else {
                        _appHelper.Close();
                    }
                }
                else {
                    if (_appHelper.FirstTimeRun) {
                        _appHelper.NavToCSHome();
                        return;
                    }
                    else {
                        _appHelper.NavBackward();
                    }
                }
            }
        }
        #endregion

        #region EmailChangedCommand
        public ICommand EmailChangedCommand {
            get {
                return _emailChangedCommand ?? (_emailChangedCommand = new CommandBase(o => EmailChanged(o), null));
            }
        }
        /// <summary>
        /// The command parameter is expected to be the selected email string, and the first account
        /// with an equal Email supplies the name. Picking "no Outlook" keeps the typed name. A
        /// non-string or an unmatched value changes nothing.
        /// </summary>
        private void EmailChanged(object o) {
            if (o != null) {
                var s = o as string;
                if (s != null) {
                    foreach (var ol in _emailList) {
                        if (s == ol.Email) {
                            if (s != Welcome_NoOutlook) {
                                Name = ol.Name;
                            }
                            break;
                        }
                    }
                }
            }
        }
        #endregion

        #region Validate
        /// <summary>
        /// Trims both fields in place, so the trimmed values are what Next saves. A null field is
        /// treated as empty.
        /// </summary>
        private bool Validate() {

            // Check to see if user entered valid information
            // Verify Full name is not empty 
            // Verify email address has proper format eg. has @ and .
            bool isValid = true;

            _name = (_name ?? String.Empty).Trim();
            _emailAddress = (_emailAddress ?? String.Empty).Trim();

            if (!IsValidName(_name) && _emailAddress != _appHelper.LocalizationService.GetString("WelcomeOutlookWin_ComboBoxItem_NotUseOutlook")) {
                isValid = false;
            }
            else if (_emailAddress == "") {
                isValid = false;
            }
            else if (!IsValidEmail(_emailAddress) && _emailAddress != Welcome_NoOutlook) {
                isValid = false;
            }

            return isValid;
        }

        private bool IsValidEmail(string email) {
            return Regex.IsMatch(email,
               @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}" +
               @"\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\" +
               @".)+))([a-zA-Z]{2,}|[0-9]{1,3})(\]?)$");
        }

        // Verify that name follow the correct format: 
        private bool IsValidName(string name) {
            return Regex.IsMatch(name, FullnamePattern);
        }
        #endregion

        #region UI Resource part

        public string RES_WelcomeOutlookWin_Title {
            get { return _appHelper.LocalizationService.GetString("Common_Window_Title"); }
        }

        public string RES_WelcomeOutlookWin_Label_TB {
            get { return _appHelper.LocalizationService.GetString("Common_Label_TB"); }
        }

        public string RES_WelcomeOutlookWin_PrivacyStatement {
            get { return _appHelper.LocalizationService.GetString("SettingUC_About_PrivacyStatement"); }
        }

        public string RES_Welcome_FullName {
            get { return _appHelper.LocalizationService.GetString("Welcome_FullName"); }
        }

        public string RES_WelcomeOutlookUC_Label_OutlookEmail {
            get { return _appHelper.LocalizationService.GetString("WelcomeOutlookUC_Label_OutlookEmail"); }
        }

        public string RES_Welcome_Next {
            get { return _appHelper.LocalizationService.GetString("Common_Button_Next"); }
        }

        public string RES_Welcome_Cancel {
            get { return _appHelper.LocalizationService.GetString("Common_Button_Cancel"); }
        }

        public string RES_WelcomeOutlookWin_CurrentPageName {
            get { return _appHelper.LocalizationService.GetString("WelcomWin_Breadcrumbs_Welcome"); }
        }

        /// <summary>
        /// Acts as a marker value: it is the Email of the last list entry and is compared against
        /// in Validate, Next and EmailChanged. It is read again on every access, so those
        /// comparisons rely on the lookup for this key returning the same text each time.
        /// </summary>
        public string Welcome_NoOutlook {
            get { return _appHelper.LocalizationService.GetString("WelcomeOutlookWin_ComboBoxItem_NotUseOutlook"); }
        }

        public string RES_WelcomeOutlookWin_Prompt_WelcomeToHP {
            get { return _appHelper.LocalizationService.GetString("WelcomeOutlookWin_Prompt_WelcomeToHP"); }
        }

        public string RES_WelcomeOutlookWin_Prompt_WithHPTB {
            get { return _appHelper.LocalizationService.GetString("WelcomeOutlookWin_Prompt_WithHPTB"); }
        }

        public string RES_WelcomeOutlookWin_Prompt_EasilyCreate {
            get { return _appHelper.LocalizationService.GetString("WelcomeOutlookWin_Prompt_EasilyCreate"); }
        }

        public string RES_WelcomeOutlookWin_Prompt_ProtectFiles {
            get { return _appHelper.LocalizationService.GetString("WelcomeOutlookWin_Prompt_ProtectFiles"); }
        }

        public string RES_WelcomeOutlookWin_Prompt_EasilyInvite {
            get { return _appHelper.LocalizationService.GetString("WelcomeOutlookWin_Prompt_EasilyInvite"); }
        }

        public string RES_WelcomeOutlookUC_Label_SelectEmail
        {
            get { return _appHelper.LocalizationService.GetString("WelcomeOutlookUC_Label_SelectEmail"); }
        }

        public string RES_Cymevel_Powered {
            get { return _appHelper.LocalizationService.GetString("Cymevel_Powered"); }
        }

        public string WelcomeOutlookUCVideo {
            get {
                // Plain string concatenation, so OurUglyUI must end with a path separator for this
                // to form a valid file path.
                return _appHelper.OurUglyUI + "Video\\Welcome Page.wmv";

            }
        }
        #endregion

        #region Listener
        public override void ResumeListeners() {
            base.ResumeListeners();
        }

        protected override void OnClose() {
            base.OnClose();
        }
        #endregion
    }
    #endregion
}
