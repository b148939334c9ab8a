/*
 * A first-run welcome step that collects the user's name and email, offering the Outlook accounts
 * reported by TBProxy in a list that ends with a localized "not use Outlook" entry. The
 * constructor and refreshOutlookAccounts (run again on each OnLoadVM) load the saved profile, let
 * the default account override it, and fall back to the first list entry when name or email is
 * blank. EmailChangedCommand copies the chosen account's name into Name. NextCommand validates,
 * then either skips to the plain Welcome view or saves the profile and Outlook settings and
 * navigates by first-run state and license type. Welcome_NoOutlook doubles as the display text and
 * the marker compared against EmailAddress.
 */
using HP.SupportFramework.Types;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows.Input;
using tbmgr;
using tbmgr.Common;
using tbmgr.Exceptions;
using tbmgr.Model;
using tbmgr.Service;
using tbmgr.View;
using tbmgcpp;

namespace tbmgr.ViewModel
{
    public class WelcomeOutlookViewModel : ViewModelBase
    {
        private string _name;
        private string _emailAddress;
        private ObservableCollection<OutlookAccount> _emailList;
        private ICommand _nextCommand;
        private ICommand _cancelCommand;
        private ICommand _emailChangedCommand;
        /// <summary>
        /// Filled through the ref argument of GetOutlookAccounts and overwritten on every load;
        /// only the two loading methods read it.
        /// </summary>
        private uiOutlookAccount[] _myoutlookaccount;

