/*
 * Enumerations and plain data classes passed between the UI and the engine, and the path by which
 * backend notifications reach the UI. Many enums give several names to one number, so a value cast
 * from an engine integer matches whichever name a caller uses: (enWorkItemType)8 equals
 * TBCMDLINE_NAVTOTBLIST, ITEM_OUTLOOK_EMAIL and WI_TYPE_OSEMAIL alike. dBWorkItem copies an engine
 * work item out of unmanaged memory, tbNotificationItem carries a notification's kind and string
 * parameters, and Notifier passes such an item to the handlers of its OnEvent.
 */
using System;

namespace tbmgcpp
{
    // Enumerations shared with the engine. Where callers use several names for one value, the enum
    // carries every name with the value the contracts need (work-item numbers, e-mail types,
    // distribution methods and settings are cast by number on the other side).

    public enum enWorkItemType
    {
        TBUNKNOWN = 0,
        /// <summary>
        /// Aliases of one value are the same constant, so a switch may list only one of them per
        /// value (a second gives a duplicate case error), and ToString on such a value returns just
        /// one of the names.
        /// </summary>
        TBEXCHANGE = 1, ITEM_TBXCHANGE = 1, WI_TYPE_TEXT_AEML = 1,
        TBCMDLINE_ADDFOLDER = 2, TBACTION_NEW_TOMBOY = 2, TBW_ENCRYPT = 2,
        TBCMDLINE_ADDFOLDERETB = 3, TBW_EMAIL = 3,
        TBCMDLINE_DELFOLDER = 4,
        TBCMDLINE_NEWTBFOLDER = 5,
        TBCMDLINE_SPOTENCFILE = 6, TBW_INVITE_TO_OWNTB = 6,
        TBCMDLINE_SPOTDECFILE = 7,
        TBCMDLINE_NAVTOTBLIST = 8, ITEM_OUTLOOK_EMAIL = 8, WI_TYPE_OSEMAIL = 8,
        // No writer stores these.
        TBW_ADDED = 9, TBW_CONFIG_CHANGE = 10, TBW_DELETED = 11,
        /// <summary>
        /// A member added without a number takes 17, one more than WIT_DRIVE; giving it a number
        /// already used makes it an alias of that type.
        /// </summary>
        WIT_FOLDER = 12, WIT_FILESHARE = 13, WIT_LIST_CHANGED = 14, WIT_LOCK_CHANGED = 15, WIT_DRIVE = 16,
    }

    public enum enExchangeStatus
    {
        /// <summary>
        /// The numbers rise as an exchange moves from invitation to acceptance, confirmation and
        /// completion.
        /// </summary>
        XCHNG_STATE_INVITED = 0, ES_NEW_INVITATION = 0,
        XCHNG_STATE_ACCEPTED = 1, ES_NEW_ACCEPTANCE = 1,
        // A received confirmation waits here until the invitee completes it.
        XCHNG_STATE_VERIFIED = 2, ES_NEW_CONFIRMED = 2,
        XCHNG_STATE_COMPLETED = 3,
    }

    public enum enMemberShipOrInvitationStatus
    {
        /// <summary>
        /// Two naming sets share the numbers 0 to 5; msoisInitiation alone holds 1, so
        /// (enMemberShipOrInvitationStatus)1 has no name from the other set.
        /// </summary>
        UNKNOWN_STATE = 0, msoisCreation = 0,
        msoisInitiation = 1,
        INVITED_TO_TB = 2, msoisInvitation = 2,
        ACCEPTED_TB_INVITE = 3, msoisStun = 3,
        OOB_VERIFIED = 4, msoisVerify = 4,
        TB_MEMBER = 5, msoisConfirmation = 5,
    }

    /// <summary>
    /// Members without a number continue from the one before: ACCEPT_INVITATION is 1 and
    /// GENERATE_VERIFICATION_CODE 2; likewise REINVITE_MEMBER and ROLE_INVITEE below are 1.
    /// </summary>
    public enum enInviteeActions { NO_INVITEE_ACTION = 0, ACCEPT_INVITATION, GENERATE_VERIFICATION_CODE }

    public enum enInviterActions { NO_INVITER_ACTION = 0, REINVITE_MEMBER }

    public enum enRole { ROLE_INVITER = 0, ROLE_INVITEE }

    /// <summary>
    /// E-mail has the value 0, the default of an enum field, so a uiUserContactChannel created
    /// without setting type counts as an e-mail channel; ECCH_NET is 1 and ECCH_X509 2.
    /// </summary>
    public enum enContactChannelType { ECCH_EMAIL = 0, CHANNEL_EMAIL_ADDRESS = 0, ECCH_NET = 1, ECCH_X509 = 2 }

