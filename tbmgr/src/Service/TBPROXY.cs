/*
 * Wraps a native backend proxy behind one shared TBProxy object that the UI uses for trust
 * boundaries, contacts, members, folders, work items, settings, licensing and email. Most methods
 * make one backend call, cast its int result to TBMgrError, throw a TBMException when that value
 * is negative, and otherwise return the code; a few report through message boxes or plain return
 * codes instead. Work items stored by the backend carry shell requests and pending exchanges. The
 * accept, confirm and complete-confirmation steps move an exchange forward, and each step that
 * produces a letter hands it to TBSendEmail, which sends it through Outlook, MAPI or SMTP
 * according to the stored distribution method. Init must run before any error path that reads the
 * product name from the stored AppHelper. EnableBackendNotifier starts the backend notification
 * thread that feeds NotifyUI, and Dispose stops it.
 */
namespace tbmgr.Service
{
    using tbmgr.Common;
    using tbmgr.Exceptions;
    using tbmgr.Model;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using tbmgcpp;
    using Microsoft.Win32;

    /// <summary>
    /// Only one object is handed out, through Instance; the private constructor keeps callers from
    /// building more.
    /// </summary>
    public class TBProxy
    {
        /// <summary>
        /// Written unchanged as the ninth line of every sending work item that
        /// AppendSendingWorkItem builds, after the old boundary name and before the attachment.
        /// </summary>
        private const string VALIDATION_KEY = "<HPTC-T-9BC1F7CD-1C60-3E2A-D528-7EC141246B08>";
        /// <summary>
        /// Placeholder token that TBSendEmail replaces with the letter's sender in the invitation,
        /// confirmation and deletion templates.
        /// </summary>
        private const string INVITER_EMAIL_PARAM = "{INVAEE025D68FA441DEADEB40D9C0BC04B0}";
        /// <summary>
        /// Placeholder token replaced with the letter's sender, used only by the acceptance
        /// templates.
        /// </summary>
        private const string INVITEE_EMAIL_PARAM = "{INVITEEAD43B4A94E6D40F4800B56B6F8C20611}";
        /// <summary>
        /// Placeholder token replaced with the letter's boundary name in every template TBSendEmail
        /// fills.
        /// </summary>
        private const string TB_NAME_PARAM = "{TB4328901CCCEE45F8A96BE5DFA9300889}";
        /// <summary>
        /// Placeholder token replaced with the oldTBName argument of TBSendEmail, used only by the
        /// remove-member templates.
        /// </summary>
        private const string OLD_TB_NAME_PARAM = "{OLDTB4328901CCCEE45F8A96BE5DFA9300889}";
        /// <summary>
        /// Token in the localized 'path is a TB folder' message; TBInvite replaces it with the
        /// offending folder path before throwing.
        /// </summary>
        private const string FOLDER_PATH_PARAM = "%1";

        /// <summary>
        /// Set by Init. It supplies the product name used in nearly every exception, as well as
        /// localization, message boxes, navigation and usage tracking, so Init has to run before
        /// any of those paths is reached.
        /// </summary>
        private AppHelper _appHelper;
        /// <summary>
        /// Created lazily by Instance on first access.
        /// </summary>
        private static TBProxy instance = null;
        /// <summary>
        /// Native backend that every operation goes through; the constructor creates it and
        /// registers this component with SetComponent.
        /// </summary>
        private TBBackendProxy _proxy = null;
        /// <summary>
        /// Set by EnableBackendNotifier; Dispose stops the notification thread only when this is
        /// true.
        /// </summary>
        private bool _isBackendNotifierEnabled;
        /// <summary>
        /// Backend event source whose OnEvent is routed to NotifyUI.
        /// </summary>
        private tbmgcpp.Notifier _backendNotifier;
        /// <summary>
        /// These four fields hold only the last answer their properties fetched; each property
        /// queries the backend again on every read and does not serve the field as a cache.
        /// </summary>
        private bool _systemHasOutLook = false;
        private bool _userHasDefaultAccountInOutLook = false;
        private bool _systemHasOutlookAddin = false;
        private bool _systemHasX64Outlook = false;

        /// <summary>
        /// Result of GetWellKnownSMTPServer: a display name, server host, port and SSL flag for a
        /// recognized mail domain. The domain field is not filled there.
        /// </summary>
        public class WellKnownSmtpServer
        {
            public string name;
            public int port;
            public bool useSSL;
            public string domain;
            public string serverName;
        }

        /// <summary>
        /// Cast to and from the backend's distribution method by numeric value, so each number here
        /// must match the backend's value for the same method.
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
        /// GetLicenceType casts the backend's boxed value straight into this enum, so the implicit
        /// numbering 0 to 3 must follow the backend's order.
        /// </summary>
        public enum LicenseType
        {
            LICENCE_UNKNOWN = 0,

            LICENCE_READER,

            LICENCE_FREEMIUM,

            LICENCE_PRO

        };

        //
        //	Trust Boundary Manager settings
        //

        public enum TBProxyIntSetting
        {
            SETTINGS_TBWIZARD_STARTCOUNT,

            //	number of times the helper bubbles were already shown to the user by the TB Wizard
            SETTINGS_TBWIZARD_HELPBUBBLES,

            SETTINGS_TBMGR_STARTCOUNT,

            // authentication timeout settings for TBMgr
            SETTINGS_AUTH_TIMEOUT,

            //	tray application notification settings for TBMgr
            //		0 = DO NOT show balloons;
            //		1 = show any notification balloon
            SETTINGS_TRAY_NOTIFICATIONS,

            //	TBMgr process ID; this is primarily used to determine if the TBMgr is running;
            //	must be guarded by interlocked_exchange
            SETTINGS_TBMGR_PID,

            //	0 = authentication is disabled
            //	1 = authentication is enabled
            SETTINGS_TBMGR_PERIODICAUTH,

            //	0 = none is authenticated
            //	1 = the user is authenticated
            SETTINGS_TBMGR_ISAUTHENTICATED,

            //	email provider to use while sending out invitations
            SETTINGS_TBMGR_EMAIL_PROVIDER,

            //	boolean for 'TBMgrTray' process
            //	used to determine whether or not to show the 'Welcome' balloon;
            // must be guarded by interlocked_exchange
            SETTINGS_TBMGR_WELCOME,

            //  boolean for use by the TBMgr to prompt the user to setup outlook settings
            //  these values are persisted so that the TBStatus don't keep prompting the user
            //  for which the user already responded to outlook question.
            SETTINGS_TBMGR_EMAIL_SETUP_PROMPT,

            //	TBMgr SETTING. Used as a confirmation about the behavior to take when a Trust Boundary item arrives
            //	0 = auto-confirm all Trust Boundary items
            //	1 = ask for confirmation of each Trust Boundary item before accepting it
            SETTINGS_TBMGR_CONFIRMATION,

            //  TBMgr TRACKING SETTING. Used to indicate if usage tracking.
            //  0 = Disable tracking.
            //  1 = Enable tracking.
            SETTINGS_TBMGR_USAGE_TRACKING,


            // confirmation message box setting. This setting defines on how many confirmation message boxes will be shown to user.
            // 0 = show confirmation message box. 1 = does'nt show conformation message box.
            SETTINGS_TBMGR_MESGBOX_CONFIRMATION,

        }

        /// <summary>
        /// AddWorkItem casts these to enWorkItemType by number, so the implicit values (TBUNKNOWN
        /// 0, TBEXCHANGE 1, and so on up to TBCMDLINE_NAVTOTBLIST 8) must stay aligned with the
        /// backend enum.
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
        }




        /// <summary>
        /// Interpretation of a letter's numeric type. TBSendEmail and AppendSendingWorkItem cast
        /// letter.type into it, so the values 0 to 4 have to follow the backend's letter kinds.
        /// </summary>
        public enum emailType
        {
            TB_EMAIL_INVITATION = 0,
            TB_EMAIL_ACCEPTANCE,
            TB_EMAIL_CONFIRMATION,
            TB_EMAIL_TBDELETION,
            TB_EMAIL_REMOVE_MEMBER
        }

