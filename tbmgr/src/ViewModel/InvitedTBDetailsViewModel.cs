/*
 * Shows and edits one trust boundary, which OnLoadVM reads from a TBRepository: its name, its
 * owner and its folders, fetched through TBProxy and sorted by DirectoryName. OnLoadVM must run
 * first, because it sets _ID, which every later proxy call uses, and _originalName, which
 * SaveTBName compares against. Folder-refresh and folder-update events rebuild the folder list
 * from the proxy. The commands add or remove folders, delete the whole boundary or rename it, with
 * optional confirmation and on-demand Windows authentication first. The RES_ properties give the
 * view localized strings, looked up again on each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Collections.ObjectModel;

using tbmgr.Common;
using tbmgr.Model;

using tbmgr.Service;
using tbmgr.Exceptions;

// UI bits...
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;

namespace tbmgr.ViewModel
{
    /// <summary>
    /// Registers itself as AppHelper.CurrentVM when built, and hooks two AppHelper event
    /// publishers. It clears all of their handlers first, so only one set of its handlers stays
    /// attached.
    /// </summary>
    public class InvitedTBDetailsViewModel : ViewModelBase
    {
        #region VARS

        /// <summary>
        /// Boundary id copied from the TBRepository in OnLoadVM. It stays 0 if no repository was
        /// ever loaded.
        /// </summary>
        private long _ID;
        private string _name;
        private string _ownerName;
        /// <summary>
        /// Last name known to be stored for this boundary. SaveTBName renames only when the trimmed
        /// name differs from this value, and updates it only after a successful rename.
        /// </summary>
        private string _originalName = string.Empty;
        /// <summary>
        /// Bound folder collection. Each refresh replaces the whole instance rather than editing it
        /// in place.
        /// </summary>
        private ObservableCollection<FolderRepository> _foldersList;
        private ICommand _addFolderCommand;
        private ICommand _deleteFolderCommand;
        private ICommand _deleteTBCommand;
        private ICommand _enterCommand;
        private ICommand _saveTBNameCommand;
        /// <summary>
        /// Written only by AddFolderDescriptionVisibilityChanged.
        /// </summary>
        private Visibility _AddFolderDescriptionVisibility;
        /// <summary>
        /// The getter recomputes this field from the product type on every read, so a value given
        /// to the setter is replaced on the next get.
        /// </summary>
        private Visibility _btnOpenVisibility;
        /// <summary>
        /// Read again from the proxy before each confirmation prompt, so a setting changed
        /// elsewhere takes effect at once.
        /// </summary>
        private bool _doNotShowConfirmationMessages;
        #endregion VARS

        #region CONSTRUCTORS
        /// <summary>
        /// Registers as the current view model but loads nothing. OnLoadVM must be called before
        /// the commands can act on a boundary.
        /// </summary>
        public InvitedTBDetailsViewModel(AppHelper appHelper)
            : base(appHelper, ListenerType.CommandLineListener)
        {
            if (_appHelper != null)
            {
                _appHelper.CurrentVM = this;
            }

        }

        /// <summary>
        /// Same as the one-argument constructor, then loads at once from the given object, which
        /// should be a TBRepository.
        /// </summary>
        public InvitedTBDetailsViewModel(AppHelper appHelper, Object o)
            : base(appHelper, ListenerType.CommandLineListener)
        {
            if (_appHelper != null)
            {
                _appHelper.CurrentVM = this;
            }

            OnLoadVM(o);
        }
        #endregion CONSTRUCTORS

        #region LIFECYCLE_EVENTS
        /// <summary>
        /// A null object or one that is not a TBRepository raises TBMException. Only TBMException
        /// is caught here; its message is shown and the exception does not leave this method, so
        /// constructing the view model does not throw for it. Other exception types pass through.
        /// </summary>
        public override void OnLoadVM(object o)
        {
            try
            {
                base.OnLoadVM(o);

                if (o == null)
                {
                    throw new TBMException(TBMgrError.TBGUI_INVALID_PARAMETER, _appHelper.ProductName);
                }

                // expecting TBRepository here...
                if (o is TBRepository)
                {
                    _appHelper.TBProxy.GetMessageBoxConfirmationSetting(out _doNotShowConfirmationMessages);

                    TBRepository tb = (TBRepository)o;
                    _ID = tb.ID;
                    _name = tb.Name;
                    // Snapshot kept for SaveTBName to compare edits against.
                    _originalName = _name;
                    _ownerName = tb.OwnerName;

                    //
                    //  fill in the folderlist...
                    //
                    List<FolderRepository> folders;
                    // When the proxy returns null folders, _foldersList keeps its previous value,
                    // which is null on a first load.
                    _appHelper.TBProxy.GetTBFolders(_ID, out folders);
                    if (folders != null)
                    {
                        _foldersList = new ObservableCollection<FolderRepository>(folders);
                        // The default view belongs to this one collection instance, so each new
                        // collection needs its own sort description.
                        ICollectionView _foldersView = CollectionViewSource.GetDefaultView(_foldersList);
                        _foldersView.SortDescriptions.Add(new SortDescription("DirectoryName", ListSortDirection.Ascending));
                    }

                    // RemoveAllEvents clears every handler on the publisher, not just this view
                    // model's, before subscribing. Repeated loads therefore never attach a handler
                    // twice.
                    if (_appHelper.TBEventService.folderRefreshEventPublisher != null)
                    {
                        _appHelper.TBEventService.folderRefreshEventPublisher.RemoveAllEvents();
                        _appHelper.TBEventService.folderRefreshEventPublisher.FolderRefreshEvent += OnFolderRefreshEvent;

                    }
                    if (_appHelper.TBEventService.tbFolderUpdateEventPublisher != null)
                    {
                        _appHelper.TBEventService.tbFolderUpdateEventPublisher.RemoveAllEvents();
                        _appHelper.TBEventService.tbFolderUpdateEventPublisher.tbFolderUpdateEvent += OnTBFolderEvent;
                    }

                    // Do not show this section if there are no notifications
                    HaveNotification = Visibility.Collapsed;
                    // Notifications start hidden and empty. They are shown only by the stand-alone
                    // check further down.
                    NotificationsList = null;

                    List<MemberRepository> memberList = null;
                    // Collects only members whose Name equals this boundary's name and whose TBID
                    // equals _ID. Both must match.
                    _appHelper.TBProxy.ListUITBMembers(0, out memberList);
                    List<MemberRepository> members = new List<MemberRepository>();

                    if (memberList != null && memberList.Count > 0)
                    {
                        foreach (MemberRepository mem in memberList)
                        {
                            if (mem.Name == _name && mem.TBID == _ID)
                            {
                                members.Add(mem);
                            }
                        }

                        // The repository list and the notification update are fetched only when at
                        // least one member matched.
                        if (members != null && members.Count > 0)
                        {
                            List<TBRepository> tbrepos = null;
                            _appHelper.TBProxy.GetAllTBRepositories(out tbrepos);

                            if (tbrepos != null)
                            {
                                ObservableCollection<TBRepository> observableRepos =
                                    new ObservableCollection<TBRepository>(tbrepos);

                                UpdateNotificationList(observableRepos, null);
                            }

                            // Update notifications if this is a stand-alone laptop and there any notifications
                            if (NotificationsList == null)
                            {
                                // Returning here skips only the visibility step; nothing else
                                // remains to run.
                                return;
                            }
                            // Notifications become visible only on a stand-alone product with at
                            // least one entry, so a non-empty list stays hidden on other product
                            // types.
                            if (NotificationsList.Count > 0 && _appHelper.TBProductType == AppHelper.ProductType.I_AM_STAND_ALONE)
                            {
                                HaveNotification = Visibility.Visible;
                            }
                        }
                    }
                }
                else
                {
                    throw new TBMException(TBMgrError.TBGUI_INVALID_PARAMETER, _appHelper.ProductName);
                }
            }
            catch (TBMException ex)
            {
                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(ex.ErrorMesg);
            }

        }
        #endregion LIFECYCLE_EVENTS

        #region PROPERTIES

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

        /// <summary>
        /// Visible only when the list exists and is empty. A null list counts as "has content" and
        /// collapses the hint, so with 0 folders it is Visible and with null or 3 folders it is
        /// Collapsed.
        /// </summary>
        void AddFolderDescriptionVisibilityChanged()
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

        // To view folder from invitee laptop in the TW Manager
        public Visibility btnOpenVisibility
        {
            get
            {
                // Driven only by product type: stand-alone gives Visible, any other type gives
                // Collapsed.
                if (_appHelper.TBProductType == AppHelper.ProductType.I_AM_STAND_ALONE)
                {
                    _btnOpenVisibility = Visibility.Visible;
                }
                else
                {
                    _btnOpenVisibility = Visibility.Collapsed;
                }
                return _btnOpenVisibility;
            }
            set
            {
                _btnOpenVisibility = value;
                OnPropertyChanged("btnOpenVisibility");
            }
        }

        /// <summary>
        /// Re-attaches the folder handlers after UnsubscirbeListeners. Each publisher is cleared
        /// first, so calling this more than once still leaves a single handler per event.
        /// </summary>
        public override void ResumeListeners()
        {
            base.ResumeListeners();

            // events for listening
            if (_appHelper != null && _appHelper.TBEventService != null)
            {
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
            }

        }

        /// <summary>
        /// Clears every handler on all four publishers, including the command-line and handshake
        /// ones. Of these four, this class's own ResumeListeners re-subscribes only the two folder
        /// publishers.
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
            }
        }

        /// <summary>
        /// Rebuilds the collection from the proxy, sorts its default view and publishes it through
        /// FoldersList. If the proxy returns null or throws, the list shown stays as it was,
        /// because every exception is swallowed.
        /// </summary>
        public void RefreshFolderList()
        {
            try
            {
                List<FolderRepository> folders;
                _appHelper.TBProxy.GetTBFolders(_ID, out folders);
                if (folders != null)
                {
                    ObservableCollection<FolderRepository> foldersList = null;
                    foldersList = new ObservableCollection<FolderRepository>(folders);
                    ICollectionView _foldersView = CollectionViewSource.GetDefaultView(foldersList);
                    _foldersView.SortDescriptions.Add(new SortDescription("DirectoryName", ListSortDirection.Ascending));

                    // Going through the property raises PropertyChanged, so bindings move to the
                    // new, already-sorted instance.
                    FoldersList = foldersList;
                }
            }
            catch
            {
            }
        }

        #endregion PROPERTIES

        #region EVENT_HANDLERS/CALLBACKS

        private void OnFolderRefreshEvent(object from, FolderRefreshEventArgs args)
        {
            TcDebug.Start();

            RefreshFolderList();

            TcDebug.End();
        }

        /// <summary>
        /// Reloads the folder list and, when the event names a folder, copies that folder's latest
        /// ConversionStatus from GetTBFolderInfo into the matching entry before publishing the
        /// list. Any exception leaves the displayed list untouched.
        /// </summary>
        private void OnTBFolderEvent
                    (
                        object from,
                        TBFolderUpdateEventPublisher.FolderUpdateEventArgs args
                    )
        {
            try
            {
                //
                //  refresh the folders...
                //
                List<FolderRepository> folders;
                ObservableCollection<FolderRepository> foldersList = null;

                _appHelper.TBProxy.GetTBFolders(_ID, out folders);
                if (folders != null)
                {
                    foldersList = new ObservableCollection<FolderRepository>(folders);
                    ICollectionView _foldersView = CollectionViewSource.GetDefaultView(foldersList);
                    _foldersView.SortDescriptions.Add(new SortDescription("DirectoryName", ListSortDirection.Ascending));
                }

                // An id of 0 returns before the assignment below, so the list just read is
                // discarded and the display is not replaced.
                if (args.tbFolderId == 0)
                {
                    return;
                }

                // update the progress value
                FolderRepository tmpFolder;
                // A failure to fetch this one folder's info is treated as "no update". The
                // reloaded list is still published.
                try
                {
                    _appHelper.TBProxy.GetTBFolderInfo(args.tbFolderId, out tmpFolder);
                }
                catch
                {
                    tmpFolder = null;
                }
                if (tmpFolder != null)
                {
                    for (int i = 0; i < foldersList.Count; i++)
                    {
                        // Matches on FullPath, and only the first match is updated. For example,
                        // an event for folder 7 whose FullPath equals entry 2's path copies status
                        // into entry 2 only.
                        if (foldersList[i].FullPath == tmpFolder.FullPath)
                        {
                            foldersList[i].ConversionStatus = tmpFolder.ConversionStatus;
                            break;
                        }
                    }
                }
                FoldersList = foldersList;
            }
            catch
            {
            }
        }

        #endregion EVENT_HANDLERS/CALLBACKS

        #region COMMANDS

        public ICommand AddFolderCommand
        {
            get
            {
                if (_addFolderCommand == null)
                {
                    // Created once on first access and reused afterwards, and likewise for the
                    // other commands.
                    _addFolderCommand = new CommandBase((o) => DoAddFolder());
                }
                return _addFolderCommand;
            }
        }

        /// <summary>
        /// The folder handlers are detached while AppHelper.AddFolder works on the collection, so
        /// folder events raised during the add do not run OnTBFolderEvent or OnFolderRefreshEvent.
        /// Listeners are restored afterwards and the list is reloaded from the proxy.
        /// </summary>
        private void DoAddFolder()
        {
            UnsubscirbeListeners();
            ObservableCollection<FolderRepository> tmpColl = _foldersList;
            // Passed by ref, so AddFolder may hand back a different collection. Whatever comes
            // back is republished.
            _appHelper.AddFolder(_ID, ref tmpColl);
            FoldersList = tmpColl;
            ResumeListeners();
            // Computed from the collection AddFolder returned, before the final reload replaces
            // it.
            AddFolderDescriptionVisibilityChanged();
            RefreshFolderList();
        }

        public ICommand DeleteFolderCommand
        {
            get
            {
                if (_deleteFolderCommand == null)
                {
                    _deleteFolderCommand = new CommandBase((o) => DeleteFolder(o));
                }
                return _deleteFolderCommand;
            }
        }

        /// <summary>
        /// Asks for confirmation unless the stored setting suppresses it, then removes one folder
        /// by its FullPath and reloads the list. A parameter that is not a FolderRepository does
        /// nothing after confirmation. Only TBMException is caught and shown.
        /// </summary>
        private void DeleteFolder(object folder)
        {

            bool confirmation = true;

            _appHelper.TBProxy.GetMessageBoxConfirmationSetting(out _doNotShowConfirmationMessages);
            if (_doNotShowConfirmationMessages != true)
            {
                _appHelper.CurrentVM = this;
                confirmation = _appHelper.MesgBox.ShowConfirmation
                    (
                        _appHelper.LocalizationService.GetString("TBDetailVM_ErrMsg_SureRemoveFolder")
                    );
            }

            if (confirmation)
            {
                try
                {
                    if (folder is FolderRepository)
                    {
                        // Removal is aborted only when the returned flag is 1 and authentication
                        // failed. Any other flag value proceeds whatever IsAuthenticated is.
                        int IsNeedAuthentication = 0;
                        bool IsAuthenticated = _appHelper.WindowsAuthenticationOnDemand(out IsNeedAuthentication);
                        if (IsNeedAuthentication == 1)
                        {
                            if (!IsAuthenticated)
                                return;
                        }

                        FolderRepository temp = (FolderRepository)folder;

                        string[] paths = new string[1];
                        // RemoveTBFolders takes an array of paths; here it always holds exactly
                        // one.
                        paths[0] = temp.FullPath;

                        //
                        //  remove this folder from the trust boundary
                        //
                        _appHelper.TBProxy.RemoveTBFolders(paths);

                        RefreshFolderList();
                    }
                }
                catch (TBMException mExp)
                {
                    _appHelper.CurrentVM = this;
                    _appHelper.MesgBox.Show(mExp.ErrorMesg);
                }
            }
        }

        public ICommand DeleteTBCommand
        {
            get
            {
                if (_deleteTBCommand == null)
                {
                    _deleteTBCommand = new CommandBase((o) => DeleteTB());
                }
                return _deleteTBCommand;
            }
        }

        /// <summary>
        /// Deletes the whole boundary after optional confirmation. It then navigates to the
        /// boundary list, since this detail view no longer has a boundary to show.
        /// </summary>
        private void DeleteTB()
        {
            try
            {
                bool confirmation = true;

                _appHelper.TBProxy.GetMessageBoxConfirmationSetting(out _doNotShowConfirmationMessages);
                if (_doNotShowConfirmationMessages != true)
                {
                    _appHelper.CurrentVM = this;
                    confirmation
                    = _appHelper.MesgBox.ShowConfirmation
                        (
                            _appHelper.LocalizationService.GetString("TBDetailVM_Msg_DelTB")
                        );
                }

                if (confirmation)
                {
                    int IsNeedAuthentication = 0;
                    bool IsAuthenticated = _appHelper.WindowsAuthenticationOnDemand(out IsNeedAuthentication);
                    // Both branches return when IsAuthenticated is false. Here, unlike in
                    // DeleteFolder, the need flag does not change the outcome.
                    if (IsNeedAuthentication == 1)
                    {
                        if (!IsAuthenticated)
                            return;
                    }
                    else
                    {
                        if (!IsAuthenticated)
                            return;
                    }

                    _appHelper.TBProxy.RemoveTrustBoundaries(_ID);
                    // Reached only if RemoveTrustBoundaries returned without throwing. A
                    // TBMException skips navigation and shows its message instead.
                    _appHelper.NavTo(AppHelper.ViewID.TBList, null, true);// Changing to TB List as this is within the scope of invited Details window
                }
            }
            catch (TBMException ex)
            {
                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(ex.ErrorMesg);
            }
        }

        public ICommand PressEnterCommand
        {
            get
            {
                if (_enterCommand == null)
                {
                    _enterCommand = new CommandBase((o) => PressEnterKey(o));
                }
                return _enterCommand;
            }
        }

        /// <summary>
        /// Acts only when the command parameter is this view model, calling WinIdle.SendTab twice.
        /// Any other parameter does nothing.
        /// </summary>
        private void PressEnterKey(object sender)
        {
            if (sender is InvitedTBDetailsViewModel)
            {
                WinIdle.SendTab();
                WinIdle.SendTab();
            }
        }

        public ICommand SaveTBNameCommand
        {
            get
            {
                if (_saveTBNameCommand == null)
                {
                    _saveTBNameCommand = new CommandBase((o) => SaveTBName());
                }
                return _saveTBNameCommand;
            }
        }

        /// <summary>
        /// Trims the name, then renames only when it is non-empty and differs from _originalName.
        /// For example, "  Docs " becomes "Docs"; if _originalName is "Docs" nothing is sent, and
        /// if it is "Files" a rename to "Docs" is attempted.
        /// </summary>
        private void SaveTBName()
        {
            // Remove any leading or trailing spaces
            Name = _name.Trim();

            if (_name != string.Empty && _name != _originalName)
            {
                TBMgrError err = TBMgrError.TBGUI_SUCCESS;
                // On any result other than TBGUI_SUCCESS, _originalName is left unchanged, so the
                // next save tries the rename again.
                err = _appHelper.TBProxy.RenameTrustBoundary(_ID, _name);
                if (err == TBMgrError.TBGUI_SUCCESS)
                {
                    _originalName = _name;
                }
            }
            else
            {
                if (_name == string.Empty)
                {
                    // An empty name after trimming reverts to the last saved name. It is written
                    // to the field directly, so no PropertyChanged is raised for this change.
                    _name = _originalName;
                }
                else
                {
                    if (_name != _originalName)
                    {
                        _appHelper.CurrentVM = this;
                        _appHelper.MesgBox.Show
                        (_appHelper.LocalizationService.GetString("TBDetailVM_ErrMsg_InvalidTBName"));
                    }
                }

            }
        }

        #endregion COMMANDS

        #region WIN-TABBING RES_ strings
        /// <summary>
        /// Each RES_ property looks up its localization key again on every read, so it follows the
        /// current language of LocalizationService.
        /// </summary>
        public string RES_InvitedTBDetailsWin_Title
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Window_Title");
            }
        }
        public string RES_InvitedTBDetailsWin_Label_TB
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Label_TB");
            }
        }
        /// <summary>
        /// The setter discards any value, so a two-way binding cannot change the text.
        /// </summary>
        public string RES_Nav_YourTB
        {
            get
            {
                return _appHelper.LocalizationService.GetString("HomeUC_Button_YourTB");
            }
            set
            {
            }
        }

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
        public string RES_InvitedTBDetailsUC_Label_TBName
        {
            get
            {
                return _appHelper.LocalizationService.GetString("TBDetailsUC_Label_TBName");
            }
        }
        public string RES_InvitedTBDetailsUC_ToolTip_TBName
        {
            get
            {
                return _appHelper.LocalizationService.GetString("TBDetailsUC_ToolTip_TBName");
            }
        }
        public string RES_InvitedTBDetailsUC_Label_OwnerName
        {
            get
            {
                return _appHelper.LocalizationService.GetString("InvitedTBDetailsWin_Label_OwnerName");
            }
        }
        public string RES_InvitedTBDetailsUC_Label_Folders
        {
            get
            {
                return _appHelper.LocalizationService.GetString("NewTBUC_Label_AddFolders");
            }
        }
        public string RES_InvitedTBDetailsUC_Label_Notifications
        {
            get
            {
                return _appHelper.LocalizationService.GetString("TBDetailsUC_Label_Notifications");
            }
        }
        public string RES_InvitedTBDetailsUC_Text_Encrypted
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Text_Encrypted");

            }
        }

        public string RES_InvitedTBDetailsUC_Text_Encrypting
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Text_Encrypting");
            }
        }

        public string RES_InvitedTBDetailsUC_Text_Canceled
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Text_Canceled");
            }
        }

        /// <summary>
        /// Reads its text from a key in the member-detail resource group.
        /// </summary>
        public string RES_InvitedTBDetailWin_CurrentPageName
        {
            get
            {
                return _appHelper.LocalizationService.GetString("MemberDetailWin_NavHistory_MemDetails");
            }
        }
        #endregion WIN-TABBING RES_ strings

        /// <summary>
        /// Only delegates to the base class. The folder handlers attached here are not detached by
        /// this override.
        /// </summary>
        protected override void OnClose()
        {
            base.OnClose();
        }
    }
}
