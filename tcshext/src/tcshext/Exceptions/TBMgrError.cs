/*
 * Result codes stored as int, so a native integer result can be cast straight to this enum. Zero
 * means success, 1 is a second non-error code, and every failure is negative. Failures fall into
 * numbered bands: -1 and -3 for general faults, -9001 to -9018 for mail and address book, -9100 to
 * -9107 for events, -10199 to -10271 for main operations, and -10500 to -10503 for work items.
 */
namespace tcshext.Exceptions
{
    public enum TBMgrError : int
    {
        /////////////////////////////////////
        // General TBGUI errors
        /////////////////////////////////////
        TBGUI_SUCCESS_AND_MORE = 1,
        /// <summary>
        /// A success test written as result &gt;= 0 accepts both TBGUI_SUCCESS and
        /// TBGUI_SUCCESS_AND_MORE, while == TBGUI_SUCCESS accepts only 0.
        /// </summary>
        TBGUI_SUCCESS = 0,
        /// <summary>
        /// Every member has an explicit value, so declaration order never matters; a new member
        /// must pick a number that no other member uses, because a duplicate still compiles and the
        /// two names then compare equal.
        /// </summary>
        TBGUI_INTERNAL_ERROR = -1,
        /// <summary>
        /// A cast int with no matching member, such as -2, is still a valid TBMgrError value and
        /// prints as its number.
        /// </summary>
        TBGUI_INVALID_PARAMETER = -3,

        /////////////////////////////////////
        // Main TBGUI errors
        /////////////////////////////////////
        TBGUI_INVALID_ATTACHMENT = -10199,
        /// <summary>
        /// Each file kind gets a pair: the even code for a failed open and the next odd code for
        /// invalid content, for example -10202 and -10203 for TBA.
        /// </summary>
        TBGUI_OPENING_TBI_FAILED = -10200,
        TBGUI_INVALID_TBI = -10201,
        TBGUI_OPENING_TBA_FAILED = -10202,
        TBGUI_INVALID_TBA = -10203,
        TBGUI_OPENING_TBC_FAILED = -10204,
        TBGUI_INVALID_TBC = -10205,
        TBGUI_INVITE_EXCHANGE_FAILED = -10206,
        TBGUI_INVITE_ALREADY_MEMBER = -10207,
        TBGUI_INVALID_EXCHANGE_CODE = -10208,
        TBGUI_CREATE_INVITE_FAILED = -10209,
        TBGUI_GET_OWNER_SETTING_FAILED = -10210,
        TBGUI_INVITE_CONTACTS_FAILED = -10211,
        TBGUI_GET_CONTACTS_FAILED = -10212,
        /// <summary>
        /// Work-item codes belong to the separate -10500 band even though they are declared here;
        /// only their values decide what they compare equal to.
        /// </summary>
        TBGUI_INVALID_WORKITEM = -10500,
        TBGUI_ADD_WORKITEM_FAILED = -10501,
        TBGUI_GET_WORKITEM_FAILED = -10502,
        TBGUI_WORKITEM_ALREADY_EXIST = -10503,
        /// <summary>
        /// Numbering resumes at -10213 after the work-item block and runs down to -10271, with
        /// -10222 left without a member.
        /// </summary>
        TBGUI_CREATE_ACCEPTANCE_FAILED = -10213,
        TBGUI_PARSE_XCHANGECODE_FAILED = -10214,
        TBGUI_CREATE_CONFIRMATION_FAILED = -10215,
        TBGUI_INVALID_VERIFICATION_CODE = -10216,
        TBGUI_CONFIRM_NEWMEMBER_FAILED = -10217,
        TBGUI_WRONG_TBXCHANGE_STATE = -10218,
        TBGUI_COMPLETE_CONFIRM_FAILED = -10219,
        TBGUI_CONTACT_ALREADY_EXISTS = -10220,
        TBGUI_CREATE_CONTACT_FAILED = -10221,
        TBGUI_ADD_MEMBER_FAILED = -10223,
        TBGUI_EDIT_MEMBER_FAILED = -10224,
        TBGUI_REMOVE_MEMBER_FAILED = -10225,
        TBGUI_LIST_MEMBERS_FAILED = -10226,
        TBGUI_REMOVE_FOLDER_FAILED = -10227,
        TBGUI_GET_PATH_STATUS_FAILED = -10228,
        TBGUI_CREATE_TB_FAILED = -10229,
        TBGUI_TB_ALREADY_EXISTS = -10230,
        TBGUI_ADD_FOLDER_FAILED = -10231,
        TBGUI_SEND_INVITE_FAILED = -10232,
        TBGUI_SEND_ACCEPTANCE_FAILED = -10233,
        TBGUI_SEND_CONFIRMATION_FAILED = -10234,
        TBGUI_OVER_TB_CREATE_LIMIT = -10235,
        TBGUI_VERIFICATION_FAILED = -10236,
        TBGUI_OAUTH_FAILED = -10237,
        TBGUI_TBCREATE_LIMIT_REACHED = -10238,
        TBGUI_TBJOIN_LIMIT_REACHED = -10239,
        TBGUI_TBINVITE_LIMIT_REACHED = -10240,
        TBGUI_TBACCEPT_LIMIT_REACHED = -10241,
        TBGUI_TBCONFIRM_LIMIT_REACHED = -10242,
        TBGUI_TBADDFOLDER_LIMIT_REACHED = -10243,
        TBGUI_INVALID_LICENSE_CODE = -10244,
        TBGUI_BACKUP_FAILED = -10245,
        TBGUI_RESTORE_FAILED = -10246,
        TBGUI_TB_NAME_ALREADY_EXIST = -10247,
        TBGUI_OUTLOOK_ADDRESSBOOK_FAILED = -10248,
        TBGUI_ENCRYPTING_FOLDER_FAILED = -10249,
        TBGUI_EMPTY_MEMBERNAME = -10250,
        TBGUI_SPOT_ENCRYPT_FAILED = -10251,
        TBGUI_SPOT_DECRYPT_FAILED = -10252,
        TBGUI_REMOVE_TB_FAILED = -10253,
        TBGUI_LIST_TB_FAILED = -10254,
        TBGUI_LOAD_LANGRES_FAILED = -10255,
        TBGUI_ADDRESSBOOK_NOT_SUPPORTED = -10256,
        TBGUI_HPSAUSAGE_TRACKING_NOT_SUPPORTED = -10257,
        TBGUI_SET_HPSAUSAGE_TRACKING_FAILED = -10258,
        TBGUI_RESTORE_BADPSW = -10259,
        TBGUI_LICENSE_SERVER_LIMIT_REACHED = -10260,
        TBGUI_LICENSE_NETWORK_DOWN = -10261,
        TBGUI_LICENSE_EMAIL_USES_OTHER_CODE = -10262,
        TBGUI_PARSE_XCHANGECODE_NOTFOUND = -10263,
        TBGUI_PWDRESET_CAUSED_FAILURE = -10264,
        TBGUI_PWDDPAPI_WRONG_BKUPPWD = -10265,
        TBGUI_PWDDPAPI_UNABLE_TO_GETBKUPPWD = -10266,
        TBGUI_PWDDPAPI_UNABLE_TO_RESTORE = -10267,
        TBGUI_PWDDPAPI_UNABLE_TO_RESTORE_EVEN_WITH_PWD = -10268,
        TBGUI_PWDDPAPI_MADE_BACKUP_ASK_USER_TO_RECOVER = -10269,
        TBGUI_RESTORE_FAILEDSAMEMACHINE = -10270,
        TBGUI_LICENSE_BLOCKED = -10271,


