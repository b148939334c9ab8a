using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

using tbmgr.Common;
using tbmgr.Exceptions;
using tbmgr.Model;

using tbmgcpp;

namespace tbmgr.ViewModel
{
    /// <summary>
    /// View model for the TB list screen: lists all, owned or invited TBs, filters them as the
    /// user types, opens the details view for a clicked TB and, when a shell work item brings
    /// files or folders, adds them to the TB the user picks.
    /// </summary>
    public class TBListViewModel : ViewModelBase
    {
        private ObservableCollection<TBDisplayType> _displayTypes;
        private TBDisplayType _selectedDisplayType;
        private string _searchText = "";

        /// <summary>
        /// Paths brought by the shell work item, waiting for the user to pick a TB.
        /// </summary>
        private string[] _pathsFromCommandLine;
        private string _workItemPrompt;
        private Visibility _workItemPromptVisibility = Visibility.Collapsed;

        private ICommand _showTBCommand;
        private ICommand _searchCommand;

        public TBListViewModel(AppHelper appHelper)
            : base(appHelper, ListenerType.NotificationListener)
        {
            _displayTypes = new ObservableCollection<TBDisplayType>();
            _displayTypes.Add(new TBDisplayType((int)DisplayType.All, _appHelper.LocalizationService.GetString("TBListVM_DisplayType_AllTB")));
            _displayTypes.Add(new TBDisplayType((int)DisplayType.Owned, _appHelper.LocalizationService.GetString("TBListVM_DisplayType_OwnedTB")));
            _displayTypes.Add(new TBDisplayType((int)DisplayType.Invited, _appHelper.LocalizationService.GetString("TBListVM_DisplayType_InvitedTB")));
            _selectedDisplayType = _displayTypes[0];
        }

        /// <summary>
        /// o is null for a plain visit, or the shell work item (TBCMDLINE_ADDFOLDERETB or
        /// TBCMDLINE_SPOTENCFILE) whose paths go to the TB the user picks.
        /// </summary>
        public override void OnLoadVM(object o)
        {
            try
            {
                base.OnLoadVM(o);

                if (_appHelper != null)
                {
                    _appHelper.CurrentVM = this;

                    _workItem = o as dBWorkItem;
                    HandleWorkItem();

                    // Only TBs holding a key can take files or folders, so a pending work item
                    // lists the fully enrolled TBs only.
                    _showFullyEnrolledTBsOnly = (_pathsFromCommandLine != null);
                    TBsList = null;
                    RefreshTBRepositoryList();

                    ICollectionView view = CollectionViewSource.GetDefaultView(TBsList);
                    view.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                    ApplyFilter();

                    UpdateNotificationList(TBsList, null);
                    HaveNotification = Visibility.Collapsed;
                    if (NotificationsList != null && NotificationsList.Count > 0
                        && _appHelper.TBProductType == AppHelper.ProductType.I_AM_STAND_ALONE)
                    {
                        HaveNotification = Visibility.Visible;
                    }
                }
            }
            catch (TBMException tbme)
            {
                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(tbme.ErrorMesg);
            }
        }

        /// <summary>
        /// Reads the paths of an add-folder or encrypt-file work item. Its content is the shell
        /// command line: the verb, then each path after the verb's GUID.
        /// </summary>
        protected override void HandleWorkItem()
        {
            _pathsFromCommandLine = null;
            WorkItemPromptVisibility = Visibility.Collapsed;
            if (_workItem == null || _workItem.content == null)
            {
                return;
            }

            string separator;
            bool isFile;
            if (_workItem.type == enWorkItemType.TBCMDLINE_ADDFOLDERETB)
            {
                separator = "{EE0D6366-B7DC-41E5-8C36-C1F858FBF857}";
                isFile = false;
            }
            else if (_workItem.type == enWorkItemType.TBCMDLINE_SPOTENCFILE)
            {
                separator = "{D9FC0A7D-8B40-47D9-A42E-BB5D47269778}";
                isFile = true;
            }
            else
            {
                return;
            }

            // Shell work items are cleared once the paths are read, so the same right-click
            // request is not handled twice.
            _appHelper.TBProxy.ClearAllShellWorkItems();

            string[] paths = _workItem.content.Split(new string[] { separator }, StringSplitOptions.None)
                .Skip(1).Select(p => p.Trim().Trim('"')).Where(p => p.Length > 0).ToArray();
            if (paths.Length == 0)
            {
                return;
            }
            _pathsFromCommandLine = paths;

            string key;
            if (isFile)
            {
                key = paths.Length > 1 ? "TBListVM_ErrMsg_SelectTBforFiles" : "TBListVM_ErrMsg_SelectTBforAFile";
            }
            else
            {
                key = paths.Length > 1 ? "TBListVM_ErrMsg_SelectTBforFolders" : "TBListVM_ErrMsg_SelectTBforAFolder";
            }
            WorkItemPrompt = (_appHelper.LocalizationService.GetString(key) ?? "").Replace("%1", paths[0]);
            WorkItemPromptVisibility = Visibility.Visible;
        }

