/*
 * Builds the text a user sees for a failure, from an error code and a product name, using strings
 * held in the assembly's embedded resources for the current culture. The code-based constructor
 * first sets the message to the product name plus a space. A switch then does one of three things:
 * it appends a localized string, it overwrites the whole message with one (which drops the product
 * name), or it empties the message. GetLocalizationString looks up each resource key, and falls
 * back to the default resource set if the culture-specific lookup throws. It then fills any [TB],
 * [TBM] and [TBS] tokens from that same set, and ErrorMesg hands the finished text to callers.
 */
using System;
using System.Text;
using System.Reflection;
using System.Resources;
using tbmgr.Service;

namespace tbmgr.Exceptions
{
    /// <summary>
    /// The message is worked out once, in a constructor, and kept in _errorMesg. Nothing recomputes
    /// it afterwards, so a culture change after construction does not alter text that has already
    /// been built.
    /// </summary>
    [Serializable]
    public class TBMException : ExceptionBase
    {
        /// <summary>
        /// Stores the given text exactly as passed. This path does no resource lookup, adds no
        /// product-name prefix and does not assign ErrorCode.
        /// </summary>
        public TBMException(string mesg)
        {
            _errorMesg = mesg;
        }


        /// <summary>
        /// Composes the message per error code. For example, productName "App" with
        /// TBGUI_MAPI_LOGON_FAILED gives "App " followed by the string for key
        /// TBMException_ErrMsg_Mapilogonfailed. A null productName still leaves a leading space,
        /// because null + " " evaluates to " ".
        /// </summary>
        public TBMException(TBMgrError error, string productName)
        {
            ErrorCode = error;
            _errorMesg = productName;
            _errorMesg += " ";
            // Cases written with += keep the product-name prefix, while cases written with =
            // discard it. If a key is missing, the lookup returns null: += treats that as empty
            // and leaves just "App ", but = makes the message null.
            switch (error)
            {
                // Both success codes clear the message, so callers get an empty ErrorMesg instead
                // of a bare product-name prefix.
                case TBMgrError.TBGUI_SUCCESS_AND_MORE:
                    _errorMesg = "";
                    break;
                case TBMgrError.TBGUI_SUCCESS:
                    _errorMesg = "";
                    break;

                // Several codes share the generic InternalErr text: this one, INVALID_PARAMETER,
                // the add and get workitem failures, WRONG_TBXCHANGE_STATE, the confirm and accept
                // limit codes, ADD_FOLDER_FAILED and the default branch.
                case TBMgrError.TBGUI_INTERNAL_ERROR:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_InternalErr");
                    break;

                case TBMgrError.TBGUI_INVALID_PARAMETER:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_InternalErr");
                    break;

                // The three MAPI failures below append their own text after the product name.
                case TBMgrError.TBGUI_MAPI_LOGON_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Mapilogonfailed");
                    break;

                case TBMgrError.TBGUI_MAPI_SEND_EMAIL_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Mapisendemailfailed");
                    break;

                case TBMgrError.TBGUI_MAPI_OPEN_ADDRESSBOOK_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Mapiopenaddressbookfailed");
                    break;

                // This case and the two SMTP address and server cases after it overwrite the
                // message, so no product name appears. The SMTP test and send failures that follow
                // go back to appending.
                case TBMgrError.TBGUI_MAPI_ADDRESSBOOK_CANCELLED:
                    _errorMesg = GetLocalizationString("TBMException_ErrMsg_Mapiaddressbookcancelled ");
                    break;

                case TBMgrError.TBGUI_SMTP_INVALID_EMAIL_ADDRESS:
                    _errorMesg = GetLocalizationString("TBMException_ErrMsg_Smtpinvalidemailaddress");
                    break;

                case TBMgrError.TBGUI_SMTP_SERVER_IS_UNKNOWN:
                    _errorMesg = GetLocalizationString("TBMException_ErrMsg_Smtpserverisunknown");
                    break;

                case TBMgrError.TBGUI_SMTP_TEST_EMAIL_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Smtptestemailfailed");
                    break;

                case TBMgrError.TBGUI_SMTP_SEND_EMAIL_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Smtpsendemailfailed");
                    break;

                // The email field and content checks each append their own key after the prefix.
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

                case TBMgrError.TBGUI_INVALID_ATTACHMENT:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_ErrAttachFile");
                    break;

                // TBI, TBA and TBC codes come in pairs: a failure to open the file, and a separate
                // invalid-content case, each with its own key.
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

                // The exchange and invite failures from here on append, so the product name leads
                // the text.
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

                case TBMgrError.TBGUI_ADD_WORKITEM_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_InternalErr");
                    break;

                case TBMgrError.TBGUI_GET_WORKITEM_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_InternalErr");
                    break;

                case TBMgrError.TBGUI_CREATE_ACCEPTANCE_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Createacceptancefailed");
                    break;

                // The two exchange-code parse failures use separate keys, so a code that fails to
                // parse and a code that is not found show different texts.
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

                case TBMgrError.TBGUI_CONFIRM_NEWMEMBER_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Confirmnewmemberfailed");
                    break;

                case TBMgrError.TBGUI_WRONG_TBXCHANGE_STATE:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_InternalErr");
                    break;

                case TBMgrError.TBGUI_COMPLETE_CONFIRM_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Completeconfirmfailed");
                    break;

                // Name-exists and contact-exists overwrite the message. TBGUI_TB_ALREADY_EXISTS
                // further down uses the same Tbnamealreadyexist key but appends it, so only that
                // code keeps the product-name prefix.
                case TBMgrError.TBGUI_TB_NAME_ALREADY_EXIST:
                    _errorMesg = GetLocalizationString("TBMException_ErrMsg_Tbnamealreadyexist");
                    break;

                case TBMgrError.TBGUI_CONTACT_ALREADY_EXISTS:
                    _errorMesg = GetLocalizationString("TBMException_ErrMsg_Contactalreadyexists");
                    break;

                case TBMgrError.TBGUI_CREATE_CONTACT_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Createcontactfailed");
                    break;

                // The member and folder operation failures here all append their specific key
                // after the prefix.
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

                // TBGUI_OVER_TB_CREATE_LIMIT and TBGUI_TBCREATE_LIMIT_REACHED have distinct keys,
                // so they can show different texts.
                case TBMgrError.TBGUI_OVER_TB_CREATE_LIMIT:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Overtbcreatelimit");
                    break;

                case TBMgrError.TBGUI_VERIFICATION_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Verificationfailed");
                    break;

                case TBMgrError.TBGUI_OAUTH_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Oauthfailed");
                    break;

                // The encrypt and decrypt failures append separate keys, so a user can tell which
                // direction failed.
                case TBMgrError.TBGUI_SPOT_ENCRYPT_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Spotencryptfailed");
                    break;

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

                // A restore with a bad password overwrites the message, unlike the other backup
                // and restore failures, which append.
                case TBMgrError.TBGUI_RESTORE_BADPSW:
                    _errorMesg = GetLocalizationString("TBMException_ErrMsg_RestoreBadPSW");
                    break;

                // Among the limit-reached codes, create, join, invite and add-folder have their
                // own keys.
                case TBMgrError.TBGUI_TBCREATE_LIMIT_REACHED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Tbcreatelimitreached");
                    break;

                case TBMgrError.TBGUI_TBJOIN_LIMIT_REACHED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Tbjoinlimitreached");
                    break;

                case TBMgrError.TBGUI_TBINVITE_LIMIT_REACHED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Tbinvitelimitreached");
                    break;

                case TBMgrError.TBGUI_TBCONFIRM_LIMIT_REACHED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_InternalErr");
                    break;

                case TBMgrError.TBGUI_TBADDFOLDER_LIMIT_REACHED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Tbaddfolderlimitreached");
                    break;

                case TBMgrError.TBGUI_ADD_FOLDER_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_InternalErr");
                    break;

                // The license-code and license-block codes append their text after the prefix.
                case TBMgrError.TBGUI_INVALID_LICENSE_CODE:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Invalidlicensecode");
                    break;

                case TBMgrError.TBGUI_TBACCEPT_LIMIT_REACHED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_InternalErr");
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

                case TBMgrError.TBGUI_RESTORE_FAILEDSAMEMACHINE:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_RestorefailedSameMachine");
                    break;

                case TBMgrError.TBGUI_UNKNOWN_DISTRIBUTION_METHOD:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Unknowndistributionmethod");
                    break;

                case TBMgrError.TBGUI_OUTLOOK_ADDRESSBOOK_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Outlookaddressbookfailed");
                    break;

                case TBMgrError.TBGUI_ENCRYPTING_FOLDER_FAILED:
                    _errorMesg += GetLocalizationString("TBMException_ErrMsg_Encryptingfolderfailed");
                    break;

                // From here to the end of the switch, every named case either overwrites or clears
                // the message, so none of them carry the product name.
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

                // Clears the message in the same way as the success codes, leaving an empty
                // ErrorMesg.
                case TBMgrError.TBGUI_PWDDPAPI_MADE_BACKUP_ASK_USER_TO_RECOVER:
                    _errorMesg = "";
                    break;

                // Any code not listed above falls back to the prefixed InternalErr text, so enum
                // values without a case still produce a message.
                default: _errorMesg += GetLocalizationString("TBMException_ErrMsg_InternalErr"); break;
            }
        }