    public enum enTBIntSetting
    {
        /// <summary>
        /// Each setting has an explicit number, so moving lines keeps the values; the next free
        /// number is 14.
        /// </summary>
        SETTINGS_TBWIZARD_STARTCOUNT = 0,
        SETTINGS_TBWIZARD_HELPBUBBLES = 1,
        SETTINGS_TBMGR_STARTCOUNT = 2,
        SETTINGS_AUTH_TIMEOUT = 3,
        SETTINGS_TRAY_NOTIFICATIONS = 4,
        SETTINGS_TBMGR_PID = 5,
        SETTINGS_TBMGR_PERIODICAUTH = 6,
        SETTINGS_TBMGR_ISAUTHENTICATED = 7,
        SETTINGS_TBMGR_EMAIL_PROVIDER = 8,
        SETTINGS_TBMGR_WELCOME = 9,
        SETTINGS_TBMGR_EMAIL_SETUP_PROMPT = 10,
        // 0 automatic, 1 manual, 2 requires the invitee's verification code.
        SETTINGS_TBMGR_CONFIRMATION = 11,
        SETTINGS_TBMGR_USAGE_TRACKING = 12,
        SETTINGS_TBMGR_MESGBOX_CONFIRMATION = 13,
    }

    public enum enEmailType
    {
        TB_EMAIL_INVITATION = 0, MAIL_INVITE = 0, EMAIL_TYPE_INVITATION = 0,
        TB_EMAIL_ACCEPTANCE = 1, MAIL_ACCEPT = 1, EMAIL_TYPE_ACCEPTANCE = 1,
        TB_EMAIL_CONFIRMATION = 2, MAIL_CONFIRM = 2, EMAIL_TYPE_CONFIRMATION = 2,
        TB_EMAIL_TBDELETION = 3, MAIL_DELETE = 3, EMAIL_TYPE_DELETION = 3,
        TB_EMAIL_REMOVE_MEMBER = 4, TBMAIL_REMOVEDMEMBER_UPDATE = 4, EMAIL_TYPE_DELETION_FOR_MEMBER = 4,
    }

    public enum enTBDistroMethod
    {
        TBDIST_UNKNOWN = -1,
        TBDIST_COPYPASTE = 0,
        TBDIST_MAPI = 1,
        TBDIST_SMTP = 2,
        TBDIST_FACEBOOK = 3,
        TBDIST_OUTLOOKADDIN = 4, TB_DISTRIBUTED_SERVER = 4, DISTRO_FILE_EXPORT = 4,
    }

    /// <summary>
    /// Index of a backend named event; index 0 is the add-in's wake-up event.
    /// </summary>
    public enum enTBMgrEventHandle
    {
        EVENT_OUTLOOKADDIN_WAKEUP = 0,
        EVENT_NEW_TBXCHANGE_COMING = 1,
        EVENT_OUTLOOKADDIN_SENTMAIL = 2,
    }

    public enum enMgrNamedEvent
    {
        /// <summary>
        /// Uses the indices 0 to 2 in the same order as enTBMgrEventHandle, so one value maps
        /// across by cast: (enMgrNamedEvent)enTBMgrEventHandle.EVENT_NEW_TBXCHANGE_COMING is
        /// MGR_NAMED_EVT_RECELVED_MAIL.
        /// </summary>
        MGR_NAMED_EVT_WAKEUP = 0,
        MGR_NAMED_EVT_RECELVED_MAIL = 1,
        MGR_NAMED_EVT_SENDING_MAIL = 2,
    }

    /// <summary>
    /// The numbers follow the ones listed for SETTINGS_TBMGR_CONFIRMATION, so a stored setting of 2
    /// casts to VERIFICATION and 1 to CONFIRMATION.
    /// </summary>
    public enum uiConfirmationVerificationPolicy { AUTOMATIC = 0, CONFIRMATION = 1, VERIFICATION = 2 }

    public class dBTB
    {
        public long tbId;
        public string name;
        public string desc;
        public string alias;
        public string guid;
    }

    public class dBInvitation
    {
        public long invitationId;
        public enExchangeStatus state;
        public enRole type;
    }

    public class uiUserContactChannel
    {
        public string address;
        public enContactChannelType type;
    }

    public class uiUserContact
    {
        public long userContactId;
        public long userId;
        public string name;
        public string alias;
        public string invitation_date;
        public int status;
        /// <summary>The newest address is the last one.</summary>
        public uiUserContactChannel[] channels = new uiUserContactChannel[0];
    }

    public class uiTBMember : uiUserContact
    {
        public long tbId;
        public long memberId;
        /// <summary>0 unknown, 1 the group is mine, 2 another's.</summary>
        public int ownership;
        public string guid;
    }

    public class uiTBExchangeInfo
    {
        public dBTB tb;
        public uiTBMember inviter;
        public uiTBMember invitee;
        public dBInvitation invitation;
    }

    public class uiTBRepository
    {
        public dBTB dbTb;
        public string TBName;
        public string Alias;
        public string ownerName;
        public string ownerEmail;
        public bool isMine;
        public enMemberShipOrInvitationStatus memberStatus;
        public enInviteeActions inviteeActions;
        public enInviterActions inviterActions;
        public dBWorkItem workItem;
        public uiTBExchangeInfo exchangeInfo;
    }

