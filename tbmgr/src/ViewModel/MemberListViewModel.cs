/*
 * Loads the member list from the proxy when constructed and wraps it in an observable collection
 * whose default view is sorted by Name. It exposes that collection for binding, along with a
 * visibility value that shows a description when the list is empty. One command opens the details
 * view for a clicked list item, and another filters the same default view by a case-insensitive
 * substring match on member names. Sorting and filtering both act on CollectionViewSource's
 * default view of _membersList, so assigning a new collection gives a new default view without
 * either. Localized labels are read from the localization service on every get.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.ComponentModel;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows;

using tbmgr.Common;
using tbmgr.Exceptions;
using tbmgr.Model;

namespace tbmgr.ViewModel
{
    public class MemberListViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds the member most recently passed to ShowMember; it is overwritten on each click,
        /// with null when the item's Content is not a MemberRepository.
        /// </summary>
        public MemberRepository m;
        
        /// <summary>
        /// Assigned directly by OnLoadVM, which bypasses the MembersList setter and its change
        /// notification.
        /// </summary>
        private ObservableCollection<MemberRepository> _membersList;
        private ICommand _ShowMemberCommand;
        private ICommand _searchCommand;
        
        /// <summary>
        /// Visible when the list is null or empty and Collapsed otherwise; only
        /// MemListDescriptionVisibilityChanged sets it.
        /// </summary>
        private Visibility _MemberListDescriptionVisibility;

        public MemberListViewModel(AppHelper appHelper)
            : base(appHelper, ListenerType.CommandLineListener)
        {
            // Passing null loads the data immediately, so the list is filled as soon as the view
            // model exists.
            OnLoadVM(null);
        }

        /// <summary>
        /// Registers itself as the current view model, fetches members through the proxy's out
        /// parameter and rebuilds _membersList. If _appHelper is null nothing is loaded and
        /// _membersList keeps its previous value. A TBMException raised during loading is reported
        /// in an error message box.
        /// </summary>
        public override void OnLoadVM(object o)
        {
            try
            {
                base.OnLoadVM(o);
                
                List<MemberRepository> memberList = null;
                if (_appHelper != null)
                {
                    _appHelper.CurrentVM = this;

                    // memberList stays null unless the proxy fills it; the null case below turns
                    // that into an empty collection.
                    _appHelper.TBProxy.ListUITBMembers(0, out memberList);
                    if (memberList != null)
                    {
                        _membersList = new ObservableCollection<MemberRepository>(memberList);
                        ICollectionView view = CollectionViewSource.GetDefaultView(_membersList);
                        // The sort applies to the default view that Search later filters; for
                        // example, members Carl, Anna and Ben are shown as Anna, Ben, Carl.
                        view.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                    }
                    else
                    {
                        _membersList = new ObservableCollection<MemberRepository>();
                    }
                    
                    // Must run after _membersList is assigned so that the description visibility
                    // reflects the newly loaded data.
                    MemListDescriptionVisibilityChanged();
                }
            }
            catch (TBMException tbme)
            {
                MessageBox.Show(tbme.ErrorMesg, _appHelper.ProductName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ObservableCollection<MemberRepository> MembersList
        {
            get { return _membersList; }
            set { _membersList = value; OnPropertyChanged("MembersList"); }
        }

        public Visibility MemberLDescriptionVisibility
        {
            get { return _MemberListDescriptionVisibility; }
            set { _MemberListDescriptionVisibility = value; OnPropertyChanged("MemberLDescriptionVisibility"); }
        }
        
        // for Hyperlink on each Mem name
        public ICommand ShowMemberCommand
        {
            get
            {
                // Created on first access and cached, so every binding gets the same command
                // instance.
                return _ShowMemberCommand ?? (_ShowMemberCommand = new CommandBase(o => ShowMember(o)));
            }
        }

        /// <summary>
        /// Expects the command parameter to be a ListBoxItem; its Content is sent to the
        /// MemberDetails view. If Content is not a MemberRepository, m becomes null and no
        /// navigation happens.
        /// </summary>
        private void ShowMember(object memberItem)
        {
            m = ((System.Windows.Controls.ListBoxItem)memberItem).Content as MemberRepository;
            if (m != null)
            {
                _appHelper.NavTo(AppHelper.ViewID.MemberDetails, m, false);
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
        /// A null parameter returns early and leaves any earlier filter in place. Otherwise the
        /// view's filter is replaced by a predicate that captures the text at call time. Typing
        /// "an" keeps Anna and Dan and hides Ben. An empty string keeps every name, because IndexOf
        /// with an empty string returns 0.
        /// </summary>
        private void Search(object o)
        {
            if (null == o)
            {
                return;
            }
            
            System.Windows.Controls.TextBox textbox = o as System.Windows.Controls.TextBox;
            string typedString = textbox.Text;

            // For an ObservableCollection the default view is a ListCollectionView, which is what
            // allows Filter to be assigned here.
            ListCollectionView lcv_memberlist = (ListCollectionView)CollectionViewSource.GetDefaultView(_membersList);
            
            if (lcv_memberlist != null)
            {
                lcv_memberlist.Filter = (item) =>
                {
                    MemberRepository mr = (MemberRepository)item;						
                    return (mr.Name.IndexOf(typedString, StringComparison.OrdinalIgnoreCase) >= 0);
                };
            }
        }

        /// <summary>
        /// A null collection and a collection with zero members are treated the same way: both show
        /// the description.
        /// </summary>
        private void MemListDescriptionVisibilityChanged()
        {
            if (_membersList == null)
            {
                MemberLDescriptionVisibility = Visibility.Visible;
            }
            else
            {
                if (_membersList.Count == 0)
                {
                    MemberLDescriptionVisibility = Visibility.Visible;
                }
                else
                {
                    MemberLDescriptionVisibility = Visibility.Collapsed;
                }
            }
        }

        #region RES Properties

        public string RES_MemListWin_Title
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Window_Title");
            }
        }

        public string RES_MemListWin_Label_TB
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Label_TB");
            }
        }

        /// <summary>
        /// The setter discards any assigned value; the text always comes from the localization
        /// service.
        /// </summary>
        public string RES_Nav_Home
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_NavHyperL_Home");
            }
            set
            {
                //no need to implement setter
            }
        }

        /// <summary>
        /// Returns the prompt only for the I_AM_STAND_ALONE product type; every other type gets an
        /// empty string.
        /// </summary>
        public string RES_MemberList_Comments
        {
            get
            {
                if (_appHelper.TBProductType == AppHelper.ProductType.I_AM_STAND_ALONE)
                {
                    return _appHelper.LocalizationService.GetString("MemberList_Prompt_ViewMember");
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// As with RES_Nav_Home, the setter ignores assignments.
        /// </summary>
        public string RES_MemListWin_CurrentPageName
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Label_Members");
            }
            set
            {
                //no need to implement setter
            }
        }

        public string RES_MemListWin_Prompt_MemberList
        {
            get
            {
                return _appHelper.LocalizationService.GetString("MemberlistUC_Prompt_MemberInfo");
            }
        }

        public string RES_MemDetailUC_Text_Pending
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Text_Pending");
            }
        }
        public string RES_MemDetailUC_Text_Invited
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Text_Invited");
            }
        }

        public string RES_MemDetailUC_Text_Accepted
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Text_Accepted");
            }
        }

        public string RES_MemDetailUC_Text_Confirmed
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Text_Confirmed");
            }
        }

        public string RES_MemDetailUC_Text_Verified
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Text_Verified");
            }
        }
        #endregion

        /// <summary>
        /// Adds nothing to the base behavior; it only delegates.
        /// </summary>
        public override void ResumeListeners()
        {
            base.ResumeListeners();
        }

        protected override void OnClose()
        {
            base.OnClose();
        }
    }
}
