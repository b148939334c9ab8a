/*
 * Backs a member details page: it loads one member's name, email and the TB entries that member
 * shares with the local user, and lets the user rename the member, reinvite, accept, confirm or
 * verify on a row, and remove the member from a TB. OnLoadVM fills this state from a
 * MemberRepository argument, or from the one kept by an earlier load. Every action that changes
 * data ends in RefreshTBRepository. That method reconciles TBsList in place against a fresh query,
 * rebuilds the notification list, and navigates home when the member is no longer listed.
 * Confirmation goes through TBConfirmAsync, which sets the email type that the RES_Welcome_*
 * strings read and shows a status window when mail goes out by TBDIST_OUTLOOKADDIN or TBDIST_SMTP.
 * Event listeners are detached around the license view and reattached by ResumeListeners.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using tbmgr.Common;
using tbmgr.Exceptions;
using tbmgr.Model;
using System.Windows.Data;
using System.Windows.Input;
using tbmgr.Service;
using System.Windows;
using System.Windows.Controls;
using System.Text;
using tbmgr.View;
using tbmgcpp;
using static tbmgr.Service.TBProxy;

namespace tbmgr.ViewModel
{
    /// <summary>
    /// Passes ListenerType.CommandLineListener to the base, so command-line events reach
    /// GetDesignatedNotifications once ResumeListeners has attached it.
    /// </summary>
    public class MemberDetailsViewModel : ViewModelBase
    {
        /// <summary>
        /// The member's userId, or 0 when the member has no UITbMember. Every proxy query and
        /// removal in this class is keyed by this value, including the check in RefreshTBRepository
        /// that sends the page home.
        /// </summary>
        private long _ID;
        private string _name;
        /// <summary>
        /// The last name known to be stored. SaveMemberName compares against it to skip unchanged
        /// saves and writes it back into Name when the entry is blank.
        /// </summary>
        private string _orginalName;
        private string _email;
        /// <summary>
        /// Read again from the proxy before each delete prompt, so a change to the setting takes
        /// effect without reloading the page.
        /// </summary>
        private bool _doNotShowConfirmationMessages;
        private ConfirmationEnum _selectedConfirmation;

        private ICommand _deleteTBCommand;
        private ICommand _TBActionCommand;
        private ICommand _saveMemberNameCommand;
        private ICommand _closeProcessMessageWindowCommand;
        private ICommand _enterCommand;

        private ProcessingMessageWindow _win;
        /// <summary>
        /// Set only by TBAction on the RequireVerification path and read by VerifyOK. The TB chosen
        /// when the verify window opened is therefore the one confirmed.
        /// </summary>
        private uiTBRepository _crtSelectTB;
        
        private ICommand _verifyOKCommand;
        private ICommand _verifyCancelCommand;

        /// <summary>
        /// Kept across loads so that OnLoadVM(null) can rebuild the page for the same member.
        /// </summary>
        private MemberRepository member;

        /// <summary>
        /// Loads at once from o. The other constructor leaves every field empty until OnLoadVM is
        /// called.
        /// </summary>
        public MemberDetailsViewModel(AppHelper appHelper, object o):base(appHelper, ListenerType.CommandLineListener)
        {
            OnLoadVM(o);
        }

        public MemberDetailsViewModel(AppHelper appHelper) : base(appHelper, ListenerType.CommandLineListener) 
        {
        }

        /// <summary>
        /// Resets the page state, then fills it in this order: member identity, confirmation
        /// setting, ID, name and email, the shared TB list, and the notifications. The order
        /// matters because _ID must be set before the TB query that uses it.
        /// </summary>
        public override void OnLoadVM(object o)
        {
            try
            {
                base.OnLoadVM(o);
                UCName = UCNameEnum.MemberDetails;
                // Both email event flags start false on each load. UnsubscirbeListeners and
                // ResumeListeners only touch the SMTP and sent-email publishers while these flags
                // are true.
                _isSentEmailEvent = false;
                _isEmailBySMTPEvent = false;
                HaveNotification = Visibility.Collapsed;

                if (_appHelper != null)
                {
                    // A null argument reloads the member kept from before. If there is none, the
                    // method returns after the reset above, with nothing else filled in.
                    if (o == null)
                    {
                        if (member == null)
                            return;
                    }
                    else
                    {
                        // An argument of any other type leaves the page as it was, apart from the
                        // reset above.
                        if (o is MemberRepository)
                        {
                            member = (MemberRepository)o;
                            _member = member;
                        }
                        else
                            return;
                    }
                    _appHelper.CurrentVM = this;
                    int confirm = 0;
                    _appHelper.TBProxy.GetConfirmationSetting(out confirm);
                    // The proxy returns the setting as an int, which is cast straight to
                    // ConfirmationEnum. TBAction later uses this value to pick between manual,
                    // automatic and code-verified confirmation.
                    SelectedConfirmation = (ConfirmationEnum)confirm;

                    // _ID is 0 when UITbMember is null, and the queries below then use that ID.
                    if (member.UITbMember != null)
                    {
                        _ID = member.UITbMember.userId;
                    }
                    else
                    {
                        _ID = 0;
                    }

                    Name = member.Name;
                    // Snapshot taken after Name is set, so an unedited name saves as a no-op.
                    _orginalName = Name;
                    Email = member.EmailAddress;
                
                    List<TBRepository> allTBList = null;
                    // When the query yields null, TBsList keeps whatever it held before.
                    // RefreshTBRepository creates the list later if needed.
                    _appHelper.TBProxy.GetCommonTBRepositoriesForThisMember(_ID, out allTBList);
                    if (allTBList != null)
                    {
                        TBsList = new ObservableCollection<TBRepository>(allTBList);
                        // The Name sort is applied to the default view, not to the collection.
                        // Items added later by RefreshTBRepository are shown in sorted order even
                        // though they are appended at the end.
                        ICollectionView cw = CollectionViewSource.GetDefaultView(TBsList);
                        cw.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                    }
                    // NotificationsList is cleared before UpdateNotificationList runs.
                    // HaveNotification, collapsed earlier in this method, turns Visible only for a
                    // non-empty list on a stand-alone product.
                    NotificationsList = null;
                    List<TBRepository> allTBsList = null;
                    _appHelper.TBProxy.GetAllTBRepositories(out allTBsList);
                    if (allTBsList != null && allTBsList.Count > 0)
                    {
                        ObservableCollection<TBRepository> TBList = new ObservableCollection<TBRepository>(allTBsList);
                        UpdateNotificationList(TBList, null);

                        if (NotificationsList != null)
                        {
                            if (NotificationsList.Count > 0 && _appHelper.TBProductType == AppHelper.ProductType.I_AM_STAND_ALONE)
                            {
                                HaveNotification = Visibility.Visible;
                            }
                        }
                    }
                }
            }
            catch (TBMException ex)
            {
                // Only TBMException is caught and shown. Any other exception leaves this method.
                _appHelper.MesgBox.Show(ex.ErrorMesg);
            }
        }

        #region Member Name
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }
        #endregion

        #region Member Email
        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                OnPropertyChanged("Email");
            }
        }
        #endregion

        #region Confirmation Setting
        public ConfirmationEnum SelectedConfirmation
        {
            get { return _selectedConfirmation; }
            set
            {
                _selectedConfirmation = value;
                OnPropertyChanged("SelectedConfirmation");
            }

        }
        #endregion

        #region Verification Code
        /// <summary>
        /// Holds the code returned by TBVerify for the invitee window. It is separate from
        /// VerificationCode1 to VerificationCode5, which VerifyOK reads.
        /// </summary>
        public string VerificationCode
        {
            get { return _verificationCode; }
            set
            {
                _verificationCode = value;
                OnPropertyChanged("VerificationCode");
            }
        }
        #endregion

        #region TBs Management
        /// <summary>
        /// The delete button is wired to DeleteTBBucketThree. The command is created on first read
        /// and the same instance is returned afterwards.
        /// </summary>
        public ICommand DeleteTBCommand
        {
            get
            {
                if (_deleteTBCommand == null)
                    _deleteTBCommand = new CommandBase(o => DeleteTBBucketThree(o), null);
                return _deleteTBCommand;
            }
        }

        private void DeleteTB(object o)
        {
            TBRepository tb = o as TBRepository;
            if (tb != null)
            {
                try
                {
                    bool bDelete = true;
                    _appHelper.TBProxy.GetMessageBoxConfirmationSetting(out _doNotShowConfirmationMessages);
                    if (!_doNotShowConfirmationMessages)
                    {
                        string msg = "";
                        if (tb.Ownership == TBOwnership.TBOWNER_ME)
                            msg = _appHelper.LocalizationService.GetString("TBDetailVM_ErrMsg_DelMem2");
                        else
                            msg = _appHelper.LocalizationService.GetString("MemDetailVM_ErrMsg_ForeignInviter");
                        msg = msg.Replace("%1", Name);
                        msg = msg.Replace("%2", tb.Name);
                        bDelete = _appHelper.MesgBox.ShowConfirmation(msg);
                    }
                    if (bDelete)
                    {
                        if (tb.Ownership != TBOwnership.TBOWNER_ME)
                        {
                            _appHelper.TBProxy.RemoveTrustBoundaries(tb.ID);
                        }
                        else
                        {
                            long[] _IDs = { _ID };
                            _appHelper.TBProxy.RemoveMembers(tb.ID, _IDs);

                            if (tb != null && tb.BackendTBRepositoryObj != null && tb.BackendTBRepositoryObj.workItem != null)
                            {
                                _appHelper.TBProxy.RemoveWorkItem(tb.BackendTBRepositoryObj.workItem.workItemId);
                            }
                        }
                    }
                    RefreshTBRepository();
                }
                catch (TBMException ex)
                {
                    _appHelper.MesgBox.Show(ex.ErrorMesg);
                }
            }
        }
        #endregion
        public ICommand TBActionCommand
        {
            get
            {
                if (_TBActionCommand == null)
                    _TBActionCommand = new CommandBase(o => TBAction(o), null);
                return _TBActionCommand;
            }
        }

       /// <summary>
       /// Picks the action for one group row from its status and ownership. Invited:
       /// reinvite if we own the group, otherwise accept. Accepted: verify as the invitee on
       /// someone else's group, otherwise confirm according to SelectedConfirmation.
       /// </summary>
       private void TBAction(object o)
        {
            try
            {
                TBRepository tb = o as TBRepository;
                if (tb != null)
                {
                    if (tb.InvitationStatus == MemberStatus.Invited)
                    {
                        // The window is prepared before the reinvite or accept call, so it can
                        // track the mail that call sends. The returned distribution method decides
                        // below whether the window is shown.
                        tbDistributionMethod _disMethod = PrepareProcessingMessageWindow();

                        if (tb.Ownership == TBOwnership.TBOWNER_ME)
                        {
                            // _emailType selects which pending, success and failure texts the
                            // RES_Welcome_* properties return while the status window is open.
                            _emailType = TBProxy.emailType.TB_EMAIL_INVITATION;
                            MemberRepository invitee = new MemberRepository();
                            invitee.EmailAddress = Email;
                            _appHelper.TBProxy.TBReinvite(tb.ID, invitee);
                        }
                        else
                        {
                            _emailType = TBProxy.emailType.TB_EMAIL_ACCEPTANCE;
                            MemberRepository acceptor = new MemberRepository();
                            acceptor.EmailAddress = Email;
                            // CureentWorkitemID is updated only when a work item exists. TBAccept
                            // is called with the work item, null or not.
                            if (tb.BackendTBRepositoryObj.workItem != null)
                            {
                                CureentWorkitemID = tb.BackendTBRepositoryObj.workItem.workItemId;
                            }
                            _appHelper.TBProxy.TBAccept(tb.BackendTBRepositoryObj.workItem, null);
                        }

                        // For any other distribution method no status window is shown, and the
                        // page refreshes straight away.
                        if (_disMethod == tbDistributionMethod.TBDIST_OUTLOOKADDIN || _disMethod == tbDistributionMethod.TBDIST_SMTP)
                        {
                            DisplayStatusWindow();
                        }

                        //After we accept the Email
                        RefreshTBRepository();
                    }
                    else if (tb.InvitationStatus == MemberStatus.Accepted)
                    {
                        if (tb.Ownership == TBOwnership.TBOWNER_OTHERS)
                        {
                            string verifyCode = null;
                            // On a TB owned by someone else, the local side only fetches its code
                            // and shows it in the invitee window. Nothing is confirmed here.
                            _appHelper.TBProxy.TBVerify(tb.ID, out verifyCode);
                            VerificationCode = verifyCode;
                            ShowVerificationCodeWindowToInvitee();
                        }
                        else
                        {
                            bool isExitingMember = false;
                            isExitingMember = _appHelper.TBProxy.IsAlreadyMember(tb.ID, _ID);// when true, current selected member is exiting in current tb
                            // Passes 1 as the count, meaning room for one more confirmed member.
                            // The license view opens only when there is no room and the member is
                            // not already in the TB. Listeners are detached while it is open, and
                            // the method returns without confirming.
                            if (!_appHelper.TBProxy.CanConfirmNewMembers(tb.ID, 1)
                                && !(isExitingMember))
                            {
                                UnsubscirbeListeners();
                                _appHelper.OpenLicense(LicenseViewReason.AddTBMember);
                                ResumeListeners();
                                return;
                            }
                            else
                            {
                                // Manual and automatic confirmation take the same path, with an
                                // empty code. RequireVerification only stores the TB and opens the
                                // code window, and VerifyOK finishes the confirmation later.
                                if (SelectedConfirmation == ConfirmationEnum.ConfirmManually)
                                {
                                    // A missing work item is raised as an internal error, which
                                    // the catch below shows as a message.
                                    if (tb.BackendTBRepositoryObj == null || tb.BackendTBRepositoryObj.workItem == null)
                                    {
                                        throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
                                    }
                                    TBConfirmAsync(tb.BackendTBRepositoryObj.workItem, null, "");
                                }
                                else if (SelectedConfirmation == ConfirmationEnum.RequireVerification)
                                {   
                                    _crtSelectTB = tb.BackendTBRepositoryObj;
                                    ShowVerifyCodeWindow();
                                }
                                else if (SelectedConfirmation == ConfirmationEnum.ConfirmAutomatically)
                                {
                                    if (tb.BackendTBRepositoryObj == null || tb.BackendTBRepositoryObj.workItem == null)
                                    {
                                        throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
                                    }
                                    TBConfirmAsync(tb.BackendTBRepositoryObj.workItem, null, "");
                                }
                            }
                        }
                    }
                }
            }
            catch (TBMException ex)
            {
                // This view model is set back as CurrentVM before the error is shown.
                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(ex.ErrorMesg);
            }
        }       

        #region Save Member Name
        public ICommand SaveMemberNameCommand
        {
            get
            {
                if (_saveMemberNameCommand == null)
                    _saveMemberNameCommand = new CommandBase(o => SaveMemberName(), null);
                return _saveMemberNameCommand;
            }
        }

        private void SaveMemberName()
        {
            try
            {
                // An unchanged name returns without a proxy call.
                if (_name.Equals(_orginalName))
                    return;
                // A blank or whitespace-only name is rejected. For example, editing "Ann" to "   "
                // puts "Ann" back into Name and shows the empty-name error through the catch
                // below.
                if (_name.Trim() != String.Empty)
                {
                    // The stored name is moved forward only on TBGUI_SUCCESS. After a failed
                    // update, saving the same text again calls the proxy again.
                    TBMgrError result = _appHelper.TBProxy.UpdateContact(_ID, _name);
                    if (result == TBMgrError.TBGUI_SUCCESS)
                    {
                        _orginalName = _name;
                    }
                }
                else
                {
                    Name = _orginalName;
                    throw new TBMException(TBMgrError.TBGUI_EMPTY_MEMBERNAME, _appHelper.ProductName);
                }
            }
            catch (TBMException ex)
            {
                _appHelper.MesgBox.Show(ex.ErrorMesg);
            }
        }
        #endregion
        #region ########## Close Verification Window ################################################
        public ICommand CloseProcessMessageWindowCommand
        {
            get
            {
                if (_closeProcessMessageWindowCommand == null)
                    _closeProcessMessageWindowCommand = new CommandBase(o => CloseProcessMessageWindow(), null);
                return _closeProcessMessageWindowCommand;
            }
        }

        private void CloseProcessMessageWindow()
        {
            // Sending is cancelled only while the window still shows Pending and mail has not been
            // sent. The window is disposed in every case.
            if ((ProcessStatus == ProcessStatusEnum.Pending) && (!_appHelper.mailSent))
            {
                _appHelper.TBProxy.CancelSendEmail();
            }
            DisposeProcessWindow();
        }

        #endregion ######## 
        #region Admin Verify Properties #############################################################
        /// <summary>
        /// The handler is fixed the first time this property is read. It is VerifyInviteeOK if
        /// _winInviteeVerify exists at that moment, otherwise VerifyOK. Later reads return the
        /// cached command, even if the window state has changed since.
        /// </summary>
        public ICommand VerifyOKCommand
        {
            get
            {
                if (_verifyOKCommand == null)
                {
                    if (_winInviteeVerify != null)
                    {
                        _verifyOKCommand = new CommandBase(o => VerifyInviteeOK(), null);
                    }
                    else
                    {
                        _verifyOKCommand = new CommandBase(o => VerifyOK(), null);
                    }
                }
                return _verifyOKCommand;
            }
        }

        private void VerifyOK()
        {
            try
            {
                TBMgrError confirmRes = TBMgrError.TBGUI_SUCCESS;
                // All five parts are required. Any missing or whitespace-only part shows a message
                // and leaves the window open.
                if(String.IsNullOrWhiteSpace(VerificationCode1) || String.IsNullOrWhiteSpace(VerificationCode2) ||  String.IsNullOrWhiteSpace(VerificationCode3) ||
                    String.IsNullOrWhiteSpace(VerificationCode4) || String.IsNullOrWhiteSpace(VerificationCode5))
                {
                    _appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("TBDetailVM_ErrMsg_MissingVerfCode"));
                    return;
                }

                // The parts are joined with single spaces. For example, parts "AB", "CD", "EF",
                // "GH" and "IJ" give "AB CD EF GH IJ", which is the code passed to TBConfirm.
                string token = VerificationCode1 + " " + VerificationCode2 + " " + VerificationCode3 + " " + VerificationCode4 + " " + VerificationCode5;
                if (String.IsNullOrWhiteSpace(token))
                {
                    _appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("TBDetailVM_ErrMsg_EmptyVerfCode"));
                    return;
                }
                if (_crtSelectTB != null)
                {
                    // TBConfirmAsync also refreshes the page before it returns its result.
                    confirmRes = TBConfirmAsync(_crtSelectTB.workItem, null, token);
                }
                else
                {
                    throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
                }

                // The window closes only on success. Any other result becomes an invalid-code
                // error, and the window stays open so the code can be typed again.
                if (confirmRes == TBMgrError.TBGUI_SUCCESS)
                {
                    CloseVerificationWindow();
                }
                else
                {
                    throw new TBMException(TBMgrError.TBGUI_INVALID_VERIFICATION_CODE, _appHelper.ProductName);
                }
            }
            catch (TBMException ex)
            {
                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(ex.ErrorMesg);
            }
        }

        public ICommand VerifyCancelCommand
        {
            get
            {
                if (_verifyCancelCommand == null)
                    _verifyCancelCommand = new CommandBase(o => VerifyCancel(), null);
                return _verifyCancelCommand;
            }
        }

        private void VerifyCancel()
        {
            // Closes the window without confirming. _crtSelectTB keeps its value until TBAction
            // sets it again.
            CloseVerificationWindow();
        }
        #endregion
        #region Detecting Enter key to change UI Focuse on some button
        public ICommand PressEnterCommand
        {
            get
            {
                if (_enterCommand == null)
                    _enterCommand = new CommandBase(o => PressEnterKey(o), null);
                return _enterCommand;
            }
        }

        private void PressEnterKey(object sender)
        {

            // The Tab is sent only when the command parameter is this view model. Any other
            // parameter does nothing.
            if (sender is MemberDetailsViewModel)
            {
                WinIdle.SendTab();// A fix to Trick GUI focus refresh issue; 
            }
        }
        #endregion
        /// <summary>
        /// The list is reconciled in place rather than replaced, so the bound collection and its
        /// sorted view stay the same objects. It then rebuilds notifications and checks whether the
        /// member still exists. The return value is always TBGUI_SUCCESS, because proxy failures
        /// reach callers as exceptions.
        /// </summary>
        public TBMgrError RefreshTBRepository()
        {
            TBMgrError result = TBMgrError.TBGUI_SUCCESS;
            List<TBRepository> allTBList =null;
            _appHelper.TBProxy.GetCommonTBRepositoriesForThisMember(_ID, out allTBList);
            
            if (allTBList!=null)
            {             
                 // First pass: each fresh entry that IsMatch finds in TBsList is updated through
                 // Update, and unmatched entries are appended. For example, with TBsList [A, B, C]
                 // and a fresh list [A, C, D], A and C are updated and D is appended.
                 for (int i = 0; i < allTBList.Count; i++)
                {
                    bool isExistTB = false;
                    if (TBsList != null)
                    {
                        foreach (TBRepository tb in TBsList)
                        {
                            if (tb.IsMatch(allTBList[i].BackendTBRepositoryObj))
                            {
                                tb.Update(allTBList[i]);
                                isExistTB = true; ;
                                break;
                            }
                        }
                    }
                    if (!isExistTB)
                    {
                        // TBsList is only created in OnLoadVM when its first query returned a
                        // list. If it was never created, it is created here with the same sort.
                        if (TBsList == null)
                        {
                            TBsList = new ObservableCollection<TBRepository>();
                            CollectionViewSource.GetDefaultView(TBsList).SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                        }
                        TBsList.Add(allTBList[i]);
                    }
                }
            }

            if(TBsList != null)
            { 
                // Second pass: rows with no match in the fresh list are removed, so in the example
                // above B goes. The loop runs backwards so that RemoveAt does not shift rows still
                // to be checked. When the query returned null, no row matches and every row is
                // removed.
                for (int i=TBsList.Count-1;i>=0;i--)
                {
                    bool isMatch = false;
                    if (allTBList != null)
                    {
                        foreach (TBRepository tb in allTBList)
                        {
                            if (tb.IsMatch(TBsList[i].BackendTBRepositoryObj))
                            {
                                isMatch = true;
                            } 
                        }
                    }
                    if(!isMatch)
                    {
                        TBsList.RemoveAt(i);
                    }
                }
            }
            //Update TB notification info

            NotificationsList = null;            
            List<TBRepository> allTBsList = null;
            _appHelper.TBProxy.GetAllTBRepositories(out allTBsList);
            // Unlike OnLoadVM, an empty list is not skipped here. The indicator is only ever set
            // Visible in this method and is never collapsed here.
            if (allTBsList != null)
            {
                ObservableCollection<TBRepository> TBList = new ObservableCollection<TBRepository>(allTBsList);
                UpdateNotificationList(TBList, null);
                if (NotificationsList != null)
                {
                    if (NotificationsList.Count > 0 && _appHelper.TBProductType == AppHelper.ProductType.I_AM_STAND_ALONE)
                    {
                        HaveNotification = Visibility.Visible;
                    }
                }
            }

            List<MemberRepository> lstMembers = null;
            // Lists members with 0 as the argument. If that list is null, or has no entry whose
            // userId equals _ID, the page resets UCName and navigates home.
            _appHelper.TBProxy.ListUITBMembers(0, out lstMembers);
            bool flag = false;
            if (lstMembers!=null)
            {
                foreach (MemberRepository member in lstMembers)
                {
                    if (member.UITbMember.userId == _ID)
                    {
                        flag = true;
                        break;
                    }
                }
                if(!flag)
                {
                    ViewModelBase.UCName = UCNameEnum.None;
                    _appHelper.NavTo(AppHelper.ViewID.Home, null, false);
                }
            }
            else
            {
                ViewModelBase.UCName = UCNameEnum.None;
                _appHelper.NavTo(AppHelper.ViewID.Home, null, false);
            }

            return result;
        }

        /// <summary>
        /// TBConfirm runs synchronously here. Its result is returned after the status window and
        /// refresh steps, which run whether or not the confirmation succeeded.
        /// </summary>
        private TBMgrError TBConfirmAsync(dBWorkItem workItem, uiTBExchangeInfo exchangeInfo, string optionalVerificationCode)
        {
            TBMgrError result = TBMgrError.TBGUI_SUCCESS;

            // This must be set before PrepareProcessingMessageWindow, so the window shows the
            // confirmation texts.
            _emailType = TBProxy.emailType.TB_EMAIL_CONFIRMATION;
            tbDistributionMethod _disMethod = PrepareProcessingMessageWindow();

            result = _appHelper.TBProxy.TBConfirm(workItem, exchangeInfo, optionalVerificationCode);
            if (_disMethod == tbDistributionMethod.TBDIST_OUTLOOKADDIN || _disMethod == tbDistributionMethod.TBDIST_SMTP)
            {
                if (workItem != null)
                {
                    // Records the work item for the status window, only on the two mail-based
                    // distribution methods.
                    CureentWorkitemID = workItem.workItemId;
                }
                DisplayStatusWindow();
            }
            // rescanning to refresh member details UI after confirming
            RefreshTBRepository();
            return result;
        }

        /// <summary>
        /// The active delete handler. After the optional prompt, it leaves a TB owned by someone
        /// else, or removes the member from a TB the local user owns, then refreshes. Declining the
        /// prompt still refreshes. A failed authentication returns without refreshing.
        /// </summary>
        private void DeleteTBBucketThree(object o)
        {
            TBRepository tb = o as TBRepository;
            if (tb != null)
            {
                try
                {
                    bool bDelete = true;
                    _appHelper.TBProxy.GetMessageBoxConfirmationSetting(out _doNotShowConfirmationMessages);
                    if (!_doNotShowConfirmationMessages)
                    {
                        string msg = "";
                        if (tb.Ownership == TBOwnership.TBOWNER_ME)
                            msg = _appHelper.LocalizationService.GetString("TBDetailVM_ErrMsg_DelMem2");
                        else
                            msg = _appHelper.LocalizationService.GetString("MemDetailVM_ErrMsg_ForeignInviter");
                        // The localized template takes the member name at %1 and the TB name at
                        // %2.
                        msg = msg.Replace("%1", Name);
                        msg = msg.Replace("%2", tb.Name);
                        bDelete = _appHelper.MesgBox.ShowConfirmation(msg);
                    }
                    if (bDelete)
                    {
                        if (tb.Ownership != TBOwnership.TBOWNER_ME)
                        {
                            int isAdminOnly;
                            // Both branches on isAdminOnly return when checkResult is false. The
                            // removal below therefore runs only after successful authentication,
                            // whatever isAdminOnly holds.
                            bool checkResult = _appHelper.WindowsAuthenticationOnDemand(out isAdminOnly);
                            if (isAdminOnly == 1)
                            {
                                if (checkResult==false)
                                {
                                    return;
                                }
                            }
                            else { if (checkResult == false) { return; } }
                            
                            _appHelper.TBProxy.RemoveTrustBoundaries(tb.ID);
                        }
                        else
                        {
                            bool bIsInfMember = false;
                            // Members in Confirmed or Verified status go through
                            // DeleteFullyEnrolledMember with the TB's full member list. Members in
                            // any other status are removed by ID alone.
                            if(tb.InvitationStatus== MemberStatus.Confirmed || tb.InvitationStatus== MemberStatus.Verified)
                            {
                                bIsInfMember = true;
                            }
                            if (!bIsInfMember)
                            {
                                long[] _IDs = { _ID };
                                _appHelper.TBProxy.RemoveMembers(tb.ID, _IDs);
                            }
                            else
                            {
                                List<MemberRepository> lstMembers = null;
                                _appHelper.TBProxy.ListUITBMembers(tb.ID, out lstMembers);
                                ObservableCollection<MemberRepository> Members = new ObservableCollection<MemberRepository>(lstMembers);
                                // Passes the member kept by OnLoadVM, not a row from the list just
                                // fetched.
                                DeleteFullyEnrolledMember(member, tb, Members);
                            }
                            // After either kind of member removal, any work item still attached to
                            // the TB is removed as well.
                            if (tb != null && tb.BackendTBRepositoryObj != null && tb.BackendTBRepositoryObj.workItem != null)
                            {
                                _appHelper.TBProxy.RemoveWorkItem(tb.BackendTBRepositoryObj.workItem.workItemId);
                            }
                        }
                    }
                    RefreshTBRepository();

                }
                catch (TBMException ex)
                {
                    _appHelper.MesgBox.Show(ex.ErrorMesg);
                }
            }
        }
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

        /// <summary>
        /// When IsOutlookRunning is true but IsOutlookAddinRunning is false, the load-add-in prompt
        /// is returned, whatever the email type. TB_EMAIL_REMOVE_MEMBER shares the invitation text.
        /// </summary>
        public string RES_Welcome_Pending
        {
            get
            {
                if (!_appHelper.TBProxy.IsOutlookAddinRunning && _appHelper.TBProxy.IsOutlookRunning)
                    return _appHelper.LocalizationService.GetString("SendMail_Msg_LoadOutlookAddin");

                if (_emailType == TBProxy.emailType.TB_EMAIL_CONFIRMATION)
                    return _appHelper.LocalizationService.GetString("Common_Msg_SendingConfirmation");
                else if (_emailType == TBProxy.emailType.TB_EMAIL_INVITATION || _emailType == TBProxy.emailType.TB_EMAIL_REMOVE_MEMBER)
                    return _appHelper.LocalizationService.GetString("Common_Msg_SendingInvitation");
                else
                    return _appHelper.LocalizationService.GetString("Common_Msg_SendingAcceptance");
            }
        }
        /// <summary>
        /// Maps _emailType to the success text in the same way as the pending text.
        /// </summary>
        public string RES_Welcome_Success
        {
            get
            {
                if (_emailType == TBProxy.emailType.TB_EMAIL_CONFIRMATION)
                    return _appHelper.LocalizationService.GetString("Common_Msg_ConfirmationSent");
                else if (_emailType == TBProxy.emailType.TB_EMAIL_INVITATION || _emailType == TBProxy.emailType.TB_EMAIL_REMOVE_MEMBER)
                    return _appHelper.LocalizationService.GetString("Common_Msg_InvitationSent");
                else
                    return _appHelper.LocalizationService.GetString("Common_Msg_AcceptanceSent");
            }
        }

        /// <summary>
        /// Only confirmation and invitation have their own failure texts. Every other email type
        /// gets the acceptance text.
        /// </summary>
        public string RES_Welcome_Fail
        {
            get
            {
                if (_emailType == TBProxy.emailType.TB_EMAIL_CONFIRMATION)
                    return _appHelper.LocalizationService.GetString("Common_Msg_ConfirmationNotSent");
                else if (_emailType == TBProxy.emailType.TB_EMAIL_INVITATION)
                    return _appHelper.LocalizationService.GetString("Common_Msg_InvitationNotSent");
                else
                    return _appHelper.LocalizationService.GetString("Common_Msg_AcceptanceNotSent");
            }
        }

        public string RES_MemDetailWin_Title
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Window_Title");
            }
        }

        public string RES_MemDetailWin_Label_TB
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Label_TB");
            }
        }

        public string RES_Nav_Members
        {
            get
            {
                return _appHelper.LocalizationService.GetString("HomeUC_Button_Members");
            }
            // Assignments are discarded. The getter always returns the localized string.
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

        public string RES_MemDetailUC_Label_MemName
        {
            get
            {
                return _appHelper.LocalizationService.GetString("MemDetailsUC_Label_Name");
            }
        }

        public string RES_MemDetailUC_Label_MemEmail
        {
            get
            {
                return _appHelper.LocalizationService.GetString("MemDetailsUC_Label_Email");
            }
        }

        public string RES_MemDetailUC_Label_TB
        {
            get
            {
                return _appHelper.LocalizationService.GetString("TBS");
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
        public string RES_MemDetailUC_Content_Reinvited
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Content_Reinvite");
            }
        }

        public string RES_MemDetailUC_Text_Accept
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Content_Accept");
            }
        }

        public string RES_MemDetailUC_Content_Confirm
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Content_Confirm");
            }
        }

        public string RES_MemDetailUC_Content_Verify
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Content_Verify");
            }
        }

        public string RES_VerifyWin_Title
        {
            get
            {
                return _appHelper.LocalizationService.GetString("VerifyWin_Title");
            }
        }

        public string RES_VerifyWin_Textblock_PromptVerifyCode
        {
            get
            {
                return _appHelper.LocalizationService.GetString("VerifyWin_Textblock_PromptVerifyCode");
            }
        }

        public string RES_VerifyWin_Textblock_VerifyCode
        {
            get
            {
                return _appHelper.LocalizationService.GetString("InviteeVerifyWin_Textblock_VerifyCode");
            }
        }

        public string RES_InviteeVerifyWin_Button_OK
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Button_OK");
            }
        }

        public string RES_VerifyWin_Button_OK
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Button_OK");
            }
        }

        public string RES_VerifyWin_Button_Cancel
        {
            get
            {
                return _appHelper.LocalizationService.GetString("Common_Button_Cancel");
            }
        }

        public string RES_InviteeVerifyWin_Title
        {
            get
            {
                return _appHelper.LocalizationService.GetString("InviteeVerifyWin_Title");
            }
        }

        public string RES_InviteeVerifyWin_Description
        {
            get
            {
                return _appHelper.LocalizationService.GetString("InviteeVerifyWin_Description");
            }
        }

        public string RES_InviteeVerifyWin_Note
        {
            get
            {
                return _appHelper.LocalizationService.GetString("InviteeVerifyWin_Note");
            }
        }

        public string RES_MemberDetail_Description
        {
            get
            {
                // The description appears only on a stand-alone product, and is empty otherwise.
                if (_appHelper.TBProductType == AppHelper.ProductType.I_AM_STAND_ALONE)
                    return _appHelper.LocalizationService.GetString("MemberDetailUC_Prompt_Instruction");
                else
                    return "";
            }
        }

        public string RES_MemberDetailUC_Prompt_Note
        {
            get
            {
                return _appHelper.LocalizationService.GetString("MemberDetailUC_Prompt_Note");
            }
        }
        public string RES_MemDetailWin_CurrentPageName
        {
            get
            {
                return _appHelper.LocalizationService.GetString("MemberDetailWin_NavHistory_MemDetails");
            }
        }

        #region ##### Unsubscrib / Resume listerns #############################################

        /// <summary>
        /// The three always-present publishers are cleared unconditionally. The SMTP and sent-email
        /// publishers are cleared only when their flags are set. Every handler on each publisher is
        /// removed, not just this view model's.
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
        /// The base runs first. Each publisher's events are removed before this view model's
        /// handler is added again. The command-line handler is attached only for
        /// TBDIST_OUTLOOKADDIN distribution, and the two email publishers only while their flags
        /// are set.
        /// </summary>
        public override void ResumeListeners()
        {
            base.ResumeListeners();

            if (_appHelper != null && _appHelper.TBEventService != null)
            {
                tbDistributionMethod _disMethod;
                _appHelper.TBProxy.GetDistributionSettings(out _disMethod);
                if (_appHelper.TBEventService.commandLineEventPublisher != null && _disMethod == tbDistributionMethod.TBDIST_OUTLOOKADDIN)
                {
                    _appHelper.TBEventService.commandLineEventPublisher.RemoveAllEvents();
                    _appHelper.TBEventService.commandLineEventPublisher.commandLineEvent += GetDesignatedNotifications;
                }

                if (_appHelper.TBEventService.sentEmailEventPublisher != null && _isSentEmailEvent)
                {
                    _appHelper.TBEventService.sentEmailEventPublisher.RemoveAllEvents();
                    _appHelper.TBEventService.sentEmailEventPublisher.sentEmailEvent += CloseCurrentWindow;
                }

                if (_appHelper.TBEventService.emailBySMTPEventPublisher != null && _isEmailBySMTPEvent)
                {
                    _appHelper.TBEventService.emailBySMTPEventPublisher.RemoveAllEvents();
                    _appHelper.TBEventService.emailBySMTPEventPublisher.emailBySMTPEvent += CloseCurrentWindow;
                }
            }
        }

        /// <summary>
        /// Does work only when the event asks for a work item check. Work items are handled first,
        /// so that the refresh and the notification rebuild see their effect.
        /// </summary>
        public void GetDesignatedNotifications(object sender, CommandLineEventArgs e)
        {
            try
            {
                if (e.isNeedToCheckWorkItems)
                {
                    //Handle the workItem
                    HandleShellWorkItems(sender, e);

                    RefreshTBRepository();
                    //Update TB notification info
                    List<TBRepository> allTBsList = null;
                    _appHelper.TBProxy.GetAllTBRepositories(out allTBsList);
                    if (allTBsList != null)
                    {
                        ObservableCollection<TBRepository> TBList = new ObservableCollection<TBRepository>(allTBsList);
                        UpdateNotificationList(TBList, null);
                        // Unlike RefreshTBRepository, this path also collapses the indicator when
                        // no notification applies. The indicator therefore reflects the current
                        // list after each event.
                        if (NotificationsList != null && NotificationsList.Count > 0 && _appHelper.TBProductType == AppHelper.ProductType.I_AM_STAND_ALONE)
                        {
                            HaveNotification = Visibility.Visible;
                        }
                        else
                        {
                            HaveNotification = Visibility.Collapsed;
                        }
                    }
                }
            }
            catch (TBMException ex)
            {
                _appHelper.CurrentVM = this;
                _appHelper.MesgBox.Show(ex.ErrorMesg);
            }
        }

        #endregion

        protected override void OnClose()
        {
            base.OnClose();
        }
    }
}