        /// <summary>
        /// Creates the backend proxy and registers this component with it. A negative SetComponent
        /// result aborts construction with TBGUI_INTERNAL_ERROR. The notifier stays off until
        /// EnableBackendNotifier runs.
        /// </summary>
        private TBProxy()
        {
            _proxy = new TBBackendProxy();

            if (_proxy is null)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.LocalizationService.GetString("Common_TBMExcWin_Title"));
            }

            TBMgrError err = (TBMgrError)_proxy.SetComponent();

            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.LocalizationService.GetString("Common_TBMExcWin_Title"));
            }

            _isBackendNotifierEnabled = false;
        }

        /// <summary>
        /// The object is stored only after its constructor returns. A construction failure
        /// therefore leaves instance null, and the next read tries again.
        /// </summary>
        public static TBProxy Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TBProxy();
                }
                return instance;
            }
        }

        // this method should be called by the app not the constructor as the app might need to handle notifications itself.
        public void EnableBackendNotifier()
        {
            // NotifyUI is hooked up only when the backend returns a notifier. The notification
            // list and thread are created, and the enabled flag is set, in either case, so Dispose
            // will still stop the thread.
            _backendNotifier = _proxy.GetBackendNotifier();

            if (_backendNotifier != null)
            {
                _backendNotifier.OnEvent += new eventHappened(NotifyUI);
            }
            _proxy.CreateNotificationList();
            _proxy.CreateNotificationThread();
            _isBackendNotifierEnabled = true;
        }

        /// <summary>
        /// Stops the backend notification thread when EnableBackendNotifier was called and does
        /// nothing otherwise; it does not unhook NotifyUI.
        /// </summary>
        public void Dispose()
        {
            if (_isBackendNotifierEnabled == true)
            {
                _proxy.DestroyNotificationThread();
            }
        }

        /// <summary>
        /// Stores the AppHelper used for localization, the product name, message boxes and
        /// navigation. Call it before other methods, because their error paths dereference it.
        /// </summary>
        public void Init(AppHelper appHelper)
        {
            _appHelper = appHelper;
        }

        /// <summary>
        /// Answers whether the current user has any boundary, passing user id 0 for the current
        /// user. Backend errors are not thrown here: a negative code, a null array and an empty
        /// array all give false.
        /// </summary>
        public bool HasTrustBoundaries()
        {
            bool ret = false;
            dBTB[] tbs = null;
            int x = _proxy.GetTrustBoundaries(0, ref tbs);

            if (x >= 0 && tbs != null && tbs.Length > 0)
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Wraps each non-null dBTB in a TBRepository. A negative code throws TBGUI_LIST_TB_FAILED,
        /// and a null array from a successful call also throws, through DBTBListToTBRepositoryList.
        /// A positive backend code is returned instead of TBGUI_SUCCESS.
        /// </summary>
        public TBMgrError GetTrustBoundaries(long userid, out List<TBRepository> tbs)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            tbs = null;

            dBTB[] tbList = null;
            // in this method, 0 refers to the usertable's current user id
            int err = _proxy.GetTrustBoundaries(userid, ref tbList);
            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_LIST_TB_FAILED, _appHelper.ProductName);
            }

            tbs = DBTBListToTBRepositoryList(ref tbList);

            return error;
        }

        /// <summary>
        /// Null entries are skipped and the scan continues, unlike the member, contact and folder
        /// converters, which stop at the first null. Example: [a, null, b] gives two repositories.
        /// </summary>
        private List<TBRepository> DBTBListToTBRepositoryList(ref dBTB[] tbList)
        {
            List<TBRepository> tbRepositoryList = null;

            if (tbList == null)
            {
                throw new TBMException(TBMgrError.TBGUI_LIST_TB_FAILED, _appHelper.ProductName);
            }

            tbRepositoryList = new List<TBRepository>();

            for (int i = 0; i < tbList.Length; ++i)
            {
                if (tbList[i] != null)
                {
                    TBRepository tbRepository = new TBRepository(tbList[i]);
                    tbRepositoryList.Add(tbRepository);
                }
            }
            return tbRepositoryList;
        }

        /// <summary>
        /// Deletes a boundary, then mails the deletion notice only when the current user owned it
        /// and the backend produced a letter with recipients. The return value is the mail result
        /// in that case and the deletion code otherwise.
        /// </summary>
        public TBMgrError RemoveTrustBoundaries(long tbid)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            // Ownership is read before TBDeletion runs, so the check reflects the boundary as it
            // was before removal.
            bool isTBowner = _proxy.IsTBOwner(tbid);
            TBMLetter letter = null;

            int err = _proxy.TBDeletion(tbid, ref letter);
            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_REMOVE_TB_FAILED, _appHelper.ProductName);
            }

            // Send email only if I am the owner of this TB
            if (letter != null)
            {
                // Only owners can send Deletion notices.
                // This checks makes sure that Only owners of TB are able to send deletion notices.
                if (isTBowner)
                {
                    if (letter.to != null)
                    {
                        error = TBSendEmail(letter);
                    }
                }
            }
            return error;
        }

        /// <summary>
        /// Reports failures through a message box and a return code instead of throwing. Backend
        /// code -914 maps to TBGUI_TB_NAME_ALREADY_EXIST and any other negative code to
        /// TBGUI_INTERNAL_ERROR.
        /// </summary>
        public TBMgrError RenameTrustBoundary(long tbid, string newName)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            int err = _proxy.RenameTrustBoundary(tbid, newName);

            if (err < 0)
            {
                if (err == -914)
                    // TB name already exists
                {
                    _appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("TBProxy_ErrMsg_TBNExist"));
                    error = TBMgrError.TBGUI_TB_NAME_ALREADY_EXIST;
                }
                else
                {
                    _appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("TBProxy_ErrMsg_CannotRenameTB"));
                    error = TBMgrError.TBGUI_INTERNAL_ERROR;
                }
            }
            return error;
        }

        /// <summary>
        /// Same backend call as RemoveUserContact, but this one shows a message box and returns
        /// TBGUI_INTERNAL_ERROR instead of throwing.
        /// </summary>
        public TBMgrError RemoveContact(long userContactId)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            int err = _proxy.RemoveContact(userContactId);

            if (err < 0)
            {
                _appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("App_ErrMsg_InternalErr"));
                error = TBMgrError.TBGUI_INTERNAL_ERROR;
            }
            return error;
        }

        /// <summary>
        /// tbs stays null when the backend succeeds but returns a null array, so callers must check
        /// for null as well as for an empty list.
        /// </summary>
        public TBMgrError GetAllTBRepositories(out List<TBRepository> tbs)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            tbs = null;
            uiTBRepository[] uitbList = null;

            int err = _proxy.GetAllUITBRepository(ref uitbList);
            error = (TBMgrError)err;

            if (err < 0)
            {
                // report error and return
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }

            if (uitbList != null)
            {
                tbs = UITBListToTBRepositoryList(ref uitbList);
            }
            return error;
        }

        /// <summary>
        /// Shared by the three repository list methods; null slots are skipped, not treated as the
        /// end.
        /// </summary>
        private List<TBRepository> UITBListToTBRepositoryList(ref uiTBRepository[] tbList)
        {
            List<TBRepository> tbRepositoryList = null;

            if (tbList == null)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }

            tbRepositoryList = new List<TBRepository>();

            for (int i = 0; i < tbList.Length; ++i)
            {
                if (tbList[i] != null)
                {
                    TBRepository tbRepository = new TBRepository(tbList[i]);
                    tbRepositoryList.Add(tbRepository);
                }
            }
            return tbRepositoryList;
        }

        /// <summary>
        /// Same flow as GetAllTBRepositories, limited by the backend to fully enrolled boundaries;
        /// tbs is null when no array comes back.
        /// </summary>
        public TBMgrError GetAllFullyEnrolledTBRepositories(out List<TBRepository> tbs)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            tbs = null;
            uiTBRepository[] uitbList = null;

            int err = _proxy.GetAllFullyEnrolledUITBRepository(ref uitbList);
            error = (TBMgrError)err;

            if (err < 0)
            {
                // report error and return
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }

            if (uitbList != null)
            {
                tbs = UITBListToTBRepositoryList(ref uitbList);
            }

            return error;
        }

        /// <summary>
        /// Boundaries shared with the given member, converted the same way as GetAllTBRepositories;
        /// tbs is null when the backend returns no array.
        /// </summary>
        public TBMgrError GetCommonTBRepositoriesForThisMember(long userId, out List<TBRepository> tbs)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            tbs = null;
            uiTBRepository[] uitbList = null;

            int err = _proxy.GetUITBRepositoryCommonWithAGivenMember(userId, ref uitbList);
            error = (TBMgrError)err;

            if (err < 0)
            {
                // report error and return
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }

            if (uitbList != null)
            {
                tbs = UITBListToTBRepositoryList(ref uitbList);
            }
            return error;
        }

        /// <summary>
        /// The list is converted only on an exact zero result. A positive code, like a negative
        /// one, leaves contacts null and is returned without throwing.
        /// </summary>
        public TBMgrError GetContacts(out List<UserContactRepository> contacts)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            contacts = null;

            uiUserContact[] contactList = null;
            int err = _proxy.GetContactList(ref contactList);
            error = (TBMgrError)err;

            if (err == 0 && contactList != null)
            {
                contacts = UIUserContactListToUserContactRepositoryList(ref contactList);
            }

            return error;
        }

        /// <summary>
        /// Turns address-book entries into contacts. An entry whose first channel contains an '@',
        /// does not start with 'EX:/o=' or '/o=', and contains a comma or a space is split into one
        /// contact per piece. Each piece, trimmed, serves as both name and email. Every other entry
        /// keeps its own record, with the bracketed address removed from its name.
        /// </summary>
        private List<UserContactRepository> UIUserOutlookContactListToUserContactRepositoryList(ref uiUserContact[] contactList)
        {
            List<UserContactRepository> contacts = new List<UserContactRepository>();

            for (int i = 0; i < contactList.Length; ++i)
            {
                if (contactList[i] != null)
                {
                    // Only the first channel is examined; other channels of the entry play no part
                    // in the split or the name clean-up.
                    if (contactList[i].channels.Length > 0 && contactList[i].channels[0].address.Contains('@')
                        && !contactList[i].channels[0].address.StartsWith("EX:/o=")
                        && !contactList[i].channels[0].address.StartsWith("/o="))
                    {
                        if (contactList[i].channels[0].address.Contains(',')
                            || contactList[i].channels[0].address.Contains(' '))
                            //has more than one email address as its address. Separate them by comma or space.
                        {
                            TcDebug.WriteLine("A comlicated address :" + contactList[i].channels[0].address);
                            string[] typicalEmailAddress = null;

                            // A comma takes priority: when an address has both commas and spaces
                            // it is split by comma only, and the pieces are trimmed, so 'a, b'
                            // gives contacts 'a' and 'b'. Empty pieces, as in 'a,,b', are kept as
                            // contacts with empty names.
                            if (contactList[i].channels[0].address.Contains(','))
                            {
                                typicalEmailAddress = contactList[i].channels[0].address.Split(',');
                            }
                            else
                            {
                                typicalEmailAddress = contactList[i].channels[0].address.Split(' ');
                            }
                            foreach (string email in typicalEmailAddress)
                            {
                                UserContactRepository userContactRepository = new UserContactRepository();
                                userContactRepository.Email = userContactRepository.Name = email.Trim();
                                contacts.Add(userContactRepository);
                            }
                            // Skips the normal-contact block below, so the combined entry is not
                            // also added as a single contact.
                            continue;
                        }
                    }
                    {
                        //a normal outlook contact
                        if (contactList[i].channels.Length > 0)
                        {
                            // Example: the name 'Sales (addr)' with channel address 'addr' loses
                            // '(addr)' and becomes 'Sales ', keeping the trailing space. Only the
                            // first occurrence is removed. A name left blank, or one that was only
                            // whitespace, falls back to the address.
                            string address = "(" + contactList[i].channels[0].address + ")";
                            int index = -1;
                            if ((index = contactList[i].name.IndexOf(address)) > -1)
                            {
                                contactList[i].name = contactList[i].name.Remove(index, address.Length);
                            }
                            if (String.IsNullOrWhiteSpace(contactList[i].name))
                            {
                                contactList[i].name = contactList[i].channels[0].address;
                            }
                        }
                        // The repository is built from the possibly edited record. The name is
                        // changed on the element object itself, so holders of the same array see
                        // the change.
                        UserContactRepository contactRepo = new UserContactRepository(contactList[i]);
                        contacts.Add(contactRepo);
                    }
                }
            }
            return contacts;
        }

        /// <summary>
        /// Converts backend contacts and stops at the first null element, treating it as the end of
        /// the data: [a, null, b] gives only a.
        /// </summary>
        private List<UserContactRepository> UIUserContactListToUserContactRepositoryList(ref uiUserContact[] contactList)
        {
            List<UserContactRepository> contacts = new List<UserContactRepository>();
            for (int i = 0; i < contactList.Length; ++i)
            {
                if (contactList[i] == null)
                {
                    break;
                }
                UserContactRepository contactRepo = new UserContactRepository(contactList[i]);
                contacts.Add(contactRepo);
            }
            return contacts;
        }

        /**
		 * Remove a local contact.
		 */

        public TBMgrError RemoveUserContact(long userContactId)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            // Throws TBGUI_INTERNAL_ERROR on a negative code, where RemoveContact shows a message
            // box instead.
            int err = _proxy.RemoveContact(userContactId);

            error = (TBMgrError)err;

            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }

            return error;
        }

        /// <summary>
        /// Creates a contact unless an existing contact already has a channel address equal to
        /// email, ignoring case; in that case TBGUI_CONTACT_ALREADY_EXISTS is thrown. email must
        /// not be null, since it is lower-cased in the loop and tested with StartsWith.
        /// </summary>
        public TBMgrError CreateNewContact(string name, string email,
            out UserContactRepository userContactRepository)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            userContactRepository = null;
            uiUserContact contact = null;

            // do not create a new contact if another contact with the same email address already exists
            uiUserContact[] dbContactList = null;
            int err = _proxy.GetDbContactList(ref dbContactList);
            error = (TBMgrError)err;

            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_GET_CONTACTS_FAILED, _appHelper.ProductName);
            }

            bool isContactExisted = false;
            if (dbContactList != null)
            {
                // The loop condition also tests isContactExisted, but the throw below already ends
                // the search at the first match.
                for (int i = 0; i < dbContactList.Length && isContactExisted == false; ++i)
                {
                    if (dbContactList[i] != null && dbContactList[i].channels != null)
                    {
                        uiUserContactChannel[] channels = dbContactList[i].channels;
                        for (int j = 0; j < channels.Length; ++j)
                        {
                            if (email.ToLower().Equals(channels[j].address.ToLower()))
                            {
                                isContactExisted = true;
                                break;
                            }
                        }
                        if (isContactExisted)
                        {
                            throw new TBMException(TBMgrError.TBGUI_CONTACT_ALREADY_EXISTS, _appHelper.ProductName);
                        }
                    }
                }
            }
            if (!isContactExisted)
            {

                enContactChannelType emailAccChType = enContactChannelType.ECCH_EMAIL;
                // Addresses beginning with '/o=' in either case of the letter are stored as
                // ECCH_NET channels; everything else is stored as ECCH_EMAIL.
                if (email.StartsWith("/o=") || email.StartsWith("/O="))
                {
                    emailAccChType = enContactChannelType.ECCH_NET;
                }

                err = _proxy.CreateContact(name, email, emailAccChType, ref contact);

                error = (TBMgrError)err;

                if (err < 0)
                {
                    throw new TBMException(TBMgrError.TBGUI_CREATE_CONTACT_FAILED, _appHelper.ProductName);
                }

                // no error yet --- let's return the new contact repository
                userContactRepository = new UserContactRepository(contact);
            }
            return error;
        }

        /// <summary>
        /// Unlike most methods here, any non-zero result, positive ones included, counts as failure
        /// and throws TBGUI_EDIT_MEMBER_FAILED.
        /// </summary>
        public TBMgrError UpdateContact(long id, string name)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            int err = _proxy.UpdateContact(id, name);
            error = (TBMgrError)err;

            // Failed to edit member
            if (err != 0)
            {
                throw new TBMException(TBMgrError.TBGUI_EDIT_MEMBER_FAILED, _appHelper.ProductName);
            }
            return error;
        }

        /**
		 * Edit a member. Especially, change his name.
         * This method edits a member within the same trust boundary
		 */

        public TBMgrError EditMember(string name, long userId)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            // Only a negative result throws; a positive code is returned to the caller.
            int err = _proxy.EditMember(name, userId);

            error = (TBMgrError)err;
            // Failed to edit member
            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_EDIT_MEMBER_FAILED, _appHelper.ProductName);
            }
            return error;
        }

        /// <summary>
        /// Removes the given member ids from one boundary in a single backend call. Failures throw
        /// TBGUI_EDIT_MEMBER_FAILED, the same code EditMember uses.
        /// </summary>
        public TBMgrError RemoveMembers(long tbId, long[] memberIds)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            int err = _proxy.RemoveMembers(tbId, memberIds);
            error = (TBMgrError)err;

            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_EDIT_MEMBER_FAILED, _appHelper.ProductName);
            }
            return error;
        }

        /// <summary>
        /// Removes one member record by its own id, with no boundary id; a negative result throws
        /// TBGUI_EDIT_MEMBER_FAILED.
        /// </summary>
        public TBMgrError RemoveTBMember(long memberId)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            int err = _proxy.RemoveTBMember(memberId);
            error = (TBMgrError)err;

            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_EDIT_MEMBER_FAILED, _appHelper.ProductName);
            }
            return error;
        }

        /// <summary>
        /// Lists a boundary's members. members stays null for a null or empty backend array, so an
        /// empty boundary comes back as null, not as an empty list.
        /// </summary>
        public TBMgrError ListMembers(long tbId, out List<MemberRepository> members)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            members = null;
            uiTBMember[] tbMemberList = null;

            try
            {
                // The catch below turns any exception from this block into
                // TBGUI_LIST_MEMBERS_FAILED, including the TBMException thrown for a negative
                // code, so the original exception's details are not passed on.
                int err = _proxy.ListMembers(tbId, ref tbMemberList);
                error = (TBMgrError)err;
                if (err < 0)
                {
                    throw new TBMException(TBMgrError.TBGUI_LIST_MEMBERS_FAILED, _appHelper.ProductName);
                }
            }
            catch
            {
                throw new TBMException(TBMgrError.TBGUI_LIST_MEMBERS_FAILED, _appHelper.ProductName);
            }

            // rebuild the list
            if (tbMemberList != null && tbMemberList.Length > 0)
            {
                members = UITBMemberToMemberRepositoryList(ref tbMemberList);
            }
            return error;
        }

        /// <summary>
        /// Stops at the first null element. A null array throws TBGUI_INVALID_PARAMETER, though
        /// ListMembers checks for null before calling.
        /// </summary>
        private List<MemberRepository> UITBMemberToMemberRepositoryList(ref uiTBMember[] tbMemberList)
        {
            if (tbMemberList == null)
            {
                throw new TBMException(TBMgrError.TBGUI_INVALID_PARAMETER, _appHelper.ProductName);
            }

            List<MemberRepository> memberRepositoryList = new List<MemberRepository>();

            if (memberRepositoryList == null)
            {
                throw new TBMException(TBMgrError.TBGUI_LIST_MEMBERS_FAILED, _appHelper.ProductName);
            }

            for (int i = 0; i < tbMemberList.Length; ++i)
            {
                if (tbMemberList[i] == null)
                {
                    break;
                }
                MemberRepository memberRepository = new MemberRepository(tbMemberList[i]);
                memberRepositoryList.Add(memberRepository);
            }
            return memberRepositoryList;
        }

        /// <summary>
        /// Same pattern as ListMembers over the backend's UI member repositories, but without the
        /// catch-all wrapper, so other exceptions propagate unchanged.
        /// </summary>
        public TBMgrError ListUITBMembers(long tbId, out List<MemberRepository> members)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            members = null;
            uiTBMemberRepository[] tbMemberList = null;

            int err = _proxy.ListUITBRepositoryMembers(tbId, ref tbMemberList);
            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_LIST_MEMBERS_FAILED, _appHelper.ProductName);
            }

            // rebuild the list
            if (tbMemberList != null && tbMemberList.Length > 0)
            {
                members = UITBMemberRepoToMemberRepositoryList(ref tbMemberList);
            }
            return error;
        }

        /// <summary>
        /// Counterpart of UITBMemberToMemberRepositoryList for uiTBMemberRepository elements; it
        /// also stops at the first null.
        /// </summary>
        private List<MemberRepository> UITBMemberRepoToMemberRepositoryList(ref uiTBMemberRepository[] tbMemberList)
        {
            if (tbMemberList == null)
            {
                throw new TBMException(TBMgrError.TBGUI_INVALID_PARAMETER, _appHelper.ProductName);
            }

            List<MemberRepository> memberRepositoryList = new List<MemberRepository>();

            if (memberRepositoryList == null)
            {
                throw new TBMException(TBMgrError.TBGUI_LIST_MEMBERS_FAILED, _appHelper.ProductName);
            }

            for (int i = 0; i < tbMemberList.Length; ++i)
            {
                if (tbMemberList[i] == null)
                {
                    break;
                }
                MemberRepository memberRepository = new MemberRepository(tbMemberList[i]);
                memberRepositoryList.Add(memberRepository);
            }
            return memberRepositoryList;
        }

        /// <summary>
        /// Adds the given paths as folders of boundary tbid; a negative code throws
        /// TBGUI_ENCRYPTING_FOLDER_FAILED.
        /// </summary>
        public TBMgrError SetTBFolders(long tbid, string[] filePaths)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            int err = _proxy.SetTBFolders(tbid, filePaths);
            error = (TBMgrError)err;

            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_ENCRYPTING_FOLDER_FAILED, _appHelper.ProductName);
            }
            return error;
        }

        /// <summary>
        /// A tbId of zero or below returns TBGUI_INTERNAL_ERROR at once, with folders null and no
        /// backend call. Otherwise folders is always a list, empty when the backend returns null.
        /// </summary>
        public TBMgrError GetTBFolders(long tbId, out List<FolderRepository> folders)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            folders = null;
            if (tbId <= 0)
            {
                return TBMgrError.TBGUI_INTERNAL_ERROR;
            }

            uiFolder[] uiFolderList = null;
            int err = _proxy.GetTBFolders(tbId, ref uiFolderList);
            error = (TBMgrError)err;

            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }
            folders = UIFoldersToFolderRepositoryList(ref uiFolderList);
            return error;
        }

        /// <summary>
        /// Uses the same id guard as GetTBFolders. On success the FolderRepository is built from
        /// whatever record the backend returned.
        /// </summary>
        public TBMgrError GetTBFolderInfo(long tbFolderId, out FolderRepository folder)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            folder = null;
            if (tbFolderId <= 0)
            {
                return TBMgrError.TBGUI_INTERNAL_ERROR;
            }

            uiFolder uiFolderInfo = null;
            int err = _proxy.GetTBFolderInfo(tbFolderId, ref uiFolderInfo);
            error = (TBMgrError)err;

            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }
            folder = new FolderRepository(uiFolderInfo);
            return error;
        }

        /// <summary>
        /// A null array gives an empty list; otherwise conversion stops at the first null element.
        /// </summary>
        private List<FolderRepository> UIFoldersToFolderRepositoryList(ref uiFolder[] uiFolderList)
        {
            List<FolderRepository> folderList = new List<FolderRepository>();

            if (uiFolderList != null)
            {

                for (int i = 0; i < uiFolderList.Length; ++i)
                {
                    if (uiFolderList[i] == null)
                    {
                        break;
                    }
                    FolderRepository folder = new FolderRepository(uiFolderList[i]);
                    folderList.Add(folder);
                }
            }
            return folderList;
        }

        /// <summary>
        /// Removes folders by path, not by boundary id; a negative code throws
        /// TBGUI_REMOVE_FOLDER_FAILED.
        /// </summary>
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
        /// Encrypts the given files into boundary tbId through the backend's SpotEncrypt; a
        /// negative code throws TBGUI_SPOT_ENCRYPT_FAILED.
        /// </summary>
        public TBMgrError EncryptFiles(long tbId, string[] filePaths)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            int err = _proxy.SpotEncrypt(tbId, filePaths);
            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_SPOT_ENCRYPT_FAILED, _appHelper.ProductName);
            }

            return error;
        }

        /// <summary>
        /// Calls the same SpotEncrypt entry point with boundary id 0 and reports a negative code as
        /// TBGUI_SPOT_DECRYPT_FAILED.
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
        /// Returns the backend's classification of a path. A null or empty path throws
        /// TBGUI_INVALID_PARAMETER before any backend call, and state starts as PATH_IS_UNKNOWN so
        /// it has a value on every exit.
        /// </summary>
        public TBMgrError GetPathStatus(string path, out FileFolderState state)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            state = FileFolderState.PATH_IS_UNKNOWN;

            if (path is null || path.Length <= 0)
            {
                throw new TBMException(TBMgrError.TBGUI_INVALID_PARAMETER, _appHelper.ProductName);
            }

            // The backend writes into a boxed ValueType through ref, and the cast below unboxes it
            // into FileFolderState.
            ValueType pathState = 0;
            int err = _proxy.GetPathStatus(path, ref pathState);
            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_GET_PATH_STATUS_FAILED, _appHelper.ProductName);
            }
            state = (FileFolderState)pathState;
            return error;
        }

        /// <summary>
        /// Adds a work item unless one with the same type and exactly equal content already exists.
        /// In that case nothing is added, workItemId receives the existing id, and
        /// TBGUI_WORKITEM_ALREADY_EXIST is returned. Null content throws TBGUI_INVALID_PARAMETER.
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

            // lets first check if this workitem already exist in workitem list.
            //if exist exit and return success;
            //Do not add duplicated work items;
            dBWorkItem[] workitems = null;
            // The listing result is stored but not checked, so a failed or empty listing just
            // means no duplicate is found.
            error = (TBMgrError)_proxy.ListWorkItems(0, ref workitems);

            bool isfound = false;
            if (workitems != null && workitems.Length > 0)
            {
                foreach (dBWorkItem wk in workitems)
                {
                    // The content comparison is exact and case-sensitive, and the enum cast
                    // compares by number.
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

                // workitem is read right after this call, so the backend must fill it whenever it
                // returns a non-negative code.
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
        /// Ids of zero or below throw TBGUI_INVALID_PARAMETER. The backend result is returned as
        /// is, negative values included, without throwing.
        /// </summary>
        public TBMgrError RemoveWorkItem(long workItemId)
        {
            TcDebug.Start();

            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            if (workItemId <= 0)
            {
                throw new TBMException(TBMgrError.TBGUI_INVALID_PARAMETER, _appHelper.ProductName);
            }

            int err = 0;
            error = (TBMgrError)_proxy.RemoveWorkItem(workItemId);
            TcDebug.End();

            return error;
        }

        /// <summary>
        /// workItems is reset to null before the call. Id 0 is accepted and negative ids throw.
        /// Every call in this class passes 0 and then scans the whole returned array.
        /// </summary>
        public TBMgrError ListWorkItems(long workItemId, ref dBWorkItem[] workItems)
        {
            TcDebug.Start();
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            workItems = null;

            if (workItemId < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_INVALID_PARAMETER, _appHelper.ProductName);
            }

            int err = 0;
            error = (TBMgrError)_proxy.ListWorkItems(workItemId, ref workItems);
            TcDebug.End();

            return error;
        }
        /*
         * Removes all leftover shell work items from the database.
         * */

        public TBMgrError ClearAllShellWorkItems()
        {
            TcDebug.Start();
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            // Lists all work items and removes those of the six shell command types. TBEXCHANGE,
            // TBCMDLINE_NAVTOTBLIST and unknown types are kept. The code returned is the listing
            // result, not the result of the removals.
            dBWorkItem[] workItems = null;
            int err = _proxy.ListWorkItems(0, ref workItems);
            error = (TBMgrError)err;
            if (err >= 0 && workItems != null)
            {
                foreach (dBWorkItem wk in workItems)
                {
                    enWorkItemType type = wk.type;
                    long id = wk.workItemId;
                    switch (wk.type)
                    {
                        case enWorkItemType.TBCMDLINE_ADDFOLDER:
                        case enWorkItemType.TBCMDLINE_ADDFOLDERETB:
                        case enWorkItemType.TBCMDLINE_DELFOLDER:
                        case enWorkItemType.TBCMDLINE_NEWTBFOLDER:
                        case enWorkItemType.TBCMDLINE_SPOTENCFILE:
                        case enWorkItemType.TBCMDLINE_SPOTDECFILE:
                            {
                                //we have a leftover shell work item
                                RemoveWorkItem(id)//remove it
                                        ;
                            }
                            break;
                        default:
                            {

                            }
                            break;
                    }
                }
            }
            TcDebug.End();
            return error;
        }

        /// <summary>
        /// Scans all work items and keeps the last one, in array order, whose type is ADDFOLDER,
        /// ADDFOLDERETB or SPOTENCFILE, so 'latest' means last in the backend's order. workItem
        /// stays null when none match or the listing fails.
        /// </summary>
        public TBMgrError GetLatestStandAloneShellWorkItem(out dBWorkItem workItem)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            workItem = null;
            dBWorkItem[] wis = null;

            int err = _proxy.ListWorkItems(0, ref wis);

            error = (TBMgrError)err;
            // get the latest item
            if (err >= 0 && wis != null)
            {
                foreach (dBWorkItem wk in wis)
                {
                    switch (wk.type)
                    {
                        case enWorkItemType.TBCMDLINE_ADDFOLDER:
                            {

                                workItem = wk;
                            }
                            break;
                        case enWorkItemType.TBCMDLINE_ADDFOLDERETB:
                            {

                                workItem = wk;
                            }
                            break;
                        case enWorkItemType.TBCMDLINE_SPOTENCFILE:
                            {

                                workItem = wk;
                            }
                            break;
                        default:
                            {

                            }
                            break;
                    }
                }
            }
            return error;
        }

        /// <summary>
        /// Acts on every work item, not only the newest. Add-folder items open NewTB;
        /// add-to-existing and spot-encrypt items open TBList; delete-folder and spot-decrypt items
        /// call the AppHelper removal methods; new-TB-folder items do nothing; any other type
        /// reloads the current view. A failed or null listing reloads the current view once.
        /// workItem is never assigned and stays null.
        /// </summary>
        public TBMgrError GetLatestShellWorkItem(out dBWorkItem workItem)
        {

            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            workItem = null;
            dBWorkItem[] wis = null;

            int err = _proxy.ListWorkItems(0, ref wis);
            error = (TBMgrError)err;

            // get the latest item
            if (err < 0)
            {
                _appHelper.CurrentVM.OnLoadVM(null);
            }
            else
            {
                if (wis == null)
                {
                    _appHelper.CurrentVM.OnLoadVM(null);
                }
                else
                {
                    foreach (dBWorkItem wk in wis)
                    {
                        long id = wk.workItemId;
                        enWorkItemType type = wk.type;
                        switch (wk.type)
                        {
                            // TBCMDLINE_NEWTBFOLDER items are left alone here and do not reach the
                            // default branch that reloads the view.
                            case enWorkItemType.TBCMDLINE_NEWTBFOLDER:
                                {
                                }
                                break;
                            case enWorkItemType.TBCMDLINE_ADDFOLDER:
                                {
                                    _appHelper.NavTo(AppHelper.ViewID.NewTB, wk, false);
                                }
                                break;
                            case enWorkItemType.TBCMDLINE_ADDFOLDERETB:
                                {
                                    _appHelper.NavTo(AppHelper.ViewID.TBList, wk, false);
                                }
                                break;
                            case enWorkItemType.TBCMDLINE_DELFOLDER:
                                {
                                    _appHelper.RemoveFolderFromTB(wk.content);
                                }
                                break;
                            case enWorkItemType.TBCMDLINE_SPOTDECFILE:
                                {
                                    _appHelper.RemoveFileFromTB(wk.content);
                                }
                                break;
                            case enWorkItemType.TBCMDLINE_SPOTENCFILE:
                                {
                                    _appHelper.NavTo(AppHelper.ViewID.TBList, wk, false);
                                }
                                break;
                            default:
                                {
                                    _appHelper.CurrentVM.OnLoadVM(null);
                                }
                                break;
                        }
                    }
                }
            }
            return error;
        }

        /// <summary>
        /// Opens a view for each add-folder, add-to-existing or spot-encrypt item. For
        /// delete-folder or spot-decrypt items it only records the item and sets isRefreshOnly, so
        /// the caller can refresh instead. When several such items exist, workItem ends up as the
        /// last of them in array order. Exchange items and other types are ignored.
        /// </summary>
        public TBMgrError NavToLatestShellWorkItemOrRefreshMsgBox(out bool isRefreshOnly, out dBWorkItem workItem)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            isRefreshOnly = false;
            workItem = null;


            dBWorkItem[] wis = null;
            int err = _proxy.ListWorkItems(0, ref wis);

            error = (TBMgrError)err;
            if (err >= 0 && wis != null)
            {
                // we only have to show one view, but check all
                foreach (dBWorkItem wk in wis)
                {
                    long id = wk.workItemId;
                    enWorkItemType type = wk.type;
                    switch (wk.type)
                    {
                        case enWorkItemType.TBEXCHANGE:
                            {
                                //we don't deal with anything from exchanges
                            }
                            break;
                        case enWorkItemType.TBCMDLINE_ADDFOLDER:
                            {
                                _appHelper.NavTo(AppHelper.ViewID.NewTB, wk, false);
                            }
                            break;
                        case enWorkItemType.TBCMDLINE_ADDFOLDERETB:
                            {
                                _appHelper.NavTo(AppHelper.ViewID.TBList, wk, false);
                            }
                            break;
                        case enWorkItemType.TBCMDLINE_DELFOLDER:
                            {
                                workItem = wk;
                                isRefreshOnly = true;
                            }
                            break;
                        case enWorkItemType.TBCMDLINE_SPOTDECFILE:
                            {
                                workItem = wk;
                                isRefreshOnly = true;
                            }
                            break;
                        case enWorkItemType.TBCMDLINE_SPOTENCFILE:
                            {
                                _appHelper.NavTo(AppHelper.ViewID.TBList, wk, false);
                            }
                            break;
                        default:
                            {
                            }
                            break;
                    }
                }
            }

            return error;
        }

        /// <summary>
        /// Queues a TBCMDLINE_NAVTOTBLIST work item whose content carries the letter's fields as
        /// ten newline-separated lines. A negative append result throws TBGUI_INTERNAL_ERROR.
        /// </summary>
        private TBMgrError AppendSendingWorkItem(TBMLetter letter, string oldTBName = "")
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            string content = null;

            string strInvitationId = "";
            string to = letter.sender;
            // Invitation and remove-member letters may carry several ids, each followed by a
            // space, so ids 5 and 7 give '5 7 '. Without an id array, and for every other letter
            // type, the single invitationId is used.
            if ((emailType)letter.type == emailType.TB_EMAIL_INVITATION ||
                (emailType)letter.type == emailType.TB_EMAIL_REMOVE_MEMBER)
            {
                if (letter.invitationIds != null)
                {
                    foreach (long id in letter.invitationIds)
                    {
                        strInvitationId += id.ToString();
                        strInvitationId += " ";
                    }
                }
                else
                {
                    strInvitationId = letter.invitationId.ToString();
                }
            }
            else
            {
                strInvitationId = letter.invitationId.ToString();
            }

            uiOwnerSettings owner = null;
            try
            {
                // The default 'to' value is the letter's sender. When the owner settings load and
                // have channels, it becomes the owner's last channel address. Any exception here
                // is swallowed, so the sender fallback stays.
                int err = _proxy.GetTbOwnerSettings(ref owner);
                if (err >= 0 && owner != null
                    && owner.channels.Length > 0)
                {
                    to = owner.channels.Last().address;
                }
            }
            catch { }


            // Fixed line order: type number, invitation ids, that 'to' value, sender, the letter's
            // own to field, boundary name, recipients, old boundary name, VALIDATION_KEY,
            // attachment. string.Format writes null arguments as empty lines, so the line count
            // stays ten.
            content = string.Format("{0}\n{1}\n{2}\n{3}\n{4}\n{5}\n{6}\n{7}\n{8}\n{9}",
                (int)letter.type, strInvitationId, to, letter.sender,
                letter.to, letter.tbName, letter.recipients, oldTBName, VALIDATION_KEY, letter.attachment);

            dBWorkItem workItem = null;
            int ret = _proxy.AppendWorkItem(enWorkItemType.TBCMDLINE_NAVTOTBLIST, content, ref workItem);
            error = (TBMgrError)ret;
            if (ret < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }
            // Storing the id lets CancelOutlooKAddinSendEmail remove this item later.
            OutlookService.Instance.SendEmailWorkItemId = workItem.workItemId;
            return error;
        }

        //
        //	Inserts or updates the owner user's information
        //
        //	The only relevant information here are the owner's FULL NAME and EMAIL ADDRESS; everything else
        //	is discarded by the component--functions/routines themselves;
        //
        public TBMgrError SaveUserProfileSettings(string name, string email)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            // Names longer than 64 characters are cut to their first 63; a name of exactly 64 is
            // kept whole. name must not be null, since its Length is read first.
            if (name.Length > 64)
            {
                name = name.Substring(0, 63); //we limit user's name length to 64
            }

            // When the stored email equals the new one ignoring case, nothing is written and
            // success is returned, even if the name differs. A null email skips this check and
            // always writes.
            if (email != null)
            {
                string tmpname, tmpemail;

                if ((error = GetUserProfileSettings(out tmpname, out tmpemail)) >= 0
                    && String.Compare(tmpemail, email, true) == 0)
                {
                    // as we don't compare name in C2S tasks, we don't compare name here either
                    error = TBMgrError.TBGUI_SUCCESS;
                    return error;
                }
            }

            // Usage tracking logs a D_3 failure or success when the tracking service exists. A
            // negative result is rethrown with the backend's own code rather than a fixed one.
            int err = _proxy.SetTbOwnerSettings(name, email);
            error = (TBMgrError)err;
            if (err < 0)
            {
                if (_appHelper.HPUsageTrackingService != null)
                {
                    _appHelper.HPUsageTrackingService.LogUsage(enDAttrinbuteAppUsageType.D_3, _appHelper.HPUsageTrackingService.enD_3_FAILED.ToString());
                }
                throw new TBMException(error, _appHelper.ProductName);
            }
            if (_appHelper.HPUsageTrackingService != null)
            {
                _appHelper.HPUsageTrackingService.LogUsage(enDAttrinbuteAppUsageType.D_3, _appHelper.HPUsageTrackingService.enD_2_SUCCESS.ToString());
            }
            // The cached value joins name and email with a carriage return, so 'A' and 'b' become
            // 'A\rb'. This happens only on exact success; a positive backend code leaves the cache
            // as it was.
            if (error == TBMgrError.TBGUI_SUCCESS)
            {
                _appHelper.UserFullNameEmail = name + "\r" + email;
            }

            return error;
        }

        /// <summary>
        /// Reads the owner's name and email; both start as empty strings, and a negative code
        /// throws with the backend's own code.
        /// </summary>
        public TBMgrError GetUserProfileSettings(out string name, out string email)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            name = "";
            email = "";

            uiOwnerSettings owner = null;
            int err = _proxy.GetTbOwnerSettings(ref owner);
            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(error, _appHelper.ProductName);
            }

            // now set it if we have it
            if (owner != null)
            {
                name = owner.ownername;

                // When channels is null the email ends up empty in every case; otherwise it comes
                // from the first channel, or stays empty if that slot is null.
                if (owner.ownername.Length <= 0 || owner.channels != null)
                {
                    if (owner.channels != null && owner.channels[0] != null)
                    {
                        email = owner.channels[0].address;
                    }
                    else
                    {
                        email = "";
                    }
                }
            }

            return error;
        }

        /// <summary>
        /// Stores 1 for true and 0 for false; the getter reads any positive value as true.
        /// </summary>
        public TBMgrError SetMessageBoxConfirmationSetting(bool doNotShowConfirmationMessages)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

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

            // Zero and negative stored values both read as false.
            int boolVal = (Int32)settings;
            doNotShowConfirmationMessages = (boolVal <= 0) ? false : true;

            return error;
        }

        /// <summary>
        /// Stores the periodic-authentication flag as given, with no range check.
        /// </summary>
        public TBMgrError SetAuthenticationSetting(int isEnabled)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            int err = _proxy.SetIntSettings(enTBIntSetting.SETTINGS_TBMGR_PERIODICAUTH, isEnabled);
            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }

            return error;
        }

        /// <summary>
        /// Returns the raw stored flag; callers interpret it themselves.
        /// </summary>
        public TBMgrError GetAuthenticationSetting(out int isWindowsAuthenticationEnabled)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            isWindowsAuthenticationEnabled = 0;

            ValueType settings = 0;
            int err = _proxy.GetIntSettings(enTBIntSetting.SETTINGS_TBMGR_PERIODICAUTH, ref settings);
            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }

            isWindowsAuthenticationEnabled = (Int32)settings;

            return error;
        }

        /// <summary>
        /// Stores the timeout value unchanged; no range check is made here.
        /// </summary>
        public TBMgrError SetAuthenticationTimeOutSetting(int timeOut)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            int err = _proxy.SetIntSettings(enTBIntSetting.SETTINGS_AUTH_TIMEOUT, timeOut);
            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }

            return error;
        }

        public TBMgrError GetAuthenticationTimeOutSetting(out int authenticationTimeOut)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            authenticationTimeOut = 0;

            ValueType settings = 0;
            int err = _proxy.GetIntSettings(enTBIntSetting.SETTINGS_AUTH_TIMEOUT, ref settings);
            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }

            authenticationTimeOut = (Int32)settings;

            return error;
        }

        /// <summary>
        /// Replaces a stored timeout of exactly 180 with 15 and leaves any other value alone, so
        /// running it again after the change does nothing. A failed read throws; the write result
        /// is returned.
        /// </summary>
        public TBMgrError SetDefaultAuthTimeOutAtFirstRun()
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            int iAuthenticationTimeOut = 0;
            _appHelper.TBProxy.GetAuthenticationTimeOutSetting(out iAuthenticationTimeOut);
            if (iAuthenticationTimeOut == 180)
            {
                error = _appHelper.TBProxy.SetAuthenticationTimeOutSetting(15);
            }

            return error;
        }

        /// <summary>
        /// Stores the confirmation behaviour. Choosing ConfirmationEnum.ConfirmAutomatically also
        /// confirms every exchange already waiting, and the result of that pass is not returned.
        /// </summary>
        public TBMgrError SetConfirmationSetting(int confirmationBehavior)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            int err = _proxy.SetIntSettings(enTBIntSetting.SETTINGS_TBMGR_CONFIRMATION, confirmationBehavior);
            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }

            // if they chose the auto-confirm setting, we need to go ahead and confirm any pending invites
            if (confirmationBehavior == (int)ConfirmationEnum.ConfirmAutomatically)
            {
                AutoConfirmAllWorkItems();
            }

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

        /// <summary>
        /// Stored with inverted sense: true (do not show) writes 0 and false writes 1, matching the
        /// setting where 1 means show balloons.
        /// </summary>
        public TBMgrError SetTrayNotificationSetting(bool doNotShowTrayNotification)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            int val = doNotShowTrayNotification ? 0 : 1;

            int err = _proxy.SetIntSettings(enTBIntSetting.SETTINGS_TRAY_NOTIFICATIONS, val);
            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }
            return error;
        }

        public TBMgrError GetTrayNotificationSetting(out bool DoNotShowTrayNotification)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            DoNotShowTrayNotification = false;

            ValueType settings = 0;
            int err = _proxy.GetIntSettings(enTBIntSetting.SETTINGS_TRAY_NOTIFICATIONS, ref settings);
            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }

            // Any positive stored value means notifications are shown, so the out flag is false;
            // zero or a negative value gives true.
            int boolVal = (Int32)settings;
            DoNotShowTrayNotification = (boolVal > 0) ? false : true;

            return error;
        }

        /// <summary>
        /// Enabling is refused with TBGUI_HPSAUSAGE_TRACKING_NOT_SUPPORTED when the support
        /// framework is missing; disabling skips that check. After the backend stores 1 or 0, the
        /// same value is pushed to the tracking service with SafesetCIP.
        /// </summary>
        public TBMgrError SetUsageTrackingSetting(bool isTrackUsage)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            bool isSupportAvailable = _appHelper.HPUsageTrackingService.SupportFrameworkInstalled;

            if (isTrackUsage == true && isSupportAvailable == false) //check support framework is installed
            {
                throw new TBMException(TBMgrError.TBGUI_HPSAUSAGE_TRACKING_NOT_SUPPORTED, _appHelper.ProductName);
            }

            int IntValIsTrackUsage = (isTrackUsage == true) ? 1 : 0;
            int err = _proxy.SetIntSettings(enTBIntSetting.SETTINGS_TBMGR_USAGE_TRACKING, IntValIsTrackUsage);
            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_SET_HPSAUSAGE_TRACKING_FAILED, _appHelper.ProductName);
            }

            _appHelper.HPUsageTrackingService.SafesetCIP(IntValIsTrackUsage);
            return error;
        }

        public TBMgrError GetUsageTrackingSetting(out bool isTrackUsage)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            isTrackUsage = false;

            ValueType settings = 0;
            int err = _proxy.GetIntSettings(enTBIntSetting.SETTINGS_TBMGR_USAGE_TRACKING, ref settings);
            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }

            int IntValIsTrackUsage = (Int32)settings;

            // The stand-alone product returns the stored value as is. Otherwise the tracking
            // service's value wins: if it differs from the stored one, 1 is written when the
            // service value is 1 and 0 for anything else, and the result follows the written
            // value. Example: stored 1 and service 2 writes 0 and returns false.
            if (_appHelper != null && _appHelper.TBProductType == AppHelper.ProductType.I_AM_STAND_ALONE)
            {
                //Standalone app will not be connected to usage tracking so just return whatever is in the settings
                isTrackUsage = (IntValIsTrackUsage == 0) ? false : true;
            }
            else
            {
                int CIPValue = _appHelper.HPUsageTrackingService.SafegetCIP();
                //Invalidate the cached settings if not in sync
                if (IntValIsTrackUsage != CIPValue)
                {
                    IntValIsTrackUsage = (CIPValue == 1) ? 1 : 0;
                    int err2 = _proxy.SetIntSettings(enTBIntSetting.SETTINGS_TBMGR_USAGE_TRACKING, IntValIsTrackUsage);
                    error = (TBMgrError)err2;
                    if (err2 < 0)
                    {
                        throw new TBMException(TBMgrError.TBGUI_SET_HPSAUSAGE_TRACKING_FAILED, _appHelper.ProductName);
                    }
                }
                isTrackUsage = (IntValIsTrackUsage == 0) ? false : true;
            }

            return error;
        }

        /// <summary>
        /// Returns the stored distribution method, cast by number from the backend's settings.
        /// </summary>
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

        //
        //
        //      Database backup/restore
        //
        //
        public TBMgrError BackupTheDB(string file, string password)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            // Passes the file path and password straight to the backend; any negative result
            // throws TBGUI_BACKUP_FAILED.
            int err = _proxy.BackupDB(file, password);

            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_BACKUP_FAILED, _appHelper.ProductName);
            }

            return error;
        }

        /// <summary>
        /// A bad password and the same-machine case each throw their own code; every other negative
        /// result becomes TBGUI_RESTORE_FAILED.
        /// </summary>
        public TBMgrError RestoreThDB(string file, string password)
        {
            var error = TBMgrError.TBGUI_SUCCESS;

            int err = _proxy.RestoreDB(file, password);

            error = (TBMgrError)err;
            if (err < 0)
            {
                if (error == TBMgrError.TBGUI_RESTORE_BADPSW)
                {
                    throw new TBMException(TBMgrError.TBGUI_RESTORE_BADPSW, _appHelper.ProductName);
                }
                else if (error == TBMgrError.TBGUI_RESTORE_FAILEDSAMEMACHINE)
                {
                    throw new TBMException(TBMgrError.TBGUI_RESTORE_FAILEDSAMEMACHINE, _appHelper.ProductName);
                }
                else
                {
                    throw new TBMException(TBMgrError.TBGUI_RESTORE_FAILED, _appHelper.ProductName);
                }
            }

            return error;
        }

        /// <summary>
        /// Sends a fresh invitation for one member of an existing boundary, looked up in the
        /// current user's list. If no entry has tbId, nothing is sent and the listing code is
        /// returned. A member without UITbMember is matched to a stored contact by email, ignoring
        /// case, or created as one; an existing member reuses its own uimember record.
        /// </summary>
        public TBMgrError TBReinvite(long tbId, MemberRepository member)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            // Create a UI TB
            // Get Contact
            uiUserContact[] contactList = null;
            uiUserContact[] tempList;
            //err is retured value from API call
            long ignoreThisValue = 0;

            dBTB[] tbList = null;
            int err = _proxy.GetTrustBoundaries(ignoreThisValue, ref tbList);
            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }

            dBTB db_tb = null;
            for (int i = 0; i < tbList.Length; ++i)
            {
                if (tbList[i].tbId == tbId)
                {
                    db_tb = tbList[i];
                    break;
                }
            }
            if (db_tb != null)
            {
                // New member, we have to create contact first.
                if (member.UITbMember == null)
                {
                    tempList = null;
                    err = _proxy.GetDbContactList(ref tempList);

                    error = (TBMgrError)err;
                    if (err < 0)
                    {
                        throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
                    }

                    int pos = 0;
                    // contactList holds exactly one slot, filled either by the first stored
                    // contact with a matching channel or by the newly created contact.
                    if (member.EmailAddress != null)
                    {
                        pos = 0;
                        contactList = new uiUserContact[1];
                        bool isContactExisted = false;
                        if (tempList != null)
                        {
                            for (int i = 0; i < tempList.Length; ++i)
                            {
                                uiUserContactChannel[] channels = tempList[i].channels;
                                for (int j = 0; j < channels.Length; ++j)
                                {
                                    if (member.EmailAddress.ToLower().Equals(channels[j].address.ToLower()))
                                    {
                                        isContactExisted = true;
                                        contactList[pos++] = tempList[i];
                                        break;
                                    }
                                }
                                if (isContactExisted)
                                {
                                    break;
                                }
                            }
                        }
                        if (!isContactExisted)
                        {
                            uiUserContact contact = null;

                            enContactChannelType emailAccChType = enContactChannelType.ECCH_EMAIL;
                            // Channel type rule, also used in TBInvite: distribution groups become
                            // ECCH_X509, addresses beginning with '/o=' or '/O=' become ECCH_NET,
                            // and everything else is ECCH_EMAIL.
                            if (member.IsDistributionGroup)
                            {
                                emailAccChType = enContactChannelType.ECCH_X509;
                            }
                            else if (member.EmailAddress.StartsWith("/o=") || member.EmailAddress.StartsWith("/O="))
                            {
                                emailAccChType = enContactChannelType.ECCH_NET;
                            }

                            err = _proxy.CreateContact(member.Name, member.EmailAddress, emailAccChType, ref contact);
                            error = (TBMgrError)err;
                            if (err < 0)
                            {
                                throw new TBMException(TBMgrError.TBGUI_ADD_MEMBER_FAILED, _appHelper.ProductName);
                            }
                            contactList[pos++] = contact;
                        }
                    }
                }
                else
                {
                    contactList = new uiUserContact[1];
                    uiTBMember uiTBMemContact = member.UITbMember.uimember;

                    contactList[0] = uiTBMemContact;
                }

                TBMLetter letter = null;
                err = _proxy.TBInvite(db_tb, ref letter, contactList);
                error = (TBMgrError)err;
                if (err < 0)
                {
                    throw new TBMException(TBMgrError.TBGUI_CREATE_INVITE_FAILED, _appHelper.ProductName);
                }
                // A letter is mailed only when the backend produced one; a negative mail result
                // throws TBGUI_SEND_INVITE_FAILED.
                if (letter != null)
                {
                    error = TBSendEmail(letter);
                    if (error < 0)
                    {
                        throw new TBMException(TBMgrError.TBGUI_SEND_INVITE_FAILED, _appHelper.ProductName);
                    }
                }
            }
            return error;
        }

        /// <summary>
        /// Creates a boundary or reuses an existing one, attaches folders, then invites members and
        /// mails the invitation, in that order. The method itself does not undo earlier steps, so a
        /// failure while inviting leaves a newly created boundary and its folders in place.
        /// </summary>
        public TBMgrError TBInvite(string tbname, long tbId, bool isNewTB,
            ObservableCollection<MemberRepository> memberList,
            ObservableCollection<FolderRepository> folderList)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            // validation
            bool isExist = false;
            //err is return value from API call
            long ignoreThisValue = 0;

            dBTB[] tbList = null;
            int err = _proxy.GetTrustBoundaries(ignoreThisValue, ref tbList);
            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }
            // create new TB if isNewTB is true

            dBTB tb = null;
            // For a new boundary the creation limit is checked for one more. The name must not
            // equal any existing boundary's alias, or its name when the alias is blank, and the
            // comparison is case-sensitive. Both checks are skipped when the backend returns no
            // list.
            if (isNewTB)
            {
                if (tbList != null)
                {
                    if (!_proxy.CanCreateTBs(1))
                    // we are returning the true/false value of the function, err doesn't exist
                    // no need to set err here
                    {
                        throw new TBMException(TBMgrError.TBGUI_TBCREATE_LIMIT_REACHED, _appHelper.ProductName);
                    }
                    for (int i = 0; i < tbList.Length; ++i)
                    {
                        if (tbList[i].alias != null && tbList[i].alias.Trim() != "")
                        {
                            if (tbname.Equals(tbList[i].alias))
                            {
                                throw new TBMException(TBMgrError.TBGUI_TB_ALREADY_EXISTS, _appHelper.ProductName);
                            }
                        }
                        else if (tbname.Equals(tbList[i].name))
                        {
                            throw new TBMException(TBMgrError.TBGUI_TB_ALREADY_EXISTS, _appHelper.ProductName);
                        }
                    }
                }

                // The new boundary is created with an empty second argument, and a D_4 usage event
                // is logged for failure or success.
                err = _proxy.CreateTrustBoundary(tbname, "", ref tb);
                error = (TBMgrError)err;
                if (err < 0)
                {
                    if (_appHelper.HPUsageTrackingService != null)
                    {
                        _appHelper.HPUsageTrackingService.LogUsage(enDAttrinbuteAppUsageType.D_4, _appHelper.HPUsageTrackingService.enD_4_FAILED.ToString());
                    }
                    throw new TBMException(TBMgrError.TBGUI_CREATE_TB_FAILED, _appHelper.ProductName);                
                }
                if (_appHelper.HPUsageTrackingService != null)
                {
                    _appHelper.HPUsageTrackingService.LogUsage(enDAttrinbuteAppUsageType.D_4, _appHelper.HPUsageTrackingService.enD_4_SUCCESS.ToString());
                }
            }
            else
            {
                // For an existing boundary, tbId must appear in the listing; otherwise
                // TBGUI_INTERNAL_ERROR is thrown.
                isExist = false;
                if (tbList != null)
                {
                    for (int i = 0; i < tbList.Length; ++i)
                    {
                        if (tbId == tbList[i].tbId)
                        {
                            tb = tbList[i];
                            isExist = true;
                            break;
                        }
                    }
                }
                if (!isExist)
                {
                    throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
                }
            }

            string[] filePaths = null;
            if (folderList != null && folderList.Count > 0)
            {
                // The folder limit is checked against the tbId argument for the whole count,
                // before any folder is added.
                if (!CanAddFolders(tbId, folderList.Count))
                {
                    throw new TBMException(TBMgrError.TBGUI_TBADDFOLDER_LIMIT_REACHED, _appHelper.ProductName);
                }

                int pos = 0;
                filePaths = new string[folderList.Count];
                if (filePaths is null)
                {
                    throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
                }

                foreach (FolderRepository item in folderList)
                {
                    FileFolderState state = FileFolderState.PATH_IS_UNKNOWN;
                    string errorMessage = null;
                    string pathpost = item.FullPath;

                    // Each path is classified first. A path that is already a boundary folder
                    // aborts the whole call with the localized message, its %1 replaced by that
                    // path. No path from the list has been added at that point, since SetTBFolders
                    // runs once after the loop.
                    GetPathStatus(pathpost, out state);

                    switch (state)
                    {
                        case FileFolderState.PATH_IS_A_TBFOLDER:
                            errorMessage = LocalizationService.Instance.GetString("AppHelper_PathIsATBFolder");
                            errorMessage = errorMessage.Replace(FOLDER_PATH_PARAM, pathpost);
                            break;
                        default:
                            break;
                    }

                    if (errorMessage != null)
                    {
                        throw new TBMException(errorMessage);
                    }

                    filePaths[pos++] = item.FullPath;
                }

                // All folder paths go to the backend in one call, under the id of the boundary
                // actually used, whether new or existing.
                err = _proxy.SetTBFolders(tb.tbId, filePaths);
                error = (TBMgrError)err;
                if (err < 0)
                {
                    throw new TBMException(TBMgrError.TBGUI_ADD_FOLDER_FAILED, _appHelper.ProductName);
                }
            }

            // send invitation
            //err is returned value from API call
            ignoreThisValue = 0;
            uiUserContact[] dbContactList = null;
            // The stored contact list is loaded once before the member loop and is not refreshed
            // when contacts are created below.
            err = _proxy.GetDbContactList(ref dbContactList);

            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }

            if (memberList != null)
            {

                int pos = 0;
                // One slot per member, filled in order by a matched or newly created contact. An
                // empty member list leaves the array empty, and the invite step is skipped.
                uiUserContact[] contactList = new uiUserContact[memberList.Count];
                foreach (MemberRepository item in memberList)
                {
                    isExist = false;

                    // check to see if this user is in the database first
                    if (dbContactList != null)
                    {
                        for (int i = 0; i < dbContactList.Length && isExist == false; ++i)
                        {
                            if (dbContactList[i] != null)
                            {
                                uiUserContactChannel[] ch = dbContactList[i].channels;
                                for (int j = 0; j < ch.Length; ++j)
                                {
                                    // Matching is by email, ignoring case, against every channel
                                    // of every stored contact; the first contact that matches is
                                    // used.
                                    if (item.EmailAddress.ToLower().Equals(ch[j].address.ToLower()))
                                    {
                                        isExist = true;
                                        contactList[pos++] = dbContactList[i];
                                        break;
                                    }
                                }
                                if (isExist)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    if (!isExist)
                    {
                        uiUserContact contact = null;

                        enContactChannelType emailAccChType = enContactChannelType.ECCH_EMAIL;
                        if (item.IsDistributionGroup)
                        {
                            emailAccChType = enContactChannelType.ECCH_X509;
                        }
                        else if (item.EmailAddress.StartsWith("/o=") || item.EmailAddress.StartsWith("/O="))
                        {
                            emailAccChType = enContactChannelType.ECCH_NET;
                        }

                        err = _proxy.CreateContact(item.Name, item.EmailAddress, emailAccChType, ref contact);
                        error = (TBMgrError)err;
                        if (err < 0)
                        {
                            throw new TBMException(TBMgrError.TBGUI_ADD_MEMBER_FAILED, _appHelper.ProductName);
                        }
                        contactList[pos++] = contact;
                    }
                }

                if (contactList.Length > 0)
                {
                    TBMLetter letter = null;

                    // The invite logs a D_5 usage event for failure or success before the letter,
                    // if any, is mailed.
                    err = _proxy.TBInvite(tb, ref letter, contactList);
                    error = (TBMgrError)err;
                    if (err < 0)
                    {
                        if (_appHelper.HPUsageTrackingService != null)
                        {
                            _appHelper.HPUsageTrackingService.LogUsage(enDAttrinbuteAppUsageType.D_5, _appHelper.HPUsageTrackingService.enD_5_FAILED.ToString());
                        }
                        throw new TBMException(TBMgrError.TBGUI_CREATE_INVITE_FAILED, _appHelper.ProductName);
                    }
                    if (_appHelper.HPUsageTrackingService != null)
                    {
                        _appHelper.HPUsageTrackingService.LogUsage(enDAttrinbuteAppUsageType.D_5, _appHelper.HPUsageTrackingService.enD_5_SUCCESS.ToString());
                    }

                    if (letter != null)
                    {
                        error = TBSendEmail(letter);
                        if (error < 0)
                        {
                            throw new TBMException(TBMgrError.TBGUI_SEND_INVITE_FAILED, _appHelper.ProductName);
                        }
                    }
                }
            }
            return error;
        }

        /// <summary>
        /// Accepts an invitation held by a work item. Exchange info is loaded from the database
        /// when none is passed in. The exchange must be a new invitation or a new acceptance. The
        /// acceptance letter is always mailed.
        /// </summary>
        public TBMgrError TBAccept(dBWorkItem workItem, uiTBExchangeInfo exchangeInfo)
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
            if (xinfo.invitation.state != enExchangeStatus.ES_NEW_INVITATION
                && xinfo.invitation.state != enExchangeStatus.ES_NEW_ACCEPTANCE)
            {
                throw new TBMException(TBMgrError.TBGUI_WRONG_TBXCHANGE_STATE, _appHelper.ProductName);
            }

            // A boundary id of -1 in the exchange info brings in the acceptance-limit check; any
            // other id skips it.
            if (xinfo.tb.tbId == -1 && !CanAcceptNewTBInvitation())
            {
                throw new TBMException(TBMgrError.TBGUI_TBCREATE_LIMIT_REACHED, _appHelper.ProductName);
            }

            string id = workItem.content;

            // invoke action
            TBMLetter letter = null;
            // The work item's content is passed as the exchange id. A negative result throws
            // TBGUI_CREATE_ACCEPTANCE_FAILED, and so does a negative mail result.
            int ret = _proxy.TBAccept(xinfo, id, ref letter);
            error = (TBMgrError)ret;
            if (ret < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_CREATE_ACCEPTANCE_FAILED, _appHelper.ProductName);
            }

            error = TBSendEmail(letter);
            if (error < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_CREATE_ACCEPTANCE_FAILED, _appHelper.ProductName);
            }
            return error;
        }

        /// <summary>
        /// Confirms a new acceptance identified by the work item's content and passes
        /// optionalVerificationCode through unchecked. Any other exchange state throws
        /// TBGUI_WRONG_TBXCHANGE_STATE, and a missing letter after success throws
        /// TBGUI_INTERNAL_ERROR.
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

            // invoke action
            TBMLetter letter = null;
            string id = workItem.content;

            int ret = _proxy.TBConfirm(id, optionalVerificationCode, ref letter);
            error = (TBMgrError)ret;
            if (ret < 0)
            {
                // TBGUI_INVITE_ALREADY_MEMBER passes through unchanged, so callers can tell an
                // existing member from other failures. Every other negative code becomes
                // TBGUI_CONFIRM_NEWMEMBER_FAILED.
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
        /// Runs when confirmation is switched to automatic. Each TBEXCHANGE item whose exchange is
        /// a new acceptance, and whose boundary can take one more member, is confirmed, and its
        /// work item is removed whether confirmation succeeded or not. A listing failure returns at
        /// once; a null list counts as success.
        /// </summary>
        private TBMgrError AutoConfirmAllWorkItems()
        {
            TcDebug.Start();
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            dBWorkItem[] workItemList = null;
            // get a list of all workitems in the db
            if ((error = ListWorkItems(0, ref workItemList)) < 0)
            {
                return error;
            }

            if (workItemList is null)
            {
                return TBMgrError.TBGUI_SUCCESS;
            }

            foreach (dBWorkItem workItem in workItemList)
            {
                if (workItem.type == enWorkItemType.TBEXCHANGE)
                {
                    // An exception from one item, including a TBMException thrown by TBConfirm, is
                    // logged and swallowed so the remaining items are still processed; that item's
                    // removal is then skipped.
                    try
                    {
                        uiTBExchangeInfo xinfo = null;
                        int err = _proxy.TBSetupFromDatabase(workItem, ref xinfo);
                        error = (TBMgrError)err;
                        if (err < 0)
                        {
                            continue;
                        }

                        // if we have an exchange pending confirmation and we have space for it, run confirm
                        if (xinfo != null && xinfo.invitation != null
                            && xinfo.invitation.state == enExchangeStatus.ES_NEW_ACCEPTANCE
                            && xinfo.tb != null && _proxy.CanConfirmNewMembers(xinfo.tb.tbId, 1))
                        {
                            // No verification code is passed, unlike the interactive path.
                            error = TBConfirm(workItem, xinfo, null);
                            if (error < 0)
                            {
                                error = RemoveWorkItem(workItem.workItemId);
                            }
                            else
                            {
                                error = RemoveWorkItem(workItem.workItemId);
                            }

                        }
                    }
                    catch
                    {
                        TcDebug.WriteLine("Exception");
                    }
                }
            }
            TcDebug.End();
            // Returns whatever the last processed item produced, or the listing code when no item
            // reached that point.
            return error;
        }

        /// <summary>
        /// Asks the backend for an out-of-band check code for a boundary. Ids below zero throw, and
        /// a null code after success throws TBGUI_VERIFICATION_FAILED, just as a backend failure
        /// does.
        /// </summary>
        public TBMgrError TBVerify(long tbid, out string verificationCode)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            verificationCode = null;

            if (0 > tbid)
            {
                throw new TBMException(TBMgrError.TBGUI_INVALID_PARAMETER, _appHelper.ProductName);
            }

            int err = _proxy.GenerateTBInvitationOOBCheck(tbid, ref verificationCode);
            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_VERIFICATION_FAILED, _appHelper.ProductName);
            }

            if (verificationCode is null)
            {
                throw new TBMException(TBMgrError.TBGUI_VERIFICATION_FAILED, _appHelper.ProductName);
            }

            return error;
        }

        /// <summary>
        /// Final step of an exchange, allowed only in state ES_NEW_CONFIRMED. The work item's
        /// content must be a non-empty exchange id. The confirmation info the backend returns is
        /// not used further.
        /// </summary>
        public TBMgrError TBCompleteConfirmation(dBWorkItem workItem, uiTBExchangeInfo exchangeInfo)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            if (workItem is null)
            {
                throw new TBMException(TBMgrError.TBGUI_INVALID_PARAMETER, _appHelper.ProductName);
            }

            // When no info is passed, the database lookup fills the exchangeInfo parameter itself,
            // which is what the state check below reads.
            uiTBExchangeInfo exchInfo = exchangeInfo;
            if (exchInfo == null)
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

            // nothing to do from here...
            return error;
        }

        /// <summary>
        /// Removes the selected members by asking the backend to rebuild the boundary under
        /// newTbName from oldTbId. The new boundary comes back in newTBRepository and the notice
        /// letter in deleteMemberLetter, which is not mailed here but left for
        /// TBSendEmailToRemainingMembers. A null deleteMemberList does nothing and returns the
        /// contact-list code.
        /// </summary>
        public TBMgrError TBRemoveMember(string newTbName, long oldTbId, ref TBRepository newTBRepository, ObservableCollection<UserContactRepository> deleteMemberList, out TBMLetter deleteMemberLetter)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            deleteMemberLetter = null;

            uiUserContact[] contactList = null;
            int err = _proxy.GetDbContactList(ref contactList);
            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }
            if (contactList is null)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }

            //filter out unselected member
            if (deleteMemberList != null)
            {

                List<uiUserContact> dbDeletedContactList = new List<uiUserContact>();
                // Only members marked IsSelected whose email matches a stored contact's channel,
                // ignoring case, are passed on; unselected or unknown members are dropped without
                // notice.
                for (int i = 0; i < deleteMemberList.Count; ++i)
                {
                    bool isExisted = false;
                    for (int j = 0; j < contactList.Length; ++j)
                    {
                        uiUserContactChannel[] channels = contactList[j].channels;
                        for (int k = 0; k < channels.Length; ++k)
                        {
                            if (deleteMemberList[i].Email.ToLower().Equals(channels[k].address.ToLower()))
                                if (deleteMemberList[i].IsSelected)
                                {
                                    dbDeletedContactList.Add(contactList[j]);
                                    isExisted = true;
                                }
                        }
                        if (isExisted)
                        {
                            break;
                        }
                    }
                }

                dBTB newTBDB = null;
                uiUserContact[] uiDeletedUserContactList = dbDeletedContactList.ToArray();
                // Usage is logged under D_5 with the same codes as invitations, and a backend
                // failure is reported as TBGUI_CREATE_INVITE_FAILED.
                err = _proxy.TBRemoveMember(oldTbId, newTbName, ref newTBDB, ref deleteMemberLetter, uiDeletedUserContactList);
                error = (TBMgrError)err;
                if (err < 0)
                {
                    if (_appHelper.HPUsageTrackingService != null)
                    {
                        _appHelper.HPUsageTrackingService.LogUsage(enDAttrinbuteAppUsageType.D_5, _appHelper.HPUsageTrackingService.enD_5_FAILED.ToString());
                    }
                    throw new TBMException(TBMgrError.TBGUI_CREATE_INVITE_FAILED, _appHelper.ProductName);
                }

                newTBRepository = new TBRepository(newTBDB);
                if (_appHelper.HPUsageTrackingService != null)
                {
                    _appHelper.HPUsageTrackingService.LogUsage(enDAttrinbuteAppUsageType.D_5, _appHelper.HPUsageTrackingService.enD_5_SUCCESS.ToString());
                }

                // Success is reported explicitly once the backend call has gone through, whatever
                // non-negative code it returned.
                error = TBMgrError.TBGUI_SUCCESS;

            }
            return error;
        }

        /// <summary>
        /// Without a letter or recipients the method returns TBGUI_LIST_MEMBERS_FAILED without
        /// throwing; otherwise a negative mail result throws TBGUI_SEND_INVITE_FAILED.
        /// </summary>
        public TBMgrError TBSendEmailToRemainingMembers(TBMLetter deleteMemberLetter)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            if (deleteMemberLetter is null || deleteMemberLetter.to is null || deleteMemberLetter.to.Length <= 0)
            {
                error = TBMgrError.TBGUI_LIST_MEMBERS_FAILED;
            }
            else
            {
                error = TBSendEmail(deleteMemberLetter);

                if (error < 0)
                {
                    throw new TBMException(TBMgrError.TBGUI_SEND_INVITE_FAILED, _appHelper.ProductName);
                }
            }
            return error;
        }

        /// <summary>
        /// Reads an exchange file into a new work item and its exchange info. A negative code is
        /// rethrown with the backend's own code, and a success with either output null throws
        /// TBGUI_INTERNAL_ERROR.
        /// </summary>
        public TBMgrError TBSetupFromFile(string tbfile, out dBWorkItem workItem, out uiTBExchangeInfo exchangeInfo)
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
        /// Loads exchange info for a work item from the database; a negative code throws
        /// TBGUI_INTERNAL_ERROR.
        /// </summary>
        public TBMgrError GetExchangeInfoByWorkItem(dBWorkItem workItem, out uiTBExchangeInfo exchangeInfo)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            exchangeInfo = null;

            int err = _proxy.TBSetupFromDatabase(workItem, ref exchangeInfo);
            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }

            return error;
        }

        /// <summary>
        /// Loads the exchange and runs the step its state calls for: accept a new invitation,
        /// confirm a new acceptance with the given code, or complete a confirmed exchange. The work
        /// item is then removed whatever the step returned, and also for a state with no step. An
        /// exception from a step skips the removal and leaves the item in place. With no exchange
        /// or no invitation, nothing happens.
        /// </summary>
        public TBMgrError ExecuteNextExchangeStepByWorkItem(dBWorkItem workItem, string verificationCode)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            uiTBExchangeInfo exchangeInfo = null;
            int err = _proxy.TBSetupFromDatabase(workItem, ref exchangeInfo);
            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }

            if (exchangeInfo != null && exchangeInfo.invitation != null)
            {
                switch (exchangeInfo.invitation.state)
                {
                    case enExchangeStatus.ES_NEW_INVITATION:
                        {
                            error = TBAccept(workItem, exchangeInfo);
                        }
                        break;
                    case enExchangeStatus.ES_NEW_ACCEPTANCE:
                        {
                            error = TBConfirm(workItem, exchangeInfo, verificationCode);
                        }
                        break;
                    case enExchangeStatus.ES_NEW_CONFIRMED:
                        {
                            error = TBCompleteConfirmation(workItem, exchangeInfo);
                        }
                        break;
                    default:
                        {

                        }
                        break;
                }
                if (error < 0)
                {
                    error = RemoveWorkItem(workItem.workItemId);
                }
                else
                {
                    error = RemoveWorkItem(workItem.workItemId);
                }
            }

            return error;
        }

        /// <summary>
        /// Same dispatch as the other overload, for exchange info already in hand. Confirmation
        /// gets an empty verification code. exchangeInfo must not be null, since its invitation is
        /// read directly.
        /// </summary>
        public TBMgrError ExecuteNextExchangeStepByWorkItem(uiTBExchangeInfo exchangeInfo, dBWorkItem workItem)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            string verificationCode = "";
            if (exchangeInfo.invitation != null)
            {
                switch (exchangeInfo.invitation.state)
                {
                    case enExchangeStatus.ES_NEW_INVITATION:
                        {
                            error = TBAccept(workItem, exchangeInfo);
                        }
                        break;
                    case enExchangeStatus.ES_NEW_ACCEPTANCE:
                        {
                            error = TBConfirm(workItem, exchangeInfo, verificationCode);
                        }
                        break;
                    case enExchangeStatus.ES_NEW_CONFIRMED:
                        {
                            error = TBCompleteConfirmation(workItem, exchangeInfo);
                        }
                        break;
                    default:
                        {

                        }
                        break;
                }
                if (error < 0)
                {
                    error = RemoveWorkItem(workItem.workItemId);
                }
                else
                {
                    error = RemoveWorkItem(workItem.workItemId);
                }
            }

            return error;
        }

        /// <summary>
        /// Builds the subject, bodies and attachment name for a letter from the localized templates
        /// and sends it by the stored distribution method. The Outlook add-in and MAPI methods
        /// queue a sending work item and signal Outlook. SMTP sends directly, falling back to the
        /// proxy client when the first attempt fails. Any other method throws
        /// TBGUI_UNKNOWN_DISTRIBUTION_METHOD.
        /// </summary>
        public TBMgrError TBSendEmail(TBMLetter letter, string oldTBName = "")
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            // attachment length of 4 is used. There couldn't be a valid attachment
            // located on file system, that can have content length less than 4
            if (letter.attachment is null || letter.attachment.Length < 4)
            {
                // Deletion letters are exempt from the check above and may go out with no
                // attachment.
                if ((emailType)letter.type != emailType.TB_EMAIL_TBDELETION)
                {
                    throw new TBMException(TBMgrError.TBGUI_INVALID_ATTACHMENT, _appHelper.ProductName);
                }
            }
            
            uiDistroSettings settings = null;
            int err = _proxy.GetTbDistributionMethod(ref settings);
            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }

            // The method is read from the stored settings on every send, so a settings change
            // applies to the next letter.
            tbDistributionMethod method = (tbDistributionMethod)settings.method;

            string emailSubject = "";
            string emailHtmlBodyFormat = "";
            string emailTextBodyFormat = "";

            string tbStr = _appHelper.LocalizationService.GetString("TBProxy_String_TB");
            string inviteToStr = _appHelper.LocalizationService.GetString("TBProxy_String_InvitationTo");
            string acceptedStr = _appHelper.LocalizationService.GetString("Common_Text_Accepted");
            string confirmedStr = _appHelper.LocalizationService.GetString("TBProxy_String_Confirmed");
            string removedStr = _appHelper.LocalizationService.GetString("TBProxy_String_Deleted");

            // The attachment name starts as the boundary name and gets an extension by type:
            // '.tmi' for invitations and member removals, '.tma' for acceptances, '.tmc' for
            // confirmations, and none for deletions. An invitation for a boundary named Finance
            // gives 'Finance.tmi'.
            string attachmentFileName = letter.tbName;

            emailType type = (emailType)letter.type;
            switch (type)
            {
                case emailType.TB_EMAIL_INVITATION:
                    {
                        emailHtmlBodyFormat = LocalizationService.Instance.GetEmailTemplate(EmailTemplateType.InviteHTML);
                        emailTextBodyFormat = LocalizationService.Instance.GetEmailTemplate(EmailTemplateType.InviteText);
                        // A missing template in either format aborts with
                        // TBGUI_LOAD_LANGRES_FAILED before anything is sent.
                        if (emailHtmlBodyFormat is null || emailTextBodyFormat is null)
                        {
                            throw new TBMException(TBMgrError.TBGUI_LOAD_LANGRES_FAILED, _appHelper.LocalizationService.GetString("Common_TBMExcWin_Title"));
                        }

                        // Subject pattern shared by all five types: localized lead word, a space,
                        // the boundary name, a space, then the localized TB word.
                        emailSubject = inviteToStr;
                        emailSubject += " ";
                        emailSubject += letter.tbName;
                        emailSubject += " ";
                        emailSubject += tbStr;

                        emailHtmlBodyFormat = emailHtmlBodyFormat.Replace(INVITER_EMAIL_PARAM, letter.sender);
                        emailHtmlBodyFormat = emailHtmlBodyFormat.Replace(TB_NAME_PARAM, letter.tbName);

                        emailTextBodyFormat = emailTextBodyFormat.Replace(INVITER_EMAIL_PARAM, letter.sender);
                        emailTextBodyFormat = emailTextBodyFormat.Replace(TB_NAME_PARAM, letter.tbName);

                        attachmentFileName += ".tmi";
                    }
                    break;
                case emailType.TB_EMAIL_ACCEPTANCE:
                    {
                        emailHtmlBodyFormat = LocalizationService.Instance.GetEmailTemplate(EmailTemplateType.AcceptHTML);
                        emailTextBodyFormat = LocalizationService.Instance.GetEmailTemplate(EmailTemplateType.AcceptText);
                        if (emailHtmlBodyFormat is null || emailTextBodyFormat is null)
                        {
                            // This branch reports its failure with a fixed title string, where the
                            // other branches use the localized one.
                            throw new TBMException(TBMgrError.TBGUI_LOAD_LANGRES_FAILED, "Trust Boundary application");
                        }

                        emailSubject = acceptedStr;
                        emailSubject += " ";
                        emailSubject += letter.tbName;
                        emailSubject += " ";
                        emailSubject += tbStr;

                        // Acceptance templates fill the sender through the invitee token instead
                        // of the inviter token.
                        emailHtmlBodyFormat = emailHtmlBodyFormat.Replace(INVITEE_EMAIL_PARAM, letter.sender);
                        emailHtmlBodyFormat = emailHtmlBodyFormat.Replace(TB_NAME_PARAM, letter.tbName);

                        emailTextBodyFormat = emailTextBodyFormat.Replace(INVITEE_EMAIL_PARAM, letter.sender);
                        emailTextBodyFormat = emailTextBodyFormat.Replace(TB_NAME_PARAM, letter.tbName);

                        attachmentFileName += ".tma";
                    }
                    break;
                case emailType.TB_EMAIL_CONFIRMATION:
                    {
                        emailHtmlBodyFormat = LocalizationService.Instance.GetEmailTemplate(EmailTemplateType.ConfirmHTML);
                        emailTextBodyFormat = LocalizationService.Instance.GetEmailTemplate(EmailTemplateType.ConfirmText);
                        if (emailHtmlBodyFormat is null || emailTextBodyFormat is null)
                        {
                            throw new TBMException(TBMgrError.TBGUI_LOAD_LANGRES_FAILED, _appHelper.LocalizationService.GetString("Common_TBMExcWin_Title"));
                        }

                        emailSubject = confirmedStr;
                        emailSubject += " ";
                        emailSubject += letter.tbName;
                        emailSubject += " ";
                        emailSubject += tbStr;

                        emailHtmlBodyFormat = emailHtmlBodyFormat.Replace(INVITER_EMAIL_PARAM, letter.sender);
                        emailHtmlBodyFormat = emailHtmlBodyFormat.Replace(TB_NAME_PARAM, letter.tbName);

                        emailTextBodyFormat = emailTextBodyFormat.Replace(INVITER_EMAIL_PARAM, letter.sender);
                        emailTextBodyFormat = emailTextBodyFormat.Replace(TB_NAME_PARAM, letter.tbName);

                        attachmentFileName += ".tmc";
                    }
                    break;
                case emailType.TB_EMAIL_TBDELETION:
                    {
                        emailHtmlBodyFormat = LocalizationService.Instance.GetEmailTemplate(EmailTemplateType.DeleteTBHTML);
                        emailTextBodyFormat = LocalizationService.Instance.GetEmailTemplate(EmailTemplateType.DeleteTBText);
                        if (emailHtmlBodyFormat is null || emailTextBodyFormat is null)
                        {
                            throw new TBMException(TBMgrError.TBGUI_LOAD_LANGRES_FAILED, _appHelper.LocalizationService.GetString("Common_TBMExcWin_Title"));
                        }

                        emailSubject = removedStr;
                        emailSubject += " ";
                        emailSubject += letter.tbName;
                        emailSubject += " ";
                        emailSubject += tbStr;

                        emailHtmlBodyFormat = emailHtmlBodyFormat.Replace(INVITER_EMAIL_PARAM, letter.sender);
                        emailHtmlBodyFormat = emailHtmlBodyFormat.Replace(TB_NAME_PARAM, letter.tbName);

                        emailTextBodyFormat = emailTextBodyFormat.Replace(INVITER_EMAIL_PARAM, letter.sender);
                        emailTextBodyFormat = emailTextBodyFormat.Replace(TB_NAME_PARAM, letter.tbName);

                        // A null boundary name becomes an empty attachment name.
                        attachmentFileName = attachmentFileName ?? "";
                    }
                    break;
                 case emailType.TB_EMAIL_REMOVE_MEMBER:
                    {
                        emailHtmlBodyFormat = LocalizationService.Instance.GetEmailTemplate(EmailTemplateType.DeleteMemberHTML);
                        emailTextBodyFormat = LocalizationService.Instance.GetEmailTemplate(EmailTemplateType.DeleteMemberText);
                        if (emailHtmlBodyFormat is null || emailTextBodyFormat is null)
                        {
                            throw new TBMException(TBMgrError.TBGUI_LOAD_LANGRES_FAILED, _appHelper.LocalizationService.GetString("Common_TBMExcWin_Title"));
                        }

                        // Member-removal letters reuse the invitation subject and fill in the old
                        // and new boundary names instead of a sender.
                        emailSubject = inviteToStr;
                        emailSubject += " ";
                        emailSubject += letter.tbName;
                        emailSubject += " ";
                        emailSubject += tbStr;

                        emailHtmlBodyFormat = emailHtmlBodyFormat.Replace(OLD_TB_NAME_PARAM, oldTBName);
                        emailHtmlBodyFormat = emailHtmlBodyFormat.Replace(TB_NAME_PARAM, letter.tbName);

                        emailTextBodyFormat = emailTextBodyFormat.Replace(OLD_TB_NAME_PARAM, oldTBName);
                        emailTextBodyFormat = emailTextBodyFormat.Replace(TB_NAME_PARAM, letter.tbName);

                        attachmentFileName += ".tmi";
                    }
                    break;
            }

            // The Outlook add-in path does not use channelInfo; it sends the letter through the
            // work item that AppendSendingWorkItem queues.
            tbdistchannelinfo channelInfo = new tbdistchannelinfo();

            channelInfo.to = letter.to;
            channelInfo.subject = emailSubject;
            channelInfo.htmlemailbody = emailHtmlBodyFormat;
            channelInfo.textemailbody = emailTextBodyFormat;
            channelInfo.fileContent = letter.attachment;
            channelInfo.fileName = attachmentFileName;
            channelInfo.invitationId = letter.invitationId;
            channelInfo.invitationIds = letter.invitationIds;
            if (method == tbDistributionMethod.TBDIST_OUTLOOKADDIN || method == tbDistributionMethod.TBDIST_MAPI)
            {
                // The append result is overwritten by SignalOutlook's result, so only the signal
                // outcome is returned; a failed append would already have thrown. OutlookService
                // gets the first id of a multi-id letter, or the single id otherwise.
                error = AppendSendingWorkItem(letter, oldTBName);
                if (letter.invitationIds != null)
                {
                    OutlookService.Instance.invitationId = letter.invitationIds[0];
                }
                else
                {
                    OutlookService.Instance.invitationId = letter.invitationId;
                }
                error = SignalOutlook();
            }
            else if (method == tbDistributionMethod.TBDIST_MAPI)
            {
                SendEmailMAPI mapiClient = new SendEmailMAPI(channelInfo);

                error = (TBMgrError)mapiClient.SendEmail();
            }
            else if (method == tbDistributionMethod.TBDIST_SMTP)
            {
                // The SMTP server and credentials come from the stored settings, and the stored
                // email serves as both login name and sender.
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
                    // The fallback client is tried only when SmtpHttpProxy.dll exists at that
                    // relative path, which File.Exists resolves against the process's current
                    // directory. If the fallback also fails, or the file is absent,
                    // TBGUI_SMTP_SEND_EMAIL_FAILED is thrown.
                    if (File.Exists("SmtpHttpProxy.dll"))
                    {
                        SendEmailSMTPviaProxyServer
                        proxySmtpClient = new SendEmailSMTPviaProxyServer(channelInfo, _appHelper);
                        if ((error = proxySmtpClient.SendEmail()) < 0)
                        {
                            throw new TBMException(TBMgrError.TBGUI_SMTP_SEND_EMAIL_FAILED, _appHelper.ProductName);
                        }
                    }
                    else
                    {
                        throw new TBMException(TBMgrError.TBGUI_SMTP_SEND_EMAIL_FAILED, _appHelper.ProductName);
                    }
                }
            }
            else
            {
                throw new TBMException(TBMgrError.TBGUI_UNKNOWN_DISTRIBUTION_METHOD, _appHelper.ProductName);
            }
            return error;
        }

        /// <summary>
        /// Publishes a cancel event with result 0 for the SMTP sender. It does nothing when the
        /// helper, event service or publisher is not set up.
        /// </summary>
        public void CancelSMTPSendEmail()
        {
            SMTPCancelEventArgs args = new SMTPCancelEventArgs();
            args.result = 0;
            if (_appHelper != null && _appHelper.TBEventService !=null
                && _appHelper.TBEventService.smtpCancelEmailPublisher != null)
            {
                _appHelper.TBEventService.smtpCancelEmailPublisher.SendEvent(args);
            }
        }

        /// <summary>
        /// Removes the pending sending work item recorded by AppendSendingWorkItem when its id is
        /// positive; the stored id itself is not cleared.
        /// </summary>
        public void CancelOutlooKAddinSendEmail()
        {
            if (OutlookService.Instance.SendEmailWorkItemId > 0)
            {
                RemoveWorkItem(OutlookService.Instance.SendEmailWorkItemId);
            }
        }

        /// <summary>
        /// Picks the cancel path by the stored distribution method: SMTP cancels through the event,
        /// and any other method cancels through the work item.
        /// </summary>
        public void CancelSendEmail()
        {
            tbDistributionMethod method = tbDistributionMethod.TBDIST_SMTP;
            _appHelper.TBProxy.GetDistributionSettings(out method);
            if (method == tbDistributionMethod.TBDIST_SMTP)
            {
                CancelSMTPSendEmail();
            }
            else
            {
                CancelOutlooKAddinSendEmail();
            }
        }

        /// <summary>
        /// The address-book check receives a flag that is true when the system does not have x64
        /// Outlook; only TBGUI_SUCCESS counts as yes.
        /// </summary>
        public bool HasRemoteOutlookAddressBook()
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            string addressbooklabel;
            error = OutlookService.HasRemoteAddressBook(SystemHasX64Outlook?false:true, out addressbooklabel);
            return (error == TBMgrError.TBGUI_SUCCESS) ? true : false;
        }

        /// <summary>
        /// Tries the remote address-book call first and falls back to the backend's own lookup on
        /// any non-success result. The entries then go through the Outlook contact clean-up,
        /// including the splitting of combined addresses. contacts stays null on failure.
        /// </summary>
        public TBMgrError GetSelectedContactsFromAddressBook(out List<UserContactRepository> contacts)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            contacts = null;
            uiUserContact[] contactList = null;

            error = OutlookService.RemoteCallAddressBook(out contactList, SystemHasX64Outlook ? false : true);
            
            if (error != TBMgrError.TBGUI_SUCCESS)
            {
                error = (TBMgrError)_proxy.GetContactsFromAddressBook(ref contactList);
            }

            if (error == TBMgrError.TBGUI_SUCCESS && contactList != null)
            {
                contacts = UIUserOutlookContactListToUserContactRepositoryList(ref contactList);
            }
            return error;
        }

        /// <summary>
        /// Tells the backend whether the invitation mail went out, then logs a D_6 success or
        /// failure depending on whether the backend returned exactly TBGUI_SUCCESS.
        /// </summary>
        public TBMgrError ConfirmInvitationWasSent(long invitationId, bool IsSentSuccessfully)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            int err = _proxy.ConfirmInvitationWasSent(invitationId, IsSentSuccessfully);
            error = (TBMgrError)err;
            if (_appHelper.HPUsageTrackingService != null)
            {
                if (error == TBMgrError.TBGUI_SUCCESS)
                {
                    _appHelper.HPUsageTrackingService.LogUsage(enDAttrinbuteAppUsageType.D_6, _appHelper.HPUsageTrackingService.enD_6_SUCCESS.ToString());
                }
                else
                {
                    _appHelper.HPUsageTrackingService.LogUsage(enDAttrinbuteAppUsageType.D_6, _appHelper.HPUsageTrackingService.enD_6_FAILED.ToString());
                }
            }
            return error;
        }

        /// <summary>
        /// Only TBGUI_SUCCESS_AND_MORE counts as sent; plain success and errors both give false.
        /// </summary>
        public bool HasEmailBeenSent(long invitationId)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            bool isSent = false;

            error = (TBMgrError)_proxy.GetInvitationMailStatus(invitationId);
            if (error == TBMgrError.TBGUI_SUCCESS_AND_MORE)
            {
                isSent = true;
            }

            return isSent;
        }

        /// <summary>
        /// Saves the add-in as the distribution method when hasplugin is true and MAPI otherwise.
        /// Any non-zero result, positive ones included, throws.
        /// </summary>
        public TBMgrError SaveOutlookSettings(bool hasplugin)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            // Use the outlook add-in if it is there, otherwise MAPI
            uiDistroSettings settings = new uiDistroSettings();

            settings.method = hasplugin ? enTBDistroMethod.TBDIST_OUTLOOKADDIN : enTBDistroMethod.TBDIST_MAPI;

            int err = _proxy.SetTbDistributionMethod(settings);
            error = (TBMgrError)err;
            if (err != 0)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }

            return error;
        }

        /// <summary>
        /// Flag to see if we think this is a x64 outlook
        /// </summary>
        public bool SystemHasX64Outlook
        {
            get
            {
                TcDebug.Start();
                // Queried from the backend on every read; the field only keeps the last answer.
                _systemHasX64Outlook = _proxy.Hasx64outlook();
                TcDebug.End(_systemHasX64Outlook.ToString());
                return this._systemHasX64Outlook;
            }
        }

        /// <summary>
        /// Queried from the backend on every read, like SystemHasX64Outlook.
        /// </summary>
        public bool SystemHasOutlookInstalled
        {
            get
            {
                TcDebug.Start();
                _systemHasOutLook = _proxy.HasOutlookInstalled();
                TcDebug.End(_systemHasOutLook.ToString());
                return this._systemHasOutLook;
            }
        }

        public bool SystemHasOutlookAddinInstalled
        {
            get
            {
                TcDebug.Start();
                // False when Outlook is not installed. Otherwise true when the add-in's event can
                // be opened or the backend reports the add-in installed; the running check comes
                // first, so the installation query is skipped when it succeeds.
                _systemHasOutlookAddin = false;
                if (SystemHasOutlookInstalled)
                {
                    _systemHasOutlookAddin = IsOutlookAddinRunning || _proxy.HasOutlookAddinInstalled();
                }
                TcDebug.End(_systemHasOutlookAddin.ToString());
                return this._systemHasOutlookAddin;
            }
        }

        public bool OutlookHasDefaultAccountSetup
        {
            get
            {
                // Fresh backend query on each read.
                _userHasDefaultAccountInOutLook = _proxy.HasDefaultOutlookAccountSetup();
                return this._userHasDefaultAccountInOutLook;
            }
        }

        public bool IsOutlookAddinRunning
        {
            get
            {
                TcDebug.Start();
                EventWaitHandle myevt = null;
                // A zero result from opening named event 0 is reported as the add-in running. The
                // handle is closed at once, because only the open result is used.
                int err = _proxy.OpenNamedEventHandler(ref myevt, 0);
                if (err == 0)
                {
                    myevt.Close();
                }
                TcDebug.End(err);
                if (err != 0)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// True when the add-in's event can be opened; failing that, true when any process is named
        /// 'outlook', ignoring case.
        /// </summary>
        public bool IsOutlookRunning
        {
            get
            {
                TcDebug.Start();
                bool no = false;
                // first look for the addin signal
                no = IsOutlookAddinRunning;

                // the addin is running if it is, simple.
                if (no == true)
                {
                    return true;
                }
                // ProcessName carries no '.exe' extension, so the comparison is against the bare
                // name.
                Process[] proc = Process.GetProcesses();
                for (int i = 0; i < proc.Length; ++i)
                {
                    if (proc[i].ProcessName.ToLower() == "outlook")
                    {
                        no = true;
                        break;
                    }
                }
                TcDebug.End(no.ToString());
                return no;
            }
        }

        /// <summary>
        /// Writes the backend's Outlook registry settings, then reads SystemHasOutlookInstalled and
        /// OutlookHasDefaultAccountSetup only to refresh their fields; the values are discarded.
        /// </summary>
        public TBMgrError SetOutlookPlugin()
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            int err = _proxy.SetOutlook2007Registry();
            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }

            bool braw = SystemHasOutlookInstalled;
            braw = OutlookHasDefaultAccountSetup;

            return error;
        }

        /// <summary>
        /// Creates (or opens) the backend's named event of that number, for a waiter in tbmgr.
        /// </summary>
        public int CreateNamedEventHandler(ref EventWaitHandle evt, uint index)
        {
            return _proxy.CreateNamedEventHandler(ref evt, index);
        }

        /// <summary>
        /// Returns the backend code unchanged, without throwing.
        /// </summary>
        public TBMgrError EnableOutlookAddin()
        {
            return (TBMgrError)_proxy.EnableOutlookAddin();
        }

        /// <summary>
        /// The backend result is ignored, and the method always returns TBGUI_SUCCESS.
        /// </summary>
        public TBMgrError ForceOutlookIntegrationCheck()
        {
            TcDebug.Start();

            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            _proxy.ForceOutlookIntegrationCheck();

            TcDebug.End();

            return error;
        }

        /**
		 *	Get the list of accounts that are configured in outlook
		 */

        public TBMgrError GetOutlookAccounts(ref uiOutlookAccount[] outlookAccounts)
        {
            TcDebug.Start();

            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            int err = 0;
            error = (TBMgrError)_proxy.GetOutlookAccounts(ref outlookAccounts);

            // A single account whose Email is 'NOACCOUNT' stands for an empty profile: the array
            // is set to null and TBGUI_OUTLOOK_NO_ACCOUNT is returned.
            if (outlookAccounts != null && outlookAccounts.Length == 1 && outlookAccounts[0].Email.Equals("NOACCOUNT"))
            {
                TcDebug.WriteLine("No account");
                error = TBMgrError.TBGUI_OUTLOOK_NO_ACCOUNT;
                outlookAccounts = null;
            }
            TcDebug.End(error.ToString());
            return error;
        }

        /// <summary>
        /// Recomputed from the registry on every read; null when no path is registered.
        /// </summary>
        public string GetOutlookFullPath
        {
            get
            {
                return FindPathInReg("outlook.exe");
            }
        }

        /// <summary>
        /// Reads the Path value under the App Paths key for softwarekey and appends softwarekey to
        /// it as is, so the stored Path needs a trailing separator to form a full file path. A
        /// missing key gives null. An exception while reading leaves the path empty, so the result
        /// is the bare file name.
        /// </summary>
        private string FindPathInReg(string softwarekey)
        {
            string path = string.Empty;
            try
            {
                path = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\" + softwarekey, "Path", null);
            }
            catch { }

            if (path != null)
            {
                return path + softwarekey;
            }

            return null;
        }

        /**
		 *	Start outlook and send the signal
		 *	Unless it is already running
		 */

        public TBMgrError SignalOutlook()
        {
            TcDebug.Start();

            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            EventWaitHandle myevt = null;

            // When named event 0 opens, setting it signals the add-in that is waiting on it, and
            // the handle is closed right after.
            int err = _proxy.OpenNamedEventHandler(ref myevt, 0);
            error = (TBMgrError)err;

            if (err == 0)
            {
                myevt.Set();
                myevt.Close();
            }
            else if (error == TBMgrError.TBGUI_EVENT_NOT_EXISTED)
            {
                // check if outlook has been started
                if (IsOutlookRunning)
                {
                    // A running Outlook without the event still counts as success.
                    error = TBMgrError.TBGUI_SUCCESS;
                }
                else
                {
                    // When the event is missing and Outlook is not running, Outlook is started
                    // minimized from the registry path. A launch that throws leaves the
                    // TBGUI_EVENT_NOT_EXISTED code in place. An open failure of any other kind is
                    // returned unchanged, without trying to start anything.
                    if (GetOutlookFullPath != null)
                    {
                        Process p = new Process();
                        p.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
                        p.StartInfo.FileName = GetOutlookFullPath;
                        try
                        {
                            p.Start();
                            error = TBMgrError.TBGUI_SUCCESS;
                        }
                        catch { }
                    }
                    else
                    {
                        error = TBMgrError.TBGUI_OUTLOOK_LAUNCH_FAILED;
                    }
                }
            }

            TcDebug.End((int)error);
            return error;
        }

        /// <summary>
        /// Returns false for any distribution method other than the add-in. For the add-in it
        /// returns true when Outlook is missing or its accounts cannot be read. It also returns
        /// true when the owner's last channel address matches no account Email exactly, case
        /// included. Missing owner settings leave it false.
        /// </summary>
        public bool MustChangeProfile()
        {
            bool ret = false;
            uiOutlookAccount[] account = null;

            tbDistributionMethod methodEz = tbDistributionMethod.TBDIST_SMTP;
            _appHelper.TBProxy.GetDistributionSettings(out methodEz);
            if (methodEz != tbDistributionMethod.TBDIST_OUTLOOKADDIN)
            {
                return false;
            }

            if (!SystemHasOutlookInstalled)
            {
                ret = true;
            }
            else if (_proxy.GetOutlookAccounts(ref account) == 0)
            {
                uiOwnerSettings owner = null;
                bool isInOutlook = false;

                if (_proxy.GetTbOwnerSettings(ref owner) >= 0 && owner != null
                    && owner.channels.Length > 0)
                {
                    string to = owner.channels.Last().address;

                    foreach (uiOutlookAccount acc in account)
                    {
                        if (acc.Email == to)
                        {
                            isInOutlook = true;
                            break;
                        }
                    }
                    ret = !isInOutlook;
                }
            }
            else
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Picks MAPI when Outlook is installed and SMTP otherwise.
        /// </summary>
        private tbDistributionMethod FindBestDistibutionMethod()
        {
            tbDistributionMethod value = tbDistributionMethod.TBDIST_SMTP;

            if (SystemHasOutlookInstalled)
            {
                value = tbDistributionMethod.TBDIST_MAPI;
            }

            return value;
        }

        /// <summary>
        /// Validates the address, then maps its domain to known server settings. Defaults are port
        /// 587 with SSL; the Yahoo domains switch to port 465, and AOL, the mail.com family, Inbox
        /// and Zoho turn SSL off. An unknown domain returns TBGUI_SMTP_SERVER_IS_UNKNOWN without
        /// throwing, with serverInfo still set but its name and server null.
        /// </summary>
        public TBMgrError GetWellKnownSMTPServer(string emailAddress, out WellKnownSmtpServer serverInfo)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            serverInfo = null;

            if (emailAddress is null || emailAddress.Length <= 0 || emailAddress.Trim() == "")
            {
                throw new TBMException(TBMgrError.TBGUI_INVALID_PARAMETER, _appHelper.ProductName); ;
            }

            //Validate email address format.
            string patternForEmailAddress = "\\w+([-+.]\\w+)*@\\w+([-.]\\w+)*\\.\\w+([-.]\\w+)*";

            // The pattern is not anchored, so IsMatch accepts any input that contains an
            // address-shaped part. Because a match requires an '@', the split below always has a
            // second element.
            if (!Regex.IsMatch(emailAddress, patternForEmailAddress))
            {
                throw new TBMException(TBMgrError.TBGUI_SMTP_INVALID_EMAIL_ADDRESS, _appHelper.ProductName);
            }

            serverInfo = new WellKnownSmtpServer();

            serverInfo.port = 587; //hack.
            serverInfo.useSSL = true;  //hack. 

            // The domain is the lower-cased text after the first '@', up to the next '@' if there
            // is one.
            string domain = emailAddress.Split(new char[] { '@' })[1].ToLower();
            switch (domain)
            {
                case "cymevel.com":
                    serverInfo.name = "CymeVel";
                    serverInfo.serverName = "smtp.gmail.com";
                    break;
                // gmail.com for Google Mail
                case "gmail.com":
                    serverInfo.name = "GMail";
                    serverInfo.serverName = "smtp.gmail.com";
                    break;

                // hotmail.com , hotmail.co.uk for Microsoft Hotmail
                case "hotmail.com"://Microsoft Hotmail
                case "hotmail.co.uk":
                    serverInfo.name = "Hotmail";
                    serverInfo.serverName = "smtp.live.com";
                    break;

                // outlook.com for  Microsoft Outlook.com
                case "outlook.com"://Microsoft Outlook.com
                    serverInfo.name = "Outlook";
                    serverInfo.serverName = "smtp.live.com";
                    break;

                // msn.com for MSN.com
                case "msn.com": // MSN.com
                    serverInfo.name = "MSN";
                    serverInfo.serverName = "smtp.live.com";
                    break;

                // live.com for Live.com
                case "live.com": // Live.com
                    serverInfo.name = "Live";
                    serverInfo.serverName = "smtp.live.com";
                    break;

                // yahoo.com for Yahoo! 
                // yahoo.ca for Yahoo! Canada
                case "yahoo.com":
                case "yahoo.ca":
                    serverInfo.name = "Yahoo";
                    serverInfo.serverName = "plus.smtp.mail.yahoo.com";
                    serverInfo.port = 465;  //hack.
                    serverInfo.useSSL = true;  //hack. 
                    break;

                // aol.com for AOL
                case "aol.com":
                    serverInfo.name = "AOL";
                    serverInfo.serverName = "smtp.aol.com";
                    serverInfo.useSSL = false;
                    break;

                // mail.com and its alias domains
                case "mail.com":
                case "email.com":
                case "usa.com":
                case "myself.com":
                case "consultant.com":
                case "post.com":
                case "europe.com":
                case "london.com":
                case "asia.com":
                case "iname.com":
                case "writeme.com":
                case "dr.com":
                case "engineer.com":
                case "cheerful.com":
                case "accountant.com":
                case "techie.com":
                case "linuxmail.org":
                case "lawyer.com":
                case "uymail.com":
                case "contractor.net":
                case "activist.com":
                case "adexec.com":
                case "allergist.com":
                case "alumni.com":
                case "alumnidirector.com":
                case "angelic.com":
                case "appraiser.net":
                case "archaeologist.com":
                case "arcticmail.com":
                case "artlover.com":
                case "auctioneer.net":
                case "bartender.net":
                case "bikerider.com":
                case "birdlover.com":
                case "brew-meister.com":
                case "cash4u.com":
                case "chef.net":
                case "chemist.com":
                case "clerk.com":
                case "clubmember.org":
                case "collector.org":
                case "columnist.com":
                case "comic.com":
                case "computer4u.com":
                case "coolsite.net":
                case "counsellor.com":
                case "cyberservices.com":
                case "deliveryman.com":
                case "diplomats.com":
                case "disposable.com":
                case "doctor.com":
                case "execs.com":
                case "fastservice.com":
                case "financier.com":
                case "fireman.net":
                case "gardener.com":
                case "geologist.com":
                case "graduate.org":
                case "graphic-designer.com":
                case "groupmail.com":
                case "hairdresser.net":
                case "homemail.com":
                case "hot-shot.com":
                case "instruction.com":
                case "instructor.net":
                case "insurer.com":
                case "job4u.com":
                case "journalist.com":
                case "legislator.com":
                case "lobbyist.com":
                case "minister.com":
                case "musician.org":
                case "net-shopping.com":
                case "optician.com":
                case "orthodontist.net":
                case "pediatrician.com":
                case "photographer.net":
                case "physicist.net":
                case "planetmail.com":
                case "planetmail.net":
                case "politician.com":
                case "presidency.com":
                case "priest.com":
                case "programmer.net":
                case "publicist.com":
                case "qualityservice.com":
                case "radiologist.net":
                case "realtyagent.com":
                case "registerednurses.com":
                case "repairman.com":
                case "representative.com":
                case "rescueteam.com":
                case "revenue.com":
                case "salesperson.net":
                case "scientist.com":
                case "secretary.net":
                case "socialworker.net":
                case "sociologist.com":
                case "solution4u.com":
                case "songwriter.net":
                case "surgical.net":
                case "teachers.org":
                case "tech-center.com":
                case "technologist.com":
                case "theplate.com":
                case "therapist.net":
                case "toothfairy.com":
                case "tvstar.com":
                case "umpire.com":
                case "webname.com":
                case "worker.com":
                case "workmail.com":
                case "2trom.com":
                case "aircraftmail.com":
                case "atheist.com":
                case "blader.com":
                case "boardermail.com":
                case "brew-master.com":
                case "bsdmail.com":
                case "catlover.com":
                case "cutey.com":
                case "dbzmail.com":
                case "doglover.com":
                case "doramail.com":
                case "galaxyhit.com":
                case "greenmail.net":
                case "hackermail.com":
                case "hilarious.com":
                case "keromail.com":
                case "kittymail.com":
                case "lovecat.com":
                case "marchmail.com":
                case "nonpartisan.com":
                case "petlover.com":
                case "snakebite.com":
                case "toke.com":
                case "cyberdude.com":
                case "cybergal.com":
                case "cyber-wizard.com":
                case "housemail.com":
                case "humanoid.net":
                case "inorbit.com":
                case "mail-me.com":
                case "null.net":
                case "rocketship.com":
                case "acdcfan.com":
                case "discofan.com":
                case "elvisfan.com":
                case "hiphopfan.com":
                case "kissfans.com":
                case "madonnafan.com":
                case "metalfan.com":
                case "ninfan.com":
                case "oath.com":
                case "ravemail.com":
                case "reborn.com":
                case "reggaefan.com":
                case "bellair.net":
                case "californiamail.com":
                case "dallasmail.com":
                case "nycmail.com":
                case "pacific-ocean.com":
                case "pacificwest.com":
                case "sanfranmail.com":
                case "africamail.com":
                case "asia-mail.com":
                case "australiamail.com":
                case "berlin.com":
                case "brazilmail.com":
                case "chinamail.com":
                case "dublin.com":
                case "dutchmail.com":
                case "englandmail.com":
                case "europemail.com":
                case "germanymail.com":
                case "irelandmail.com":
                case "israelmail.com":
                case "italymail.com":
                case "japan.com":
                case "koreamail.com":
                case "madrid.com":
                case "mexicomail.com":
                case "moscowmail.com":
                case "munich.com":
                case "polandmail.com":
                case "rome.com":
                case "safrica.com":
                case "samerica.com":
                case "scotlandmail.com":
                case "singapore.com":
                case "spainmail.com":
                case "swedenmail.com":
                case "swissmail.com":
                case "tokyo.com":
                case "torontomail.com":
                case "disciples.com":
                case "innocent.com":
                case "muslim.com":
                case "protestant.com":
                case "reincarnate.com":
                case "religious.com":
                case "saintly.com":
                    serverInfo.name = "Mail";
                    serverInfo.serverName = "smtp.mail.com";
                    serverInfo.useSSL = false;
                    break;

                // inbox.com for Inbox.com
                case "inbox.com":
                    serverInfo.name = "Inbox";
                    serverInfo.serverName = "smtp.inbox.com";
                    serverInfo.useSSL = false;
                    break;

                // zoho.com for Zoho
                case "zoho.com":
                    serverInfo.name = "Zoho";
                    serverInfo.serverName = "smtp.zoho.com";
                    serverInfo.useSSL = false;
                    break;

                default:
                    {
                        error = TBMgrError.TBGUI_SMTP_SERVER_IS_UNKNOWN;
                    }
                    break;
            }

            return error;
        }

        /// <summary>
        /// Stores SMTP as the distribution method with the given server, login, password, SSL flag
        /// and port; any non-zero result throws TBGUI_INTERNAL_ERROR.
        /// </summary>
        public TBMgrError SaveSMTPSettings(string servername, string email, string password, bool useSSL, int port)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            uiDistroSettings settings = new uiDistroSettings();

            settings.method = enTBDistroMethod.TBDIST_SMTP;

            settings.smtp = new uiSmtp();
            settings.smtp.servername = servername;
            settings.smtp.email = email;
            settings.smtp.password = password;
            settings.smtp.useSSL = useSSL;
            settings.smtp.port = port;

            int err = _proxy.SetTbDistributionMethod(settings);
            error = (TBMgrError)err;
            if (err != 0)
            {
                throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
            }
            return error;
        }

        /// <summary>
        /// Sends a test message built from the test templates with no attachment. The sender and
        /// login are both username, and the mailer's code is returned without throwing.
        /// </summary>
        public TBMgrError SendTestSMTPEmail(string to,
              string username, string password, string hostname, bool useSSL, int port)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            //Send email!
            string emailHtmlBodyFormat = LocalizationService.Instance.GetEmailTemplate(EmailTemplateType.TestEmailHTML);

            string emailTextBodyFormat = LocalizationService.Instance.GetEmailTemplate(EmailTemplateType.TestEmailText);

            if (emailHtmlBodyFormat is null || emailTextBodyFormat is null)
            {
                throw new TBMException(TBMgrError.TBGUI_LOAD_LANGRES_FAILED, _appHelper.LocalizationService.GetString("Common_TBMExcWin_Title"));
            }

            string subject = _appHelper.LocalizationService.GetString("TBProxy_String_Subject");

            SendEmailSMTP mailer = new SendEmailSMTP(new tbmgr.Common.tbdistchannelinfo
            {
                userName = username,
                password = password,
                from = username,
                to = to,
                subject = subject,
                textemailbody = emailTextBodyFormat,
                htmlemailbody = emailHtmlBodyFormat,
                fileContent = null,
                useSSL = useSSL,
                hostName = hostname,
                isTestMail = true,
                port = port
            }, _appHelper);

            if (mailer is null)
            {
                throw new TBMException(TBMgrError.TBGUI_SMTP_SEND_EMAIL_FAILED, _appHelper.ProductName);
            }

            error = mailer.SendEmail();

            return error;
        }

        /**
		 *	Notification callback
		 */

        private void NotifyUI(tbNotificationItem notification)
        {
            switch (notification.type)
            {
                case tbNotificationItem.enType.NT_CHANGE_IN_FOLDER:
                    {
                        // A folder change must carry exactly two parameters. The second is parsed
                        // as the folder id, and a malformed one drops the notification without any
                        // report.
                        if (notification.parameters.Count() != 2)
                        {
                            return;
                        }
                        TBFolderUpdateEventPublisher.FolderUpdateEventArgs args = new TBFolderUpdateEventPublisher.FolderUpdateEventArgs();
                        try
                        {
                            args.tbFolderId = Int32.Parse(notification.parameters[1]);
                        }
                        catch (FormatException)
                        {
                            return;
                        }
                        _appHelper.TBEventService.tbFolderUpdateEventPublisher.SendEvent(args);
                    }
                    break;
                case tbNotificationItem.enType.NT_EXPIRED_DUE_TO_GLOBAL_CHANGE:
                    {
                        EventArgs args = new EventArgs();
                        // A licensing change is forwarded as a plain event with no data; other
                        // notification types are ignored.
                        _appHelper.TBEventService.licensingUpdateEventPublisher.SendEvent(args);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// These capability checks pass straight through to the backend's limits; count defaults to
        /// one.
        /// </summary>
        public bool CanCreateTBs(int count = 1)
        {
            return _proxy.CanCreateTBs(count);
        }

        public bool CanInviteNewMembers(long tbid, int count = 1)
        {
            return _proxy.CanInviteNewMembers(tbid, count);
        }

        public bool CanAcceptNewTBInvitation()
        {
            return _proxy.CanAcceptNewTBInvitation();
        }

        public bool CanConfirmNewMembers(long tbId, int count)
        {
            return _proxy.CanConfirmNewMembers(tbId, count);
        }

        public bool IsAlreadyMember(long tbId, long userId)
        {
            return _proxy.IsAlreadyMember(tbId, userId);
        }

        public bool CanAddFolders(long tbid, int count = 1)
        {
            return _proxy.CanAddFolders(tbid, count);
        }

        /// <summary>
        /// Returns the backend result unchanged, without throwing.
        /// </summary>
        public TBMgrError CancelLicence()
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            int val;

            error = (TBMgrError)_proxy.CancelLicenceCheck();

            return error;
        }

        /// <summary>
        /// A null code is sent as an empty one. Backend codes -932, -933, -934, -935 and -937 map
        /// to specific license errors, and any other negative code throws TBGUI_INTERNAL_ERROR.
        /// </summary>
        public TBMgrError SetLicence(string code)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            if (code is null)
            {
                code = "";
            }
            int err = _proxy.SetLicence(code);
            error = (TBMgrError)err;
            if (err < 0)
            {
                switch ((int)error)
                {
                    case -932: throw new TBMException(TBMgrError.TBGUI_LICENSE_SERVER_LIMIT_REACHED, _appHelper.ProductName);
                    case -933: throw new TBMException(TBMgrError.TBGUI_LICENSE_NETWORK_DOWN, _appHelper.ProductName);
                    case -935: throw new TBMException(TBMgrError.TBGUI_LICENSE_EMAIL_USES_OTHER_CODE, _appHelper.ProductName);
                    case -934: throw new TBMException(TBMgrError.TBGUI_INVALID_LICENSE_CODE, _appHelper.ProductName);
                    case -937: throw new TBMException(TBMgrError.TBGUI_LICENSE_BLOCKED, _appHelper.ProductName);
                    default: throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
                }
            }

            return error;
        }

        public TBMgrError GetLicenceType(out LicenseType type)
        {
            return GetLicenceType(out type, false);
        }

        /// <summary>
        /// refresh is passed through to the backend. Two backup-password errors are rethrown as
        /// themselves. TBGUI_PWDDPAPI_MADE_BACKUP_ASK_USER_TO_RECOVER sets LICENCE_UNKNOWN and
        /// returns that negative code instead of throwing. Every other failure throws
        /// TBGUI_INVALID_LICENSE_CODE.
        /// </summary>
        public TBMgrError GetLicenceType(out LicenseType type, bool refresh)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;
            ValueType typeVal = 0;
            int err = _proxy.GetLicenceType(ref typeVal, refresh);
            error = (TBMgrError)err;
            if (err < 0)
            {
                if (error == TBMgrError.TBGUI_PWDDPAPI_UNABLE_TO_GETBKUPPWD)
                {
                    throw new TBMException(TBMgrError.TBGUI_PWDDPAPI_UNABLE_TO_GETBKUPPWD, _appHelper.ProductName);
                }
                else if (error == TBMgrError.TBGUI_PWDDPAPI_UNABLE_TO_RESTORE)
                {
                    throw new TBMException(TBMgrError.TBGUI_PWDDPAPI_UNABLE_TO_RESTORE, _appHelper.ProductName);
                }
                else if (error == TBMgrError.TBGUI_PWDDPAPI_MADE_BACKUP_ASK_USER_TO_RECOVER)
                {
                    typeVal = LicenseType.LICENCE_UNKNOWN;
                }
                else
                {
                    throw new TBMException(TBMgrError.TBGUI_INVALID_LICENSE_CODE, _appHelper.ProductName);
                }
            }
            type = (LicenseType)typeVal;
            return error;
        }

        public bool HasBackupPassword()
        {
            return _proxy.HasBackupPassword();
        }

        /// <summary>
        /// A null password is sent as an empty one. A wrong password and an unrecoverable store
        /// each keep their own code, and other failures become TBGUI_INTERNAL_ERROR.
        /// </summary>
        public TBMgrError CheckBackupPassword(string password)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            if (password is null)
            {
                password = "";
            }
            int err = _proxy.DoDPAPIRecovery(password);
            error = (TBMgrError)err;

            if (err < 0)
            {
                if (error == TBMgrError.TBGUI_PWDDPAPI_WRONG_BKUPPWD)
                {
                    throw new TBMException(TBMgrError.TBGUI_PWDDPAPI_WRONG_BKUPPWD, _appHelper.ProductName);
                }
                else if (error == TBMgrError.TBGUI_PWDDPAPI_UNABLE_TO_RESTORE_EVEN_WITH_PWD)
                {
                    throw new TBMException(TBMgrError.TBGUI_PWDDPAPI_UNABLE_TO_RESTORE_EVEN_WITH_PWD, _appHelper.ProductName);
                }
                else
                {
                    throw new TBMException(TBMgrError.TBGUI_INTERNAL_ERROR, _appHelper.ProductName);
                }
            }

            return error;
        }

        /// <summary>
        /// The backend fills a newly created token object, which is handed out only on success;
        /// failure throws TBGUI_OAUTH_FAILED.
        /// </summary>
        public TBMgrError GetOAuthToken(out uiOAUTH outOauthToken)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            outOauthToken = new uiOAUTH();

            uiOAUTH oauthToken = new uiOAUTH();

            int err = _proxy.GetOAUTHToken(ref oauthToken);
            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_OAUTH_FAILED, _appHelper.ProductName);
            }

            outOauthToken = oauthToken;

            return error;
        }

        /// <summary>
        /// Stores the given token in the backend; failure throws TBGUI_OAUTH_FAILED.
        /// </summary>
        public TBMgrError SetOAuthToken(uiOAUTH inOauthToken)
        {
            TBMgrError error = TBMgrError.TBGUI_SUCCESS;

            int err = _proxy.SetOAUTHToken(inOauthToken);
            error = (TBMgrError)err;
            if (err < 0)
            {
                throw new TBMException(TBMgrError.TBGUI_OAUTH_FAILED, _appHelper.ProductName);
            }

            return error;
        }

        #region New APIs

        /// <summary>
        /// The methods in this region pass straight through to the backend and return its result
        /// with no conversion and no exceptions.
        /// </summary>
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

        public int GetSleepValue(string strKeyName, string strValueName)
        {
            return _proxy.GetSleepValue(strKeyName, strValueName);
        }

        public bool NeedsAuthPassword(ref bool hasNoPwd)
        {
            return _proxy.NeedsAuthPassword(ref hasNoPwd);
        }

        public int SetAuthPassword(string pwd)
        {
            return _proxy.SetAuthPassword(pwd);
        }

        #endregion
    }
}