    public class uiTBMemberRepository
    {
        public long tbId;
        public long userId;
        public string UserName;
        public uiTBMember uimember;
        public enMemberShipOrInvitationStatus memberStatus;
        public uiTBExchangeInfo exchangeInfo;
        public dBWorkItem workItem;
    }

    public class uiFolder
    {
        public long folderId;
        public long memberId;
        public string fullPath;
        public string directoryName;
        /// <summary>0 unknown, 1 queued, 2 counting, 3 converting, 4 completed, 5 cancelled.</summary>
        public int convStatus;
        // Seconds since 1970-01-01.
        public long conversionFinishedOn, conversionStatusChangedOn, totalGatheredOn, toBeConvertedGatheredOn, progressGatheredOn;
        public int totalFiles, totalFolders, toBeConvertedFiles, toBeConvertedFolders, progressFiles, progressFolders;
        public long totalSize, toBeConvertedSize, progressSize;
    }

    public class uiFolderFiles
    {
        public string path;
        public bool isFolder;

        public uiFolderFiles() { }

        public uiFolderFiles(string path, bool isFolder)
        {
            this.path = path;
            this.isFolder = isFolder;
        }
    }

    public class uiOutlookAccount
    {
        /// <summary>1 = the default account.</summary>
        public int Default;
        public string Name;
        public string Email;
    }

    public class uiOAUTH
    {
        public string UserEmail, RequestToken, RequestSecret, AuthorizationCode, AccessToken, AccessSecret, Guid;
        public long Timestamp;
    }

    public class uiOwnerSettings
    {
        public string ownername = "";
        /// <summary>
        /// An empty array rather than null, as in uiUserContact, and the name starts as an empty
        /// string.
        /// </summary>
        public uiUserContactChannel[] channels = new uiUserContactChannel[0];
    }

    public class uiAccpetanceInfo
    {
        public string acceptanceCode;
        public long invitationId;
    }

    public class uiConfirmationInfo
    {
        public long tbId;
        public string tbName;
    }

    public class uiSmtp
    {
        public string servername;
        public string email;
        public string password;
        public bool useSSL;
        public int port;
    }

    public class uiDistroSettings
    {
        /// <summary>
        /// Set explicitly because an enum field otherwise starts at 0, which here is
        /// TBDIST_COPYPASTE, not unknown.
        /// </summary>
        public enTBDistroMethod method = enTBDistroMethod.TBDIST_UNKNOWN;
        public uiSmtp smtp;
    }

    public class TBMLetter
    {
        public string tbName;
        public string to;
        public string sender;
        public string recipients;
        public string attachment;
        public enEmailType type;
        public long invitationId;
        public long[] invitationIds;

        public TBMLetter() { }

        /// <summary>
        /// Leaves recipients and invitationIds null.
        /// </summary>
        public TBMLetter(string tbName, string to, string sender, string attachment, enEmailType type, long invitationId)
        {
            this.tbName = tbName;
            this.to = to;
            this.sender = sender;
            this.attachment = attachment;
            this.type = type;
            this.invitationId = invitationId;
        }
    }

    public class dBWorkItem
    {
        public long workItemId;
        public enWorkItemType type;
        public string content;

        public dBWorkItem() { }

        /// <summary>
        /// Copies the engine's work item.
        /// </summary>
        public unsafe dBWorkItem(DBWorkItem* item)
        {
            // A null pointer leaves the defaults: id 0, type TBUNKNOWN and content null.
            if (item != null)
            {
                workItemId = item->workItemId;
                // The cast does not check the number, so an engine type outside this enum is kept
                // as that number rather than rejected.
                type = (enWorkItemType)item->type;
                // PtrToStringUni reads UTF-16 up to the first null character and copies it into a
                // managed string, so content does not refer to engine memory afterwards.
                content = item->content == IntPtr.Zero ? null : System.Runtime.InteropServices.Marshal.PtrToStringUni(item->content);
            }
        }
    }

    public class tbNotificationItem
    {
        public enum enType { NT_CHANGE_IN_FOLDER, NT_EXPIRED_DUE_TO_GLOBAL_CHANGE }

        public enType type;
        /// <summary>For NT_CHANGE_IN_FOLDER: the changed path, then the folder id.</summary>
        public string[] parameters;

        /// <summary>
        /// With params, a call giving no parameters stores an empty array, while an explicit null
        /// argument stores null.
        /// </summary>
        public tbNotificationItem(enType type, params string[] parameters)
        {
            this.type = type;
            this.parameters = parameters;
        }
    }

    public delegate void eventHappened(tbNotificationItem item);

    /// <summary>
    /// Hands backend notifications to the UI; raised from the notification thread.
    /// </summary>
    public class Notifier
    {
        public event eventHappened OnEvent;

        public void RaiseEvent(tbNotificationItem item)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // check and the call cannot turn the call into a null dereference.
            eventHappened h = OnEvent;
            if (h != null)
            {
                // Handlers run in subscription order on the raising thread; one that throws stops
                // the rest, and the exception reaches RaiseEvent's caller.
                h(item);
            }
        }
    }
}
