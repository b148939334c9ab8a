/*
 * Drives the page that builds a new TB from a name, a list of members and a list of folders, then
 * passes all three to TBProxy.TBInvite and moves to the NewTBCreated view. A dBWorkItem passed to
 * OnLoadVM goes to HandleWorkItem, which fills the folder list and a suggested name from the work
 * item's content. Members come from the local contact list, the online contact import, or an
 * Outlook address book that is read either synchronously or on a BackgroundWorker. Each of these
 * paths drops the login address and existing members and checks CanInviteNewMembers before adding
 * anyone. UnsubscribeListeners and ResumeListeners wrap modal calls, and two flags tell
 * ResumeListeners whether to re-attach the email-result handlers. Every navigation command first
 * calls CancelConfirmationMsg and proceeds only when it leaves CancelNewTB true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using tbmgr.Common;
using tbmgr.Exceptions;
using tbmgr.Model;
using tbmgr.Service;
using tbmcpp = tbmgcpp;

namespace tbmgr.ViewModel
{
    #region "NewTbViewModel" class

    /// <summary>
    /// Holds the page state for one new-TB session. The public collections and strings are bound by
    /// the views, while the private methods work on the backing fields directly.
    /// </summary>
    public class NewTBViewModel : ViewModelBase
    {
        #region "Fields"

        #region "Bindings"

        /// <summary>
        /// Backs Name. AddNewTB trims it before use, and any non-empty value makes
        /// CancelConfirmationMsg treat the page as holding unsaved input.
        /// </summary>
        string _name = "";

        /// <summary>
        /// The members to invite. The add paths compare email addresses so that no member is added
        /// twice, and its Count plus the pending additions is the figure passed to
        /// CanInviteNewMembers. CleanPage clears it in place.
        /// </summary>
        ObservableCollection<MemberRepository> _membersList = new ObservableCollection<MemberRepository>();

        /// <summary>
        /// The folders to share. AddNewTB refuses to run while this is empty. HandleWorkItem may
        /// replace the reference, so the code reads the field rather than caching the collection.
        /// </summary>
        ObservableCollection<FolderRepository> _foldersList = new ObservableCollection<FolderRepository>();

        /// <summary>
        /// Local contacts shown for selection. AddMember and DeleteContact fill it after dropping
        /// current members, the login address and entries whose email fails IsValidEmail.
        /// </summary>
        ObservableCollection<UserContactRepository> _userContactsList = new ObservableCollection<UserContactRepository>();

        /// <summary>
        /// Contacts from the online import. ContactOk and ContactCancel empty it after each use of
        /// the contact window.
        /// </summary>
        ObservableCollection<UserContactRepository> _oAuthContactsList = new ObservableCollection<UserContactRepository>();

        /// <summary>
        /// Entry fields for a hand-typed contact. ContactCreateMember trims both in place and
        /// resets them to empty after it handles the entry.
        /// </summary>
        string _contactUserName = "";

        string _contactEmailAddress = "";

        /// <summary>
        /// Backs IsEnableWindow. OnLoadVM writes the field directly, so that reset raises no
        /// PropertyChanged.
        /// </summary>
        private bool _IsEnableWindow = true;
        
        #endregion

        #region "Others"

        /// <summary>
        /// Filled by GetUserProfileSettings in OnLoadVM. IsInMembersList and the own-address checks
        /// compare contact emails against _loginEmailAddress.
        /// </summary>
        string _loginName;

        string _loginEmailAddress;

        /// <summary>
        /// Set only through AddMemDescriptionVisibilityChanged and
        /// AddFolderDescriptionVisibilityChanged. Each is Visible while its list is empty.
        /// </summary>
        Visibility _AddMemberDescriptionVisibility;

        Visibility _AddFolderDescriptionVisibility;

        ICommand _deleteMemberCommand;

        ICommand _deleteFolderCommand;

        ICommand _addMemberCommand;

        ICommand _addFolderCommand;

        ICommand _addNewTBCommand;

        ICommand _cancelCommand;

        ICommand _contactOkCommand;

        ICommand _contactCancelCommand;

        ICommand _contactGetContactsCommand;

        ICommand _contactCreateMemberCommand;

        ICommand _searchCommand;

        ICommand _closeProcessMessageWindowCommand;

        ICommand _EndofInputMember;

        ICommand _WindowClosingCommand;

        ICommand _newtbsettingsCommand;

        ICommand _NewTBForwardCommand;

        ICommand _NewTBBackwardCommand;

        ICommand _NewTBtoHomeCommand;

        ICommand _deleteContactCommand;

        /// <summary>
        /// Outcome of the last CancelConfirmationMsg call. True means the user may leave the page.
        /// The navigation commands and CancelWindowClosing read it right after the call.
        /// </summary>
        bool CancelNewTB;

        // To enable or disable Adding Contacts button when retrieving contacts.
        private bool _importContactIsEnable = false;

        /// <summary>
        /// Pieces of the work item content after splitting. Element 0 is never used as a folder.
        /// HandleWorkItem resets it to null on each call.
        /// </summary>
        string[] _filefoldersFromCommandLine = null;

        /// <summary>
        /// Created anew on every remote address-book selection. The handlers attached to it capture
        /// that call's window and result list.
        /// </summary>
        private System.ComponentModel.BackgroundWorker _outlookwoker;

        #endregion

        #endregion

        #region "Constructor"

        /// <summary>
        /// Registers this instance as the helper's current view model before loading, so dialogs
        /// raised during OnLoadVM are tied to this page.
        /// </summary>
        public NewTBViewModel(AppHelper appHelper, object o = null) : base(appHelper, ListenerType.CommandLineListener)
        {
            if (_appHelper != null)
            {
                _appHelper.CurrentVM = this;
            }

            OnLoadVM(o);
        }

        /// <summary>
        /// Registers as the current view model but does not call OnLoadVM. The page keeps its field
        /// defaults until OnLoadVM is called.
        /// </summary>
        public NewTBViewModel(AppHelper appHelper) : base(appHelper, ListenerType.CommandLineListener)
        {
            if (_appHelper != null)
            {
                _appHelper.CurrentVM = this;
            }

        }

        #endregion

        #region "Overrides"


        /// <summary>
        /// Resets the page for a new session and loads a work item when one is given. Any exception
        /// is swallowed, so a failure partway leaves the steps already done in place.
        /// </summary>
        public override void OnLoadVM(object o)
        {
            try
            {
                // Part A : We are just creating a new tomboy. No members and folders are available
                base.OnLoadVM(o);

                // Clears old name, members and folders before the work item adds its folders, so
                // that results from a previous session do not mix with the new ones.
                CleanPage();

                // Both flags start false, so that ResumeListeners does not re-attach result
                // handlers left over from an earlier invite.
                _isSentEmailEvent = false;
                _isEmailBySMTPEvent = false;

                ImportContactIsEnable = true;

                if (o != null)
                {
                    // Only a dBWorkItem changes the page. Any other non-null object leaves the
                    // page empty, the same as null.
                    if (o is tbmcpp::dBWorkItem)
                    {
                        // Reason : Create new TB. So just add folders to Tomboy.
                        _workItem = (tbmcpp::dBWorkItem)o;
                        HandleWorkItem();
                    }
                    else
                    {
                        // Part B : We are adding members and folders to an existing Tomboy.
                    }
                }

                if (_appHelper != null && _appHelper.TBProxy != null)
                {
                    // The profile is read after the work item is handled. HandleWorkItem therefore
                    // runs before _loginEmailAddress is set for this session.
                    _appHelper.TBProxy.GetUserProfileSettings(out _loginName, out _loginEmailAddress);
                }

                // Brings both prompts in line with the list contents after the reset and the
                // optional work-item folders.
                AddMemDescriptionVisibilityChanged();
                AddFolderDescriptionVisibilityChanged();

                _IsEnableWindow = true;

            }
            catch
            {

            }
        }

        /// <summary>
        /// Turns a TBACTION_NEW_TOMBOY work item into folder entries and a suggested name. Other
        /// work item types only clear the stored split array.
        /// </summary>
        protected override void HandleWorkItem()
        {
            _filefoldersFromCommandLine = null;
            if (_workItem == null)
            {
                return;
            }

            if (_workItem.type == tbmcpp::enWorkItemType.TBACTION_NEW_TOMBOY)
            {
                string clpStr = _workItem.content;

                if (_appHelper != null && _appHelper.TBProxy != null)
                {
                    TcDebug.Start();
                    // Clears all queued shell work items once this item has been taken, between
                    // TcDebug.Start and End calls.
                    _appHelper.TBProxy.ClearAllShellWorkItems();
                    TcDebug.End();
                }

                if (clpStr != null)
                {
                    // StringSplitOptions.None keeps empty pieces. The loop below starts at index
                    // 1. For content "X<sep>C:\A<sep>C:\B", where <sep> is the fixed separator,
                    // the pieces are "X", "C:\A" and "C:\B", which give two folders.
                    _filefoldersFromCommandLine = clpStr.Split(new String[] { "{EE0D6366-B7DC-41E5-8C36-C1F858FBF857}" }, StringSplitOptions.None);
                    if (_filefoldersFromCommandLine != null)
                    {
                        // The lists are cleared and then assigned back through the properties so
                        // the view gets a PropertyChanged even though the references stay the
                        // same.
                        _membersList.Clear();
                        _foldersList.Clear();
                        MembersList = _membersList;
                        FoldersList = _foldersList;

                        // users might right click multiple folders
                        List <FolderRepository> folders = new List<FolderRepository>();
                        string suggestedTBname = "";
                        for (int i = 1; i < _filefoldersFromCommandLine.Length; ++i)
                        {
                            if (_filefoldersFromCommandLine[i] == null)
                            {
                                break;
                            }
                            FolderRepository folder = new FolderRepository();
                            folder.FullPath = _filefoldersFromCommandLine[i];
                            try
                            {
                                // On win8, the path given is enclosed in double-quotes.
                                if (folder.FullPath.Length > 2)
                                {
                                    char lastc = folder.FullPath[folder.FullPath.Length - 1];
                                    if (lastc == '\"')
                                    {
                                        folder.FullPath = folder.FullPath.TrimEnd('\"');
                                    }
                                }

                                // DirectoryInfo does not require the folder to exist. Name is the
                                // last path segment, so C:\Work\Reports gives Reports. A path that
                                // DirectoryInfo rejects lands in the catch, is logged, and that
                                // folder is skipped.
                                System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(folder.FullPath);
                                folder.DirectoryName = di.Name;
                                folders.Add(folder);
                                // Only the first folder that parses names the suggestion, capped
                                // at 48 characters. A 60-character folder name keeps its first 48
                                // characters.
                                if (suggestedTBname == "")
                                {
                                    // Name of the first folders
                                    suggestedTBname = di.Name;
                                    int MaxLen = 48;
                                    suggestedTBname = (suggestedTBname.Length <= MaxLen) ? suggestedTBname : suggestedTBname.Substring(0, MaxLen);

                                }
                            }
                            catch (Exception exc)
                            {
                                TcDebug.Start();
                                TcDebug.Write(exc.Message);
                                TcDebug.End();

                            }
                            catch
                            {

                            }
                        }

                        // The folder list is replaced only if at least one path parsed. Name is
                        // set before FoldersList, so the view sees the suggested name along with
                        // the new list.
                        if (folders.Count > 0)
                        {
                            _foldersList = new ObservableCollection<FolderRepository>(folders);
                            Name = GetSuggestedTBName(suggestedTBname);
                            FoldersList = _foldersList;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the suggestion unchanged unless an existing TB has exactly that name. The
        /// comparison uses case-sensitive Equals. _showFullyEnrolledTBsOnly decides which existing
        /// TBs take part. On a clash the name is cut to 43 characters and the first 5 characters of
        /// a new GUID are appended. The result is at most 48 characters, the same cap
        /// HandleWorkItem uses. For example, Reports could become Reports3f2a1. The suffixed name
        /// is not checked again.
        /// </summary>
        private string GetSuggestedTBName(string suggestedTBname)
        {
            List<TBRepository> tbs = null;
            if (_showFullyEnrolledTBsOnly)
            {
                _appHelper.TBProxy.GetAllFullyEnrolledTBRepositories(out tbs);
            }
            else
            {
                _appHelper.TBProxy.GetAllTBRepositories(out tbs);
            }

            bool nameclash = false;
            if (tbs != null)
            {
                foreach (TBRepository tb in tbs)
                {
                    if (tb != null && tb.Name.Equals(suggestedTBname))
                    {
                        nameclash = true;
                        break;
                    }
                }
            }

            if (nameclash)
            {
                // Guid.ToString() gives the hyphenated form, so its first 5 characters are always
                // hexadecimal digits.
                string guidstr = Guid.NewGuid().ToString();
                int MaxLen = 43;
                suggestedTBname = (suggestedTBname.Length <= MaxLen) ? suggestedTBname : suggestedTBname.Substring(0, MaxLen);
                suggestedTBname += guidstr.Substring(0, 5);
            }

            return suggestedTBname;
        }


        /// <summary>
        /// Turned off by ContactGetContacts while the online fetch runs and turned back on when it
        /// returns. OnLoadVM also turns it on.
        /// </summary>
        public bool ImportContactIsEnable
        {
            get
            {
                return _importContactIsEnable;
            }
            set
            {
                _importContactIsEnable = value;
                OnPropertyChanged("ImportContactIsEnable");
            }
        }

        /// <summary>
        /// Bindable flag for the whole window. OnLoadVM resets it through the field without
        /// notifying.
        /// </summary>
        public bool IsEnableWindow
        {
           get
           {
              return _IsEnableWindow;
           }
           set
           {
              _IsEnableWindow = value;
              OnPropertyChanged("IsEnableWindow");
           }
        }
 
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public string ContactUserName
        {
            get
            {
                return _contactUserName;
            }
            set
            {
                _contactUserName = value;
                OnPropertyChanged("ContactUserName");
            }
        }

        public string ContactEmailAddress
        {
            get
            {
                return _contactEmailAddress;
            }
            set
            {
                _contactEmailAddress = value;
                OnPropertyChanged("ContactEmailAddress");
            }
        }

        /// <summary>
        /// The setter replaces the reference. Methods that use _membersList afterwards act on the
        /// new collection.
        /// </summary>
        public ObservableCollection<MemberRepository> MembersList
        {
            get
            {
                return _membersList;
            }
            set
            {
                _membersList = value;
                OnPropertyChanged("MembersList");
            }
        }

        public ObservableCollection<FolderRepository> FoldersList
        {
            get
            {
                return _foldersList;
            }
            set
            {
                _foldersList = value;
                OnPropertyChanged("FoldersList");
            }
        }

        public ObservableCollection<UserContactRepository> UserContactsList
        {
            get
            {
                return _userContactsList;
            }
            set
            {
                _userContactsList = value;
                OnPropertyChanged("UserContactsList");
            }
        }

        public ObservableCollection<UserContactRepository> OAuthContactsList
        {
            get
            {
                return _oAuthContactsList;
            }
            set
            {
                _oAuthContactsList = value;
                OnPropertyChanged("OAuthContactsList");
            }
        }

        /// <summary>
        /// Handles the SMTP send result. It sets ProcessStatus to Success or Fail, then removes
        /// every handler on the SMTP publisher and clears _isEmailBySMTPEvent so that
        /// ResumeListeners will not re-attach this handler.
        /// </summary>
        private void CloseNewTBWindow(Object sender, EmailBySMTPEventArgs e)
        {
            if (e != null)
            {
                ProcessStatus = (e.isSuccess) ? ProcessStatusEnum.Success : ProcessStatusEnum.Fail;

            }

            if (_appHelper != null && _appHelper.TBEventService != null &&
                _appHelper.TBEventService.emailBySMTPEventPublisher != null)
            {
                _appHelper.TBEventService.emailBySMTPEventPublisher.RemoveAllEvents();
                _isEmailBySMTPEvent = false;
            }
        }

        /// <summary>
        /// Same as the SMTP overload but for the sent-email publisher used by the Outlook add-in
        /// path. It clears _isSentEmailEvent once the result arrives.
        /// </summary>
        private void CloseNewTBWindow(Object sender, SentEmailEventArgs e)
        {
            if (e != null)
            {
                ProcessStatus = (e.isSuccess) ? ProcessStatusEnum.Success : ProcessStatusEnum.Fail;

            }

            if (_appHelper != null && _appHelper.TBEventService != null &&
                _appHelper.TBEventService.sentEmailEventPublisher != null)
            {
                _appHelper.TBEventService.sentEmailEventPublisher.RemoveAllEvents();
                _isSentEmailEvent = false;
            }
        }

        public Visibility AddMemberDescriptionVisibility
        {
            get { return _AddMemberDescriptionVisibility; }
            set
            {
                _AddMemberDescriptionVisibility = value;
                OnPropertyChanged("AddMemberDescriptionVisibility");
            }
        }

        public Visibility AddFolderDescriptionVisibility
        {
            get { return _AddFolderDescriptionVisibility; }
            set
            {
                _AddFolderDescriptionVisibility = value;
                OnPropertyChanged("AddFolderDescriptionVisibility");
            }
        }

        #region "AddMemberCommand"

        /// <summary>
        /// Creates the command on first read and returns the same instance on later reads. The
        /// other command properties below follow the same pattern.
        /// </summary>
        public ICommand AddMemberCommand
        {
            get
            {
                if (_addMemberCommand == null)
                {
                    _addMemberCommand = new CommandBase(o => { AddMember(); });
                }

                return _addMemberCommand;
            }
        }

        /// <summary>
        /// Add member from Outlook contacts by using MAPI.
        /// </summary>
        private void AddOutlookContactToMemberNativeMode()
        {
            // Synchronous address-book selection used when no remote Outlook address book is
            // present. Failures throw TBMException for AddMember to report. It returns quietly on
            // cancel, on a failed license check, and after adding the chosen contacts.
            List<UserContactRepository> userContacts = null;

            // Listeners are detached while the address book dialog is open and restored right
            // after, so event handling stays paused during the selection.
            UnsubscribeListeners();

            TBMgrError rc = _appHelper.TBProxy.GetSelectedContactsFromAddressBook(out userContacts);

            ResumeListeners();

            // A cancelled dialog is not an error. Every other non-success code becomes
            // TBGUI_INTERNAL_ERROR.
            if ((rc != TBMgrError.TBGUI_SUCCESS) && (rc != TBMgrError.TBGUI_MAPI_ADDRESSBOOK_CANCELLED))
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }

            // Cancel - so nothing to do!
            if (userContacts == null)
            {
                return;
            }

            // Warns if the user picked their own address (ignoring case). The contact is still
            // removed by the next filter, because IsInMembersList treats the login address as
            // already present.
            if (userContacts.Exists(delegate(UserContactRepository o) { return o.Email.Equals(_loginEmailAddress, StringComparison.OrdinalIgnoreCase); }))
            {

                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("TBDetailVM_ErrMsg_OwnEmailAsMem"));
            }

            // Drops contacts whose email already matches a member or the login address, so
            // repeated selections add no duplicates.
            userContacts = userContacts.FindAll(delegate(UserContactRepository o) {
                 return !IsInMembersList(o); 
            });

            // The license check counts existing members plus all new picks. If it fails, none are
            // added and the license view opens. For example, 3 members plus 2 picks asks whether 5
            // are allowed.
            if (!_appHelper.TBProxy.CanInviteNewMembers(0, _membersList.Count + userContacts.Count))
            {
                UnsubscribeListeners();
                _appHelper.OpenLicense(LicenseViewReason.AddTBMember);
                ResumeListeners();
                return;
            }

            foreach (UserContactRepository userContact in userContacts)
            {
                MemberRepository member = new MemberRepository();
                if (member != null)
                {
                    member.Name = userContact.Name;
                    member.EmailAddress = userContact.Email;
                    _membersList.Add(member);
                }
            }
        }

        /// <summary>
        /// Remote address-book variant. The main window is disabled while a BackgroundWorker runs
        /// the selection. Picks are gathered in a local list and added to _membersList in
        /// RunWorkerCompleted, which BackgroundWorker raises on the thread that started it.
        /// </summary>
        private void AddOutlookContactToMember()
        {
            var _CurrentMainWindow = Application.Current.MainWindow;
            bool _hasRemoteOutlookAddressBook = _appHelper.TBProxy.HasRemoteOutlookAddressBook();
            if (_hasRemoteOutlookAddressBook)
            {
                // Only for a remote address book, the main window is disabled, loses Topmost and
                // gets OutlookService.ActivatedCommand on Activated until the worker completes.
                _CurrentMainWindow.IsEnabled = false;
                _CurrentMainWindow.Activated += new EventHandler(OutlookService.ActivatedCommand);
                _CurrentMainWindow.Topmost = false;
            }

            // Written only in DoWork and read only in RunWorkerCompleted, which runs after DoWork
            // ends, so the two never touch it at once.
            List<MemberRepository> __membersList = new List<MemberRepository>();

            _outlookwoker = new System.ComponentModel.BackgroundWorker();
            // Runs whether DoWork added contacts, returned early or threw. So on every path the
            // window is restored, listeners are resumed and the member prompt is updated.
            _outlookwoker.RunWorkerCompleted += (o, e) =>
            {
                if (__membersList != null)
                {
                    foreach (MemberRepository __member in __membersList)
                    {
                        _membersList.Add(__member);
                    }
                }

                if (_hasRemoteOutlookAddressBook)
                {
                    // Removing with a new delegate instance works because delegates are equal when
                    // target and method match. This detaches the handler added above.
                    _CurrentMainWindow.Activated -= new EventHandler(OutlookService.ActivatedCommand);
                    _CurrentMainWindow.IsEnabled = true;
                }

                ResumeListeners();
                AddMemDescriptionVisibilityChanged();
            };

            // Runs on a thread-pool thread. It repeats the native-mode checks but adds picks to
            // __membersList, and it shows dialogs through Dispatcher.Invoke on the main window.
            _outlookwoker.DoWork += (obj, args) =>
            {
                UnsubscribeListeners();

                List<UserContactRepository> userContacts = null;

                TBMgrError rc = TBMgrError.TBGUI_SUCCESS;

                rc = _appHelper.TBProxy.GetSelectedContactsFromAddressBook(out userContacts);

                if ((rc != TBMgrError.TBGUI_SUCCESS) && (rc != TBMgrError.TBGUI_MAPI_ADDRESSBOOK_CANCELLED))
                {
                    throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
                }

                // Cancel - so nothing to do!
                if (userContacts == null)
                {
                    return;
                }

                if (userContacts.Exists(delegate(UserContactRepository o) { return o.Email.Equals(_loginEmailAddress, StringComparison.OrdinalIgnoreCase); }))
                {

                    _appHelper.CurrentVM = this;
                    // Invoke blocks the worker until the message box closes. The contact is then
                    // dropped by the filter below.
                    _CurrentMainWindow.Dispatcher.Invoke((Action)(() =>
                    {
                        _appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("TBDetailVM_ErrMsg_OwnEmailAsMem"));
                    }));
                }

                userContacts = userContacts.FindAll(delegate(UserContactRepository o) { 
                    return !IsInMembersList(o); 
                });

                // On a failed license check the worker returns with __membersList empty, so
                // RunWorkerCompleted adds nothing.
                if (!_appHelper.TBProxy.CanInviteNewMembers(0, _membersList.Count + userContacts.Count))
                {
                    _CurrentMainWindow.Dispatcher.Invoke((Action)(() =>
                    {
                        _appHelper.OpenLicense(LicenseViewReason.AddTBMember);
                    }));

                    return;
                }

                foreach (UserContactRepository userContact in userContacts)
                {
                    MemberRepository member = new MemberRepository();
                    if (member != null)
                    {
                        member.Name = userContact.Name;
                        member.EmailAddress = userContact.Email;
                        __membersList.Add(member);
                    }
                }
            };

            _outlookwoker.RunWorkerAsync();
        }

        /// <summary>
        /// Entry point for adding members. It checks there is room for at least one more, loads
        /// local contacts for the selection windows, then picks a source. Outlook distribution
        /// methods use the address book. All others open the contact window for a fixed set of
        /// login domains and the member window for any other domain. Errors are shown as messages.
        /// </summary>
        private void AddMember()
        {
            int originalMemberCount = _membersList.Count;

            try
            {
                ContactUserName = "";
                ContactEmailAddress = "";

                if (_appHelper == null)
                {
                    throw new TBMAppException(_appHelper.LocalizationService.GetString("GmailViewModel_TBMAppEXC_FatalErr"));
                }

                // Checks for room for one more member before any contact source opens. The later
                // paths check again with the real number picked.
                if (!_appHelper.TBProxy.CanInviteNewMembers(0, originalMemberCount + 1))
                {
                    UnsubscribeListeners();
                    _appHelper.OpenLicense(LicenseViewReason.AddTBMember);
                    ResumeListeners();
                    return;

                }

                List<UserContactRepository> contacts = null;
                _appHelper.TBProxy.GetContacts(out contacts);

                // UserContactsList is rebuilt only when the proxy returns contacts. If it returns
                // none, the previous list stays. The sort is added to the default view of the new
                // collection.
                if (contacts != null && contacts.Count > 0)
                {
                    List<UserContactRepository> tempcontacts = contacts.FindAll(delegate(UserContactRepository o) {
                        return !IsInMembersList(o) && IsValidEmail(o.Email);
                    });
                    UserContactsList = new ObservableCollection<UserContactRepository>(tempcontacts);
                    if (UserContactsList == null)
                    {
                        throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
                    }
                    RefreshUserContactsDeleteButtonIsenable();

                    ICollectionView view = CollectionViewSource.GetDefaultView(UserContactsList);
                    view.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                }

                TBProxy.tbDistributionMethod distMethod;
                _appHelper.TBProxy.GetDistributionSettings(out distMethod);

                if (distMethod == TBProxy.tbDistributionMethod.TBDIST_OUTLOOKADDIN ||
                    distMethod == TBProxy.tbDistributionMethod.TBDIST_MAPI)
                {
                    // Registry.GetValue returns null if the key is missing and "none" if the value
                    // is missing. So a present key with no default value gives "none", which has
                    // no "outlook", and the method throws TBGUI_ADDRESSBOOK_NOT_SUPPORTED. If
                    // neither key exists, the check is skipped.
                    Object tempObj = Microsoft.Win32.Registry.GetValue("HKEY_CLASSES_ROOT\\mailto\\shell\\open\\command", "", "none");
                    if (tempObj == null)
                    {
                        tempObj = Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\Classes\\mailto\\shell\\open\\command", "", "none");
                    }

                    if (tempObj != null)
                    {
                        string createCmd = tempObj.ToString().ToLower();
                        if (!createCmd.Contains("outlook"))
                        {
                            throw new TBMException(TBMgrError.TBGUI_ADDRESSBOOK_NOT_SUPPORTED, _appHelper.ProductName);
                        }
                    }
                    
                    // A remote address book uses the background worker and returns at once.
                    // Otherwise the dialog runs synchronously here.
                    if (_appHelper.TBProxy.HasRemoteOutlookAddressBook())
                    {
                        AddOutlookContactToMember();
                    }
                    else 
                    {
                        AddOutlookContactToMemberNativeMode();
                    }
                }
                else
                {
                    string __loginName;
                    string loginEmailAddress;

                    TBMgrError kk = _appHelper.TBProxy.GetUserProfileSettings(out __loginName, out loginEmailAddress);
                    if (kk != TBMgrError.TBGUI_SUCCESS)
                    {
                        throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
                    }

                    string loginDomain = null;
                    string[] loginemails = loginEmailAddress.Split('@');
                    if (loginemails.Length > 1 && loginemails[1] != null)
                    {
                        loginDomain = loginemails[1].ToLower();
                    }

                    if (loginDomain != null && (loginDomain.Equals("yahoo.ca") || loginDomain.Equals("yahoo.com") || 
                        loginDomain.Equals("gmail.com") || loginDomain.Equals("vendor.example")))
                    {
                        ShowSelectContactWindow();
                    }
                    else
                    {
                        ShowSelectMemberWindow();
                    }                    
                }

                // For the remote path this runs before the worker finishes. RunWorkerCompleted
                // updates the prompt again once contacts are added.
                AddMemDescriptionVisibilityChanged();
            }
            catch (TBMException tbme)
            {
                AddMemDescriptionVisibilityChanged();
                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(tbme.ErrorMesg);
            }
            catch (TBMAppException tbme)
            {
                AddMemDescriptionVisibilityChanged();
                tbme.Show();
            }
        }

        /// <summary>
        /// Marks each listed contact as deletable ("True") unless a member from ListUITBMembers(0)
        /// has the same email and user id, in which case it becomes "False". If the proxy returns
        /// no member list, the flags are left as they were.
        /// </summary>
        private void RefreshUserContactsDeleteButtonIsenable()
        {
            List<MemberRepository> members = null;
            _appHelper.TBProxy.ListUITBMembers(0, out members);
            if (members == null)
            {
                return;
            }
            if (UserContactsList != null && UserContactsList.Count > 0)
            {
                foreach (UserContactRepository userContact in UserContactsList)
                {
                    if (userContact != null)
                    {
                        userContact.IsEnableDeleteContact = "True";
                        foreach (MemberRepository member in members)
                        {
                            if (member != null && userContact.Email == member.EmailAddress && userContact.UserID == member.UITbMember.userId)
                            {
                                userContact.IsEnableDeleteContact = "False";
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region "AddFolderCommand"

        public ICommand AddFolderCommand
        {
            get
            {
                if (_addFolderCommand == null)
                {
                    _addFolderCommand = new CommandBase(o => { DoAddFolder(); });
                }

                return _addFolderCommand;
            }
        }

        /// <summary>
        /// Command-line listeners are cleared while the folder picker runs. The list is passed by
        /// ref so AddFolder can grow or replace it. It is assigned back through FoldersList to
        /// notify the view, then listeners are resumed.
        /// </summary>
        private void DoAddFolder()
        {
            ClearOutAllCommandLineListeners();
            ObservableCollection<FolderRepository> temp = _foldersList;
            _appHelper.AddFolder(0, ref temp);
            AddFolderDescriptionVisibilityChanged();
            FoldersList = temp;
            ResumeListeners();
        }

        #endregion

        #region "DeleteMemberCommand"

        public ICommand DeleteMemberCommand
        {
            get
            {
                if (_deleteMemberCommand == null)
                {
                    _deleteMemberCommand = new CommandBase(o => { DeleteMember(o); });
                }

                return _deleteMemberCommand;
            }
        }

        /// <summary>
        /// Ignores parameters that are not a MemberRepository. The prompt is refreshed so it
        /// reappears when the last member goes.
        /// </summary>
        private void DeleteMember(Object member)
        {
            if (member is MemberRepository)
            {
                _membersList.Remove((MemberRepository)member);
                AddMemDescriptionVisibilityChanged();
            }
        }

        #endregion

        #region "DeleteFolderCommand"

        public ICommand DeleteFolderCommand
        {
            get
            {
                if (_deleteFolderCommand == null)
                {
                    _deleteFolderCommand = new CommandBase(o => { DeleteFolder(o); });
                }

                return _deleteFolderCommand;
            }
        }

        /// <summary>
        /// Same as DeleteMember, but for folders and the folder prompt.
        /// </summary>
        private void DeleteFolder(Object folder)
        {
            if (folder is FolderRepository)
            {
                _foldersList.Remove((FolderRepository)folder);
                AddFolderDescriptionVisibilityChanged();
            }
        }

        #endregion

        #region "ContactOkCommand"

        public ICommand ContactOkCommand
        {
            get
            {
                if (_contactOkCommand == null)
                {
                    _contactOkCommand = new CommandBase(o => { ContactOk(); });
                }

                return _contactOkCommand;
            }
        }

        /// <summary>
        /// Adds every checked contact from both the local and online lists as members. The license
        /// check uses current members plus both selections and runs before the empty-selection
        /// check. Nothing is added if either check fails. On success the contact window closes and
        /// the online list is emptied.
        /// </summary>
        private void ContactOk()
        {
            // ToList takes a snapshot, so adding members below cannot disturb the contact
            // collections being read.
            List<UserContactRepository> selectedContacts = _userContactsList.ToList().FindAll(delegate(UserContactRepository o) { return o.IsSelected == true; });

            List<UserContactRepository> selectedOauthContacts = _oAuthContactsList.ToList().FindAll(delegate(UserContactRepository o) { return o.IsSelected == true; });

            if (!_appHelper.TBProxy.CanInviteNewMembers(0, _membersList.Count + selectedContacts.Count + selectedOauthContacts.Count))
            {
                UnsubscribeListeners();
                _appHelper.OpenLicense(LicenseViewReason.AddTBMember);
                ResumeListeners();
                return;
            }

            if (selectedContacts.Count == 0 && selectedOauthContacts.Count == 0)
            {
                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("TBDetailVM_ErrMsg_SelectMemCont"));
                return;
            }
            else
            {
                if (selectedContacts != null)
                {
                    for (int i = 0; i < selectedContacts.Count; i++)
                    {
                        MemberRepository member = new MemberRepository();
                        if (member != null)
                        {
                            member.Name = selectedContacts[i].Name;
                            member.EmailAddress = selectedContacts[i].Email;
                            _membersList.Add(member);
                        }
                    }
                }


                if (selectedOauthContacts != null)
                {
                    for (int i = 0; i < selectedOauthContacts.Count; i++)
                    {
                        MemberRepository member = new MemberRepository();
                        if (member != null)
                        {
                            member.Name = selectedOauthContacts[i].Name;
                            member.EmailAddress = selectedOauthContacts[i].Email;
                            _membersList.Add(member);
                        }
                    }
                }

                CloseSelectContactWindow();
                if (_oAuthContactsList != null)
                {
                    _oAuthContactsList.Clear();
                }
            }
        }

        #endregion

        #region "ContactCancelCommand"

        public ICommand ContactCancelCommand
        {
            get
            {
                if (_contactCancelCommand == null)
                {
                    _contactCancelCommand = new CommandBase(o => { ContactCancel(); });
                }

                return _contactCancelCommand;
            }
        }

        /// <summary>
        /// Closes whichever selection window is open and resets the entry fields. The online list
        /// is emptied either way.
        /// </summary>
        private void ContactCancel()
        {
            if (_winContact != null)
            {
                _winContact.Close();
                _winContact = null;
                ContactUserName = "";
                ContactEmailAddress = "";
            }

            if (_winMember != null)
            {
                _winMember.Close();
                _winMember = null;
                ContactUserName = "";
                ContactEmailAddress = "";
            }

            if (_oAuthContactsList != null)
            {
                _oAuthContactsList.Clear();
            }
        }

        #endregion

        #region "ContactGetContactsCommand"

        public ICommand ContactGetContactsCommand
        {
            get
            {
                if (_contactGetContactsCommand == null)
                {
                    _contactGetContactsCommand = new CommandBase(o => { ContactGetContacts(); });
                }

                return _contactGetContactsCommand;
            }
        }

        /// <summary>
        /// Imports online contacts for the current login address. It refetches the profile so it
        /// uses the latest address. Contacts that are members, the login address, or already in the
        /// local list are skipped. A missing service or a null result leaves OAuthContactsList
        /// unchanged.
        /// </summary>
        private void ContactGetContacts()
        {
            string _loginName;
            string m_loginEmailAddress;
            List<UserContactRepository> modelContacts = new List<UserContactRepository>();
            if (modelContacts == null)
            {
                return;
            }

            _appHelper.TBProxy.GetUserProfileSettings(out _loginName, out m_loginEmailAddress);

            OAuthContactService oAuthContactService = _appHelper.OAuthContactService;
            if (oAuthContactService == null)
            {
                return;
            }

            // The button is off only for the duration of GetContactsOnline, which this method
            // calls synchronously.
            ImportContactIsEnable = false;
            List<OAuthContactService.contactinfo> contacts = oAuthContactService.GetContactsOnline(m_loginEmailAddress);
            ImportContactIsEnable = true;
            if (contacts == null)
            {
                return;
            }

            foreach (OAuthContactService.contactinfo ct in contacts)
            {
                UserContactRepository model = new UserContactRepository();
                if (model != null)
                {
                    model.Name = ct._ContactName;
                    model.Email = ct._EmailAddress;
                    if (!IsInMembersList(model) && !IsInFreeMembersList(model))
                    {
                        modelContacts.Add(model);
                    }
                }
            }

            OAuthContactsList = new ObservableCollection<UserContactRepository>(modelContacts);
        }

        #endregion

        #region "ContactCreateMemberCommand"

        public ICommand ContactCreateMemberCommand
        {
            get
            {
                if (_contactCreateMemberCommand == null)
                {
                    _contactCreateMemberCommand = new CommandBase(o => { ContactCreateMember(); });
                }

                return _contactCreateMemberCommand;
            }
        }

        /// <summary>
        /// Creates a contact from the typed name and email and adds it to UserContactsList already
        /// checked, so ContactOk will take it. It rejects invalid input, the user's own address
        /// (ignoring case), and any email already in the members, local or online lists.
        /// </summary>
        private void ContactCreateMember()
        {
            try
            {
                // Trims the backing fields without notifying, so the text boxes keep the untrimmed
                // text until they are cleared below.
                _contactUserName = _contactUserName.Trim();
                _contactEmailAddress = _contactEmailAddress.Trim();

                if (!CreateMemberValidate())
                {
                    throw new TBMException(TBMgrError.TBGUI_CREATE_CONTACT_FAILED, _appHelper.ProductName);
                }
                if (_loginEmailAddress.Equals(_contactEmailAddress, StringComparison.OrdinalIgnoreCase))
                {
                    _appHelper.CurrentVM = this;
                    _appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("TBDetailVM_ErrMsg_OwnEmailAsMem"));
                    return;
                }

                UserContactRepository userContact = new UserContactRepository();

                if (userContact != null)
                {
                    userContact.Name = _contactUserName;
                    userContact.Email = _contactEmailAddress;
                    if (!IsInMembersList(userContact)
                        && !IsInFreeMembersList(userContact)
                        && !IsInOnlineContactList(userContact))
                    {
                        UserContactRepository newContact = null;
                        // Any proxy failure shows up as a null newContact and is reported as
                        // TBGUI_CREATE_CONTACT_FAILED.
                        _appHelper.TBProxy.CreateNewContact(_contactUserName, _contactEmailAddress, out newContact);

                        if (newContact == null || UserContactsList == null)
                        {
                            throw new TBMException(TBMgrError.TBGUI_CREATE_CONTACT_FAILED, _appHelper.ProductName);
                        }
                        
                        newContact.IsSelected = true;
                        UserContactsList.Add(newContact);
                    }
                    else
                    {
                        _appHelper.CurrentVM = this;
                        _appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("TBMException_ErrMsg_Contactalreadyexists"));
                    }
                }

                // Reached after a new contact or a duplicate warning. The own-address return and
                // the exceptions skip this and leave the typed text in place.
                ContactUserName = "";
                ContactEmailAddress = "";

            }
            catch (TBMException tbme)
            {
                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(tbme.ErrorMesg);
            }
        }

        #endregion

        #region "SearchCommand"

        public ICommand SearchCommand
        {
            get
            {
                if (_searchCommand == null)
                {
                    _searchCommand = new CommandBase(o => { Search(o); });
                }

                return _searchCommand;
            }
        }

        /// <summary>
        /// Expects the search TextBox as the parameter. It filters the default views of both
        /// contact collections by case-insensitive substring on Name or Email. Empty text matches
        /// everything, because IndexOf of an empty string returns 0. For example, ann matches
        /// Joanne.
        /// </summary>
        private void Search(Object o)
        {
            if (o == null)
            {
                return;
            }

            TextBox tbBox = o as TextBox;
            string caseInsensitiveTxtFilter = tbBox.Text;
            // The default view of an ObservableCollection is a ListCollectionView. The filter
            // stays on this collection's view only, so a collection that later replaces
            // UserContactsList starts unfiltered.
            ListCollectionView myView = (ListCollectionView)CollectionViewSource.GetDefaultView(UserContactsList);

            myView.Filter = delegate(object item)
            {
                UserContactRepository model = (UserContactRepository)item;
                return model.Name.IndexOf(caseInsensitiveTxtFilter, StringComparison.OrdinalIgnoreCase) >= 0 ||
                      model.Email.IndexOf(caseInsensitiveTxtFilter, StringComparison.OrdinalIgnoreCase) >= 0;
            };

            ListCollectionView myView1 = (ListCollectionView)CollectionViewSource.GetDefaultView(OAuthContactsList);

            myView1.Filter = delegate(object item)
            {
                UserContactRepository model = (UserContactRepository)item;
                return model.Name.IndexOf(caseInsensitiveTxtFilter, StringComparison.OrdinalIgnoreCase) >= 0 ||
                      model.Email.IndexOf(caseInsensitiveTxtFilter, StringComparison.OrdinalIgnoreCase) >= 0;
            };
        }

        #endregion

        #region "AddNewTBCommand"

        public ICommand AddNewTBCommand
        {
            get
            {
                if (_addNewTBCommand == null)
                {
                    _addNewTBCommand = new CommandBase(o => { AddNewTB(); });
                }

                return _addNewTBCommand;
            }
        }

        /// <summary>
        /// Validates, then calls TBInvite with the name, members and folders, and navigates to
        /// NewTBCreated. For the Outlook add-in and SMTP methods with members, a result handler is
        /// attached and a pending status window is shown around the invite. TBMException is sorted
        /// into license, send-failure and generic cases.
        /// </summary>
        private void AddNewTB()
        {
            try
            {
                // The trimmed name is stored through Name, so the view and NewTCName see the same
                // value that is sent.
                Name = _name.Trim();
                // The name is checked before the folders. Members are optional.
                if (_name.Trim() == "")
                {
                    throw new TBMException(_appHelper.LocalizationService.GetString("NewTBVM_ErrMsg_GiveTBName"));
                }
                else if (_foldersList.Count == 0)
                {
                    throw new TBMException(_appHelper.LocalizationService.GetString("NewTBVM_ErrMsg_AddOneFolder"));
                }

                if (_appHelper == null)
                {
                    throw new TBMAppException(_appHelper.LocalizationService.GetString("GmailViewModel_TBMAppEXC_FatalErr"));
                }

                _appHelper.NewTCName = _name;

                TBProxy.tbDistributionMethod distMethod;
                _appHelper.TBProxy.GetDistributionSettings(out distMethod);

                if (distMethod == TBProxy.tbDistributionMethod.TBDIST_MAPI)
                {
                    _appHelper.TBProxy.TBInvite(_name, -888, true, _membersList, _foldersList);
                    // The name is copied first because CleanPage sets Name to an empty string
                    // before navigation uses it.
                    string tbname = _name;

                    CleanPage();
                    _appHelper.NavTo(tbmgr.AppHelper.ViewID.NewTBCreated, tbname, true);
                }

                else if (distMethod == TBProxy.tbDistributionMethod.TBDIST_OUTLOOKADDIN)
                {
                    if (_membersList.Count > 0)
                    {
                        if (_appHelper != null && _appHelper.TBEventService != null && _appHelper.TBEventService.sentEmailEventPublisher != null)
                        {
                            // Removing all handlers before adding leaves exactly one subscription.
                            // The flag lets ResumeListeners restore it after any
                            // UnsubscribeListeners call.
                            _appHelper.TBEventService.sentEmailEventPublisher.RemoveAllEvents();
                            _appHelper.TBEventService.sentEmailEventPublisher.sentEmailEvent += new SentEmailEventPublisher.SentEmailEventDelegate(this.CloseNewTBWindow);
                            _isSentEmailEvent = true;
                        }

                        // The status is set as Pending before the window opens, so
                        // closePMWinCommand knows a send may be in progress.
                        _processStatus = ProcessStatusEnum.Pending;
                        InitProcessStatusWindow();
                    }

                    try
                    {
                        _appHelper.TBProxy.TBInvite(_name, -888, true, _membersList, _foldersList);
                    }
                    catch(TBMException e)
                    {
                        // The status window is closed before rethrowing, so the outer catch shows
                        // its message without the pending window still open.
                        DisposeProcessWindow();
                        throw e;
                    }
                    if (_membersList.Count > 0)
                    {
                        DisplayStatusWindow();
                    }
                    string tbname = _name;
                    CleanPage();
                    _appHelper.NavTo(tbmgr.AppHelper.ViewID.NewTBCreated, tbname, true);
                }

                else if (distMethod == TBProxy.tbDistributionMethod.TBDIST_SMTP)
                {
                    if (_membersList.Count > 0)
                    {
                        if (_appHelper != null && _appHelper.TBEventService != null && _appHelper.TBEventService.emailBySMTPEventPublisher != null)
                        {
                            _appHelper.TBEventService.emailBySMTPEventPublisher.RemoveAllEvents();
                            _appHelper.TBEventService.emailBySMTPEventPublisher.emailBySMTPEvent += new EmailBySMTPEventPublisher.EmailBySMTPEventDelegate(this.CloseNewTBWindow);
                            _isEmailBySMTPEvent = true;
                        }

                        _processStatus = ProcessStatusEnum.Pending;
                        InitProcessStatusWindow();
                    }

                    try
                    {
                        _appHelper.TBProxy.TBInvite(_name, -888, true, _membersList, _foldersList);

                    }
                    catch (TBMException e)
                    {
                        DisposeProcessWindow();
                        throw e;
                    }

                    if (_membersList.Count > 0)
                    {
                        DisplayStatusWindow();
                    }
                    string tbname = _name;
                    CleanPage();
                    _appHelper.NavTo(tbmgr.AppHelper.ViewID.NewTBCreated, tbname, true);
                }
                else
                {
                    _appHelper.TBProxy.TBInvite(_name, -888, true, _membersList, _foldersList);
                    string tbname = _name;

                    CleanPage();
                    _appHelper.NavTo(tbmgr.AppHelper.ViewID.NewTBCreated, tbname, true);
                }

            }
            catch (TBMException tbme)
            {

                switch (tbme.ErrorCode)
                {
                    case TBMgrError.TBGUI_TBCREATE_LIMIT_REACHED:
                        {
                            UnsubscribeListeners();
                            _appHelper.OpenLicense(LicenseViewReason.AddTB);
                            ResumeListeners();
                            break;
                        }

                    // Send failures show the failure message with the error text after a blank
                    // line ("\r\r"). They then clear the page and navigate to NewTBCreated, the
                    // same as success.
                    case TBMgrError.TBGUI_SEND_INVITE_FAILED:
                    case TBMgrError.TBGUI_SMTP_TEST_EMAIL_FAILED:
                    case TBMgrError.TBGUI_SMTP_SEND_EMAIL_FAILED:
                        {
                            _appHelper.CurrentVM = this;
                            _appHelper.MesgBox.Show(_appHelper.ProductName + " " + _appHelper.LocalizationService.GetString("TBMException_ErrMsg_Sendinvitefailed") + "\r\r" + tbme.ErrorMesg);
                            string tbname = _name;
                            CleanPage();
                            _appHelper.NavTo(tbmgr.AppHelper.ViewID.NewTBCreated, tbname, true);
                            break;
                        }
                    // Any other TBMException only shows its message. The page keeps its input so
                    // the user can correct it and retry.
                    default:
                        {
                            _appHelper.CurrentVM = this;
                            _appHelper.MesgBox.Show(tbme.ErrorMesg);
                            break;
                        }
                }


            }
            catch (TBMAppException tbme)
            {
                tbme.Show();
            }
        }

        #endregion

        #region "CancelCommand"

        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new CommandBase(o => { Cancel(); });
                }

                return _cancelCommand;
            }
        }

        /// <summary>
        /// After confirmation, goes home when there is no back history or on the first run of the
        /// HP plugin product type, clearing that first-run flag. Otherwise it navigates back.
        /// </summary>
        private void Cancel()
        {
            if (_appHelper != null)
            {
                CancelConfirmationMsg();
                if (CancelNewTB == true)
                {
                    //back to home
                    if (!_appHelper.CanGoBackward)
                    {
                        _appHelper.NavTo(tbmgr.AppHelper.ViewID.Home, null, true);
                    }
                    else
                    {
                        if (_appHelper.TBProductType == AppHelper.ProductType.I_AM_HP_PLUGIN
                            && _appHelper.HPPCFirstTimeRun == true)
                        {
                            _appHelper.NavTo(tbmgr.AppHelper.ViewID.Home, null, true);
                            _appHelper.HPPCFirstTimeRun = false;
                        }
                        else
                        {
                            _appHelper.NavBackward();
                        }
                    }
                }
            }
        }

        #endregion

        #region "CloseProcessMessageWindow"

        public ICommand CloseProcessMessageWindowCommand
        {
            get
            {
                if (_closeProcessMessageWindowCommand == null)
                {
                    _closeProcessMessageWindowCommand = new CommandBase(o => { CloseProcessMessageWindow(); });
                }

                return _closeProcessMessageWindowCommand;
            }
        }

        private void CloseProcessMessageWindow()
        {
            DisposeProcessWindow();
        }
        #endregion

        #region "ClosePMWindowCommand"

        public override ICommand ClosePMWindowCommand
        {
            get
            {
                if (_ClosePMWindowCommand == null)
                {
                    _ClosePMWindowCommand = new CommandBase(o => { closePMWinCommand(); });
                }

                return _ClosePMWindowCommand;
            }
        }

        /// <summary>
        /// Runs the base close, then queues a check on the current dispatcher. After a 50 ms sleep
        /// on that thread, a Pending send whose mail is not yet marked sent is cancelled. Success
        /// and Fail need no action.
        /// </summary>
        override protected void closePMWinCommand()
        {
            base.closePMWinCommand();
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                System.Threading.Thread.Sleep(50);
                switch (_processStatus)
                {
                    case ProcessStatusEnum.Pending:
                        {
                            if (!_appHelper.mailSent)
                            {
                                _appHelper.TBProxy.CancelSendEmail();
                            }
                            break;
                        }
                    case ProcessStatusEnum.Success:
                        {
                            break;
                        }
                    case ProcessStatusEnum.Fail:
                        {
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }));

        }

        #endregion

        #region "EndofInputMember"
        public ICommand EndofInputMember
        {
            get
            {
                if (_EndofInputMember == null)
                {
                    _EndofInputMember = new CommandBase(o => { EnterToEnd(o); });
                }

                return _EndofInputMember;
            }
        }

        /// <summary>
        /// Runs the same creation path as ContactCreateMemberCommand and ignores the sender.
        /// </summary>
        private void EnterToEnd(object sender)
        {
            ContactCreateMember();
        }

        #endregion

        #region "WindowClosingCommand"
        public ICommand WindowClosingCommand
        {
            get
            {
                if (_WindowClosingCommand == null)
                {
                    // The empty WindowClosing is the execute action. The second argument,
                    // CancelWindowClosing, supplies the CancelNewTB value.
                    _WindowClosingCommand = new CommandBase(o => { WindowClosing(); }, CancelWindowClosing);
                }

                return _WindowClosingCommand;
            }
        }

        private void WindowClosing()
        {
        }

        /// <summary>
        /// Asks for confirmation only when the close did not come from code. When it did, it
        /// returns the CancelNewTB left by the last confirmation.
        /// </summary>
        private Boolean CancelWindowClosing(object o)
        {
            if (!_appHelper.CloseWindowByCode)
            {
                CancelConfirmationMsg();
            }

            return CancelNewTB;
        }

        #endregion

        #region "NewTBSettingsCommand"

        public ICommand NewSettingsCommand
        {
            get
            {
                if (_newtbsettingsCommand == null)
                {
                    _newtbsettingsCommand = new CommandBase(o => { NewTBSettings(); });
                }

                return _newtbsettingsCommand;
            }
        }

        private void NewTBSettings()
        {
            if (_appHelper != null)
            {
                CancelConfirmationMsg();
                if (CancelNewTB == true)
                {
                    // Cleared so that opening settings from this page shows the settings main
                    // window.
                    BackupSelected = false; //When you go to setting from newtb, it goes to setting main window.
                    _appHelper.NavTo(AppHelper.ViewID.Settings, null, false);
                }
            }
        }
        #endregion

        #region "NewTBForward"
        public ICommand NewTBForwardCommand
        {
            get
            {
                if (_NewTBForwardCommand == null)
                {
                    _NewTBForwardCommand = new CommandBase(o => { NewTBForward(o); }, NewTBCanForward);
                }

                return _NewTBForwardCommand;
            }
        }

        private void NewTBForward(object o)
        {
            if (_appHelper != null)
            {
                CancelConfirmationMsg();
                if (CancelNewTB == true)
                {
                    _appHelper.NavForward();
                }
            }
        }

        /// <summary>
        /// Falls back to true when there is no helper, so the command stays enabled.
        /// NewTBCanBackward does the same.
        /// </summary>
        private bool NewTBCanForward(object o)
        {
            bool canForward = true;

            if (_appHelper != null)
            {
                canForward = _appHelper.CanGoForward;
            }

            return canForward;
        }
        #endregion

        #region "NewTBBackward"

        public ICommand NewTBBackwardCommand
        {
            get
            {
                if (_NewTBBackwardCommand == null)
                {
                    _NewTBBackwardCommand = new CommandBase(o => { NewTBBackward(o); }, NewTBCanBackward);
                }

                return _NewTBBackwardCommand;
            }
        }

        private void NewTBBackward(object o)
        {
            if (_appHelper != null)
            {
                CancelConfirmationMsg();
                if (CancelNewTB == true)
                {
                    _appHelper.NavBackward();
                }
            }
        }

        private bool NewTBCanBackward(object o)
        {
            bool canBackward = true;

            if (_appHelper != null)
            {
                canBackward = _appHelper.CanGoBackward;
            }

            return canBackward;
        }
        #endregion

        #region "NewTBToHome"

        public ICommand NewTBToHomeCommand
        {
            get
            {
                if (_NewTBtoHomeCommand == null)
                {
                    _NewTBtoHomeCommand = new CommandBase(o => { NewTBToHome(o); });
                }

                return _NewTBtoHomeCommand;
            }
        }

        private void NewTBToHome(object o)
        {
            if (_appHelper != null)
            {
                CancelConfirmationMsg();
                if (CancelNewTB == true)
                {
                    _appHelper.NavTo(AppHelper.ViewID.Home, null, false);
                }
            }
        }

        /// <summary>
        /// Sets CancelNewTB to true, and checks further only if the page has a name, members or
        /// folders. Then, if the confirmation setting's out value is true, the page is cleared
        /// without a prompt. If it is false, the user is asked and the page is cleared only on yes.
        /// An empty page returns true with no prompt.
        /// </summary>
        private void CancelConfirmationMsg()
        {
            bool ConfirmAlways = false;
            CancelNewTB = true;

            if (_name != "" || _membersList.Count != 0 || _foldersList.Count != 0)
            {
                _appHelper.TBProxy.GetMessageBoxConfirmationSetting(out ConfirmAlways);
                if (!ConfirmAlways)
                {
                    _appHelper.CurrentVM = this;
                    CancelNewTB = _appHelper.MesgBox.ShowConfirmation(_appHelper.LocalizationService.GetString("NewTBVM_Msg_CancelTB"));
                    if (CancelNewTB)
                    {
                        CleanPage();
                    }
                }
                else
                {
                    CleanPage();
                }
            }
        }
        #endregion
        /// <summary>
        /// Clears the collections in place rather than replacing them, so bound views keep the same
        /// collection objects. Name raises PropertyChanged with an empty string.
        /// </summary>
        private void CleanPage()
        {
            Name = "";
            MembersList.Clear();
            FoldersList.Clear();
        }

        #region "DeleteContactCommand"

        public ICommand DeleteContactCommand
        {
            get
            {
                if (_deleteContactCommand == null)
                {
                    _deleteContactCommand = new CommandBase(o => { DeleteContact(o); });
                }

                return _deleteContactCommand;
            }
        }

        /// <summary>
        /// Removes the contact by ID, reloads and refilters the contact list, and copies each old
        /// IsSelected onto the new entry with the same UserID so checks survive. The new collection
        /// gets fresh delete flags and a Name sort on its new default view. Any Search filter is
        /// not carried over.
        /// </summary>
        private void DeleteContact(Object Contact)
        {
            if (Contact is UserContactRepository)
            {
                UserContactRepository deleteUserContact = (UserContactRepository)Contact;

                _appHelper.TBProxy.RemoveUserContact(deleteUserContact.ID);

                List<UserContactRepository> tempContactList = null;

                _appHelper.TBProxy.GetContacts(out tempContactList);

                if (tempContactList == null)
                {
                    tempContactList = new List<UserContactRepository>();
                }

                List<UserContactRepository> tempcontacts = tempContactList.FindAll(delegate(UserContactRepository o) { return (!IsInMembersList(o) && IsValidEmail(o.Email)); });
                ObservableCollection<UserContactRepository> temp = new ObservableCollection<UserContactRepository>(tempcontacts);

                foreach (UserContactRepository userContact1 in temp)
                {
                    foreach (UserContactRepository userContact2 in UserContactsList)
                    {
                        if (userContact1.UserID == userContact2.UserID)
                        {
                            userContact1.IsSelected = userContact2.IsSelected;
                        }
                    }
                    
                }

                UserContactsList = temp;
                RefreshUserContactsDeleteButtonIsenable();
                ICollectionView view = CollectionViewSource.GetDefaultView(UserContactsList);
                view.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            }
        }

        #endregion

        #endregion

        #region "Utilities"

        private bool IsInMembersList(UserContactRepository userContact)
        {
            bool rc = false;

            if (userContact != null && _membersList != null)
            {
                foreach(MemberRepository member in _membersList)
                {
                    if (member != null && member.EmailAddress == userContact.Email)
                    {
                        rc = true;
                        break;
                    }
                }
                if (userContact.Email == _loginEmailAddress)
                {
                    rc = true;
                }
            }
            return rc;
        }

        /// <summary>
        /// True when a local contact already has the same email, compared exactly.
        /// </summary>
        private bool IsInFreeMembersList(UserContactRepository userContact)
        {
            bool rc = false;

            if (userContact != null && _userContactsList != null)
            {
                foreach (UserContactRepository userContactTemp1 in _userContactsList)
                {
                    if (userContactTemp1 != null && userContactTemp1.Email == userContact.Email)
                    {
                        rc = true;
                        break;
                    }
                }
            }
            return rc;
        }

        /// <summary>
        /// True when an online contact already has the same email, compared exactly.
        /// </summary>
        private bool IsInOnlineContactList(UserContactRepository userContact)
        {
            bool rc = false;

            if (userContact != null && _userContactsList != null)
            {
                foreach (UserContactRepository userContactTemp in _oAuthContactsList)
                {
                    if (userContactTemp != null && userContactTemp.Email == userContact.Email)
                    {
                        rc = true;
                        break;
                    }
                }
            }
            return rc;
        }

        /// <summary>
        /// Fails on an empty name, an empty email or an email that IsValidEmail rejects. The fields
        /// are trimmed before this runs.
        /// </summary>
        private bool CreateMemberValidate()
        {
            bool rc = true;
            if (_contactUserName == "")
            {
                rc = false;
            }
            else if (_contactEmailAddress == "")
            {
                rc = false;
            }
            else if (!IsValidEmail(_contactEmailAddress))
            {
                rc = false;
            }
            return rc;
        }

        private bool IsValidEmail(string email)
        {
            bool rc = false;
            if (email != null)
            {
                rc = System.Text.RegularExpressions.Regex.IsMatch(email, @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,}|[0-9]{1,3})(\]?)$");
            }

            return rc;
        }

        private void AddMemDescriptionVisibilityChanged()
        {
            if (_membersList.Count == 0)
            {
                AddMemberDescriptionVisibility = Visibility.Visible;
            }
            else
            {
                AddMemberDescriptionVisibility = Visibility.Collapsed;
            }
        }

        private void AddFolderDescriptionVisibilityChanged()
        {
            // A null list gives Collapsed, the same as a non-empty one.
            if (_foldersList != null && _foldersList.Count == 0)
            {
                AddFolderDescriptionVisibility = Visibility.Visible;
            }
            else
            {
                AddFolderDescriptionVisibility = Visibility.Collapsed;
            }
        }
        #endregion

        #region "TextBox Focus"

        /// <summary>
        /// Static, so it is shared by every instance. It holds the element from the latest property
        /// change.
        /// </summary>
        private static TextBox _nameTextBox = null;

        /// <summary>
        /// Attached property whose change callback is OnNameTextBoxChanged.
        /// </summary>
        public static readonly DependencyProperty NameTextBoxProperty =
            DependencyProperty.RegisterAttached("NameTextBox",
            typeof(TextBox),
            typeof(NewTBViewModel),
            new FrameworkPropertyMetadata(OnNameTextBoxChanged));

        public static void SetNameTextBox(DependencyObject element, TextBox value)
        {
            element.SetValue(NameTextBoxProperty, value);
        }

        public static TextBox GetNameTextBox(DependencyObject element)
        {
            return (TextBox)element.GetValue(NameTextBoxProperty);
        }

        public static void OnNameTextBoxChanged(DependencyObject obj,
           DependencyPropertyChangedEventArgs args)
        {
            // Stores the element the property is set on, cast to TextBox (null if it is not one),
            // rather than args.NewValue.
            _nameTextBox = obj as TextBox;
        }

        #endregion

        #region "LocalizedStrings"

        /// <summary>
        /// Each resource property looks up its key on every read and never raises PropertyChanged.
        /// </summary>
        public string RES_Common_OK
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Button_OK");
            }
        }

        public string RES_Common_Cancel
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Button_Cancel");
            }
        }

        public string RES_Welcome_Pending
        {
            get
            {
                // Chosen at read time. If Outlook is running without its add-in, it returns the
                // load-add-in text, otherwise the sending-invitation text.
                if (!_appHelper.TBProxy.IsOutlookAddinRunning && _appHelper.TBProxy.IsOutlookRunning)
                {
                    return _appHelper.LocalizationService.GetString("SendMail_Msg_LoadOutlookAddin");
                }
                else 
                {
                    return _appHelper.LocalizationService.GetString("Common_Msg_SendingInvitation");
                }
            }
        }

        public string RES_Welcome_Success
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Msg_InvitationSent");
            }
        }

        public string RES_Welcome_Fail
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Msg_InvitationNotSent");
            }
        }

        public string RES_NewTBWin_Title
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Window_Title");
            }
        }

        public string RES_NewTBWin_Label_TB
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Label_TB");
            }
        }

        public string RES_Nav_Home
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_NavHyperL_Home");
            }
            // The empty setter discards any value written. The same holds for the two prompt
            // properties below.
            set
            {
            }
        }

        public string RES_NewTBUC_Label_TBName
        {
            get
            {
                return _appHelper.LocalizationService.GetString("TBDetailsUC_Label_TBName");
            }
        }

        public string RES_NewTBUC_ToolTip_TBName
        {
            get
            {
                return _appHelper.LocalizationService.GetString("TBDetailsUC_ToolTip_TBName");
            }
        }

        public string RES_NewTBUC_Label_Members
        {
            get
            {
                return _appHelper.LocalizationService.GetString("SelectContactWin_Button_AddMem");
            }
        }

        public string RES_NewTBUC_Label_Folders
        {
            get
            {
                return _appHelper.LocalizationService.GetString("NewTBUC_Label_AddFolders");
            }
        }

        public string RES_NewTBUC_Button_Next
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Button_Next");
            }
        }

        public string RES_NewTBUC_Button_Cancel
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Button_Cancel");
            }
        }

        public string RES_SelectContactWin_Title
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Label_AddMembers");
            }
        }

        public string RES_SelectContactWin_ToolTip_Search
        {
            get
            {
                return _appHelper.LocalizationService.GetString("SelectContactWin_ToolTip_Search");
            }
        }

        public string RES_SelectContactWin_Label_Members
        {
            get
            {
                return _appHelper.LocalizationService.GetString("HomeUC_Button_Members");
            }
        }

        public string RES_SelectContactWin_Label_Contacts
        {
            get
            {
                return _appHelper.LocalizationService.GetString("SelectContactWin_Label_Contacts");
            }
        }

        public string RES_SelectContactWin_Button_GetContacts
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Label_ImportContacts");
            }
        }

        public string RES_SelectContactWin_Label_Addmember
        {
            get
            {
                return _appHelper.LocalizationService.GetString("SelectMemWin_Label_CreateMember");
            }
        }

        public string RES_SelectContactWin_ToolTip_Name
        {
            get
            {
                return _appHelper.LocalizationService.GetString("SelectContactWin_ToolTip_Name");
            }
        }

        public string RES_SelectContactWin_ToolTip_Email
        {
            get
            {
                return _appHelper.LocalizationService.GetString("SelectContactWin_ToolTip_Email");
            }
        }

        public string RES_SelectContactWin_Button_CreateNewMem
        {
            get
            {
                return _appHelper.LocalizationService.GetString("SelectContactWin_Button_CreateNewMem");
            }
        }

        public string RES_SelectContactWin_Button_AddMem
        {
            get
            {
                return _appHelper.LocalizationService.GetString("SelectContactWin_Button_AddMem");
            }
        }

        public string RES_SelectContactWin_Button_Cancel
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Button_Cancel");
            }
        }

        public string RES_SelectMemberWin_Title
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Label_AddMembers");
            }
        }

        public string RES_SelectMemberWin_ToolTip_Search
        {
            get
            {
                return _appHelper.LocalizationService.GetString("SelectContactWin_ToolTip_Search");
            }
        }

        public string RES_SelectMemberWin_Label_Members
        {
            get
            {
                return _appHelper.LocalizationService.GetString("HomeUC_Button_Members");
            }
        }

        public string RES_SelectMemberWin_Label_Addmember
        {
            get
            {
                return _appHelper.LocalizationService.GetString("SelectMemWin_Label_CreateMember");
            }
        }

        public string RES_SelectMemberWin_ToolTip_Name
        {
            get
            {
                return _appHelper.LocalizationService.GetString("SelectContactWin_ToolTip_Name");
            }
        }

        public string RES_SelectMemberWin_ToolTip_Email
        {
            get
            {
                return _appHelper.LocalizationService.GetString("SelectContactWin_ToolTip_Email");
            }
        }

        public string RES_SelectMemberWin_Button_CreateNewMem
        {
            get
            {
                return _appHelper.LocalizationService.GetString("SelectContactWin_Button_CreateNewMem");
            }
        }

        public string RES_SelectMemberWin_Button_AddMem
        {
            get
            {
                return _appHelper.LocalizationService.GetString("SelectContactWin_Button_AddMem");
            }
        }

        public string RES_SelectMemberWin_Button_Cancel
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Button_Cancel");
            }
        }

        public string RES_NewTBUC_Prompt_AddMember
        {
            get
            {
                return _appHelper.LocalizationService.GetString("NewTBUC_Prompt_AddMember");
            }
            set
            {

            }
        }

        public string RES_NewTBUC_Prompt_AddFolder
        {
            get
            {
                return _appHelper.LocalizationService.GetString("NewTBUC_Prompt_AddFolder");
            }
            set
            {

            }
        }

        public string RES_NewTBWin_CurrentPageName
        {
            get
            {
                return _appHelper.LocalizationService.GetString("NewTBWin_NavHistory_NewTB");
            }
        }

        public string RES_NewTBUC_Prompt_Description
        {
            get
            {
                // Text : NewTBUC_Prompt_Description will be displayed only in Stand alone mode.
                if (_appHelper.TBProductType == AppHelper.ProductType.I_AM_STAND_ALONE)
                {
                    // Returns the description only for the stand-alone product type and an empty
                    // string for the rest.
                    return _appHelper.LocalizationService.GetString("NewTBUC_Prompt_Description");
                }
                else
                {
                    return "";
                }
            }
        }
        #endregion

        #region listener switching

        /// <summary>
        /// Removes every handler from the command-line, sent-email and SMTP publishers. It leaves
        /// the two flags untouched so ResumeListeners can restore the email handlers.
        /// </summary>
        public void UnsubscribeListeners()
        {
            if (_appHelper != null && _appHelper.TBEventService != null)
            {
                if (_appHelper.TBEventService.commandLineEventPublisher != null)
                {
                    _appHelper.TBEventService.commandLineEventPublisher.RemoveAllEvents();
                }

                if (_appHelper.TBEventService.sentEmailEventPublisher != null)
                {
                    _appHelper.TBEventService.sentEmailEventPublisher.RemoveAllEvents();
                }

                if (_appHelper.TBEventService.emailBySMTPEventPublisher != null)
                {
                    _appHelper.TBEventService.emailBySMTPEventPublisher.RemoveAllEvents();
                }
            }
        }

        /// <summary>
        /// Runs the base resume first, then re-attaches CloseNewTBWindow to each email publisher
        /// whose flag is set. Removing all handlers before adding keeps one subscription per
        /// publisher even if this is called repeatedly.
        /// </summary>
        public override void ResumeListeners()
        {
            base.ResumeListeners();

            if (_appHelper != null && _appHelper.TBEventService != null)
            {
                if (_appHelper.TBEventService.sentEmailEventPublisher != null && _isSentEmailEvent)
                {
                    _appHelper.TBEventService.sentEmailEventPublisher.RemoveAllEvents();
                    _appHelper.TBEventService.sentEmailEventPublisher.sentEmailEvent += new SentEmailEventPublisher.SentEmailEventDelegate(this.CloseNewTBWindow);
                }

                if (_appHelper.TBEventService.emailBySMTPEventPublisher != null && _isEmailBySMTPEvent)
                {
                    _appHelper.TBEventService.emailBySMTPEventPublisher.RemoveAllEvents();
                    _appHelper.TBEventService.emailBySMTPEventPublisher.emailBySMTPEvent += new EmailBySMTPEventPublisher.EmailBySMTPEventDelegate(this.CloseNewTBWindow);
                }
            }
        }

        override protected void OnClose()
        {
            base.OnClose();
        }
        #endregion
    }
    #endregion
}