        /// <summary>
        /// Returns the resource string for VarName with its tokens filled in, or null if the key is
        /// absent. The base name is the executing assembly's name, then ".Resources.", then
        /// whatever theCurrentCulture() returns, then ".Resource". For example, assembly A and
        /// culture value C give "A.Resources.C.Resource".
        /// </summary>
        private string GetLocalizationString(string VarName)
        {
            string preffix = Assembly.GetExecutingAssembly().GetName().Name;
            ResourceManager rm;

            // Starts as null, so a key missing from the chosen resource set comes back to the
            // caller as null.
            string val = null;

            // The ResourceManager constructor only records the base name. A missing resource set
            // shows up when GetString runs, as MissingManifestResourceException, and the catch
            // turns it into a retry. An exception thrown by theCurrentCulture() also ends up in
            // the catch.
            try
            {
                rm = new ResourceManager(
                       preffix + ".Resources." + LocalizationService.Instance.theCurrentCulture() + ".Resource",
                       Assembly.GetExecutingAssembly());
                val = rm.GetString(VarName);
            }
            catch
            {
                // Falls back to the default Properties.Resources set. If this GetString throws
                // too, the exception leaves this method and therefore the TBMException
                // constructor.
                rm = new ResourceManager(
                       preffix + ".Properties.Resources",
                       Assembly.GetExecutingAssembly());
                val = rm.GetString(VarName);
            }
            // Tokens are substituted only when a string was found. rm is whichever manager
            // produced val, so token values come from the same resource set as the message.
            if (val != null)
            {
                // Replace [TB] with the localized value
                if (val.IndexOf("[TB]") >= 0)
                {
                   // If the TB key is absent, GetString returns null, and String.Replace with a
                   // null replacement removes the token rather than throwing.
                   val = val.Replace("[TB]", rm.GetString("TB"));
                }

                // Replace [TBM] with the localized value
                if (val.IndexOf("[TBM]") >= 0)
                {
                    val = val.Replace("[TBM]", rm.GetString("TBM"));
                }

                // Replace [TBS] with the localized value
                if (val.IndexOf("[TBS]") >= 0)
                {
                    val = val.Replace("[TBS]", rm.GetString("TBS"));
                }
            }

            // Null here means the key was not found in the set that was used.
            return val;
        }

        /// <summary>
        /// Read-only. It returns the text fixed at construction, which is empty for the success
        /// codes.
        /// </summary>
        public string ErrorMesg
        {
            get { return _errorMesg; }
        }

        /// <summary>
        /// Assigned only in the constructors.
        /// </summary>
        private string _errorMesg;
        private string _tbmSoftwareProductType;
    }
}