        /////////////////////////////////////
        // MAPI Errors
        /////////////////////////////////////
        TBGUI_MAPI_LOGON_FAILED = -9001,
        /// <summary>
        /// Mail codes from -9001 to -9018 run without a break across the MAPI, SMTP, Outlook and
        /// email groups, except -9009, which has no member.
        /// </summary>
        TBGUI_MAPI_SEND_EMAIL_FAILED = -9002,
        TBGUI_MAPI_OPEN_ADDRESSBOOK_FAILED = -9003,
        TBGUI_MAPI_ADDRESSBOOK_CANCELLED = -9004,

        /////////////////////////////////////
        // SMTP Errors
        /////////////////////////////////////
        TBGUI_SMTP_INVALID_EMAIL_ADDRESS = -9005,
        TBGUI_SMTP_SERVER_IS_UNKNOWN = -9006,
        TBGUI_SMTP_SEND_EMAIL_FAILED = -9007,
        TBGUI_SMTP_TEST_EMAIL_FAILED = -9008,

        /////////////////////////////////////
        // Outlook Errors
        /////////////////////////////////////
        TBGUI_OUTLOOK_LAUNCH_FAILED = -9010,

        /////////////////////////////////////
        // Outlook Add-in Errors
        /////////////////////////////////////
        TBGUI_OUTLOOKADDIN_LAUNCH_FAILED = -9011,
        TBGUI_OUTLOOKADDIN_SEND_EMAIL_FAILED = -9012,

        /////////////////////////////////////
        // Outlook Email Errors (no special SMTP or MAPI based error codes are thrown)
        /////////////////////////////////////
        TBGUI_EMAIL_TO_FIELD_INVALID = -9013,
        TBGUI_EMAIL_CONTENT_INVALID = -9014,
        TBGUI_EMAIL_TO_OR_FROM_FIELD_EMPTY = -9015,
        TBGUI_EMAIL_INVALID_OPERATION_ISSUE = -9016,

        /////////////////////////////////////
        // Outlook addressbook Errors (no special Outlook or MAPI based error codes are thrown)
        /////////////////////////////////////
        TBGUI_OUTLOOK_ADDRESSBOOK_APP_NOT_EXIST = -9017,
        TBGUI_OUTLOOK_NO_ACCOUNT = -9018,


        /////////////////////////////////////
        // Event implementation
        /////////////////////////////////////
        TBGUI_EVENT_NOT_EXISTED = -9100,
        /// <summary>
        /// Event codes start a separate -9100 band, so a range test of -9001 to -9018 for mail
        /// errors leaves them out.
        /// </summary>
        TBGUI_EVENT_CANNOT_CREATED = -9101,
        TBGUI_EVENT_UNAUTHORIZED = -9102,
        TBGUI_EVENTNAME_NOT_EXISTED = -9103,
        TBGUI_UNKNOWN_DISTRIBUTION_METHOD = -9104,
        TBGUI_EMAIL_SELFIE_INVITATION = -9105,
        TBGUI_EMAIL_SELFIE_ACCEPTANCE = -9106,
        TBGUI_EMAIL_SELFIE_CONFIRMATION = -9107,
    }
}