        public WelcomeOutlookViewModel(AppHelper appHelper)
            : base (appHelper, ListenerType.CommandLineBlocker)
        {
            // With no helper, nothing loads and _emailList stays null.
            if (_appHelper != null)
            {
                _appHelper.CurrentVM = this;
                // The out arguments write the fields directly, so no change notification is raised
                // for these saved values.
                _appHelper.TBProxy.GetUserProfileSettings(out _name, out _emailAddress);
                List<OutlookAccount> myList = new List<OutlookAccount>();

                try
                {
                    _appHelper.TBProxy.GetOutlookAccounts(ref _myoutlookaccount);
                    if (_myoutlookaccount != null)
                    {
                        foreach (var outlookItem in _myoutlookaccount)
                        {
                            OutlookAccount toAdd = new OutlookAccount();
                            toAdd.Default = (outlookItem.Default == 1) ? true : false;
                            toAdd.Name = outlookItem.Name;
                            toAdd.Email = outlookItem.Email;
                            if (!string.IsNullOrWhiteSpace(toAdd.Name) && !string.IsNullOrWhiteSpace(toAdd.Email))
                            {
                                myList.Add(toAdd);
                                // A default account overrides the saved profile through the
                                // setters. If several are flagged, the last one in the array wins.
                                if (outlookItem.Default == 1)
                                {
                                    EmailAddress = outlookItem.Email;
                                    Name = outlookItem.Name;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    _appHelper.CurrentVM = this;
                    _appHelper.MesgBox.Show(e.Message);
                }
                
 
                // The marker entry always comes last, so the list is never empty and the index-0
                // fallback below cannot go out of range.
                OutlookAccount toAdd2 = new OutlookAccount();
                toAdd2.Email = Welcome_NoOutlook;
                myList.Add(toAdd2);

                // Example: with no saved profile and accounts [A, B(default)], B fills both values
                // and this is skipped. With [A] only, A is used. With no usable accounts, index 0
                // is the marker, so EmailAddress becomes the marker text and Name takes the marker
                // entry's Name.
                if (string.IsNullOrWhiteSpace(_emailAddress) || string.IsNullOrWhiteSpace(_name))
                {
                    EmailAddress = myList[0].Email;
                    Name = myList[0].Name;
                }
              
                _emailList = new ObservableCollection<OutlookAccount>(myList);
            }
        }

        public String Name
        {
            get { return _name; }
            set 
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public String EmailAddress
        {
            get { return _emailAddress; }
            set
            {
                _emailAddress = value;
                OnPropertyChanged("EmailAddress");
            }
        }

        public ObservableCollection<OutlookAccount> EmailList
        {
            get { return _emailList; }
            set
            {
                _emailList = value;
                OnPropertyChanged("EmailList");
            }
        }

        /// <summary>
        /// Reruns the constructor's loading steps, but assigns through EmailList so bound views are
        /// told the list was replaced.
        /// </summary>
        public void refreshOutlookAccounts()
        {
            _appHelper.TBProxy.GetUserProfileSettings(out _name, out _emailAddress);
            List<OutlookAccount> myList = new List<OutlookAccount>();
            try
            {
                _appHelper.TBProxy.GetOutlookAccounts(ref _myoutlookaccount);
                if (_myoutlookaccount != null)
                {
                    foreach (var outlookItem in _myoutlookaccount)
                    {
                        OutlookAccount toAdd = new OutlookAccount();
                        toAdd.Default = (outlookItem.Default == 1) ? true : false;
                        toAdd.Name = outlookItem.Name;
                        toAdd.Email = outlookItem.Email;
                        if (!string.IsNullOrWhiteSpace(toAdd.Name) && !string.IsNullOrWhiteSpace(toAdd.Email))
                        {
                            myList.Add(toAdd);
                            if (outlookItem.Default == 1)
                            {
                                EmailAddress = outlookItem.Email;
                                Name = outlookItem.Name;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(e.Message);
            }

            OutlookAccount toAdd2 = new OutlookAccount();
            toAdd2.Email = Welcome_NoOutlook;
            myList.Add(toAdd2);

            if (string.IsNullOrWhiteSpace(_emailAddress) || string.IsNullOrWhiteSpace(_name))
            {
                EmailAddress = myList[0].Email;
                Name = myList[0].Name;
            }

            // This sets the property, so bound views see the EmailList change notification from
            // this call.
            EmailList = new ObservableCollection<OutlookAccount>(myList);
        }

        public override void OnLoadVM(object o)
        {
            // The list and selection are rebuilt before the base load logic runs, so each visit
            // reflects current Outlook accounts.
            refreshOutlookAccounts();
            base.OnLoadVM(o);
        }

        public ICommand NextCommand 
        {
            get
            {
                if (_nextCommand == null)
                    _nextCommand = new CommandBase((o) => Next());
                return _nextCommand;
            }
        }

        private void Next()
        {
            if (_appHelper == null)
            {
                return;
            }

            if (!Validate())
            {
                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("WelcomeOutlookWin_ErrMsg_InvalidNameEmail"));
                return;
            }

            // Choosing the marker entry skips every save and service step and moves on to the
            // plain Welcome view.
            if (_emailAddress == Welcome_NoOutlook)
            {
                _appHelper.NavTo(AppHelper.ViewID.Welcome, null, false);
                return;
            }

            try
            {
                _appHelper.TBProxy.SaveUserProfileSettings(_name, _emailAddress);
                // The profile is saved before the Outlook settings and the service start, so a
                // TBMException from a later call leaves the profile already saved.
                _appHelper.TBProxy.SaveOutlookSettings(_appHelper.TBProxy.SystemHasOutlookAddinInstalled);
                OutlookService.Instance.StartService();
                TBProxy.LicenseType curLicenseType = TBProxy.LicenseType.LICENCE_FREEMIUM;
                _appHelper.TBProxy.GetLicenceType(out curLicenseType);
                // On later runs this goes straight to Home, leaving FirstTimeRun and the back
                // history untouched.
                if (!_appHelper.FirstTimeRun)
                {
					_appHelper.NavTo(AppHelper.ViewID.Home, null, true);
					return;
				}
                _appHelper.TBProxy.SetDefaultAuthTimeOutAtFirstRun();

                LoginInfo loginInfo = new LoginInfo(_name, _emailAddress);
                // Only a reader license goes to Home. Freemium, pro and any other value open NewTB
                // with the entered name and email.
                switch (curLicenseType)
                {
                    case TBProxy.LicenseType.LICENCE_FREEMIUM:
                        _appHelper.NavTo(AppHelper.ViewID.NewTB, loginInfo);
                        break;
                    case TBProxy.LicenseType.LICENCE_READER:
                        _appHelper.NavTo(AppHelper.ViewID.Home);
                        break;
                    case TBProxy.LicenseType.LICENCE_PRO:
                        _appHelper.NavTo(AppHelper.ViewID.NewTB, loginInfo);
                        break;
                    default:
                        _appHelper.NavTo(AppHelper.ViewID.NewTB, loginInfo); // default to FREEMIUM
                        break;
                }

                // Clearing the back history after navigating stops the user from returning to this
                // first-run step.
                _appHelper.FirstTimeRun = false;
                _appHelper.BackWardClear();              
				return;
            }
            catch (TBMException tbmgre)
            {
                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(tbmgre.ErrorMesg);
            }
        }
     
        public ICommand CancelCommand 
        {
            get 
            {
                if (_cancelCommand == null)
                    _cancelCommand = new CommandBase((o) => Cancel());
                return _cancelCommand;
            }
        }

        private void Cancel()
        {
            if (_appHelper != null)
            {
                // Stand-alone mode steps back when history exists and otherwise closes. Partner
                // mode leaves for the CS home on first run and otherwise steps back.
                if (_appHelper.TBProductType == AppHelper.ProductType.I_AM_STAND_ALONE)
                {
                    if (_appHelper.CanGoBackward)
                        _appHelper.NavBackward();
                    else
                        _appHelper.Close();
                }
                else // AppHelper.ProductType.I_AM_PARTNER_WITH_SMB
                {
                    if (_appHelper.FirstTimeRun)
                        _appHelper.NavToCSHome();
                    else
                        _appHelper.NavBackward();
                }
            }
        }

        public ICommand EmailChangedCommand
        {
            get
            {
                if (_emailChangedCommand == null)
                    _emailChangedCommand = new CommandBase((o) => EmailChanged(o));
                return _emailChangedCommand;
            }
        }

        /// <summary>
        /// Expects the selected email string as the command parameter. The first list entry with
        /// that email supplies Name, except the marker entry, which leaves Name as it is.
        /// EmailAddress is not set here, and an unmatched or non-string parameter does nothing.
        /// </summary>
        private void EmailChanged(object o)
        {
            if (o != null)
            {
                string email = o as string;
                if (email != null)
                {
                    foreach (var outlookItem in _emailList)
                    {
                        if (email == outlookItem.Email)
                        {
                            if (email != Welcome_NoOutlook)
                                Name = outlookItem.Name;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null name is treated as empty; the email must be non-null because Trim is called on
        /// it. The trimmed values replace the fields, so whatever is saved afterwards is trimmed.
        /// </summary>
        private bool Validate()
        {
            bool ret = true;

            _name = (_name ?? "").Trim();
            _emailAddress = _emailAddress.Trim();
            // Checks run in order and stop at the first failure. Example: name "" with the marker
            // email fails neither the name check (the marker is exempt) nor the empty check nor
            // the email check (also exempt), so it is valid. Name "Ann" with "ann@" passes the
            // first two and fails the regex.
            if (!IsValidName(_name) && _emailAddress!=_appHelper.LocalizationService.GetString("WelcomeOutlookWin_ComboBoxItem_NotUseOutlook"))
            {
                ret = false;
            }
            else if (_emailAddress == "")
            {
                ret = false;
            }
            else if ((!IsValidEmail(_emailAddress)) && _emailAddress!=Welcome_NoOutlook)
            {
                ret = false;
            }

            return ret; 
        }

        private bool IsValidEmail(string email)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(email, "^([a-zA-Z0-9_\\-\\.]+)@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.)|(([a-zA-Z0-9\\-]+\\.)+))([a-zA-Z]{2,}|[0-9]{1,3})(\\]?)$");
        }

        private bool IsValidName(string name)
        {
            // Accepted names depend entirely on FullnamePattern; this method adds no checks of its
            // own.
            return System.Text.RegularExpressions.Regex.IsMatch(name, FullnamePattern);
        }

        #region UI strings
        
        /// <summary>
        /// Each string in this region is looked up again on every get, so the current localization
        /// culture is used.
        /// </summary>
        public string RES_WelcomeOutlookWin_Title
        {
            get { return _appHelper.LocalizationService.GetString("Common_Window_Title"); }
        }

        public string RES_WelcomeOutlookWin_Label_TB
        {
            get { return _appHelper.LocalizationService.GetString("Common_Label_TB"); }
        }

        public string RES_WelcomeOutlookWin_PrivacyStatement
        {
            get
            {
                return _appHelper.LocalizationService.GetString("SettingUC_About_PrivacyStatement");
            }
        }
        
        public string RES_Welcome_FullName
        {
            get { return _appHelper.LocalizationService.GetString("Welcome_FullName"); }
        }

        public string RES_WelcomeOutlookUC_Label_OutlookEmail
        {
            get { return _appHelper.LocalizationService.GetString("WelcomeOutlookUC_Label_OutlookEmail"); }
        }

        public string RES_Welcome_Next
        {
            get { return _appHelper.LocalizationService.GetString("Common_Button_Next"); }
        }

        public string RES_Welcome_Cancel
        {
            get { return _appHelper.LocalizationService.GetString("Common_Button_Cancel"); }
        }

        public string RES_WelcomeOutlookWin_CurrentPageName
        {
            get { return _appHelper.LocalizationService.GetString("WelcomWin_Breadcrumbs_Welcome"); }
        }

        /// <summary>
        /// Validate, Next and EmailChanged compare against this value, so it must return the same
        /// string for each call within a session.
        /// </summary>
        public string Welcome_NoOutlook
        {
            get { return _appHelper.LocalizationService.GetString("WelcomeOutlookWin_ComboBoxItem_NotUseOutlook"); }
        }

        public string RES_WelcomeOutlookWin_Prompt_WelcomeToHP
        {
            get 
            { 
                return _appHelper.LocalizationService.GetString("WelcomeOutlookWin_Prompt_WelcomeToHP"); 
            }
        }

        public string RES_WelcomeOutlookWin_Prompt_WithHPTB
        {
            get 
            { 
                return _appHelper.LocalizationService.GetString("WelcomeOutlookWin_Prompt_WithHPTB"); 
            }
        }

        public string RES_WelcomeOutlookWin_Prompt_EasilyCreate
        {
            get 
            { 
                return _appHelper.LocalizationService.GetString("WelcomeOutlookWin_Prompt_EasilyCreate"); 
            }
        }

        public string RES_WelcomeOutlookWin_Prompt_ProtectFiles
        {
            get 
            { 
                return _appHelper.LocalizationService.GetString("WelcomeOutlookWin_Prompt_ProtectFiles"); 
            }
        }

        public string RES_WelcomeOutlookWin_Prompt_EasilyInvite
        {
            get 
            { 
                return _appHelper.LocalizationService.GetString("WelcomeOutlookWin_Prompt_EasilyInvite"); 
            }
        }

        public string RES_WelcomeOutlookUC_Label_SelectEmail
        {
            get 
            { 
                return _appHelper.LocalizationService.GetString("WelcomeOutlookUC_Label_SelectEmail"); 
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
        /// No separator is inserted before "Video", so the path is only well formed if OurUglyUI
        /// already ends with one.
        /// </summary>
        public string WelcomeOutlookUCVideo
        {
            get 
            {
                 return _appHelper.OurUglyUI + "Video\\Welcome Page.wmv";
            }
        }
        #endregion UI strings

        /// <summary>
        /// Adds nothing to the base behaviour.
        /// </summary>
        public override void ResumeListeners()
        {
            base.ResumeListeners();
        }

		protected override void OnClose ()
		{
			base.OnClose ();
		}

    }
}
