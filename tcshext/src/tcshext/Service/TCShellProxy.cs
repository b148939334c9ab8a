namespace tcshext.Service
{
    using System;
    using tbmgcpp;
    using tbmgr.Common;
    using tcshext.Common;
    using tcshext.Exceptions;

    /// <summary>
    /// Singleton over TBBackendProxy for the shell helper, with the members of tbmgr's TBProxy
    /// that the helper calls. Backend calls return int codes, which are cast to TBMgrError;
    /// negative codes are failures and mostly become a TBMException.
    /// </summary>
    public class TCShellProxy
    {
        /// <summary>
        /// Placeholders replaced in the mail templates by TBSendEmail.
        /// </summary>
        private const string INVITER_EMAIL_PARAM = "{INVAEE025D68FA441DEADEB40D9C0BC04B0}";
        private const string TB_NAME_PARAM = "{TB4328901CCCEE45F8A96BE5DFA9300889}";

        private AppHelper _appHelper;
        private static TCShellProxy instance = null;
        private TBBackendProxy _proxy = null;

        /// <summary>
        /// Cast from the backend distribution setting by number, so these values must stay aligned
        /// with it.
        /// </summary>
        public enum tbDistributionMethod
        {
            TBDIST_UNKNOWN = -1,
            TBDIST_COPYPASTE = 0,
            TBDIST_MAPI = 1,
            TBDIST_SMTP = 2,
            TBDIST_FACEBOOK = 3,
            TBDIST_OUTLOOKADDIN = 4,
        }

        /// <summary>
        /// Cast one-to-one onto the backend's enWorkItemType in AddWorkItem, so the numbers are the
        /// backend's. TBCMDLINE_JUSTLAUNCH only marks the -tray switch and is never stored.
        /// </summary>
        public enum TbWorkItemType
        {
            TBUNKNOWN = 0,
            TBEXCHANGE,      //  Pending trust boundary exchange to continue
            TBCMDLINE_ADDFOLDER,        //  Folder to add to a given TB
            TBCMDLINE_ADDFOLDERETB,
            TBCMDLINE_DELFOLDER,        //  Folder to remove from the database
            TBCMDLINE_NEWTBFOLDER,      //  Folder to add to a new Trust Boundary
            TBCMDLINE_SPOTENCFILE,      //  File to encrypt on the fly
            TBCMDLINE_SPOTDECFILE,      //  File to decrypt on the fly
            TBCMDLINE_NAVTOTBLIST,
            TBCMDLINE_JUSTLAUNCH,       //  Only start the main application
        }

        private TCShellProxy()
        {
            _proxy = new TBBackendProxy();

            TBMgrError err = (TBMgrError)_proxy.SetComponent();

            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, LocalizationService.Instance.GetString("Common_TBMExcWin_Title"));
            }
        }

        /// <summary>
        /// The first access builds the backend proxy and calls SetComponent. A negative result
        /// throws before anything is stored, so the next access tries again.
        /// </summary>
        public static TCShellProxy Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TCShellProxy();
                }
                return instance;
            }
        }

        public void Init(AppHelper appHelper)
        {
            _appHelper = appHelper;
        }

        public bool GetDPPath(ref string dpPath)
        {
            return _proxy.GetDPPath(ref dpPath);
        }

        public bool GetInstallDirPath(ref string installDirPath)
        {
            return _proxy.GetInstallDirPath(ref installDirPath);
        }

        public bool GetOurUglyUILocation(ref string ourUglyUILocation)
        {
            return _proxy.GetOurUglyUILocation(ref ourUglyUILocation);
        }

        public TBMgrError SetMessageBoxConfirmationSetting(bool doNotShowConfirmationMessages)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            // Stored as 1 when confirmations are suppressed and 0 otherwise.
            int err = _proxy.SetIntSettings(enTBIntSetting.SETTINGS_TBMGR_MESGBOX_CONFIRMATION, doNotShowConfirmationMessages ? 1 : 0);
            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }

            return error;
        }

        public TBMgrError GetMessageBoxConfirmationSetting(out bool doNotShowConfirmationMessages)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            doNotShowConfirmationMessages = false;

            ValueType settings = 0;
            int err = _proxy.GetIntSettings(enTBIntSetting.SETTINGS_TBMGR_MESGBOX_CONFIRMATION, ref settings);
            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }

            int boolVal = (Int32)settings;
            // Any positive stored value means suppressed; zero or negative means shown.
            doNotShowConfirmationMessages = (boolVal <= 0) ? false : true;

            return error;
        }

        public TBMgrError GetConfirmationSetting(out int confirmationBehavior)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            confirmationBehavior = 0;

            ValueType settings = 0;
            int err = _proxy.GetIntSettings(enTBIntSetting.SETTINGS_TBMGR_CONFIRMATION, ref settings);
            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }

            confirmationBehavior = (Int32)settings;

            return error;
        }

        public TBMgrError GetDistributionSettings(out tbDistributionMethod method)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            uiDistroSettings settings = null;
            int err = _proxy.GetTbDistributionMethod(ref settings);
            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }

            method = (tbDistributionMethod)settings.method;

            return error;
        }

        public TBMgrError RemoveTBFolders(string[] filePaths)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            int err = _proxy.RemoveTBFolders(filePaths);

            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_REMOVE_FOLDER_FAILED, _appHelper.ProductName);
            }
            return error;
        }

        /// <summary>
        /// Decryption goes through SpotEncrypt with group id 0.
        /// </summary>
        public TBMgrError DecryptTBFiles(string[] filePaths)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            int err = _proxy.SpotEncrypt(0, filePaths);
            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_SPOT_DECRYPT_FAILED, _appHelper.ProductName);
            }
            return error;
        }

        /// <summary>
        /// Adds a work item unless one with the same type and content already exists. On a
        /// duplicate, workItemId receives the existing id and TBGUI_WORKITEM_ALREADY_EXIST is
        /// returned.
        /// </summary>
        public TBMgrError AddWorkItem(TbWorkItemType workItemType, string content, out long workItemId)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            workItemId = -1;

            dBWorkItem workitem = null;

            if (content is null)
            {
                throw new TBMException(TBMgrError.TBGUI_INVALID_PARAMETER, _appHelper.ProductName);
            }

            //Do not add duplicated work items;
            dBWorkItem[] workitems = null;
            error = (TBMgrError)_proxy.ListWorkItems(0, ref workitems);

            bool isfound = false;
            if (workitems != null && workitems.Length > 0)
            {
                foreach (dBWorkItem wk in workitems)
                {
                    if (wk.type == (enWorkItemType)workItemType && wk.content == content)
                    {
                        isfound = true;
                        workItemId = wk.workItemId;
                        error = TBMgrError.TBGUI_WORKITEM_ALREADY_EXIST;
                        break;
                    }
                }
            }

            if (!isfound)
            {
                int err = _proxy.AppendWorkItem((enWorkItemType)workItemType, content, ref workitem);

                error = (TBMgrError)err;
                if (err < 0)
                {
                    throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
                }

                workItemId = workitem.workItemId;
            }
            return error;
        }

        /// <summary>
        /// Ids of 0 or below throw. The backend result is returned without throwing.
        /// </summary>
        public TBMgrError RemoveWorkItem(long workItemId)
        {
            if (workItemId <= 0)
            {
                throw new TBMException(TBMgrError.TBGUI_INVALID_PARAMETER, _appHelper.ProductName);
            }

            return (TBMgrError)_proxy.RemoveWorkItem(workItemId);
        }

        /*
         * Removes all leftover shell work items from the database.
         * */
        public TBMgrError ClearAllShellWorkItems()
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            dBWorkItem[] workItems = null;
            int err = _proxy.ListWorkItems(0, ref workItems);
            error = (TBMgrError)err;
            if (err >= 0 && workItems != null)
            {
                foreach (dBWorkItem wk in workItems)
                {
                    switch (wk.type)
                    {
                        case enWorkItemType.TBCMDLINE_ADDFOLDER:
                        case enWorkItemType.TBCMDLINE_ADDFOLDERETB:
                        case enWorkItemType.TBCMDLINE_DELFOLDER:
                        case enWorkItemType.TBCMDLINE_NEWTBFOLDER:
                        case enWorkItemType.TBCMDLINE_SPOTENCFILE:
                        case enWorkItemType.TBCMDLINE_SPOTDECFILE:
                            //we have a leftover shell work item
                            RemoveWorkItem(wk.workItemId);
                            break;
                    }
                }
            }
            return error;
        }

        public TBMgrError ConfirmInvitationWasSent(long invitationId, bool IsSentSuccessfully)
        {
            return (TBMgrError)_proxy.ConfirmInvitationWasSent(invitationId, IsSentSuccessfully);
        }

        public bool CanConfirmNewMembers(long tbId, int count)
        {
            return _proxy.CanConfirmNewMembers(tbId, count);
        }

        public bool IsAlreadyMember(long tbId, long userId)
        {
            return _proxy.IsAlreadyMember(tbId, userId);
        }

        /// <summary>
        /// Reads an exchange file into a stored work item and its exchange info. exchangeType is
        /// the switch the file came with (-tmi, -tma, -tmc); the backend reads the exchange from
        /// the file's content, so the switch does not change the setup. The backend's own code is
        /// thrown so the caller sees the exact reason.
        /// </summary>
        public TBMgrError TBSetupFromFile(string tbfile, string exchangeType, out dBWorkItem workItem, out uiTBExchangeInfo exchangeInfo)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            workItem = null;
            exchangeInfo = null;

            int err = _proxy.TBSetupFromFile(tbfile, ref workItem, ref exchangeInfo);
            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(error, _appHelper.ProductName);
            }

            if (workItem is null || exchangeInfo is null)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }

            return error;
        }

        /// <summary>
        /// Confirms an exchange in ES_NEW_ACCEPTANCE only, then mails the confirmation letter.
        /// </summary>
        public TBMgrError TBConfirm(dBWorkItem workItem, uiTBExchangeInfo exchangeInfo, string optionalVerificationCode)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            if (workItem is null)
            {
                throw new TBMException(TBMgrError.TBGUI_INVALID_PARAMETER, _appHelper.ProductName);
            }

            // fetch exchange info if none were sent
            uiTBExchangeInfo xinfo = exchangeInfo;
            if (xinfo == null)
            {
                int err = _proxy.TBSetupFromDatabase(workItem, ref xinfo);
                error = (TBMgrError)err;
                if (err < 0)
                {
                    throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
                }
            }

            // let's see if we're in the right state for the action
            if (xinfo.invitation.state != enExchangeStatus.ES_NEW_ACCEPTANCE)
            {
                throw new TBMException(TBMgrError.TBGUI_WRONG_TBXCHANGE_STATE, _appHelper.ProductName);
            }

            TBMLetter letter = null;
            string id = workItem.content;

            int ret = _proxy.TBConfirm(id, optionalVerificationCode, ref letter);
            error = (TBMgrError)ret;
            if (ret < 0)
            {
                // TBGUI_INVITE_ALREADY_MEMBER passes through unchanged, so callers can tell an
                // existing member from other failures.
                throw new TBMException(error == TBMgrError.TBGUI_INVITE_ALREADY_MEMBER ? error : TBMgrError.TBGUI_CONFIRM_NEWMEMBER_FAILED, _appHelper.ProductName);
            }
            if (letter is null)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }

            error = TBSendEmail(letter);

            if (error < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_SEND_CONFIRMATION_FAILED, _appHelper.ProductName);
            }
            return error;
        }

        /// <summary>
        /// Mails the confirmation letter that TBConfirm returns, the only letter this helper sends,
        /// by SMTP, the distribution method under which it confirms. The send is asynchronous; its
        /// completion raises the e-mail-by-SMTP event.
        /// </summary>
        public TBMgrError TBSendEmail(TBMLetter letter)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            // There couldn't be a valid attachment with content length less than 4
            if (letter.attachment is null || letter.attachment.Length < 4)
            {
                throw new TBMException(TBMgrError.TBGUI_INVALID_ATTACHMENT, _appHelper.ProductName);
            }

            uiDistroSettings settings = null;
            int err = _proxy.GetTbDistributionMethod(ref settings);
            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }

            if ((tbDistributionMethod)settings.method != tbDistributionMethod.TBDIST_SMTP)
            {
                throw new TBMException(TBMgrError.TBGUI_UNKNOWN_DISTRIBUTION_METHOD, _appHelper.ProductName);
            }

            string emailHtmlBodyFormat = LocalizationService.Instance.GetEmailTemplate(EmailTemplateType.ConfirmHTML);
            string emailTextBodyFormat = LocalizationService.Instance.GetEmailTemplate(EmailTemplateType.ConfirmText);
            if (emailHtmlBodyFormat is null || emailTextBodyFormat is null)
            {
                throw new TBMException(TBMgrError.TBGUI_LOAD_LANGRES_FAILED, _appHelper.LocalizationService.GetString("Common_TBMExcWin_Title"));
            }

            // The subject is the localized prefix, the group name and the localized group word.
            string emailSubject = _appHelper.LocalizationService.GetString("TBProxy_String_Confirmed");
            emailSubject += " ";
            emailSubject += letter.tbName;
            emailSubject += " ";
            emailSubject += _appHelper.LocalizationService.GetString("TBProxy_String_TB");

            tbdistchannelinfo channelInfo = new tbdistchannelinfo();

            channelInfo.to = letter.to;
            channelInfo.subject = emailSubject;
            channelInfo.htmlemailbody = emailHtmlBodyFormat.Replace(INVITER_EMAIL_PARAM, letter.sender).Replace(TB_NAME_PARAM, letter.tbName);
            channelInfo.textemailbody = emailTextBodyFormat.Replace(INVITER_EMAIL_PARAM, letter.sender).Replace(TB_NAME_PARAM, letter.tbName);
            channelInfo.fileContent = letter.attachment;
            channelInfo.fileName = letter.tbName + ".tmc";
            channelInfo.invitationId = letter.invitationId;
            channelInfo.invitationIds = letter.invitationIds;
            // Server and credentials come from the stored SMTP settings. The stored address serves
            // as both user name and From address.
            channelInfo.useSSL = settings.smtp.useSSL;
            channelInfo.hostName = settings.smtp.servername;
            channelInfo.userName = settings.smtp.email;
            channelInfo.password = settings.smtp.password;
            channelInfo.from = settings.smtp.email;
            channelInfo.port = settings.smtp.port;
            channelInfo.isTestMail = false;

            SendEmailSMTP smtpClient = new SendEmailSMTP(channelInfo, _appHelper);
            if ((error = smtpClient.SendEmail()) < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_SMTP_SEND_EMAIL_FAILED, _appHelper.ProductName);
            }
            return error;
        }

        /// <summary>
        /// Finishes a confirmed exchange locally and sends no mail. The state must be
        /// ES_NEW_CONFIRMED and the work item content non-empty.
        /// </summary>
        public TBMgrError TBCompleteConfirmation(dBWorkItem workItem, uiTBExchangeInfo exchangeInfo)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            if (workItem is null)
            {
                throw new TBMException(TBMgrError.TBGUI_INVALID_PARAMETER, _appHelper.ProductName);
            }

            if (exchangeInfo == null)
            {
                int err = _proxy.TBSetupFromDatabase(workItem, ref exchangeInfo);
                error = (TBMgrError)err;
                if (err < 0)
                {
                    throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
                }
            }

            if (exchangeInfo.invitation.state != enExchangeStatus.ES_NEW_CONFIRMED)
            {
                throw new TBMException(TBMgrError.TBGUI_WRONG_TBXCHANGE_STATE, _appHelper.ProductName);
            }

            string id = workItem.content;
            if (id is null || id.Length == 0)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }

            uiConfirmationInfo confInfo = null;

            int ret = _proxy.TBCompleteConfirmation(id, ref confInfo);
            error = (TBMgrError)ret;
            if (ret < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_COMPLETE_CONFIRM_FAILED, _appHelper.ProductName);
            }

            return error;
        }
    }
}
