/*
 * Backs the details screen of one TB. It shows the TB's name, members, folders and notifications,
 * and runs the commands the screen binds to: rename or delete the TB, add or remove folders,
 * invite, reinvite, confirm, verify or remove members, and manage the contacts in the contact and
 * member selection windows. OnLoadVM must run first. It stores the TBRepository in tb, and
 * UpdateMemberList copies tb.ID into _ID, which every later proxy call for this TB uses. All
 * storage and mail work goes through _appHelper.TBProxy. Each command catches TBMException, sets
 * CurrentVM to this and shows the error text. Event publishers are detached with
 * UnsubscirbeListeners while blocking helper windows are open and reattached with ResumeListeners,
 * which sends handshake, command-line and folder events back into the list refresh methods.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Win32;
using tbmgr.Model;
using tbmgr.Service;
using tbmgr.Common;
using tbmgr.View;
using tbmgr.Exceptions;
using tbmgcpp;
using DistReq = tbmgr.Service.TBProxy.tbDistributionMethod;

namespace tbmgr.ViewModel
{
    /// <summary>
    /// TBDetails window utility function class
    /// </summary>
    public class TBDetailsViewModel : ViewModelBase
    {
        #region Private fields

        /// <summary>
        /// Repository of the TB on display. OnLoadVM replaces it only when given a non-null object,
        /// so calling OnLoadVM(null) again reloads the same TB.
        /// </summary>
        private TBRepository tb;
        /// <summary>
        /// Copied from tb.ID by UpdateMemberList. Invite, quota, folder, rename and delete calls
        /// all target this id, so it stays 0 until a TB has been loaded.
        /// </summary>
        private long _ID;
        /// <summary>
        /// Backing field of Name. TBInvite also receives it as the TB name, and EnterSaveTBName
        /// edits it directly rather than through the property.
        /// </summary>
        private string _name;
        private string _nameemail;

        /// <summary>
        /// Last name known to be stored. Renames are compared against it, it is moved forward only
        /// when RenameTrustBoundary returns TBGUI_SUCCESS, and an emptied name box is restored from
        /// it.
        /// </summary>
        private string _originalName;
        private string _ownerName;

        /// <summary>
        /// Read from the proxy's confirmation setting in OnLoadVM. MemberAction uses it to choose
        /// between confirming an accepted member directly and opening the verification window.
        /// </summary>
        private ConfirmationEnum _selectedConfirmation;
        /// <summary>
        /// Bound through MembersList. UpdateMemberList replaces this collection, while
        /// RefreshTBMemberRepositoryList merges into the same instance. IsInMembersList and
        /// HasFoundDuplicateSelection read it to reject addresses that are already members.
        /// </summary>
        private ObservableCollection<MemberRepository> _membersList = new ObservableCollection<MemberRepository>();
        /// <summary>
        /// Rebuilt by each RefreshTBMemberRepositoryList call. It holds the existing entries that
        /// matched a freshly listed member.
        /// </summary>
        private List<MemberRepository> _memberReposList;

        /// <summary>
        /// Bound through FoldersList. UpdateFolderList and GetDesignatedNotifications replace it
        /// with the proxy's current folder list, and DeleteFolder and OnTBFolderEvent edit it in
        /// place.
        /// </summary>
        private ObservableCollection<FolderRepository> _foldersList = new ObservableCollection<FolderRepository>();

        private ICommand _leftCommand;
        private ICommand _rightCommand;
        private ICommand _enterCommand;
        private ICommand _EndofInputMember;

        /// <summary>
        /// Drives the "add your first member" prompt. AddMemDescriptionVisibilityChanged sets it to
        /// Visible when _membersList is empty and to Collapsed otherwise.
        /// </summary>
        private Visibility _AddMemberDescriptionVisibility;
        /// <summary>
        /// Drives the "add your first folder" prompt. It is Visible only while _foldersList is
        /// non-null and empty.
        /// </summary>
        private Visibility _AddFolderDescriptionVisibility;

        /// <summary>
        /// Stored contacts offered in the selection windows. AddMember and DeleteContact fill it
        /// with contacts that are not yet members and have an address IsValidEmail accepts.
        /// </summary>
        private ObservableCollection<UserContactRepository> _userContactsList = new ObservableCollection<UserContactRepository>();
        /// <summary>
        /// Contacts fetched online by ContactGetContacts. ContactOk invites the selected entries of
        /// both lists, and ContactOk and ContactCancel clear this one afterwards.
        /// </summary>
        private ObservableCollection<UserContactRepository> _oAuthContactsList = new ObservableCollection<UserContactRepository>();

        /// <summary>
        /// Member chosen for verification. MemberAction sets it before ShowVerifyCodeWindow, and
        /// VerifyOK passes its workItem and exchangeInfo to TBConfirmAsync.
        /// </summary>
        private uiTBMemberRepository _crtSelectedMember;
        /// <summary>
        /// Starts as "" rather than null because CreateMemberValidate calls Trim on it and on
        /// _contactEmailAddress.
        /// </summary>
        private string _contactUserName = "";
        private string _contactEmailAddress = "";
        /// <summary>
        /// Login profile loaded in OnLoadVM. IsInMembersList and the own-address checks use
        /// _loginEmailAddress so the user cannot invite themselves.
        /// </summary>
        private string _loginName;
        private string _loginEmailAddress;
       
        private ICommand _deleteTBCommand;
        private ICommand _addMemberCommand;
        private ICommand _memberActionCommand;
        private ICommand _addFolderCommand;
        private ICommand _deleteMemberCommand;
        private ICommand _deleteFolderCommand;
        private ICommand _saveTBNameCommand;
        private ICommand _EntersaveTBNameCommand;
        private ICommand _showFolderCommand;
        private ICommand _contactOkCommand;
        private ICommand _contactCancelCommand;
        private ICommand _contactGetContactsCommand;
        private ICommand _contactCreateMemberCommand;
        private ICommand _searchCommand;
        private ICommand _verifyOKCommand;
        private ICommand _verifyCancelCommand;
        private ICommand _closeProcessMessageWindowCommand;
        private ICommand _deleteContactCommand;
        /// <summary>
        /// Re-read from the proxy before each delete. The current setting decides whether a
        /// confirmation box appears, and when it is true the deletion goes ahead as if confirmed.
        /// </summary>
        private Boolean _doNotShowConfirmationMessages;
        /// <summary>
        /// Bound to the import button. ContactGetContacts sets it to false only for the duration of
        /// the online fetch.
        /// </summary>
        private bool _importContactIsEnable;

        /// <summary>
        /// Add-in mode uses two workers. The outer one fetches the address-book selection off the
        /// UI thread, and the inner one posts the handling of that selection back to the window's
        /// dispatcher.
        /// </summary>
        private BackgroundWorker _outlookwoker;
        private BackgroundWorker _outlookSenderwoker;

        #endregion // Private fields


        #region Constructors

        /// <summary>
        /// Constructor with object passed in
        /// </summary>
        /// <param name="appHelper">AppHelper class</param>
        /// <param name="o">Object</param>
        public TBDetailsViewModel(AppHelper appHelper, object o)
            : base(appHelper, ListenerType.LocalListener)
        {
            // The object must be a TBRepository, because OnLoadVM casts it directly. Any other
            // type raises InvalidCastException, which the TBMException handler there does not
            // catch.
            OnLoadVM(o);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="appHelper">AppHelper class</param>
        public TBDetailsViewModel(AppHelper appHelper)
            : base(appHelper, ListenerType.LocalListener)
        {
            // On a new instance tb is still null, so OnLoadVM reads the settings and then returns
            // before loading any lists.
            OnLoadVM(null);
        }

        #endregion // Constructors
        
        /// <summary>
        /// Re-initialises the screen. It reads the confirmation and message-box settings, picks the
        /// TB, loads members (which sets _ID) and then folders (which need _ID), loads the login
        /// profile, reattaches listeners and resets the custom member fields.
        /// </summary>
        public override void OnLoadVM(object o)
        {
            try
            {
                base.OnLoadVM(o);

                // Static marker of the active user control, shared with the rest of the view-model
                // base.
                ViewModelBase.UCName = UCNameEnum.TBDetails;
                // Clearing both flags means ResumeListeners leaves the SMTP and sent-email
                // publishers unbound until other code sets the flags.
                _isEmailBySMTPEvent = false;
                _isSentEmailEvent = false;
                ImportContactIsEnable = true;

                // Without an app helper nothing is loaded, and the screen keeps its field
                // defaults.
                if (_appHelper != null)
                {
                    _appHelper.CurrentVM = this;

                    // The integer setting is cast to ConfirmationEnum without a range check. A
                    // value outside the enum matches none of the branches in MemberAction, so
                    // clicking an accepted member then does nothing.
                    int iConfirmationValue;
                    _appHelper.TBProxy.GetConfirmationSetting(out iConfirmationValue);
                    
                    this.SelectedConfirmation = (ConfirmationEnum)iConfirmationValue;
                    _appHelper.TBProxy.GetMessageBoxConfirmationSetting(out _doNotShowConfirmationMessages);
                    
                    // Null with no TB loaded stops here. Null with a TB already loaded falls
                    // through and refreshes that TB.
                    if (o == null)
                    {
                        if (tb == null)
                        {
                            return;
                        }
                    }
                    else
                    {
                        tb = (TBRepository)o;
                    }
                    
                    // Notifications are cleared and hidden first. UpdateMemberList rebuilds them
                    // and makes them visible only when some exist.
                    NotificationsList = null;
                    HaveNotification = Visibility.Collapsed;

                    // Must run before UpdateFolderList, because it copies tb.ID into _ID, which
                    // GetTBFolders uses.
                    UpdateMemberList();
                    UpdateFolderList();

                    //Get profile from database
                    _appHelper.TBProxy.GetUserProfileSettings(out _loginName, out _loginEmailAddress);

                    // Listeners are reattached only after both lists are filled, so incoming
                    // events merge into loaded collections.
                    ResumeListeners();

                    //Clear the custom tbmember
                    ContactUserName = "";
                    // Clearing both fields resets the new-member boxes of the selection windows.
                    ContactEmailAddress = "";
                    
                    AddMemDescriptionVisibilityChanged();
                    AddFolderDescriptionVisibilityChanged();
                }
            }
            catch (TBMException tbException)
            {
                // A failure in any proxy call above skips the remaining load steps, and the lists
                // keep whatever they already held.
                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(tbException.ErrorMesg);
            }
        }

        #region Public methods and properties

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                // Raising the change lets the name box update when code assigns Name, for example
                // when SaveTBName restores _originalName.
                OnPropertyChanged("Name");
            }
        }

        public string NameEmail
        {
            get
            {
                return _nameemail;
            }
            set
            {
                _nameemail = value;
                OnPropertyChanged("NameEmail");
            }
        }


        public string OwnerName
        {
            get
            {
                return _ownerName;
            }
            set
            {
                _ownerName = value;
                OnPropertyChanged("OwnerName");
            }
        }

        public ConfirmationEnum SelectedConfirmation
        {
            get
            {
                return _selectedConfirmation;
            }

            set
            {
                _selectedConfirmation = value;
                OnPropertyChanged("SelectedConfirmation");
            }
        }



        //-------------------------custom member properties--------------------------------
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
        /// Lookup a table for input string
        /// </summary>
        /// <param name="v">A string input</param>
        /// <returns>look up result</returns>
        private String LookUpDictionary(string v)
        {
            // Only one-character input is looked up. Null and any other length come back
            // unchanged.
            if (v == null || v.Length != 1)
                return v;

            char ch = v.ElementAt(0);
            int chpos = -1;

            // Upper and lower case share an index: 'c' and 'C' both give chpos 2.
            if (ch >= 'a' && ch <= 'z')
            {
                chpos = ch - 'a';
            }
            else if (ch >= 'A' && ch <= 'Z')
            {
                chpos = ch - 'A';
            }
            // Characters outside A–Z, and letters past the end of _dictionary, keep chpos out of
            // range and return the input itself. For "c" with a table of length 3 or more the
            // result is _dictionary[2].
            if (chpos >= 0 && chpos < ViewModelBase._dictionary.Length)
                return ViewModelBase._dictionary[chpos];
            else
                return v;
        }


        public Visibility AddMemberDescriptionVisibility
        {
            get
            {
                return _AddMemberDescriptionVisibility;
            }

            set
            {
                _AddMemberDescriptionVisibility = value;
                OnPropertyChanged("AddMemberDescriptionVisibility");
            }
        }

        public Visibility AddFolderDescriptionVisibility
        {
            get
            {
                return _AddFolderDescriptionVisibility;
            }

            set
            {
                _AddFolderDescriptionVisibility = value;
                OnPropertyChanged("AddFolderDescriptionVisibility");
            }
        }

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
        /// DeleteTBCommand
        /// </summary>
        public ICommand DeleteTBCommand
        {
            get
            {
                // Created lazily on first read and cached, so every binding read gets the same
                // ICommand. The lambda ignores the command parameter.
                if (_deleteTBCommand == null)
                    _deleteTBCommand = new CommandBase(o =>DeleteTB());

                return _deleteTBCommand;
            }
        }

        /// <summary>
        /// Confirms (unless confirmations are off), re-authenticates the Windows user, removes the
        /// TB with RemoveTrustBoundaries(_ID) and leaves for the TB list. A TBMException at any
        /// step is shown, and the navigation does not happen.
        /// </summary>
        private void DeleteTB()
        {
            try
            {
                bool result = true;

                // The setting is read again here so a change made elsewhere since load takes
                // effect.
                _appHelper.TBProxy.GetMessageBoxConfirmationSetting(out _doNotShowConfirmationMessages);
                if (!_doNotShowConfirmationMessages)
                {
                    _appHelper.CurrentVM = this;
                    // When confirmations are off, result stays true and deletion proceeds without
                    // asking.
                    result = _appHelper.MesgBox.ShowConfirmation(_appHelper.LocalizationService.GetString("TBDetailVM_Msg_DelTB"));
                }
                if (result)
                {
                    // For either authentication type, a logon that does not succeed returns before
                    // anything is removed.
                    int iIsWindowsLogonAuthenticated = 0;
                    bool isLogedIn = _appHelper.WindowsAuthenticationOnDemand(out iIsWindowsLogonAuthenticated);
                    if (iIsWindowsLogonAuthenticated == (int)AuthenticationType.AUTHENTICATION_PASSWORD)
                    {
                        if (!isLogedIn)
                            return;
                    }
                    else
                    {
                        if (!isLogedIn)
                            return;
                    }

                    // The TB is removed first; navigation follows only if this call does not
                    // throw.
                    _appHelper.TBProxy.RemoveTrustBoundaries(_ID);

                    //Load List TB page
                    _appHelper.NavTo(AppHelper.ViewID.TBList, null, true);
                }
            }
            catch (TBMException tbException)
            {
                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(tbException.ErrorMesg);
            }
        }

        /// <summary>
        /// addMemberCommand
        /// </summary>
        public ICommand AddMemberCommand
        {
            get
            {
                if (_addMemberCommand == null)
                    _addMemberCommand = new CommandBase(o => AddMember());

                return _addMemberCommand;
            }
        }

        //###Add outlook contact to member
        //Native Mode,we will check the registry first
        private void AddOutlookContactToMemberNativeMode()
        {
            List<UserContactRepository> outlookselectedcontacts = null;

            //############### Use the native tb manager to get usercontact Begin ###############
            UnsubscirbeListeners();
            TBMgrError status = _appHelper.TBProxy.GetSelectedContactsFromAddressBook(out outlookselectedcontacts);
            ResumeListeners();

            // Both success and a cancelled dialog continue. Every other status becomes
            // TBGUI_OUTLOOK_ADDRESSBOOK_FAILED, which AddMember's handler shows.
            if (status != TBMgrError.TBGUI_SUCCESS && status != TBMgrError.TBGUI_MAPI_ADDRESSBOOK_CANCELLED)
            {
                throw new TBMException(TBMgrError.TBGUI_OUTLOOK_ADDRESSBOOK_FAILED, _appHelper.ProductName);
            }

            // A null selection returns silently without a quota check or invite.
            if (outlookselectedcontacts == null)
                return;

            // This warning compares case-insensitively. The filter at the next step drops entries
            // equal to _loginEmailAddress because IsInMembersList counts the login address as a
            // member.
            if (outlookselectedcontacts.Exists(o => o.Email.Equals(_loginEmailAddress, StringComparison.OrdinalIgnoreCase)))
            {
                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("TBDetailVM_ErrMsg_OwnEmailAsMem"));
            }

            ObservableCollection<MemberRepository> selectedContactList = new ObservableCollection<MemberRepository>();
            // Contacts whose address already belongs to a member are removed before counting. With
            // 5 picked and 2 already members, the quota check asks for 3.
            outlookselectedcontacts = outlookselectedcontacts.FindAll(o => !IsInMembersList(o));

            // If the license cannot take the new invitees, the license view opens with listeners
            // detached, and nothing is invited.
            if (!_appHelper.TBProxy.CanInviteNewMembers(_ID, outlookselectedcontacts.Count))
            {
                UnsubscirbeListeners();
                _appHelper.OpenLicense(LicenseViewReason.AddTBMember);
                ResumeListeners();
                return;
            }

            foreach (UserContactRepository contact in outlookselectedcontacts)
            {
                MemberRepository member = new MemberRepository();
                member.Name = contact.Name;
                member.EmailAddress = contact.Email;

                selectedContactList.Add(member);
            }

            // Invites only when something is left and HasFoundDuplicateSelection finds no overlap
            // with _membersList.
            if (selectedContactList.Count > 0 && !HasFoundDuplicateSelection(selectedContactList))
            {
                SendAnInviteToNewInvitees(selectedContactList);
            }
        }

        //Addin Mode
        private void AddOutlookContactToMember()
        {
            Window _CurrentMainWindow = Application.Current.MainWindow;
            bool _hasRemoteOutlookAddressBook = _appHelper.TBProxy.HasRemoteOutlookAddressBook();

            // With a remote address book, the main window is disabled, loses Topmost and gets the
            // service's Activated handler until the outer worker completes.
            if (_hasRemoteOutlookAddressBook)
            {
                _CurrentMainWindow.IsEnabled = false;
                _CurrentMainWindow.Activated += new EventHandler(OutlookService.ActivatedCommand);
                _CurrentMainWindow.Topmost = false;
            }



            _outlookwoker = new BackgroundWorker();
            // Runs on the UI thread after the outer worker finishes, including the early return
            // for a null selection. It reattaches listeners, recomputes the member prompt and
            // re-enables the window.
            _outlookwoker.RunWorkerCompleted += delegate
            {
                ResumeListeners();
                AddMemDescriptionVisibilityChanged();

                if (_hasRemoteOutlookAddressBook)
                {
                    // A new delegate over the same static method compares equal, so this removes
                    // the handler added when the window was disabled.
                    _CurrentMainWindow.Activated -= new EventHandler(OutlookService.ActivatedCommand);
                    _CurrentMainWindow.IsEnabled = true;
                }
            };

            _outlookwoker.DoWork += delegate(object obj, DoWorkEventArgs args)
            {
                List<UserContactRepository> outlookselectedcontacts = null;

                //############### Use the native tb manager to get usercontact Begin ###############
                UnsubscirbeListeners();
                TBMgrError status = _appHelper.TBProxy.GetSelectedContactsFromAddressBook(out outlookselectedcontacts);

                if (status != TBMgrError.TBGUI_SUCCESS && status != TBMgrError.TBGUI_MAPI_ADDRESSBOOK_CANCELLED)
                {
                    // Thrown on the worker thread, so AddMember's catch does not receive it.
                    // BackgroundWorker hands the exception to RunWorkerCompleted instead.
                    throw new TBMException(TBMgrError.TBGUI_OUTLOOK_ADDRESSBOOK_FAILED, _appHelper.ProductName);
                }

                if (outlookselectedcontacts == null)
                    return;

                // The inner worker only posts the handling block to the window's dispatcher. The
                // message boxes, quota check, collection edits and invite therefore run on the UI
                // thread.
                _outlookSenderwoker = new BackgroundWorker();

                _outlookSenderwoker.RunWorkerCompleted += delegate(object o, RunWorkerCompletedEventArgs e)
                {
                };

                _outlookSenderwoker.DoWork += delegate(object obj2, DoWorkEventArgs args2)
                {
                    _CurrentMainWindow.Dispatcher.BeginInvoke(
                       (Action)(() =>
                       {
                           if (outlookselectedcontacts.Exists(o => o.Email.Equals(_loginEmailAddress, StringComparison.OrdinalIgnoreCase)))
                           {
                               _appHelper.CurrentVM = this;
                               _appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("TBDetailVM_ErrMsg_OwnEmailAsMem"));
                           }

                           ObservableCollection<MemberRepository> selectedContactList = new ObservableCollection<MemberRepository>();
                           // Same filtering as the native path: existing members and the login
                           // address are dropped before the quota count.
                           outlookselectedcontacts = outlookselectedcontacts.FindAll(o => !IsInMembersList(o));

                           if (!_appHelper.TBProxy.CanInviteNewMembers(_ID, outlookselectedcontacts.Count))
                           {
                               UnsubscirbeListeners();
                               _appHelper.OpenLicense(LicenseViewReason.AddTBMember);
                               ResumeListeners();
                               return;
                           }

                           foreach (UserContactRepository contact in outlookselectedcontacts)
                           {
                               MemberRepository member = new MemberRepository();
                               member.Name = contact.Name;
                               member.EmailAddress = contact.Email;
                               selectedContactList.Add(member);
                           }

                           if (selectedContactList.Count > 0 && !HasFoundDuplicateSelection(selectedContactList))
                           {
                               SendAnInviteToNewInvitees(selectedContactList);
                           }

                               // Recomputed after the posted invite, because the outer completion
                               // may already have run before the members list changed.
                               AddMemDescriptionVisibilityChanged();
                       })
                   );
                };
                _outlookSenderwoker.RunWorkerAsync();
            };
            // Returns at once. AddMember's own prompt update at its end therefore runs before any
            // contact is chosen.
            _outlookwoker.RunWorkerAsync();

            return;


            //############### Use the native tb manager to get usercontact End ###############
        }

        /// <summary>
        /// Entry point of the add-member button. It checks that one more invitee fits the license,
        /// loads stored contacts for the selection windows, then picks the selection route from the
        /// distribution setting.
        /// </summary>
        private void AddMember()
        {
            try
            {
                ContactUserName = "";
                ContactEmailAddress = "";

                // With the count at zero the quota check asks room for exactly 1 invitee.
                int tmpuiInviteesCount = 0;

                if (!_appHelper.TBProxy.CanInviteNewMembers(_ID, tmpuiInviteesCount + 1))
                {
                    UnsubscirbeListeners();
                    _appHelper.OpenLicense(LicenseViewReason.AddTBMember);
                    ResumeListeners();
                    return;
                }

                List<UserContactRepository> tmpUserConatctsList = null;
                // A null contact list is treated as empty, so the selection windows open with no
                // stored contacts.
                _appHelper.TBProxy.GetContacts(out tmpUserConatctsList);
                if (tmpUserConatctsList == null)
                {
                    tmpUserConatctsList = new List<UserContactRepository>();
                }
                // Keeps only contacts that are not members, not the login address, and have an
                // address IsValidEmail accepts.
                List<UserContactRepository> outlookselectedContactsList = tmpUserConatctsList.FindAll(o => !IsInMembersList(o) && IsValidEmail(o.Email));
                UserContactsList = new ObservableCollection<UserContactRepository>(outlookselectedContactsList);

                // Sorting is added to the default view of the newly created collection, so the
                // windows show contacts by Name ascending.
                if (UserContactsList != null && UserContactsList.Count > 0)
                {
                    RefreshUserContactsDeleteButtonIsenable();
                    ICollectionView view = CollectionViewSource.GetDefaultView(UserContactsList);
                    view.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                }

                DistReq _selectedDistributionMethod;
                _appHelper.TBProxy.GetDistributionSettings(out _selectedDistributionMethod);

                //Outlook add-in or MAPI
                if (_selectedDistributionMethod == DistReq.TBDIST_OUTLOOKADDIN || _selectedDistributionMethod == DistReq.TBDIST_MAPI)
                {
                    // Registry.GetValue returns null when the key is missing and "none" when the
                    // key exists without a default value. "none" fails the check below and raises
                    // TBGUI_ADDRESSBOOK_NOT_SUPPORTED.
                    object result = Registry.GetValue(@"HKEY_CLASSES_ROOT\mailto\shell\open\command", "", "none");

                    if (result == null)
                    {
                        // Falls back to the per-user classes key when the machine-wide mailto key
                        // is absent.
                        result = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Classes\mailto\shell\open\command", "", "none");
                    }

                    // If neither key exists, the handler check is skipped and the address book is
                    // tried anyway.
                    if (result != null)
                    {
                        // Lower-cased before the substring test. A command path containing
                        // "OUTLOOK.EXE" passes.
                        string resultvalue = result.ToString().ToLower();
                        if (!resultvalue.Contains("outlook"))
                            throw new TBMException(TBMgrError.TBGUI_ADDRESSBOOK_NOT_SUPPORTED, _appHelper.ProductName);
                    }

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
                    string LoginName, LoginEmailAddress;
                    // A negative return from the profile lookup is treated as an internal error.
                    if (0 > _appHelper.TBProxy.GetUserProfileSettings(out LoginName, out LoginEmailAddress))
                        throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);

                    string emailProvider = null;

                    string[] emailarray = LoginEmailAddress.Split('@');
                    if (emailarray.Length > 1 && emailarray[1] != null)
                        emailProvider = emailarray[1].ToLower();
                    if (emailProvider != null)
                    {
                        // Only these four exact lower-cased domains open the contact window, which
                        // offers online contact import. Every other domain opens the plain member
                        // window.
                        if (emailProvider.Equals("yahoo.ca") || emailProvider.Equals("yahoo.com") || emailProvider.Equals("gmail.com") || emailProvider.Equals("cymevel.com"))
                        {
                            ShowSelectContactWindow();
                        }
                        else
                        {
                            ShowSelectMemberWindow();
                        }
                    }
                    else
                    {
                        ShowSelectMemberWindow();
                    }
                }
                // Recomputed on success and, in the catch below, on error, since both paths may
                // have changed _membersList.
                AddMemDescriptionVisibilityChanged();
            }
            catch (TBMException tbException)
            {
                AddMemDescriptionVisibilityChanged();
                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(tbException.ErrorMesg);
            }
        }


        /// <summary>
        /// Sent-email handler. It records success or failure in ProcessStatus, then removes every
        /// handler from the sent-email publisher and clears _isSentEmailEvent so ResumeListeners
        /// will not rebind it.
        /// </summary>
        private void CloseTBdetailWindow(object sender, SentEmailEventArgs e)
        {
            if (e != null)
            {
                ProcessStatus = e.isSuccess ? ProcessStatusEnum.Success : ProcessStatusEnum.Fail;
            }

            if (_appHelper != null
                && _appHelper.TBEventService != null
                && _appHelper.TBEventService.sentEmailEventPublisher != null)
            {
                

                _appHelper.TBEventService.sentEmailEventPublisher.RemoveAllEvents();

                _isSentEmailEvent = false;
            }

        }

        /// <summary>
        /// memberActionCommand
        /// </summary>
        public ICommand MemberActionCommand
        {
            get
            {
                if (_memberActionCommand == null)
                    _memberActionCommand = new CommandBase(o => MemberAction(o));

                return _memberActionCommand;
            }
        }

        /// <summary>
        /// Acts on the member row that was clicked. Invited or Pending members are reinvited.
        /// Accepted members are confirmed directly or sent to verification, according to
        /// SelectedConfirmation, once the confirmation quota allows it.
        /// </summary>
        private void MemberAction(object o)
        {
            try
            {
                // The main view becomes both parent and current running view before any processing
                // or verification window is opened.
                _parentView = _appHelper.TheMotherView;
                _appHelper.TheCurrentRunningView = _appHelper.TheMotherView;

                MemberRepository memberrepository = o as MemberRepository;
                if (memberrepository != null)
                {
                    if (memberrepository.Status == MemberStatus.Invited
                        || memberrepository.Status == MemberStatus.Pending)
                    {
                        DistReq emailSettingType;
                       
                        // Prepares the processing window and returns the configured distribution
                        // method. That method decides below whether a status window is shown.
                        emailSettingType = PrepareProcessingMessageWindow();

                        // Set before sending so the RES_Welcome_* texts speak of an invitation.
                        _emailType = TBProxy.emailType.TB_EMAIL_INVITATION;
               
                        _appHelper.TBProxy.TBReinvite(memberrepository.TBID, memberrepository);

                        if (emailSettingType == DistReq.TBDIST_OUTLOOKADDIN
                           || emailSettingType == DistReq.TBDIST_SMTP)
                        {
                            // Only add-in and SMTP distribution show the status window. Other
                            // methods send without it.
                            DisplayStatusWindow();
                        }

                        // Merges the server's member list into _membersList so the row shows its
                        // new status.
                        RefreshTBMemberRepositoryList();
                    }
                    else if (memberrepository.Status == MemberStatus.Accepted)
                    {
                        bool isExistingSelectedMember = false;

                        // A member with a positive memberId already exists on the server, so the
                        // confirmation quota check is bypassed for it.
                        if (memberrepository.UITbMember != null && memberrepository.UITbMember.uimember != null && memberrepository.UITbMember.uimember.memberId > 0)
                        {
                            isExistingSelectedMember = true;
                        }

                        if (_appHelper.TBProxy.CanConfirmNewMembers(_ID, 1) || isExistingSelectedMember)
                        {
                            // Manual and automatic confirmation both call TBConfirmAsync with an
                            // empty verification code. Any other value opens nothing.
                            if (SelectedConfirmation == ConfirmationEnum.ConfirmManually)
                            {
                                if (memberrepository.UITbMember == null
                                || memberrepository.UITbMember.workItem == null
                                || memberrepository.UITbMember.exchangeInfo == null)
                                {
                                    // Confirmation needs the work item and exchange info, so a
                                    // member without them is reported as an internal error.
                                    throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
                                }

                                //Confirm the member, after TBConfirm operation, the member status will be updated
                                TBConfirmAsync(memberrepository.UITbMember.workItem, memberrepository.UITbMember.exchangeInfo, "");
                            }
                            else if (SelectedConfirmation == ConfirmationEnum.RequireVerification)
                            {
                                // The member is remembered here because the verification window's
                                // OK button (VerifyOK) confirms _crtSelectedMember.
                                _crtSelectedMember = memberrepository.UITbMember;
                                ShowVerifyCodeWindow();
                            }
                            else if(SelectedConfirmation == ConfirmationEnum.ConfirmAutomatically)
                            { 
                                if (memberrepository.UITbMember == null
                                || memberrepository.UITbMember.workItem == null
                                || memberrepository.UITbMember.exchangeInfo == null)
                                {
                                    throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
                                }

                                //Confirm the member, after TBConfirm operation, the member status will be updated
                                TBConfirmAsync(memberrepository.UITbMember.workItem, memberrepository.UITbMember.exchangeInfo, "");
                              
                            }
                           
                        }
                        else
                        {
                            // Over the confirmation quota, the license view opens with listeners
                            // detached, and nothing is confirmed.
                            UnsubscirbeListeners();
                            _appHelper.OpenLicense(LicenseViewReason.AddTBMember);
                            ResumeListeners();
                        }
                    }
                }

            }
            catch (TBMException tbException)
            {
                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(tbException.ErrorMesg);
            }
        }

        /// <summary>
        /// Copies the TB's identity into the fields, replaces the member collection with the
        /// proxy's list sorted by Name, then rebuilds the notification list from all TBs.
        /// </summary>
        private void UpdateMemberList()
        {
            try
            {
                _ID = tb.ID;
                // The field is set, then the property, so the name box is notified. _originalName
                // then takes the loaded name as the stored baseline.
                _name = tb.Name;
                Name = tb.Name;

                _originalName = _name;

                _ownerName = tb.OwnerName;

                System.Collections.Generic.List<Model.MemberRepository> tmpMemberReposList;
                _appHelper.TBProxy.ListUITBMembers(tb.ID, out tmpMemberReposList);

                if (tmpMemberReposList != null)
                {
                    if (_membersList != null)
                    {
                        // The old collection is emptied before being replaced, so anything still
                        // bound to it sees no stale members.
                        _membersList.Clear();
                    }

                    _membersList = new ObservableCollection<MemberRepository>(tmpMemberReposList);
                    ICollectionView view = CollectionViewSource.GetDefaultView(_membersList);
                    // Sorting is attached to the new collection's default view.
                    view.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

                }
                else
                {
                    // A null result empties the current collection in place instead of replacing
                    // it.
                    MembersList.Clear();
                    ICollectionView view = CollectionViewSource.GetDefaultView(_membersList);                
                 
                }

                // Assigning through the property raises MembersList changed, even when the
                // reference has not changed.
                MembersList = _membersList;

                //Get TB repository list
                List<TBRepository> tmpTbReposList = null;
                _appHelper.TBProxy.GetAllTBRepositories(out tmpTbReposList);

                if (tmpTbReposList != null)
                {
                    ObservableCollection<TBRepository> tbRepositories = new ObservableCollection<TBRepository>(tmpTbReposList);

                    UpdateNotificationList(tbRepositories, null);

                    // The notification badge is shown only for the stand-alone product type and a
                    // non-empty list. Otherwise it keeps the Collapsed state set in OnLoadVM.
                    if (this.NotificationsList != null && this.NotificationsList.Count > 0 && _appHelper.TBProductType == AppHelper.ProductType.I_AM_STAND_ALONE)
                    {
                        HaveNotification = Visibility.Visible;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reloads the folders of _ID. The property setter replaces _foldersList before the view
        /// lookup, so the DirectoryName sort goes onto the new collection.
        /// </summary>
        private void UpdateFolderList()
        {
            try
            {
                List<Model.FolderRepository> tmpFolderReposList;
                _appHelper.TBProxy.GetTBFolders(_ID, out tmpFolderReposList);

                if (tmpFolderReposList != null)
                {
                    if (_foldersList != null)
                    {
                        _foldersList.Clear();
                    }

                    FoldersList = new ObservableCollection<FolderRepository>(tmpFolderReposList);

                    ICollectionView view = CollectionViewSource.GetDefaultView(_foldersList);
                    view.SortDescriptions.Add(new SortDescription("DirectoryName", ListSortDirection.Ascending));
                }
                else
                {
                    if (_foldersList != null)
                    {
                        // A null result empties the current collection in place.
                        _foldersList.Clear();

                        ICollectionView view = CollectionViewSource.GetDefaultView(_foldersList);
                    }
                }
            }
            catch
            {
            }

            // Runs after the try, so the folder prompt is recomputed even when loading failed.
            AddFolderDescriptionVisibilityChanged();
        }

        /// <summary>
        /// addFolderCommand
        /// </summary>
        public ICommand AddFolderCommand
        {
            get
            {
                if (_addFolderCommand == null)
                    _addFolderCommand = new CommandBase(o => Addfolder());

                return _addFolderCommand;
            }
        }

        /// <summary>
        /// Passes the collection by reference to the app helper's add-folder flow with listeners
        /// detached, stores whatever collection comes back, then reloads folders from the proxy.
        /// </summary>
        private void Addfolder()
        {
            UnsubscirbeListeners();
            ObservableCollection<FolderRepository> tmpfolders = _foldersList;
            _appHelper.AddFolder(_ID, ref tmpfolders);
            this.FoldersList = tmpfolders;
            ResumeListeners();

            AddFolderDescriptionVisibilityChanged();

            //Update the folder list
            UpdateFolderList();
        }

        /// <summary>
        /// deleteMemberCommand
        /// </summary>
        public ICommand DeleteMemberCommand
        {
            get
            {
                if (_deleteMemberCommand == null)
                    _deleteMemberCommand = new CommandBase(o => DeleteMemberBucketThree(o));

                return _deleteMemberCommand;
            }
        }

        /// <summary>
        /// deleteFolderCommand
        /// </summary>
        public ICommand DeleteFolderCommand
        {
            get
            {
                if (_deleteFolderCommand == null)
                    _deleteFolderCommand = new CommandBase(o => DeleteFolder(o));

                return _deleteFolderCommand;
            }
        }

        /// <summary>
        /// Asks for confirmation (unless confirmations are off), re-authenticates, removes the
        /// folder through the proxy by its FullPath, and then drops it from the local list.
        /// </summary>
        private void DeleteFolder(object folder)
        {
            bool result = true;
           
            _appHelper.TBProxy.GetMessageBoxConfirmationSetting(out _doNotShowConfirmationMessages);
            if (!_doNotShowConfirmationMessages)
            {
                _appHelper.CurrentVM = this;
                result = _appHelper.MesgBox.ShowConfirmation(_appHelper.LocalizationService.GetString("TBDetailVM_ErrMsg_SureRemoveFolder"));
            }
            if (result)
            {
                int iIsWindowsLogonAuthenticated = 0;
                bool isLogedIn = _appHelper.WindowsAuthenticationOnDemand(out iIsWindowsLogonAuthenticated);
                // For either authentication type, a logon that does not succeed stops before the
                // folder is removed.
                if (iIsWindowsLogonAuthenticated == (int)AuthenticationType.AUTHENTICATION_PASSWORD)
                {
                    if (!isLogedIn)
                        return;
                }
                else
                {
                    if (!isLogedIn)
                        return;
                }
                
                try
                {
                    if (folder is FolderRepository)
                    {
                        FolderRepository selectedFolder = (FolderRepository)folder;
                        // RemoveTBFolders takes an array, so the single full path is wrapped in a
                        // one-element array.
                        String[] folderStrings = new String[1];
                        folderStrings[0] = selectedFolder.FullPath;
                        _appHelper.TBProxy.RemoveTBFolders(folderStrings);

                        // The folder is removed locally only after the proxy call returns. If it
                        // throws, the list is unchanged and the error is shown.
                        _foldersList.Remove((FolderRepository)folder);
                    }
                    AddFolderDescriptionVisibilityChanged();
                }
                catch (TBMException tbException)
                {
                    AddFolderDescriptionVisibilityChanged();
                    _appHelper.CurrentVM = this;
                    _appHelper.MesgBox.Show(tbException.ErrorMesg);
                }
            }
        }

        public ICommand SaveTBNameCommand
        {
            get
            {
                if (_saveTBNameCommand == null)
                    _saveTBNameCommand = new CommandBase(o => SaveTBName());

                return _saveTBNameCommand;
            }
        }

        /// <summary>
        /// Renames on demand. A changed, non-blank Name is sent to RenameTrustBoundary, and
        /// _originalName moves forward only on TBGUI_SUCCESS, so a failed rename is sent again on
        /// the next save.
        /// </summary>
        private void SaveTBName()
        {
            if (Name.Trim() != "")
            {
                if (Name != _originalName)
                {
                    TBMgrError ret = _appHelper.TBProxy.RenameTrustBoundary(_ID, Name);
                    if (ret == TBMgrError.TBGUI_SUCCESS)
                    {
                        _originalName = Name;
                    }
                }
            }
            else 
            {
                // An empty box is restored to the stored name.
                if (Name == "")
                {
                    Name = _originalName;
                    return;
                }
                else if (Name != _originalName)
                {
                    _appHelper.CurrentVM = this;
                    _appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("TBDetailVM_ErrMsg_InvalidTBName"));
                }
            }
        }

        /// <summary>
        /// showFolderCommand
        /// </summary>
        public ICommand ShowFolderCommand
        {
            get
            {
                if (_showFolderCommand == null)
                    _showFolderCommand = new CommandBase(o => ShowFolder(o));

                return _showFolderCommand;
            }
        }

        private void ShowFolder(object folder)
        {
        }
        #region contact
        
        /// <summary>
        /// contactOkCommand
        /// </summary>
        public ICommand ContactOkCommand
        {
            get
            {
                if (_contactOkCommand == null)
                    _contactOkCommand = new CommandBase(o => ContactOk());

                return _contactOkCommand;
            }
        }
        /// <summary>
        /// proc selected group member or contact member
        /// </summary>
        /// <param name="selectedContactList"></param>
        /// <returns></returns>
        private TBMgrError SendAnInviteToNewInvitees(ObservableCollection<MemberRepository> selectedContactList)
        {
            TBMgrError tbError = TBMgrError.TBGUI_SUCCESS;

            if (selectedContactList.Count == 0)
            {
                return TBMgrError.TBGUI_INVITE_ALREADY_MEMBER;
            }
            try
            {
                // The processing window is prepared and _emailType set before TBInvite, so the
                // pending text reads as an invitation.
                DistReq selectedDistributionMethod = PrepareProcessingMessageWindow();

                _emailType = TBProxy.emailType.TB_EMAIL_INVITATION;
                // tbError still holds TBGUI_SUCCESS if TBInvite throws, so a caught failure
                // returns success to the caller.
                tbError = _appHelper.TBProxy.TBInvite(_name, _ID, false, selectedContactList, null);

                if (selectedDistributionMethod == DistReq.TBDIST_OUTLOOKADDIN
                    || selectedDistributionMethod == DistReq.TBDIST_SMTP)
                {
                    AddMemDescriptionVisibilityChanged();
                    DisplayStatusWindow();
                }
            }
            catch (TBMException tbException)
            {
                _appHelper.CurrentVM = this;
                // The error text is the product name, the localized failure text, two carriage
                // returns and the exception message.
                _appHelper.MesgBox.Show(_appHelper.ProductName + " " + _appHelper.LocalizationService.GetString("TBMException_ErrMsg_Sendinvitefailed") + "\r\r" + tbException.ErrorMesg);
            }

            // Runs after success or failure, so the list reflects what the server holds. Members
            // added locally that the server does not list are removed.
            RefreshTBMemberRepositoryList();

            return tbError;
        }

        private bool HasFoundDuplicateSelection(ObservableCollection<MemberRepository> selectedContactList)
        {
            bool hasDuplicate = false;
            string selectedItemContained = null;

            foreach (MemberRepository mbr in selectedContactList)
            {
                foreach (MemberRepository repo in _membersList)
                {
                    if (repo.EmailAddress == null)
                    {
                        if (repo.UITbMember != null
                            && repo.UITbMember != null
                            && repo.UITbMember.exchangeInfo != null
                            && repo.UITbMember.exchangeInfo.invitee != null
                            && repo.UITbMember.exchangeInfo.invitee.channels != null
                            && repo.UITbMember.exchangeInfo.invitee.channels[0] != null
                            && repo.UITbMember.exchangeInfo.invitee.channels[0].address.Equals(mbr.EmailAddress))
                        {
                            hasDuplicate = true;
                            selectedItemContained = mbr.EmailAddress;
                            // The break leaves only the inner loop. The hasDuplicate check below
                            // then stops the outer loop too.
                            break;
                        }
                    }
                    else
                    {
                        if (repo.EmailAddress.Equals(mbr.EmailAddress))
                        {
                            hasDuplicate = true;
                            selectedItemContained = mbr.EmailAddress;
                            break;
                        }
                    }
                }

                if (hasDuplicate)
                {
                    break;
                }
            }

            if (hasDuplicate)
            {
                if (selectedItemContained == null || selectedItemContained != "")
                {
                    String msg = _appHelper.LocalizationService.GetString("TBDetailVM_ErrMsg_FolderExistInTB");
                    msg = msg.Replace("%1", selectedItemContained);
                }
                else
                {
                    _appHelper.CurrentVM = this;
                    _appHelper.MesgBox.Show((_appHelper.LocalizationService.GetString("TBDetailVM_ErrMsg_ContactExist")));
                }
            }

            return hasDuplicate;
        }

        /// <summary>
        /// Takes the selected entries of both contact lists and checks the quota for their total.
        /// If none is already a member, it adds them to _membersList, closes the selection window,
        /// clears the online list and invites them.
        /// </summary>
        private void ContactOk()
        {
            ObservableCollection<MemberRepository> selectedContactList = new ObservableCollection<MemberRepository>();
            if (selectedContactList != null)
            {
                var outlookselectedcontacts = _userContactsList.ToList().FindAll(o => o.IsSelected == true);
                foreach (UserContactRepository contact in outlookselectedcontacts)
                {
                    MemberRepository member = new MemberRepository();
                    member.Name = contact.Name;
                    member.EmailAddress = contact.Email;
                    selectedContactList.Add(member);
                }

                var selectedOAuthContactsList = _oAuthContactsList.ToList().FindAll(o => o.IsSelected == true);
                foreach (UserContactRepository contact in selectedOAuthContactsList)
                {
                    MemberRepository member = new MemberRepository();
                    member.Name = contact.Name;
                    member.EmailAddress = contact.Email;
                    selectedContactList.Add(member);
                }
                // The quota asks for both selections together. 2 stored plus 3 online contacts ask
                // for 5.
                if (!_appHelper.TBProxy.CanInviteNewMembers(_ID, selectedOAuthContactsList.Count + outlookselectedcontacts.Count))
                {
                    UnsubscirbeListeners();
                    _appHelper.OpenLicense(LicenseViewReason.AddTBMember);
                    ResumeListeners();
                    return;
                }

                if (selectedContactList.Count > 0)
                {
                    if (!HasFoundDuplicateSelection(selectedContactList))
                    {
                        foreach (MemberRepository newRepo in selectedContactList)
                        {
                            // Entries are added locally with this TB's id so they appear at once.
                            // The refresh inside SendAnInviteToNewInvitees later drops any the
                            // server does not list.
                            newRepo.TBID = _ID;
                            _membersList.Add(newRepo);
                        }

                        // The window is closed before sending, so the processing window opened by
                        // the invite replaces it.
                        CloseSelectContactWindow();

                        if (_oAuthContactsList != null)
                        {
                            _oAuthContactsList.Clear();
                        }

                        SendAnInviteToNewInvitees(selectedContactList);
                    }
                }
                else
                {
                    // Reached when nothing is selected in either list. The window stays open.
                    _appHelper.CurrentVM = this;
                    _appHelper.MesgBox.Show((_appHelper.LocalizationService.GetString("TBDetailVM_ErrMsg_SelectMemCont")));
                }
            }
        }

        /// <summary>
        /// contactCancelCommand
        /// </summary>
        public ICommand ContactCancelCommand
        {
            get
            {
                if (_contactCancelCommand == null)
                    _contactCancelCommand = new CommandBase(o => ContactCancel());

                return _contactCancelCommand;
            }
        }

        /// <summary>
        /// Closes whichever selection window is open, clears the custom member fields and discards
        /// the online contacts.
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

        public ICommand ContactGetContactsCommand
        {
            get
            {
                if (_contactGetContactsCommand == null)
                    _contactGetContactsCommand = new CommandBase(o => ContactGetContacts());

                return _contactGetContactsCommand;
            }
        }

        /// <summary>
        /// Fetches the user's online contacts for the login address on the calling thread. The
        /// import button is disabled during the call, and the online list is replaced with contacts
        /// that are not members, not the user's own address, and not already among the stored
        /// contacts.
        /// </summary>
        private void ContactGetContacts()
        {
            string LoginName, LoginEmailAddress;

            var outlookContactList = new List<UserContactRepository>();

            _appHelper.TBProxy.GetUserProfileSettings(out LoginName, out LoginEmailAddress);
            OAuthContactService myService = _appHelper.OAuthContactService;
            
            ImportContactIsEnable = false;
            // Blocking call. A null result leaves the previous online list in place.
            var contactsList = myService.GetContactsOnline(LoginEmailAddress);
            ImportContactIsEnable = true;
            
            if (contactsList != null)
            {
                foreach (OAuthContactService.contactinfo contact in contactsList)
                {
                    UserContactRepository userContact = new UserContactRepository();
                    userContact.Name = contact._ContactName;
                    userContact.Email = contact._EmailAddress;
                    
                    if (!IsInMembersList(userContact) &&!IsInFreeMembersList(userContact))
                        outlookContactList.Add(userContact);
                }
                // A new collection replaces the old one, so any search filter on the previous view
                // does not carry over.
                OAuthContactsList = new ObservableCollection<UserContactRepository>(outlookContactList);
            }
        }

        /// <summary>
        /// contactCreateMemberCommand
        /// </summary>
        public ICommand ContactCreateMemberCommand
        {
            get
            {
                if (_contactCreateMemberCommand == null)
                    _contactCreateMemberCommand = new CommandBase(o => ContactCreateMember());

                return _contactCreateMemberCommand;
            }
        }

        /// <summary>
        /// Validates the typed name and address, refuses the user's own address, refuses addresses
        /// found in the members, stored or online lists, then stores a new contact and adds it to
        /// UserContactsList already selected.
        /// </summary>
        private void ContactCreateMember()
        {
            try
            {
                // CreateMemberValidate also trims both fields in place, so the trimmed values are
                // the ones compared and stored.
                if (!CreateMemberValidate())
                    throw new TBMException(TBMgrError.TBGUI_CREATE_CONTACT_FAILED, _appHelper.ProductName);

                // A case-insensitive match with the login address shows a warning and keeps the
                // typed values.
                if (_loginEmailAddress.Equals(_contactEmailAddress, StringComparison.OrdinalIgnoreCase))
                {
                    _appHelper.CurrentVM = this;
                    _appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("TBDetailVM_ErrMsg_OwnEmailAsMem"));
                }
                else
                {
                    UserContactRepository userAsMember = new UserContactRepository();
                    if (userAsMember != null)
                    {
                        userAsMember.Name = _contactUserName;
                        userAsMember.Email = _contactEmailAddress;

                        if (!IsInMembersList(userAsMember) && !IsInFreeMembersList(userAsMember) && !IsInOnlineContactList(userAsMember))
                        {
                            UserContactRepository userContactNew = null;
                            _appHelper.TBProxy.CreateNewContact(_contactUserName, _contactEmailAddress, out userContactNew);
                            // Either a null contact from the proxy or a missing list is reported
                            // as a contact-creation failure.
                            if (userContactNew == null || UserContactsList == null)
                            {
                                throw new TBMException(TBMgrError.TBGUI_CREATE_CONTACT_FAILED, _appHelper.ProductName);
                            }
                            userContactNew.IsSelected = true;
                            UserContactsList.Add(userContactNew);
                        }
                        else
                        {
                            _appHelper.CurrentVM = this;
                            _appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("TBMException_ErrMsg_Contactalreadyexists"));
                        }
                    }
                    // The fields are cleared after a successful add or a duplicate message, but
                    // not after a validation or creation error.
                    ContactUserName = "";
                    ContactEmailAddress = "";
                }
            }
            catch (TBMException tbException)
            {
                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(tbException.ErrorMesg);
            }
        }

        /// <summary>
        /// SearchCommand
        /// </summary>
        public ICommand SearchCommand
        {
            get
            {
                if (_searchCommand == null)
                    _searchCommand = new CommandBase(o => Search(o));

                return _searchCommand;
            }
        }

        /// <summary>
        /// Applies the search box text as a filter to both contact views. A contact stays visible
        /// when its name or address contains the text, ignoring case. "ann" keeps "Joanne", and
        /// empty text keeps everything because IndexOf("") returns 0.
        /// </summary>
        private void Search(object o)
        {
            if (o == null)
                return;
            TextBox searchtxt = o as TextBox;
            string text = searchtxt.Text;
            
            // The default view of an ObservableCollection is a ListCollectionView, which the cast
            // relies on. A new filter replaces the previous one on each call.
            ListCollectionView view = (ListCollectionView)CollectionViewSource.GetDefaultView(UserContactsList);
            view.Filter = delegate(object item)
            {
                UserContactRepository contact = (UserContactRepository)item;

                return contact.Name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0 ||
                        contact.Email.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
            };
            
            ListCollectionView viewOAuth = (ListCollectionView)CollectionViewSource.GetDefaultView(OAuthContactsList);
            viewOAuth.Filter = delegate(object item)
            {
                UserContactRepository contact = (UserContactRepository)item;

                return contact.Name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0 ||
                        contact.Email.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
            };
        }

        /// <summary>
        /// verifyOKCommand
        /// </summary>
        public ICommand VerifyOKCommand
        {
            get
            {
                if (_verifyOKCommand == null)
                    _verifyOKCommand = new CommandBase(o => VerifyOK());

                return _verifyOKCommand;
            }
        }

        /// <summary>
        /// Joins the five code boxes with single spaces, such as "12 34 56 78 90", and confirms
        /// _crtSelectedMember with it. The window closes only when TBConfirm returns success;
        /// otherwise an invalid-code error is shown and the window stays open.
        /// </summary>
        private void VerifyOK()
        {
            try
            {
                TBMgrError error = TBMgrError.TBGUI_SUCCESS;
                // Any blank box stops here with the missing-code message, before anything is sent.
                if (String.IsNullOrWhiteSpace(VerificationCode1) || String.IsNullOrWhiteSpace(VerificationCode2) || String.IsNullOrWhiteSpace(VerificationCode3) || String.IsNullOrWhiteSpace(VerificationCode4) || String.IsNullOrWhiteSpace(VerificationCode5))
                {
                    _appHelper.CurrentVM = this;
                    _appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("TBDetailVM_ErrMsg_MissingVerfCode"));
                    return;
                }

                String verificationCode = VerificationCode1 + " " + VerificationCode2 + " " + VerificationCode3 + " " + VerificationCode4 + " " + VerificationCode5;
                if (String.IsNullOrWhiteSpace(verificationCode))
                {
                    _appHelper.CurrentVM = this;
                    _appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("TBDetailVM_ErrMsg_EmptyVerfCode"));
                    return;
                }

                if (_crtSelectedMember != null)
                {
                    // The window currently running becomes the parent for the status window that
                    // TBConfirmAsync may open.
                    _parentView = _appHelper.TheCurrentRunningView;
                    error = TBConfirmAsync(_crtSelectedMember.workItem, _crtSelectedMember.exchangeInfo, verificationCode);
                }
                else
                {
                    throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
                }

                if (error == TBMgrError.TBGUI_SUCCESS)
                {
                    CloseVerificationWindow();
                }
                else
                {
                    throw new TBMException(TBMgrError.TBGUI_INVALID_VERIFICATION_CODE, _appHelper.ProductName);
                }
            }
            catch (TBMException tbException)
            {
                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(tbException.ErrorMesg);
            }
        }

        public ICommand VerifyCancelCommand
        {
            get
            {
                if (_verifyCancelCommand == null)
                    _verifyCancelCommand = new CommandBase(o => VerifyCancel());

                return _verifyCancelCommand;
            }
        }

        private void VerifyCancel()
        {
            CloseVerificationWindow();
        }

        /// <summary>
        /// CloseProcessMessageWindowCommand
        /// </summary>
        public ICommand CloseProcessMessageWindowCommand
        {
            get
            {
                if (_closeProcessMessageWindowCommand == null)
                    _closeProcessMessageWindowCommand = new CommandBase(o => CloseProcessMessageWindow());

                return _closeProcessMessageWindowCommand;
            }
        }

        /// <summary>
        /// Closing the processing window while sending is pending cancels the send unless
        /// _appHelper.mailSent says the mail already went. After success it calls
        /// DeleteMemberCancel. The window is disposed in every state.
        /// </summary>
        private void CloseProcessMessageWindow()
        {
            if (ProcessStatus == ProcessStatusEnum.Pending)
            {
                //cancel TBMgr smtp/mapi call back 
                //if the mail is sent ,then cancel will not be send
                if (!_appHelper.mailSent)
                    _appHelper.TBProxy.CancelSendEmail();
            }
            else if (ProcessStatus == ProcessStatusEnum.Success)
            {
                DeleteMemberCancel();
            }

            DisposeProcessWindow();
        }

        public void OnKeyDownHandler(VerifyWindow sender, KeyEventArgs e)
        {
        }
        /// <summary>
        /// EnterCommand
        /// </summary>
        public ICommand EnterCommand
        {
            get
            {
                if (_EntersaveTBNameCommand == null)
                    _EntersaveTBNameCommand = new CommandBase(o => EnterSaveTBName());

                return _EntersaveTBNameCommand;
            }
        }
        /// <summary>
        /// Enter-key variant of SaveTBName. It trims the name first, so "  Team  " is stored as
        /// "Team", and a whitespace-only name becomes "" and is reset from _originalName.
        /// </summary>
        private void EnterSaveTBName()
        {
            this.Name = _name.Trim();

            if (_name != "")
            {


                if (_name != _originalName)
                {
                    // As in SaveTBName, _originalName changes only when the rename succeeds.
                    TBMgrError ret = _appHelper.TBProxy.RenameTrustBoundary(_ID, _name);
                    if (ret == TBMgrError.TBGUI_SUCCESS)
                    {
                        _originalName = _name;
                    }
                }
            }
            else
            {
                if (_name == "")
                {
                    _name = _originalName;
                    return;
                }
                else if (_name != _originalName)
                {
                    _appHelper.CurrentVM = this;
                    _appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("TBDetailVM_ErrMsg_InvalidTBName"));
                }
            }
        }


        /// <summary>
        /// PressEnterCommand
        /// </summary>
        public ICommand PressEnterCommand
        {
            get
            {
                if (_enterCommand == null)
                    _enterCommand = new CommandBase(o => PressEnterKey(o));

                return _enterCommand;
            }
        }

        /// <summary>
        /// Acts only when the command parameter is this view model. It then sends three Tab
        /// keystrokes, moving focus three controls forward.
        /// </summary>
        private void PressEnterKey(object sender)
        {
            if (sender is TBDetailsViewModel)
            {
                WinIdle.SendTab();
                WinIdle.SendTab();
                WinIdle.SendTab();
            }
        }

        //EndofinputmemberCommand
        public ICommand EndofInputMember
        {
            get
            {
                if (_EndofInputMember == null)
                    _EndofInputMember = new CommandBase(o => EnterToEnd(o));

                return _EndofInputMember;
            }
        }

        /// <summary>
        /// Enter at the end of the new-member inputs runs the same path as the create button. The
        /// parameter is ignored.
        /// </summary>
        private void EnterToEnd(object sender)
        {
                this.ContactCreateMember();       
        }

        /// <summary>
        /// Handle forward-tab key to focus manually
        /// RightCommand
        /// </summary>
        public ICommand RightCommand
        {
            get
            {
                if (_rightCommand == null)
                    _rightCommand = new CommandBase(o => PressRightKey(o));

                return _rightCommand;
            }
        }

        /// <summary>
        /// One Tab keystroke, sent only when the parameter is this view model.
        /// </summary>
        private void PressRightKey(object sender)
        {
            if (sender is TBDetailsViewModel)
            {
                WinIdle.SendTab();
            }
        }

        /// <summary>
        /// Handle shift+tab key to focus manually
        /// LeftCommand
        /// </summary>
        public ICommand LeftCommand
        {
            get
            {
                if (_leftCommand == null)
                    _leftCommand = new CommandBase(o => PressLeftKey(o));

                return _leftCommand;
            }
        }

        /// <summary>
        /// One Shift+Tab keystroke, sent only when the parameter is this view model.
        /// </summary>
        private void PressLeftKey(object sender)
        {
            if (sender is TBDetailsViewModel)
            {
                WinIdle.SendShiftTab();                
            }
        }
        public ICommand DeleteContactCommand
        {
            get
            {
                if (_deleteContactCommand == null)
                    _deleteContactCommand = new CommandBase(o => DeleteContact(o));

                return _deleteContactCommand;
            }
        }

        /// <summary>
        /// Deletes a stored contact by ID, reloads the stored contacts with the same filter
        /// AddMember uses, keeps each contact's selection by matching UserID against the old list,
        /// then restores the delete flags and the Name sort.
        /// </summary>
        private void DeleteContact(object Contact)
        {
            
           

            if (Contact is UserContactRepository)
            {
                UserContactRepository removeUC = (UserContactRepository)Contact;
                _appHelper.TBProxy.RemoveUserContact(removeUC.ID);
                
                List<UserContactRepository> tmpUserConatctsList = null;
                _appHelper.TBProxy.GetContacts(out tmpUserConatctsList);
                if (tmpUserConatctsList == null)
                {
                    tmpUserConatctsList = new List<UserContactRepository>();
                }
                List<UserContactRepository> outlookselectedcontacts = tmpUserConatctsList.FindAll(o => !IsInMembersList(o) && IsValidEmail(o.Email));
                //Add new contacts in UserContacsList
                ObservableCollection<UserContactRepository> nowUserContactsList = new ObservableCollection<UserContactRepository>(outlookselectedcontacts);
                foreach (UserContactRepository newContact in nowUserContactsList)
                {
                    // Nested scan over both lists, so the cost grows with the product of their
                    // sizes. Contacts with no old counterpart keep the selection state the proxy
                    // gave them.
                    foreach (UserContactRepository oldContact in UserContactsList)
                    {
                        if (newContact.UserID == oldContact.UserID)
                        {
                            newContact.IsSelected = oldContact.IsSelected;
                        }
                    }
                }
                UserContactsList = nowUserContactsList;
                
                
                RefreshUserContactsDeleteButtonIsenable();
                
                System.ComponentModel.ICollectionView view = CollectionViewSource.GetDefaultView(UserContactsList);
                view.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            }
        }

        private void RefreshUserContactsDeleteButtonIsenable()
        {
            List<MemberRepository> tmpMemberReposList = null;
            _appHelper.TBProxy.ListUITBMembers(0, out tmpMemberReposList);
            // A null member list leaves every contact's flag as it was.
            if (tmpMemberReposList == null)
                return;
            if (UserContactsList == null || UserContactsList.Count <= 0)
                return;
            foreach (UserContactRepository UserContact in UserContactsList)
            {
                if (UserContact == null)
                    continue;
                UserContact.IsEnableDeleteContact = "True";
                foreach (MemberRepository member in tmpMemberReposList)
                {
                    if (member == null)
                        continue;
                    if (UserContact.Email == member.EmailAddress && UserContact.Name == member.Name)
                    {
                        UserContact.IsEnableDeleteContact = "False";
                    }

                }

            }
        }

        /// <summary>
        /// True when the contact's address exactly equals a current member's EmailAddress or the
        /// login address. The comparison is ordinal and case-sensitive, and a null contact gives
        /// false.
        /// </summary>
        private bool IsInMembersList(UserContactRepository userContact)
        {
            bool isContact = false;
            if (userContact != null && _membersList != null)
            {
                foreach (MemberRepository item in _membersList)
                {
                    if (item != null && item.EmailAddress == userContact.Email)
                    {
                        isContact = true;
                        break;
                    }
                }
                if (userContact.Email == _loginEmailAddress)
                    isContact = true;
            }
            return isContact;
        }

        /// <summary>
        /// True when the address already appears among the stored contacts, by exact comparison.
        /// </summary>
        private bool IsInFreeMembersList(UserContactRepository userContact)
        {
            bool isContact = false;
            if (userContact != null && _userContactsList != null)
            {
                foreach (UserContactRepository item in _userContactsList)
                {
                    if (item != null && item.Email == userContact.Email)
                    {
                        isContact = true;
                        break;
                    }
                }
            }
            return isContact;
        }
        /// <summary>
        /// True when the address already appears among the online contacts, by exact comparison.
        /// </summary>
        private bool IsInOnlineContactList(UserContactRepository userContact)
        {
            bool isContact = false;
            if (userContact != null && _userContactsList != null)
            {
                foreach (UserContactRepository item in _oAuthContactsList)
                {
                    if (item != null && item.Email == userContact.Email)
                    {
                        isContact = true;
                        break;
                    }
                }
            }
            return isContact;
        }

        /// <summary>
        /// Trims both custom fields in place, then fails on an empty name, an empty address, or an
        /// address IsValidEmail rejects, checked in that order.
        /// </summary>
        private bool CreateMemberValidate()
        {
            bool result = true;
            _contactUserName = _contactUserName.Trim();
            _contactEmailAddress = _contactEmailAddress.Trim();

            if (_contactUserName == "")
            {
                result = false;
            }
            else if (_contactEmailAddress == "")
            {
                result = false;
            }
            else if (!IsValidEmail(_contactEmailAddress))
            {
                result = false;
            }
            return result;
        }

        private bool IsValidEmail(string email)
        {
            if (email != null)
                return Regex.IsMatch(email, @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,}|[0-9]{1,3})(\]?)$");
            return false;
        }

        #endregion contact

        #region verifycode

        /// <summary>
        /// Sends the confirmation through TBConfirm and then prepares the processing window. For
        /// add-in or SMTP it records the work item and shows the status window, then refreshes
        /// members and notifications. It returns TBConfirm's result whatever the later steps do.
        /// </summary>
        private TBMgrError TBConfirmAsync(dBWorkItem workItem, uiTBExchangeInfo exchangeInfo, String optionalVerificationCode)
        {
            TBMgrError tbError = TBMgrError.TBGUI_SUCCESS;
            _emailType = TBProxy.emailType.TB_EMAIL_CONFIRMATION;
            DistReq selectedDistributionMethod;
            tbError = _appHelper.TBProxy.TBConfirm(workItem, exchangeInfo, optionalVerificationCode);
            
            // Here the processing window is prepared after the proxy call, whereas the invite
            // paths prepare it before.
            selectedDistributionMethod = PrepareProcessingMessageWindow();
            if (selectedDistributionMethod == DistReq.TBDIST_OUTLOOKADDIN
                || selectedDistributionMethod == DistReq.TBDIST_SMTP)
            {
                if (workItem != null)
                {
                    // Stored for the status window, and only when a work item was given.
                    CureentWorkitemID = workItem.workItemId;
                }

                DisplayStatusWindow();
            }

            RefreshTBMemberRepositoryList();

            //Get TB repository list
            List<TBRepository> tmpTbReposList = null;
            _appHelper.TBProxy.GetAllTBRepositories(out tmpTbReposList);

            if (tmpTbReposList != null)
            {
                ObservableCollection<TBRepository> tbRepositories = new ObservableCollection<TBRepository>(tmpTbReposList);

                UpdateNotificationList(tbRepositories, null);

                if (this.NotificationsList != null && this.NotificationsList.Count > 0 && _appHelper.TBProductType == AppHelper.ProductType.I_AM_STAND_ALONE)
                {
                    HaveNotification = Visibility.Visible;
                }
            }

            return tbError;
        }
        #endregion verifycode

        private void AddMemDescriptionVisibilityChanged()
        {
            // _membersList is read directly here, so this must only run once the collection
            // exists.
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
            if (_foldersList != null && _foldersList.Count == 0)
            {
                AddFolderDescriptionVisibility = Visibility.Visible;
            }
            else
            {
                AddFolderDescriptionVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Refresh the member list with the members stored for this TB
        /// </summary>
        /// <returns>result</returns>
        public TBMgrError RefreshTBMemberRepositoryList()
        {
            TBMgrError tbError = TBMgrError.TBGUI_SUCCESS;
            List<MemberRepository> tmpMemberReposList = null;
            _memberReposList = new List<MemberRepository>();
            // A null result skips the merge, and the removal pass below then empties the list.
            _appHelper.TBProxy.ListUITBMembers(_ID, out tmpMemberReposList);

            //Update existing members and add the new ones
            if (tmpMemberReposList != null)
            {
                foreach (MemberRepository newMember in tmpMemberReposList)
                {
                    bool isFound = false;
                    if (_membersList != null)
                    {
                        foreach (MemberRepository existingMember in _membersList)
                        {
                            if (existingMember.IsMatch(newMember.UITbMember))
                            {
                                existingMember.Update(newMember);
                                isFound = true;
                                _memberReposList.Add(existingMember);
                                break;
                            }
                        }
                    }
                    if (!isFound)
                    {
                        _membersList.Add(newMember);
                    }
                }
            }

            //Remove the members that no longer exist
            if (_membersList != null)
            {
                // Runs backwards so RemoveAt does not shift entries that are still to be checked.
                for (int i = _membersList.Count - 1; i >= 0; i--)
                {
                    bool isStillMember = false;
                    if (tmpMemberReposList != null)
                    {
                        foreach (MemberRepository newMember in tmpMemberReposList)
                        {
                            if (newMember.IsMatch(_membersList[i].UITbMember))
                            {
                                isStillMember = true;
                            }
                        }
                    }
                    if (!isStillMember)
                    {
                        _membersList.RemoveAt(i);
                    }
                }
            }

            return tbError;
        }

        /// <summary>
        /// Calls RemoveAllEvents on the command-line, handshake, folder-update and folder-refresh
        /// publishers. The SMTP and sent-email publishers are cleared only when this view model's
        /// flags say it bound them.
        /// </summary>
        public void UnsubscirbeListeners()
        {
            if (_appHelper != null && _appHelper.TBEventService != null)
            {
                if (_appHelper.TBEventService.commandLineEventPublisher != null)
                {
                    _appHelper.TBEventService.commandLineEventPublisher.RemoveAllEvents();
                }
                if (_appHelper.TBEventService.handShakeEventPublisher != null)
                {
                    _appHelper.TBEventService.handShakeEventPublisher.RemoveAllEvents();
                }
                if (_appHelper.TBEventService.tbFolderUpdateEventPublisher != null)
                {
                    _appHelper.TBEventService.tbFolderUpdateEventPublisher.RemoveAllEvents();
                }
                if (_appHelper.TBEventService.folderRefreshEventPublisher != null)
                {
                    _appHelper.TBEventService.folderRefreshEventPublisher.RemoveAllEvents();
                }
                if (_appHelper.TBEventService.emailBySMTPEventPublisher != null && _isEmailBySMTPEvent)
                {
                    _appHelper.TBEventService.emailBySMTPEventPublisher.RemoveAllEvents();
                }
                if (_appHelper.TBEventService.sentEmailEventPublisher != null && _isSentEmailEvent)
                {
                    _appHelper.TBEventService.sentEmailEventPublisher.RemoveAllEvents();
                }
            }
        }

        /// <summary>
        /// For each publisher it first calls RemoveAllEvents and then adds this view model's
        /// handler, so repeated calls leave exactly one registration from this class. Both email
        /// publishers route to CloseCurrentWindow, and only when their flags are already set.
        /// </summary>
        public override void ResumeListeners()
        {
            base.ResumeListeners();

            if (_appHelper != null && _appHelper.TBEventService != null)
            {
                if (_appHelper.TBEventService.commandLineEventPublisher != null)
                {
                    _appHelper.TBEventService.commandLineEventPublisher.RemoveAllEvents();
                    _appHelper.TBEventService.commandLineEventPublisher.commandLineEvent += GetDesignatedNotifications;
                }
                if (_appHelper.TBEventService.handShakeEventPublisher != null)
                {
                    _appHelper.TBEventService.handShakeEventPublisher.RemoveAllEvents();
                    _appHelper.TBEventService.handShakeEventPublisher.HandshakeEvent += HandleHandshakeEvents;
                }
                if (_appHelper.TBEventService.tbFolderUpdateEventPublisher != null)
                {
                    _appHelper.TBEventService.tbFolderUpdateEventPublisher.RemoveAllEvents();
                    _appHelper.TBEventService.tbFolderUpdateEventPublisher.tbFolderUpdateEvent += OnTBFolderEvent;
                }
                if (_appHelper.TBEventService.folderRefreshEventPublisher != null)
                {
                    _appHelper.TBEventService.folderRefreshEventPublisher.RemoveAllEvents();
                    _appHelper.TBEventService.folderRefreshEventPublisher.FolderRefreshEvent += OnFolderRefreshEvent;
                }
                if (_appHelper.TBEventService.emailBySMTPEventPublisher != null && _isEmailBySMTPEvent)
                {
                    _appHelper.TBEventService.emailBySMTPEventPublisher.RemoveAllEvents();
                    _appHelper.TBEventService.emailBySMTPEventPublisher.emailBySMTPEvent += CloseCurrentWindow;
                    _isEmailBySMTPEvent = true;
                }
                if (_appHelper.TBEventService.sentEmailEventPublisher != null && _isSentEmailEvent)
                {
                    _appHelper.TBEventService.sentEmailEventPublisher.RemoveAllEvents();
                    _appHelper.TBEventService.sentEmailEventPublisher.sentEmailEvent += CloseCurrentWindow;
                    _isSentEmailEvent = true;
                }
            }
        }

        /// <summary>
        /// Adds to the plug-in's notification list only when the helper, the plug-in and its list
        /// all exist; otherwise it does nothing.
        /// </summary>
        private void AddThisNotificationToPluginNotificationList(NotificationRepository notification)
        {
            if (_appHelper == null || _appHelper.PlugIn == null || _appHelper.PlugIn.Notifications == null)
                return;

            _appHelper.PlugIn.Notifications.Add(notification);
        }

        /// <summary>
        /// On a handshake it merges the member list and rebuilds notifications. The badge can only
        /// be switched on here, never back off.
        /// </summary>
        public void HandleHandshakeEvents(object sender, HandshakeEventArgs e)
        {
            try
            {
                RefreshTBMemberRepositoryList();

                //Get TB repository list
                List<TBRepository> tmpTbReposList = null;
                _appHelper.TBProxy.GetAllTBRepositories(out tmpTbReposList);

                if (tmpTbReposList != null)
                {
                    ObservableCollection<TBRepository> tbRepositories = new ObservableCollection<TBRepository>(tmpTbReposList);

                    UpdateNotificationList(tbRepositories, null);

                    if (this.NotificationsList != null && this.NotificationsList.Count > 0 && _appHelper.TBProductType == AppHelper.ProductType.I_AM_STAND_ALONE)
                    {
                        HaveNotification = Visibility.Visible;
                    }
                }
            }
            catch (TBMException tbException)
            {
                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(tbException.ErrorMesg);
            }
        }

        /// <summary>
        /// Acts only when the event asks for a work-item check. It processes the shell work items,
        /// merges members, sets the badge on or off, and replaces the folder list with the proxy's
        /// current one.
        /// </summary>
        public void GetDesignatedNotifications(object sender, CommandLineEventArgs e)
        {
            try
            {
                if (e.isNeedToCheckWorkItems)
                {
                    HandleShellWorkItems(sender, e);
                    RefreshTBMemberRepositoryList();

                    //Get TB repository list
                    List<TBRepository> tmpTbReposList = null;
                    _appHelper.TBProxy.GetAllTBRepositories(out tmpTbReposList);

                    if (tmpTbReposList != null)
                    {
                        ObservableCollection<TBRepository> tbRepositories = new ObservableCollection<TBRepository>(tmpTbReposList);

                        UpdateNotificationList(tbRepositories, null);

                        if (this.NotificationsList != null && this.NotificationsList.Count > 0 && _appHelper.TBProductType == AppHelper.ProductType.I_AM_STAND_ALONE)
                        {
                            HaveNotification = Visibility.Visible;
                        }
                        else
                        {
                            HaveNotification = Visibility.Collapsed;
                        }
                    }

                    List<FolderRepository> tmpFolderReposList;
                    _appHelper.TBProxy.GetTBFolders(_ID, out tmpFolderReposList);
                    if (tmpFolderReposList != null)
                    {
                        // The replacement collection gets no sort description here, unlike the one
                        // UpdateFolderList builds.
                        FoldersList = new ObservableCollection<FolderRepository>(tmpFolderReposList);
                    }
                }
            }
            catch (TBMException tbException)
            {
                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(tbException.ErrorMesg);
            }
        }

        /// <summary>
        /// A refresh event reloads the whole folder list, including the sort and the folder prompt.
        /// </summary>
        private void OnFolderRefreshEvent(object from, FolderRefreshEventArgs args)
        {
            TcDebug.Start(null);
            UpdateFolderList();
            TcDebug.End((string)null);
        }

        private void OnTBFolderEvent(object from, TBFolderUpdateEventPublisher.FolderUpdateEventArgs args)
        {
            TcDebug.Start(null);

            // An id of 0 names no folder, so the event is only logged.
            if (args.tbFolderId == 0)
            {
                TcDebug.WriteLine("No folder provided - spurious notification (spot encryption maybe?)");
            }
            else
            {
                FolderRepository updatedFolder;
                try
                {
                    TcDebug.WriteLine("Get folder info");
                    // A TBMException from the lookup is treated the same as a folder that was not
                    // found.
                    _appHelper.TBProxy.GetTBFolderInfo(args.tbFolderId, out updatedFolder);
                }
                catch (TBMException)
                {
                    updatedFolder = null;
                }

                if (updatedFolder == null)
                {
                    TcDebug.WriteLine("Folder not found - can't be updated");
                }
                else
                {
                    TcDebug.WriteLine("Update folder in folder list");
                    // Finds the first folder with the same FullPath, skipping entries without one,
                    // and copies only its ConversionStatus. Other fields of the row are left as
                    // they were.
                    for (int i = 0; i < _foldersList.Count; i++)
                    {
                        if (_foldersList[i] == null || _foldersList[i].FullPath == null)
                            continue;

                        TcDebug.WriteLine(_foldersList[i].FullPath);
                        if (_foldersList[i].FullPath == updatedFolder.FullPath)
                        {
                            _foldersList[i].ConversionStatus = updatedFolder.ConversionStatus;
                            break;
                        }
                    }
                }
            }

            TcDebug.End((string)null);
        }

        #region Localizable strings region


        /// <summary>
        /// OK
        /// </summary>
        public string RES_Common_OK
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Button_OK");
            }
        }

        /// <summary>
        /// Cancel
        /// </summary>
        public string RES_Common_Cancel
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Button_Cancel");
            }
        }

        /// <summary>
        /// Sending invitation...
        /// </summary>
        public string RES_Welcome_Pending
        {
            get
            {
                // While the add-in is not loaded but the mail client is running, the prompt to
                // load the add-in takes priority over the sending text.
                if (!_appHelper.TBProxy.IsOutlookAddinRunning && _appHelper.TBProxy.IsOutlookRunning)
                    return _appHelper.LocalizationService.GetString("SendMail_Msg_LoadOutlookAddin");
                if (_emailType == TBProxy.emailType.TB_EMAIL_CONFIRMATION)
                    return _appHelper.LocalizationService.GetString("Common_Msg_SendingConfirmation");
                else
                    return _appHelper.LocalizationService.GetString("Common_Msg_SendingInvitation");
            }
        }

        /// <summary>
        /// Sent successfully!
        /// </summary>
        public string RES_Welcome_Success
        {
            get
            {
                // Chooses between confirmation and invitation wording from _emailType, which the
                // last send set.
                if (_emailType == TBProxy.emailType.TB_EMAIL_CONFIRMATION)
                    return _appHelper.LocalizationService.GetString("Common_Msg_ConfirmationSent");
                else
                    return _appHelper.LocalizationService.GetString("Common_Msg_InvitationSent");
            }
        }

        /// <summary>
        /// Send failed!
        /// </summary>
        public string RES_Welcome_Fail
        {
            get
            {
                // Same choice of wording as the success text, for a failed send.
                if (_emailType == TBProxy.emailType.TB_EMAIL_CONFIRMATION)
                    return _appHelper.LocalizationService.GetString("Common_Msg_ConfirmationNotSent");
                else
                    return _appHelper.LocalizationService.GetString("Common_Msg_InvitationNotSent");
            }
        }

        /// <summary>
        /// TB Manager
        /// </summary>
        public string RES_TBDetailWin_Title
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Window_Title");
            }
        }

        /// <summary>
        /// TB
        /// </summary>
        public string RES_TBDetailWin_Label_TB
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Label_TB");
            }
        }

        /// <summary>
        /// Your TB
        /// </summary>
        public string RES_Nav_YourTB
        {
            get
            {
                return _appHelper.LocalizationService.GetString("HomeUC_Button_YourTB");
            }
            // The empty setter discards values written by a binding, so the text always comes from
            // the localization service.
            set { }
        }
        /// <summary>
        /// Home
        /// </summary>
        public string RES_Nav_Home
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_NavHyperL_Home");
            }
            // The empty setter discards values written by a binding.
            set { }
        }
        /// <summary>
        /// TB Name
        /// </summary>
        public string RES_TBDetailsUC_Label_TBName
        {
            get
            {
                return _appHelper.LocalizationService.GetString("TBDetailsUC_Label_TBName");
            }
        }

        /// <summary>
        /// Click into the TB name text field to rename
        /// </summary>
        public string RES_TBDetailsUC_ToolTip_TBName
        {
            get
            {
                return _appHelper.LocalizationService.GetString("TBDetailsUC_ToolTip_TBName");
            }
        }

        /// <summary>
        /// Members (label)
        /// </summary>
        public string RES_TBDetailsUC_Label_Members
        {
            get
            {
                // The members label reads the localization key of the add-member button.
                return _appHelper.LocalizationService.GetString("SelectContactWin_Button_AddMem");
            }
        }

        /// <summary>
        /// Folders
        /// </summary>
        public string RES_TBDetailsUC_Label_Folders
        {
            get
            {
                return _appHelper.LocalizationService.GetString("NewTBUC_Label_AddFolders");
            }
        }

        /// <summary>
        /// Notifications
        /// </summary>
        public string RES_TBDetailsUC_Label_Notifications
        {
            get
            {
                return _appHelper.LocalizationService.GetString("TBDetailsUC_Label_Notifications");
            }
        }

        /// <summary>
        /// Pending...
        /// </summary>
        public string RES_TBDetailsUC_Text_Pending
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Text_Pending");
            }
        }

        /// <summary>
        /// Invited
        /// </summary>
        public string RES_TBDetailsUC_Text_Invited
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Text_Invited");
            }
        }

        /// <summary>
        /// Accepted
        /// </summary>
        public string RES_TBDetailsUC_Text_Accepted
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Text_Accepted");
            }
        }

        /// <summary>
        /// Confirmed
        /// </summary>
        public string RES_TBDetailsUC_Text_Confirmed
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Text_Confirmed");
            }
        }

        /// <summary>
        /// Verified
        /// </summary>
        public string RES_TBDetailsUC_Text_Verified
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Text_Verified");
            }
        }

        /// <summary>
        /// ReInvite
        /// </summary>
        public string RES_TBDetailsUC_Content_Reinvited
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Content_Reinvite");
            }
        }

        /// <summary>
        /// Confirm
        /// </summary>
        public string RES_TBDetailsUC_Content_Confirm
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Content_Confirm");
            }
        }

        /// <summary>
        /// Verify
        /// </summary>
        public string RES_TBDetailsUC_Content_Verify
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Content_Verify");
            }
        }

        /// <summary>
        /// Encrypted
        /// </summary>
        public string RES_TBDetailsUC_Text_Encrypted
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Text_Encrypted");
            }
        }

        /// <summary>
        /// Encrypting...
        /// </summary>
        public string RES_TBDetailsUC_Text_Encrypting
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Text_Encrypting");
            }
        }

        /// <summary>
        /// Canceled
        /// </summary>
        public string RES_TBDetailsUC_Text_Canceled
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Text_Canceled");
            }
        }

        /// <summary>
        /// OK
        /// </summary>
        public string RES_VerifyWin_Button_OK
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Button_OK");
            }
        }

        /// <summary>
        /// Cancel
        /// </summary>
        public string RES_VerifyWin_Button_Cancel
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Button_Cancel");
            }
        }

        /// <summary>
        /// verify
        /// </summary>
        public string RES_VerifyWin_Title
        {
            get
            {
                return _appHelper.LocalizationService.GetString("VerifyWin_Title");
            }
        }

        /// <summary>
        /// To verify, contact person via phone and ask for the verification code.
        /// </summary>
        public string RES_VerifyWin_Textblock_PromptVerifyCode
        {
            get
            {
                return _appHelper.LocalizationService.GetString("VerifyWin_Textblock_PromptVerifyCode");
            }
        }

        /// <summary>
        /// Verification code:
        /// </summary>
        public string RES_VerifyWin_Textblock_VerifyCode
        {
            get
            {
                return _appHelper.LocalizationService.GetString("InviteeVerifyWin_Textblock_VerifyCode");
            }
        }

        /// <summary>
        /// OK
        /// </summary>
        public string RES_InviteeVerifyWin_Button_OK
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Button_OK");
            }
        }

        /// <summary>
        /// SelectMembersButton
        /// </summary>
        public string RES_SelectContactWin_Title
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Label_AddMembers");
            }
        }
        /// <summary>
        /// ToolTip_search
        /// </summary>
        public string RES_SelectContactWin_ToolTip_Search
        {
            get
            {
                return _appHelper.LocalizationService.GetString("SelectContactWin_ToolTip_Search");
            }
        }

        /// <summary>
        /// SelectMembersButton
        /// </summary>
        public string RES_SelectContactWin_Label_Members
        {
            get
            {
                return _appHelper.LocalizationService.GetString("HomeUC_Button_Members");
            }
        }

        /// <summary>
        /// Contacts
        /// </summary>
        public string RES_SelectContactWin_Label_Contacts
        {
            get
            {
                return _appHelper.LocalizationService.GetString("SelectContactWin_Label_Contacts");
            }
        }

        /// <summary>
        /// GetContacts
        /// </summary>
        public string RES_SelectContactWin_Button_GetContacts
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Label_ImportContacts");
            }
        }

        /// <summary>
        /// Or,addanew member: 
        /// </summary>
        public string RES_SelectContactWin_Label_Addmember
        {
            get
            {
                return _appHelper.LocalizationService.GetString("SelectMemWin_Label_CreateMember");
            }
        }
        /// <summary>
        /// ToolTip_Name
        /// </summary>
        public string RES_SelectContactWin_ToolTip_Name
        {
            get
            {
                return _appHelper.LocalizationService.GetString("SelectContactWin_ToolTip_Name");
            }
        }
        /// <summary>
        /// ToolTip_Email
        /// </summary>
        public string RES_SelectContactWin_ToolTip_Email
        {
            get
            {
                return _appHelper.LocalizationService.GetString("SelectContactWin_ToolTip_Email");
            }
        }
        /// <summary>
        /// CreateNewMemberButton
        /// </summary>
        public string RES_SelectContactWin_Button_CreateNewMem
        {
            get
            {
                return _appHelper.LocalizationService.GetString("SelectContactWin_Button_CreateNewMem");
            }
        }

        /// <summary>
        /// AddMemberButton
        /// </summary>
        public string RES_SelectContactWin_Button_AddMem
        {
            get
            {
                return _appHelper.LocalizationService.GetString("SelectContactWin_Button_AddMem");
            }
        }
        
        /// <summary>
        /// CancelButton
        /// </summary>
        public string RES_SelectContactWin_Button_Cancel
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Button_Cancel");
            }
        }
        #endregion // MAdd member
        
        /// <summary>
        /// SelectMembersButton
        /// </summary>
        public string RES_SelectMemberWin_Title
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Label_AddMembers");
            }
        }

        /// <summary>
        /// ToolTip_search
        /// </summary>
        public string RES_SelectMemberWin_ToolTip_Search
        {
            get
            {
                return _appHelper.LocalizationService.GetString("SelectContactWin_ToolTip_Search");
            }
        }

        /// <summary>
        /// SelectMembersButton
        /// </summary>
        public string RES_SelectMemberWin_Label_Members
        {
            get
            {
                return _appHelper.LocalizationService.GetString("HomeUC_Button_Members");
            }
        }

        /// <summary>
        /// Or,addanew member: 
        /// </summary>
        public string RES_SelectMemberWin_Label_Addmember
        {
            get
            {
                return _appHelper.LocalizationService.GetString("SelectMemWin_Label_CreateMember");
            }
        }
        /// <summary>
        /// ToolTip_Name
        /// </summary>
        public string RES_SelectMemberWin_ToolTip_Name
        {
            get
            {
                return _appHelper.LocalizationService.GetString("SelectContactWin_ToolTip_Name");
            }
        }
        /// <summary>
        /// ToolTip_Email
        /// </summary>
        public string RES_SelectMemberWin_ToolTip_Email
        {
            get
            {
                return _appHelper.LocalizationService.GetString("SelectContactWin_ToolTip_Email");
            }
        }
        /// <summary>
        /// CreateNewMemberButton
        /// </summary>
        public string RES_SelectMemberWin_Button_CreateNewMem
        {
            get
            {
                return _appHelper.LocalizationService.GetString("SelectContactWin_Button_CreateNewMem");
            }
        }

        /// <summary>
        /// AddMemberButton
        /// </summary>
        public string RES_SelectMemberWin_Button_AddMem
        {
            get
            {
                return _appHelper.LocalizationService.GetString("SelectContactWin_Button_AddMem");
            }
        }
        
        /// <summary>
        /// CancelButton
        /// </summary>
        public string RES_SelectMemberWin_Button_Cancel
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Button_Cancel");
            }
        }

        /// <summary>
        /// You don't have any member in the TB yet, please add your first TB member:
        /// </summary>
        public string RES_NewTBUC_Prompt_AddMember
        {
            get
            {
                return _appHelper.LocalizationService.GetString("NewTBUC_Prompt_AddMember");
            }
        }

        /// <summary>
        /// You don't have any folder in the TB yet, please add your first TB folder:
        /// </summary>
        public string RES_NewTBUC_Prompt_AddFolder
        {
            get
            {
                return _appHelper.LocalizationService.GetString("NewTBUC_Prompt_AddFolder");
            }
        }

        public string RES_TBDetailWin_CurrentPageName
        {
            // Page name for navigation history, read from the localization service on each get.
            get { return _appHelper.LocalizationService.GetString("MemberDetailWin_NavHistory_MemDetails"); }
        }


        #endregion // Localizable strings region

        #region Clean up operation

        protected override void OnClose()
        {
            base.OnClose();
        }
       
        #endregion // Clean up operation

        /// <summary>
        /// Removes a member after confirmation (skipped when confirmations are off). Confirmed or
        /// Verified members go through DeleteFullyEnrolledMember with this TB and the member list.
        /// Other members are removed by their userId, together with any pending work item, and then
        /// dropped locally.
        /// </summary>
        private void DeleteMemberBucketThree(object member)
        {
            bool result = true;
            _appHelper.TBProxy.GetMessageBoxConfirmationSetting(out _doNotShowConfirmationMessages);

            try
            {
                if (member is MemberRepository)
                {
                    bool isEnableConfirm = false;
                    MemberRepository memberrepo = (MemberRepository)member;

                    if (memberrepo.Status == MemberStatus.Confirmed || memberrepo.Status == MemberStatus.Verified)
                    {
                        isEnableConfirm = true;
                    }

                    if (isEnableConfirm)
                    {
                        if (!_doNotShowConfirmationMessages)
                        {
                            String confirmMsg = _appHelper.LocalizationService.GetString("DeleteComfirmedMemberWarning");
                            // The member's name replaces %1 in the localized warning.
                            confirmMsg = confirmMsg.Replace("%1", memberrepo.Name);
                            _appHelper.CurrentVM = this;
                            result = _appHelper.MesgBox.ShowConfirmation(confirmMsg);
                        }
                        if (result)
                        {
                            DeleteFullyEnrolledMember(member, tb, _membersList);
                        }
                    }
                    else
                    {                        
                       if(!_doNotShowConfirmationMessages)
                       {
                            String confirmMsg = _appHelper.LocalizationService.GetString("TBDetailVM_ErrMsg_SureDelMem");
                            confirmMsg = confirmMsg.Replace("%1", memberrepo.Name);
                            _appHelper.CurrentVM = this;
                            result = _appHelper.MesgBox.ShowConfirmation(confirmMsg);
                       }

                        if (result)
                        {
                            // RemoveMembers takes an array of user ids, so the single id is
                            // wrapped in a one-element array.
                            long[] userID = new long[1];
                            
                            // A member without UITbMember has no user id, so nothing is removed on
                            // the server or from the list.
                            if (memberrepo.UITbMember != null)
                            {
                                userID[0] = memberrepo.UITbMember.userId;

                                _appHelper.TBProxy.RemoveMembers(_ID, userID);
                                if (memberrepo.UITbMember.workItem != null)
                                {
                                    // The pending work item is removed after the member, and only
                                    // when one exists.
                                    _appHelper.TBProxy.RemoveWorkItem(memberrepo.UITbMember.workItem.workItemId);
                                }
                                _membersList.Remove((MemberRepository)member);
                            }
                        }
                    }
                }
                // Recomputed after success here and after failure in the catch, so the
                // empty-members prompt matches the list.
                AddMemDescriptionVisibilityChanged();
            }
            catch (TBMException tbException)
            {
                AddMemDescriptionVisibilityChanged();
                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(tbException.ErrorMesg);
            }
        }

    }
}
