/*
 * Builds user-facing error text for a failed operation from an error code, using localized strings
 * from the assembly's embedded resources. The code-taking constructor stores the code in ErrorCode
 * and starts the message with the product name and a space. Depending on the code, it then either
 * appends a looked-up string or replaces the whole message with one. GetLocalizationString tries a
 * culture-specific resource set first and falls back to the default set if that throws. It also
 * fills the [TB], [TBM] and [TBS] placeholders from the same set. The finished text is read back
 * through ErrorMesg.
 */
using System;
using System.Text;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography;

using tcshext.Service;

namespace tcshext.Exceptions
{
    [Serializable]
    public class TBMException : ExceptionBase
    {
        /// <summary>
        /// Message text built by one of the constructors. It is null only when a replacing lookup
        /// finds no string, or when the message constructor is given null.
        /// </summary>
        private String _errorMesg;

        ////////////////////////////////////////////////////////////////////////////////
        // ResourceString
        ////////////////////////////////////////////////////////////////////////////////
        private String GetLocalizationString(String VarName)
        {
            // Both resource base names below are built from the executing assembly's simple name
            // and resolved against that assembly, so lookups read resources that ship with this
            // class.
            String strAssemblyName = Assembly.GetExecutingAssembly().GetName().Name;
            ResourceManager temp;
            String ret;

            // The culture-specific lookup runs first. Any exception from building the name or from
            // GetString, such as a resource set missing for the current culture, sends control to
            // the fallback in the catch block.
            try
            {
                // Example: if the culture method returns "fr", the base name is
                // "<assembly>.Resources.fr.Resource". A key that is absent from a set that does
                // exist makes GetString return null rather than throw, so that case never reaches
                // the fallback.
                temp = new ResourceManager(
                    strAssemblyName + ".Resources." +
                    LocalizationService.Instance.theCurrentCulture() +
                    ".Resource", Assembly.GetExecutingAssembly());
                ret = temp.GetString(VarName);
            }
            catch
            {
                // Fallback to the default resource set. temp is reassigned here so the placeholder
                // replacements below read from the same set that supplied ret. An exception thrown
                // here is not caught and propagates out of the constructor.
                temp = new ResourceManager(
                    strAssemblyName + ".Properties.Resources",
                    Assembly.GetExecutingAssembly());
                ret = temp.GetString(VarName);
            }
            

            // A null ret (key not found) skips all substitution and is returned as null.
            if (ret != null)
            {
                // Each placeholder is replaced by the string stored under the matching key in the
                // same set. The brackets are part of the token, so [TB] never matches inside [TBM]
                // or [TBS]. Example: "[TBM] failed", with TBM mapped to "Manager", becomes
                // "Manager failed". If the replacement key is missing, String.Replace receives
                // null and simply removes the token.
                if (ret.IndexOf("[TB]") >= 0)
                {
                    ret = ret.Replace("[TB]", temp.GetString("TB"));
                }
                if (ret.IndexOf("[TBM]") >= 0)
                {
                    ret = ret.Replace("[TBM]", temp.GetString("TBM"));
                }
                if (ret.IndexOf("[TBS]") >= 0)
                {
                    ret = ret.Replace("[TBS]", temp.GetString("TBS"));
                }
            }
            // Callers concatenate this result. In an appending case a null result leaves only the
            // product prefix; in a replacing case it leaves the message null.
            return ret;
        }

        /// <summary>
        /// Uses the given text verbatim as ErrorMesg, with no resource lookup. ErrorCode is not
        /// assigned in this constructor.
        /// </summary>
        public TBMException(String mesg)
            : base()
        {
            _errorMesg = mesg;
        }

