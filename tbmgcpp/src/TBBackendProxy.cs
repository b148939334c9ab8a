/*
 * Bridges UI-facing objects and a native backend reached through Module1. Each instance owns two
 * native config blocks, which it frees on dispose or finalization, and it signals or closes the
 * notification stop event. The listing methods start from a null array and pass it by ref through
 * a chain of fill steps, and the last step supplies the return code. Invitation state from an
 * exchange is mapped onto a membership status and a next action, depending on whether the current
 * user is the inviter or the invitee. The notifier and the notification list are static and
 * created lazily, so every instance shares them.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace tbmgcpp
{
    public partial class TBBackendProxy : IDisposable
    { 
        /// <summary>
        /// Native config blocks released by DeleteConfigs. Each field is set to null once its block
        /// is deleted, so a later cleanup pass skips it.
        /// </summary>
        private unsafe sysconfig* m_sysPtr;
        private unsafe usrconfig* m_usrPtr;

        /// <summary>
        /// Shared by all instances. It is created on the first call to GetBackendNotifier and is
        /// never reset here.
        /// </summary>
        private static Notifier _notifier;
        private static UINotificationList _uiNotificationList;

        /// <summary>
        /// Finalizer path: Dispose(false) frees only the native configs and leaves the stop-event
        /// handle open.
        /// </summary>
        ~TBBackendProxy()
        {
            Dispose(false);
        }

        /// <summary>
        /// Closes the stop-event handle and then frees the configs. DestroyNotificationThread
        /// signals that same handle, so it has to be called before this close.
        /// </summary>
        private unsafe void DestroyThread()
        {
            Module1.CloseHandle(Module1.hTBNotificationStopEvent);
            DeleteConfigs();
        }

        /// <summary>
        /// A block is deleted only when its pointer is non-null and its first 8 bytes are nonzero.
        /// The native destructor runs before the memory is freed, and the field is then nulled, so
        /// calling this from both Dispose and the finalizer frees each block once.
        /// </summary>
        unsafe private void DeleteConfigs()
        {
            usrconfig* usr = m_usrPtr;

            // Prevent double deletion.
            if(usr != null && *(Int64*)usr != 0)
            {
                if (usr != null)
                {
                    // Destructor before delete: freeing the memory first would leave the
                    // destructor working on released memory.
                    Module1.usr_destructor(usr);
                    Module1.delete(usr);
                }
                m_usrPtr = null;
            }
            sysconfig* sys = m_sysPtr;
            if(sys != null && *(Int64*)sys != 0)
            {
                if (sys != null)
                {
                    Module1.sys_destructor(sys);
                    Module1.delete(sys);
                }
                m_sysPtr = null;
            }

        }

        /// <summary>
        /// Maps an exchange state to what the invitee sees. INVITED leads to accepting the
        /// invitation, ACCEPTED leads to generating a verification code, and VERIFIED or COMPLETED
        /// need no further action. Any other value gives UNKNOWN_STATE with no action. Only
        /// memberStatus and inviteeActions are written.
        /// </summary>
        public void SetInvitationAndActionStateForInvitee(DBInvitation.tState state, uiTBRepository tbRepo)
        {
            switch (state)
            {
                case DBInvitation.tState.XCHNG_STATE_INVITED:
                    {
                        tbRepo.memberStatus = enMemberShipOrInvitationStatus.INVITED_TO_TB;
                        tbRepo.inviteeActions = enInviteeActions.ACCEPT_INVITATION;
                        break;
                    }
                case DBInvitation.tState.XCHNG_STATE_ACCEPTED:
                    {
                        tbRepo.memberStatus = enMemberShipOrInvitationStatus.ACCEPTED_TB_INVITE;
                        tbRepo.inviteeActions = enInviteeActions.GENERATE_VERIFICATION_CODE;
                        break;
                    }
                case DBInvitation.tState.XCHNG_STATE_VERIFIED:
                    {
                        tbRepo.memberStatus = enMemberShipOrInvitationStatus.OOB_VERIFIED;
                        tbRepo.inviteeActions = enInviteeActions.NO_INVITEE_ACTION;
                        break;
                    }
                case DBInvitation.tState.XCHNG_STATE_COMPLETED:
                    {
                        tbRepo.memberStatus = enMemberShipOrInvitationStatus.TB_MEMBER;
                        tbRepo.inviteeActions = enInviteeActions.NO_INVITEE_ACTION;
                        break;
                    }
                default:
                    {
                        // Unknown state
                        tbRepo.memberStatus = enMemberShipOrInvitationStatus.UNKNOWN_STATE;
                        tbRepo.inviteeActions = enInviteeActions.NO_INVITEE_ACTION;
                        break;
                    }
            } // switch(state)
        }


        /// <summary>
        /// Same status mapping as the invitee side, but only INVITED offers the inviter an action
        /// (re-invite). Every other state, including unknown ones, gives NO_INVITER_ACTION, and
        /// only inviterActions changes here.
        /// </summary>
        public void SetInvitationAndActionStateForInviter(DBInvitation.tState state, uiTBRepository tbRepo)
        {
            switch (state)
            {
                case DBInvitation.tState.XCHNG_STATE_INVITED:
                    {
                        tbRepo.memberStatus = enMemberShipOrInvitationStatus.INVITED_TO_TB;
                        tbRepo.inviterActions = enInviterActions.REINVITE_MEMBER;
                        break;
                    }
                case DBInvitation.tState.XCHNG_STATE_ACCEPTED:
                    {
                        tbRepo.memberStatus = enMemberShipOrInvitationStatus.ACCEPTED_TB_INVITE;
                        tbRepo.inviterActions = enInviterActions.NO_INVITER_ACTION;
                        break;
                    }
                case DBInvitation.tState.XCHNG_STATE_VERIFIED:
                    {
                        tbRepo.memberStatus = enMemberShipOrInvitationStatus.OOB_VERIFIED;
                        tbRepo.inviterActions = enInviterActions.NO_INVITER_ACTION;
                        break;
                    }
                case DBInvitation.tState.XCHNG_STATE_COMPLETED:
                    {
                        tbRepo.memberStatus = enMemberShipOrInvitationStatus.TB_MEMBER;
                        tbRepo.inviterActions = enInviterActions.NO_INVITER_ACTION;
                        break;
                    }
                default:
                    {
                        // Unknown state
                        tbRepo.memberStatus = enMemberShipOrInvitationStatus.UNKNOWN_STATE;
                        tbRepo.inviterActions = enInviterActions.NO_INVITER_ACTION;
                        break;
                    }
            } // switch(state)
        }


        /// <summary>
        /// Builds the repository list in order: full TCs first, then inbound invitations appended
        /// to the same array, then work items. The result is only the work-item step's return code.
        /// </summary>
        public int GetAllUITBRepository(ref uiTBRepository[] tbs)
        {
            tbs = null;

            GetFullTCs(ref tbs);
            GetInboundInvitations(ref tbs);

            return GetWorkItemsForTBRepositories(ref tbs);
        }

        /// <summary>
        /// Clears the array, then fills it with full TCs, outbound invitations and inbound
        /// invitations for tbId, in that order. The work-item step's code becomes the result.
        /// </summary>
        public int ListUITBRepositoryMembers(long tbId, ref uiTBMemberRepository[] tbs)
        {
            tbs = null;

            ListFullTCsForMembers(tbId, ref tbs);
            ListOutBoundInvitationsForMemberList(tbId, ref tbs);
            ListInBoundInvitationsForMemberList(tbId, ref tbs);

            return ListWorkItemsForMemberList(tbId, ref tbs);
        }

        public int GetContactList(ref uiUserContact[] contacts)
        {
            return GetDbContactList(ref contacts);
        }


        /// <summary>
        /// Each path is copied to unmanaged UTF-16 memory and sent to the folder or file routine
        /// according to isFolder, and the copy is freed after the call. The loop stops at the first
        /// nonzero result and returns it. With three paths where the second returns -1, the third
        /// is never processed and -1 is returned. An empty array returns 0.
        /// </summary>
        unsafe public int ProcessCEF(Int64 tbId, bool isEncrypt, params uiFolderFiles[] paths)
        {
            int n;
            int retval = 0;
            char* f;

            for (n = 0; n < paths.Length; ++n)
            {
                IntPtr ptr = Marshal.StringToHGlobalUni(paths[n].path);
                f = (char*)ptr.ToPointer();

                if (paths[n].isFolder)
                {
                    retval = ProcessCEFbyFolder(tbId, f, isEncrypt);
                }
                else
                {
                    retval = ProcessCEFbyFile(tbId, f, isEncrypt);
                }
                // The string is freed before the result is checked, so it is released on failure
                // as well.
                if (f != null)
                {
                    IntPtr p = new IntPtr(f);
                    Marshal.FreeHGlobal(p);
                }

                if (0 != retval)
                {
                    break;
                }
            }
            return retval;
        }

        unsafe public void DestroyNotificationThread()
        {
            Module1.SetEvent(Module1.hTBNotificationStopEvent);
        }

        public Notifier GetBackendNotifier()
        {
            if(null == _notifier)
            {
                _notifier = new Notifier();
            }
            return _notifier;
        }


        /// <summary>
        /// Searches tbs for the exchange's TB and writes -1 to the index output first. Null entries
        /// are skipped. An entry with no id yet (tbId -1) matches on guid and sets the found flag.
        /// An entry with the same tbId counts as found only if it has a work item and an exchange
        /// with the same inviter and invitee guids. Otherwise its position goes to the output and
        /// false is returned. Example: tbs[2] with tbId 5 and no exchangeInfo against an exchange
        /// for TB 5 gives false with index 2. The search ends at the first match of either rule.
        /// </summary>
        unsafe public bool CheckExchangeInfoAgainstTBList(uiTBExchangeInfo exchangeInfo, ref uiTBRepository[] tbs, int* IndextoTBsArrayToOverwriteIncaseWeFindADuplicateTB)
        {
            bool bFound = false;

            *IndextoTBsArrayToOverwriteIncaseWeFindADuplicateTB = -1;
            if (tbs != null)
            {
                int n=0, count = tbs.Length;
                if (0 < count)
                {
                    for (n = 0; n < count; ++n)
                    {
                        if ((tbs[n] == null) || tbs[n].dbTb == null)
                        {
                            continue;
                        }
                        if (tbs[n].dbTb.tbId == -1 &&
                            tbs[n].dbTb.guid.Equals(exchangeInfo.tb.guid))
                        {
                            // We found the TB GUID
                            bFound = true;
                            break;
                        }
                        if (tbs[n].dbTb.tbId != -1 && tbs[n].dbTb.tbId == exchangeInfo.tb.tbId)
                        {
                            // Check whether the relationship is the same, in case where we have more than one TB 
                            // with the same TbId, because a user invited to a TB could have started a TB: 
                            // we don't want to mistake the two.
                            uiTBRepository t = tbs[n];
                            if (t.workItem != null && t.exchangeInfo != null &&
                                t.exchangeInfo.inviter.guid == exchangeInfo.inviter.guid &&
                                tbs[n].exchangeInfo.invitee.guid == exchangeInfo.invitee.guid)
                            {
                                bFound = true;
                            }
                            else
                            {
                                // A duplicate: the caller overwrites this tbrepo array element with the one from the exchangeInfo
                                *IndextoTBsArrayToOverwriteIncaseWeFindADuplicateTB = n;
                            }
                            break;
                        }
                    }
                } // if(count) 
            } // if(tbs)

            return bFound;
        }

        /// <summary>
        /// Copies the TB header fields into a new dBTB and fills owner name and email from the
        /// inviter. Sets isMine and maps the invitation state through the inviter or invitee table,
        /// then wraps the native work item. It always returns 0.
        /// </summary>
        unsafe public int FillInTBRepoWorkItemFields( uiTBRepository tbRepItem, uiTBExchangeInfo exchangeInfo, DBWorkItem* workItem )
        {

			// Data from exchangeInfo
			dBTB tb = new dBTB();
            tb.tbId = exchangeInfo.tb.tbId;
            tb.name = exchangeInfo.tb.name;
            tb.desc = exchangeInfo.tb.desc;
            tb.guid = exchangeInfo.tb.guid;
			tbRepItem.dbTb = tb;
            tbRepItem.TBName = tb.name;

			// The user owns the TB when their role in the invitation is inviter; this picks the
			// state table used below.
			bool isMine = exchangeInfo.invitation.type == enRole.ROLE_INVITER;

            if(exchangeInfo != null )
            {
                uiTBMember ownerContact = exchangeInfo.inviter;
                if(ownerContact != null)
                {
                    if (ownerContact.name != null)
                    {
                        tbRepItem.ownerName = exchangeInfo.inviter.name;
                    }
                    // Assigned after the name, so an alias wins when both are present.
                    if (ownerContact.alias != null)
                    {
                        tbRepItem.ownerName = exchangeInfo.inviter.alias;
                    }
                    uiUserContactChannel[] ownerContactInfo = ownerContact.channels;
                    // The owner email comes only from the first channel, and only if that channel
                    // has an address.
                    if (ownerContactInfo != null && ownerContactInfo.Length > 0)
                    {
                        uiUserContactChannel c = ownerContactInfo[0];
                        if (c != null &&  c.address != null)
                        {
                            tbRepItem.ownerEmail = c.address;
                        }
                    }
                }
            }
			tbRepItem.isMine = isMine; // Yes/No
			if (tbRepItem.isMine)
			{
				SetInvitationAndActionStateForInviter((DBInvitation.tState) exchangeInfo.invitation.state, tbRepItem);
			}
			else
			{
				SetInvitationAndActionStateForInvitee((DBInvitation.tState) exchangeInfo.invitation.state, tbRepItem);
			}
			
            tbRepItem.workItem = new dBWorkItem(workItem);
            tbRepItem.exchangeInfo = exchangeInfo;
		
            return 0;
        }


        unsafe public bool HasOutlookAddinInstalled()
        {
            return SearchOutlookAddin(0);
        }

        unsafe public bool HasDefaultOutlookAccountSetup()
        {
            return false;
        }

        /// <summary>
        /// Returns -3 when the exchange, TB header, TB name, inviter channels or first channel
        /// address is missing. An INVITED exchange is accepted with the caller's code, and an
        /// ACCEPTED one is accepted again with the stored invitation id. Any other state returns
        /// -10218, and negative backend results pass back unchanged. On success, builds an
        /// acceptance letter to the inviter's first address carrying the acceptance code and
        /// invitation id, and returns the owner-settings result.
        /// </summary>
        unsafe public int TBAccept(uiTBExchangeInfo exchangeInfo, string invitationCode, ref TBMLetter acceptanceLetter)
        {
            if (exchangeInfo == null)
            {
                return -3;
            }
            dBTB _tbheader = exchangeInfo.tb;
            if (_tbheader == null || _tbheader.name == null)
            { 
                return -3;
            }

            uiTBMember _inviter = exchangeInfo.inviter;
            if (_inviter == null || _inviter.channels == null || _inviter.channels.Length == 0)
            {
                return -3;
            }
            uiUserContactChannel[] emailem = _inviter.channels;
            // These checks make channels[0].address below safe to read.
            if (emailem[0].address == null)
            {
                return -3;
            }

            int hRes;
            uiAccpetanceInfo acceptanceInfo = null;
            dBInvitation dmp2ei = exchangeInfo.invitation;

            switch (dmp2ei.state)
            {
                case enExchangeStatus.XCHNG_STATE_INVITED:
                    {
                        hRes = AcceptTBInvitation(invitationCode, ref acceptanceInfo);
                        if (0 > hRes)
                        {
                            return hRes;
                        }
                        break;
                    }
                case enExchangeStatus.XCHNG_STATE_ACCEPTED:
                    {
                        hRes = AcceptTBInvitation( dmp2ei.invitationId, ref acceptanceInfo );
                        if (0 > hRes)
                        {
                            return hRes;
                        }
                        break;
                    }
                // A verified or completed exchange has nothing left to accept.
                default:
                    {
                        return -10218;
                    }
            }

            // Compose an acceptance letter with the verification code for the TB creator
            // 1. Get owner information from CDO
            uiOwnerSettings owner = null;
            // Any negative code from the owner lookup is replaced by -10210.
            hRes = GetTbOwnerSettings(ref owner);
            if (0 > hRes)
            {
                return -10210;
            }
            string toAddress = exchangeInfo.inviter.channels[0].address;
            acceptanceLetter = new TBMLetter( 
                exchangeInfo.tb.name, 
                toAddress, 
                owner.ownername, 
                acceptanceInfo.acceptanceCode, 
                enEmailType.TB_EMAIL_ACCEPTANCE, 
                acceptanceInfo.invitationId
                );
            return hRes;
        }

        /// <summary>
        /// Creates the shared list only once, so repeated calls keep the existing queue.
        /// </summary>
        public void CreateNotificationList()
        {
            if(TBBackendProxy._uiNotificationList == null )
            {
                TBBackendProxy._uiNotificationList = new UINotificationList();
            }
        }

        /// <summary>
        /// Returns null until CreateNotificationList has run on some instance.
        /// </summary>
        public static UINotificationList GetNotificationList()
        {
            return TBBackendProxy._uiNotificationList;
        }

        // Diagnostic method to determine whether notifier objects are being
        // Destroyed when they shouldn't be, or never destroyed at all.
        private void ShowDestruction()
        {
            Console.WriteLine("Destructing...");
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Explicit dispose closes the stop-event handle and frees the configs. The finalizer
            // path frees only the configs.
            if (disposing)
            {
                Module1.CloseHandle(Module1.hTBNotificationStopEvent);
                DeleteConfigs();
                return;
            }
            this.DeleteConfigs();
        }

        public void Dispose()
        {
            Dispose(true);
            // Stops the finalizer from running DeleteConfigs again. The nulled pointers would make
            // that second pass a no-op anyway.
            GC.SuppressFinalize(this);
        }

    } // class definition
} // namespace