        public ObservableCollection<TBDisplayType> DisplayTypes
        {
            get { return _displayTypes; }
        }

        /// <summary>
        /// All, owned or invited TBs; changing it filters the list at once.
        /// </summary>
        public TBDisplayType SelectedDisplayType
        {
            get { return _selectedDisplayType; }
            set
            {
                _selectedDisplayType = value;
                OnPropertyChanged("SelectedDisplayType");
                ApplyFilter();
            }
        }

        public string WorkItemPrompt
        {
            get { return _workItemPrompt; }
            set { _workItemPrompt = value; OnPropertyChanged("WorkItemPrompt"); }
        }

        public Visibility WorkItemPromptVisibility
        {
            get { return _workItemPromptVisibility; }
            set { _workItemPromptVisibility = value; OnPropertyChanged("WorkItemPromptVisibility"); }
        }

        /// <summary>
        /// The parameter is the clicked TBRepository: with pending paths they go to it, otherwise
        /// its details open (owner or invitee page).
        /// </summary>
        public ICommand ShowTBCommand
        {
            get
            {
                return _showTBCommand ?? (_showTBCommand = new CommandBase(o => ShowTB(o)));
            }
        }

        private void ShowTB(object o)
        {
            TBRepository tb = o as TBRepository;
            if (tb == null)
            {
                return;
            }

            try
            {
                if (_pathsFromCommandLine != null)
                {
                    string[] paths = _pathsFromCommandLine;
                    _pathsFromCommandLine = null;
                    WorkItemPromptVisibility = Visibility.Collapsed;
                    if (_workItem.type == enWorkItemType.TBCMDLINE_SPOTENCFILE)
                    {
                        _appHelper.TBProxy.EncryptFiles(tb.ID, paths);
                    }
                    else
                    {
                        _appHelper.TBProxy.SetTBFolders(tb.ID, paths);
                    }
                    _workItem = null;
                }

                if (tb.Ownership == TBOwnership.TBOWNER_ME)
                {
                    _appHelper.NavTo(AppHelper.ViewID.TBDetails, tb, false);
                }
                else
                {
                    _appHelper.NavTo(AppHelper.ViewID.InvitedTBDetails, tb, false);
                }
            }
            catch (TBMException tbme)
            {
                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(tbme.ErrorMesg);
            }
        }

        public ICommand SearchCommand
        {
            get
            {
                return _searchCommand ?? (_searchCommand = new CommandBase(o => Search(o)));
            }
        }

        /// <summary>
        /// The parameter is expected to be the search TextBox; a null parameter leaves the current
        /// filter unchanged.
        /// </summary>
        private void Search(object o)
        {
            System.Windows.Controls.TextBox textbox = o as System.Windows.Controls.TextBox;
            if (textbox == null)
            {
                return;
            }
            _searchText = textbox.Text ?? "";
            ApplyFilter();
        }

        /// <summary>
        /// Keeps the TBs that match both the display type and the typed text (case-insensitive).
        /// </summary>
        private void ApplyFilter()
        {
            if (TBsList == null)
            {
                return;
            }

            int type = _selectedDisplayType == null ? (int)DisplayType.All : _selectedDisplayType.ID;
            string typed = _searchText;
            ICollectionView view = CollectionViewSource.GetDefaultView(TBsList);
            view.Filter = (item) =>
            {
                TBRepository tb = (TBRepository)item;
                if (type == (int)DisplayType.Owned && tb.Ownership != TBOwnership.TBOWNER_ME)
                {
                    return false;
                }
                if (type == (int)DisplayType.Invited && tb.Ownership == TBOwnership.TBOWNER_ME)
                {
                    return false;
                }
                return tb.Name != null && tb.Name.IndexOf(typed, StringComparison.OrdinalIgnoreCase) >= 0;
            };
        }

        #region RES Properties

        public string RES_TBListUC_Label_TB
        {
            get
            {
                return _appHelper.LocalizationService.GetString("HomeUC_Button_YourTB");
            }
        }

        public string RES_Nav_Home
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_NavHyperL_Home");
            }
        }

        #endregion
    }
}