        /// <summary>
        /// Maps a code to localized text. The message starts as productName plus a space: cases
        /// using += keep that prefix, while cases using = discard it. Example: productName "App"
        /// with TBGUI_BACKUP_FAILED gives "App " followed by the backup-failed string. A null
        /// productName leaves only the space as the prefix.
        /// </summary>
        public TBMException(TBMgrError error, String productName) 
            : base()
        {
            // Assigned before the switch, so it is set for every code, including the success codes
            // whose message is cleared below.
            this.ErrorCode = error;
            _errorMesg = productName;
            _errorMesg += " ";

            // No case rejects a code. Anything not matched falls to default and gets the
            // internal-error text after the product prefix.
            switch (error)
            {
                // Both success codes clear the message entirely, dropping the product prefix, so
                // ErrorMesg becomes an empty string rather than null.
                case TBMgrError.TBGUI_SUCCESS_AND_MORE:
                    _errorMesg = "";
                    break;

                case TBMgrError.TBGUI_SUCCESS:
                    _errorMesg = "";
                    break;

                // Server Error
                case TBMgrError.TBGUI_INTERNAL_ERROR:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_InternalErr");
                    break;

                // An invalid parameter is reported with the same internal-error text as
                // TBGUI_INTERNAL_ERROR.
                case TBMgrError.TBGUI_INVALID_PARAMETER:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_InternalErr");
                    break;


                // The MAPI logon, send and open-address-book failures each append their own string
                // to the product prefix.
                case TBMgrError.TBGUI_MAPI_LOGON_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Mapilogonfailed");
                    break;

                case TBMgrError.TBGUI_MAPI_SEND_EMAIL_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Mapisendemailfailed");
                    break;

                case TBMgrError.TBGUI_MAPI_OPEN_ADDRESSBOOK_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Mapiopenaddressbookfailed");
                    break;

                // The address-book-cancelled case, and the SMTP invalid-address and unknown-server
                // cases after it, assign rather than append, so the message is the looked-up text
                // alone without the product name.
                case TBMgrError.TBGUI_MAPI_ADDRESSBOOK_CANCELLED:
                    _errorMesg = GetLocalizationString("TBMException_ErrMsg_Mapiaddressbookcancelled ");
                    break;

                // SMTP specific
                case TBMgrError.TBGUI_SMTP_INVALID_EMAIL_ADDRESS:
                    _errorMesg = GetLocalizationString("TBMException_ErrMsg_Smtpinvalidemailaddress");
                    break;

                case TBMgrError.TBGUI_SMTP_SERVER_IS_UNKNOWN:
                    _errorMesg = GetLocalizationString("TBMException_ErrMsg_Smtpserverisunknown");
                    break;

                // From here the SMTP test, send and email field cases append again, keeping the
                // product-name prefix.
                case TBMgrError.TBGUI_SMTP_TEST_EMAIL_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Smtptestemailfailed");
                    break;

                case TBMgrError.TBGUI_SMTP_SEND_EMAIL_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Smtpsendemailfailed");
                    break;

                case TBMgrError.TBGUI_EMAIL_TO_FIELD_INVALID:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_EmailToFieldInvalid");
                    break;

                case TBMgrError.TBGUI_EMAIL_CONTENT_INVALID:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_EmailContentInvalid");
                    break;

                case TBMgrError.TBGUI_EMAIL_TO_OR_FROM_FIELD_EMPTY:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_EmailToOrFromFieldInvalid");
                    break;

                case TBMgrError.TBGUI_EMAIL_INVALID_OPERATION_ISSUE:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_EmailInvalidOperationIssue");
                    break;

                case TBMgrError.TBGUI_UNKNOWN_DISTRIBUTION_METHOD:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Unknowndistributionmethod");
                    break;

                // The three selfie cases replace the message with the looked-up text, dropping the
                // product name.
                case TBMgrError.TBGUI_EMAIL_SELFIE_INVITATION:
                    _errorMesg = GetLocalizationString("TBMException_ErrMsg_Selfie_Invitation");
                    break;

                case TBMgrError.TBGUI_EMAIL_SELFIE_ACCEPTANCE:
                    _errorMesg = GetLocalizationString("TBMException_ErrMsg_Selfie_Acceptance");
                    break;

                case TBMgrError.TBGUI_EMAIL_SELFIE_CONFIRMATION:
                    _errorMesg = GetLocalizationString("TBMException_ErrMsg_Selfie_Confirmation");
                    break;

                // These three launch and send failures share one group of labels and all append
                // the internal-error text.
                case TBMgrError.TBGUI_OUTLOOKADDIN_SEND_EMAIL_FAILED:
                case TBMgrError.TBGUI_OUTLOOKADDIN_LAUNCH_FAILED:
                case TBMgrError.TBGUI_OUTLOOK_LAUNCH_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_InternalErr");
                    break;

                // Library specific
                case TBMgrError.TBGUI_INVALID_ATTACHMENT:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_ErrAttachFile");
                    break;

                // Open failures and validity failures for TBI, TBA and TBC each use their own key,
                // and all of them append to the prefix.
                case TBMgrError.TBGUI_OPENING_TBI_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_ErrOpenTbi");
                    break;

                case TBMgrError.TBGUI_INVALID_TBI:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_InvalidInvitation");
                    break;

                case TBMgrError.TBGUI_OPENING_TBA_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_ErrOpenTba");
                    break;

                case TBMgrError.TBGUI_INVALID_TBA:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_InvalidAccep");
                    break;

                case TBMgrError.TBGUI_OPENING_TBC_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_ErrOpenTbc");
                    break;

                case TBMgrError.TBGUI_INVALID_TBC:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_InvalidConf");
                    break;

                case TBMgrError.TBGUI_INVITE_EXCHANGE_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_InvitationFail");
                    break;

                case TBMgrError.TBGUI_INVITE_ALREADY_MEMBER:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_ProcessedMembership");
                    break;

                case TBMgrError.TBGUI_INVALID_EXCHANGE_CODE:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_InvalidExchangeCode");
                    break;

                case TBMgrError.TBGUI_CREATE_INVITE_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_CreateInviteFailed");
                    break;

                case TBMgrError.TBGUI_GET_OWNER_SETTING_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_GetOwnerSettingFailed");
                    break;

                case TBMgrError.TBGUI_INVITE_CONTACTS_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_InviteContactsFailed");
                    break;

                case TBMgrError.TBGUI_GET_CONTACTS_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_GetContactsFailed");
                    break;

                case TBMgrError.TBGUI_INVALID_WORKITEM:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_InvalidWorkitem");
                    break;

                // Adding and getting a work item have no dedicated keys; both append the generic
                // internal-error text.
                case TBMgrError.TBGUI_ADD_WORKITEM_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_InternalErr");
                    break;

                case TBMgrError.TBGUI_GET_WORKITEM_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_InternalErr");
                    break;

                case TBMgrError.TBGUI_CREATE_ACCEPTANCE_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Createacceptancefailed");
                    break;

                case TBMgrError.TBGUI_PARSE_XCHANGECODE_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Parsexchangecodefailed");
                    break;
                case TBMgrError.TBGUI_PARSE_XCHANGECODE_NOTFOUND:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Parsexchangecodenotfound");
                    break;

                case TBMgrError.TBGUI_CREATE_CONFIRMATION_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Createconfirmationfailed");
                    break;

                case TBMgrError.TBGUI_INVALID_VERIFICATION_CODE:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Invalidverificationcode");
                    break;

                // A wrong exchange state also falls back to the internal-error text.
                case TBMgrError.TBGUI_WRONG_TBXCHANGE_STATE:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_InternalErr");
                    break;

                case TBMgrError.TBGUI_CONFIRM_NEWMEMBER_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Confirmnewmemberfailed");
                    break;

                case TBMgrError.TBGUI_COMPLETE_CONFIRM_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Completeconfirmfailed");
                    break;

                // This case replaces the message, while TBGUI_TB_ALREADY_EXISTS further down
                // appends the same key. With productName "App", this case yields just the
                // looked-up string and the later one yields "App " plus that string.
                case TBMgrError.TBGUI_TB_NAME_ALREADY_EXIST:
                    _errorMesg = GetLocalizationString("TBMException_ErrMsg_Tbnamealreadyexist");
                    break;

                // An existing contact replaces the message, so no product name appears; creating a
                // contact failing, just below, keeps the prefix.
                case TBMgrError.TBGUI_CONTACT_ALREADY_EXISTS:
                    _errorMesg = GetLocalizationString("TBMException_ErrMsg_Contactalreadyexists");
                    break;

                case TBMgrError.TBGUI_CREATE_CONTACT_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Createcontactfailed");
                    break;

                case TBMgrError.TBGUI_ADD_MEMBER_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Addmemberfailed");
                    break;

                case TBMgrError.TBGUI_EDIT_MEMBER_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Editmemberfailed");
                    break;

                case TBMgrError.TBGUI_REMOVE_MEMBER_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Removememberfailed");
                    break;

                case TBMgrError.TBGUI_LIST_MEMBERS_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Listmembersfailed");
                    break;

                case TBMgrError.TBGUI_REMOVE_FOLDER_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Removefolderfailed");
                    break;

                case TBMgrError.TBGUI_GET_PATH_STATUS_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Getpathstatusfailed");
                    break;

                // INTEGRATION SPECIFIC
                case TBMgrError.TBGUI_CREATE_TB_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Createtbfailed");
                    break;

                case TBMgrError.TBGUI_TB_ALREADY_EXISTS:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Tbnamealreadyexist");
                    break;

                case TBMgrError.TBGUI_SEND_INVITE_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Sendinvitefailed");
                    break;

                case TBMgrError.TBGUI_SEND_ACCEPTANCE_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Sendacceptancefailed");
                    break;

                case TBMgrError.TBGUI_SEND_CONFIRMATION_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Sendconfirmationfailed");
                    break;

                case TBMgrError.TBGUI_OVER_TB_CREATE_LIMIT:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Overtbcreatelimit");
                    break;

                case TBMgrError.TBGUI_VERIFICATION_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Verificationfailed");
                    break;

                case TBMgrError.TBGUI_OAUTH_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Oauthfailed");
                    break;

                case TBMgrError.TBGUI_SPOT_ENCRYPT_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Spotencryptfailed");
                    break;

                // Encryption and decryption failures append separate keys to the product prefix.
                case TBMgrError.TBGUI_SPOT_DECRYPT_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Spotdecryptfailed");
                    break;

                case TBMgrError.TBGUI_REMOVE_TB_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Removetbfailed");
                    break;

                case TBMgrError.TBGUI_LIST_TB_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Listtbfailed");
                    break;

                case TBMgrError.TBGUI_LOAD_LANGRES_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Loadlangresfailed");
                    break;

                case TBMgrError.TBGUI_ADDRESSBOOK_NOT_SUPPORTED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Addressbooknotsupported");
                    break;

                case TBMgrError.TBGUI_HPSAUSAGE_TRACKING_NOT_SUPPORTED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Hpsausagetrackingnotsupported");
                    break;

                case TBMgrError.TBGUI_SET_HPSAUSAGE_TRACKING_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Sethpsausagetrackingfailed");
                    break;

                // A bad restore password replaces the message, with no product prefix, unlike the
                // general restore failure, which appends.
                case TBMgrError.TBGUI_RESTORE_BADPSW:
                    _errorMesg = GetLocalizationString("TBMException_ErrMsg_RestoreBadPSW");
                    break;

                case TBMgrError.TBGUI_TBCREATE_LIMIT_REACHED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Tbcreatelimitreached");
                    break;

                case TBMgrError.TBGUI_TBJOIN_LIMIT_REACHED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Tbjoinlimitreached");
                    break;

                case TBMgrError.TBGUI_TBINVITE_LIMIT_REACHED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Tbinvitelimitreached");
                    break;

                // The accept and confirm limits use the internal-error text instead of their own
                // keys, unlike the create, join, invite and add-folder limits.
                case TBMgrError.TBGUI_TBACCEPT_LIMIT_REACHED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_InternalErr");
                    break;

                case TBMgrError.TBGUI_TBCONFIRM_LIMIT_REACHED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_InternalErr");
                    break;

                case TBMgrError.TBGUI_TBADDFOLDER_LIMIT_REACHED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Tbaddfolderlimitreached");
                    break;

                // Adding a folder failing also maps to the internal-error text, while reaching the
                // add-folder limit has its own key above.
                case TBMgrError.TBGUI_ADD_FOLDER_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_InternalErr");
                    break;

                case TBMgrError.TBGUI_INVALID_LICENSE_CODE:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Invalidlicensecode");
                    break;
                    
                case TBMgrError.TBGUI_LICENSE_BLOCKED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_licenseBlocked");
                    break;

                case TBMgrError.TBGUI_BACKUP_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Backupfailed");
                    break;

                case TBMgrError.TBGUI_RESTORE_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Restorefailed");
                    break;
                case TBMgrError.TBGUI_OUTLOOK_ADDRESSBOOK_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Outlookaddressbookfailed");
                    break;
                case TBMgrError.TBGUI_ENCRYPTING_FOLDER_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Encryptingfolderfailed");
                    break;
                // From this case through TBGUI_PWDDPAPI_MADE_BACKUP_ASK_USER_TO_RECOVER every case
                // assigns, so the product name never appears in these messages.
                case TBMgrError.TBGUI_EMPTY_MEMBERNAME:
                    _errorMesg = GetLocalizationString("TBMException_ErrMsg_Emptymembername");
                    break;
                case TBMgrError.TBGUI_LICENSE_SERVER_LIMIT_REACHED:
                    _errorMesg = GetLocalizationString("TBMException_ErrMsg_Licserverlimitreached");
                    break;
                case TBMgrError.TBGUI_LICENSE_NETWORK_DOWN:
                    _errorMesg = GetLocalizationString("TBMException_ErrMsg_Licserverunreachable");
                    break;
                case TBMgrError.TBGUI_LICENSE_EMAIL_USES_OTHER_CODE:
                    _errorMesg = GetLocalizationString("TBMException_ErrMsg_Licemailusesanothercode");
                    break;
                case TBMgrError.TBGUI_PWDRESET_CAUSED_FAILURE:
                    _errorMesg = GetLocalizationString("TBMException_ErrMsg_PasswordReset_Failure");
                    break;
                case TBMgrError.TBGUI_PWDDPAPI_WRONG_BKUPPWD:
                    _errorMesg = GetLocalizationString("TBMException_ErrMsg_Wrong_Backup_Password");
                    break;
                case TBMgrError.TBGUI_PWDDPAPI_UNABLE_TO_GETBKUPPWD:
                    _errorMesg = GetLocalizationString("TBMexception_ErrMsg_GetBackUpPwd_Failure");
                    break;
                case TBMgrError.TBGUI_PWDDPAPI_UNABLE_TO_RESTORE:
                    _errorMesg = GetLocalizationString("TBMException_ErrMsg_DPAPIReco_Impossible");
                    break;
                case TBMgrError.TBGUI_PWDDPAPI_UNABLE_TO_RESTORE_EVEN_WITH_PWD:
                    _errorMesg = GetLocalizationString("TBMException_ErrMsg_UnableToRestore_Even_WithPwd");
                    break;
                // This code yields an empty message, like the success codes, while ErrorCode still
                // holds it.
                case TBMgrError.TBGUI_PWDDPAPI_MADE_BACKUP_ASK_USER_TO_RECOVER:
                    _errorMesg = String.Empty;
                    break;
                // A restore failure on the same machine appends to the product prefix again.
                case TBMgrError.TBGUI_RESTORE_FAILEDSAMEMACHINE:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_RestorefailedSameMachine");
                    break;
                // Any code not listed above gets the product prefix followed by the internal-error
                // text.
                default:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_InternalErr");
                    break;

            }
        }

        /// <summary>
        /// Read-only; the text is fixed once the constructor finishes.
        /// </summary>
        public String ErrorMesg { get { return _errorMesg; } }
    }
}
