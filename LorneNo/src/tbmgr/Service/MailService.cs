/*
 * Connects an Outlook add-in to a native backend proxy so that trust-boundary invitation,
 * acceptance and confirmation files can be exchanged by email. StartSendingThread starts a
 * background thread that creates the proxy, publishes the Outlook accounts and then loops. Each
 * pass sends the letters queued in memory by AppandTask under a mutex, then sends the Outlook
 * email work items the backend lists, then blocks on a named wait handle until something signals
 * it. Each outgoing item becomes a SendWorkItem with a localized subject, an HTML body and an
 * attachment written from text. Outlook then sends it after resolving recipients, and any Exchange
 * address without a valid SMTP form is replaced through the global address list.
 * ReceivingItems_ItemAdd scans unread incoming mail for .tmi, .tma and .tmc attachments and hands
 * their text to the backend; initialize must run first because every Outlook call goes through the
 * static app field.
 */
using Microsoft.Win32;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using tbmgcpp;



namespace tbmgr.Service
{
    /// <summary>
    /// All members are static and share state: the Outlook application, the backend proxy, the
    /// sending thread with its wait handle, and the mutex-guarded letter queue.
    /// </summary>
    public class MailService
    {
        /// <summary>
        /// Subscribes to the attachment, close and page-change events of one open mail item. Its
        /// main job is to refuse certain attachments before Outlook writes them to a temporary
        /// file. While an instance is in curMailItems the list keeps it referenced, and its Close
        /// handler removes it from that list.
        /// </summary>
        public class MailItemWrapper
        {
            Microsoft.Office.Interop.Outlook.MailItem curMailItem;

            /// <summary>
            /// Event handlers are attached here and never detached; once the mail item closes, the
            /// wrapper drops out of the shared list instead.
            /// </summary>
            public MailItemWrapper(Microsoft.Office.Interop.Outlook.MailItem mailItem)
            {
                curMailItem = mailItem;
                // The cast is needed because in the interop types Close is both a method and an
                // event on MailItem, so the item's events are reached through the
                // ItemEvents_10_Event interface.
                ItemEvents_10_Event itemEvents = (ItemEvents_10_Event)curMailItem;
                itemEvents.AttachmentAdd += new ItemEvents_10_AttachmentAddEventHandler(This_ItemEvents_10_AttachmentAddEventHandler);
                itemEvents.BeforeAttachmentAdd += new ItemEvents_10_BeforeAttachmentAddEventHandler(ItemEvents_10_BeforeAttachmentAddEventHandler);
                itemEvents.BeforeAttachmentWriteToTempFile += new ItemEvents_10_BeforeAttachmentWriteToTempFileEventHandler(ItemEvents_10_BeforeAttachmentWriteToTempFileEventHandler);
                itemEvents.BeforeAttachmentRead += new ItemEvents_10_BeforeAttachmentReadEventHandler(ItemEvents_10_BeforeAttachmentReadEventHandler);
                itemEvents.Close += new ItemEvents_10_CloseEventHandler(ItemEvents_10_CloseEventHandler);
                ((InspectorEvents_10_Event)curMailItem.GetInspector).PageChange += new InspectorEvents_10_PageChangeEventHandler(InspectorEvents_10_PageChangeEventHandler);
            }
            void This_ItemEvents_10_AttachmentAddEventHandler(Microsoft.Office.Interop.Outlook.Attachment Attachment)
            {
                // Writes the attachment's file name, path and temporary path to the debug log
                // only; the attachment is not changed.
                MailDebug.WriteLine(Attachment.FileName + Attachment.PathName + Attachment.GetTemporaryFilePath());


            }
            /// <summary>
            /// Only logs; Cancel is left unchanged, so Outlook goes on adding the attachment.
            /// </summary>
            void ItemEvents_10_BeforeAttachmentAddEventHandler(Microsoft.Office.Interop.Outlook.Attachment Attachment, ref bool Cancel)
            {
                MailDebug.WriteLine(Attachment.FileName + Attachment.PathName + Attachment.GetTemporaryFilePath());
            }

            /// <summary>
            /// Runs before Outlook writes an attachment to a temporary file, which is the point
            /// where the add-in can block it. Setting Cancel to true stops the write, and the user
            /// is told to attach the file through the Insert menu instead.
            /// </summary>
            void ItemEvents_10_BeforeAttachmentWriteToTempFileEventHandler(Microsoft.Office.Interop.Outlook.Attachment Attachment, ref bool Cancel)
            {
                MailDebug.WriteLine(Attachment.FileName + Attachment.PathName + Attachment.GetTemporaryFilePath());
                bool REJECT = false;
                string fn = Attachment.FileName;
                Microsoft.Office.Interop.Outlook.MailItem parentItem = Attachment.Parent;
                // Files ending in .tef (any case) are never checked and always pass, and so does
                // an attachment with a null file name.
                if (fn != null && !fn.EndsWith(".tef", StringComparison.OrdinalIgnoreCase))
                {
                    string fn2 = Attachment.FileName;
                    // The backend gets the name by reference and may rewrite it. The attachment is
                    // refused only when the result is nonzero and the rewritten name is not blank,
                    // so a nonzero result with an emptied name still lets it through.
                    int ret = IsGoodaAttachFile(ref fn2);
                    string s = fn2;
                    if (ret != 0 && !string.IsNullOrWhiteSpace(s))
                    {
                        REJECT = true;
                        Cancel = true;
                    }
                }
                // The message box is modal and blocks Outlook's UI thread until the user dismisses
                // it.
                if (REJECT)
                {
                    Cancel = true;
                    System.Windows.Forms.MessageBox.Show("To attach the encrypted file safely, please use the Insert -> Attach File button!");
                }
            }

            /// <summary>
            /// Only logs; reading the attachment is never cancelled here.
            /// </summary>
            void ItemEvents_10_BeforeAttachmentReadEventHandler(Microsoft.Office.Interop.Outlook.Attachment Attachment, ref bool Cancel)
            {
                MailDebug.WriteLine(Attachment.FileName + Attachment.PathName + Attachment.GetTemporaryFilePath());
            }

            /// <summary>
            /// Logs the name of the inspector page the user switched to; nothing else depends on
            /// it.
            /// </summary>
            void InspectorEvents_10_PageChangeEventHandler(ref string ActivePageName)
            {
                MailDebug.WriteLine(ActivePageName);
               
            }
            /// <summary>
            /// Leaves Cancel untouched, so the item always closes. List.Remove returns false
            /// instead of throwing when this wrapper is not in the list; any other exception is
            /// logged and ignored.
            /// </summary>
            void ItemEvents_10_CloseEventHandler(ref bool Cancel)
            {
                MailDebug.WriteLine("");
               
                try {
                    MailService.curMailItems.Remove(this);
                } catch (System.Exception e)
                {
                    MailDebug.WriteLine(e.Message);
                }
            }
            
        }

        /// <summary>
        /// Compared with the integer the backend returns for the confirmation setting; only
        /// ConfirmAutomatically makes SaveToWorkItem confirm an acceptance by itself.
        /// </summary>
        public enum ConfirmationEnum : int
        {
            ConfirmAutomatically = 0,
            ConfirmManually = 1,
            RequireVerification = 2,
        }

        /// <summary>
        /// A display name and address pair parsed from a work item's recipient string.
        /// GetNameFromQFUN uses it to find a recipient's name from an address Outlook could not
        /// turn into SMTP.
        /// </summary>
        public struct OutlookContact
        {
            public string Name;
            public string Email;
        }

        /// <summary>
        /// One outgoing mail, filled in either from a backend work item string or from an in-memory
        /// letter. invitationids is always set by the parsers and is read after sending, so it must
        /// not be null. Recipients is filled lazily from RecipientsStr.
        /// </summary>
        public struct SendWorkItem
        {
            public List<int> invitationids;
            public string from;
            public string to;
            public string subject;
            public string body;
            public string attachment;
            public string attachmentName;
            public string sendingAccount;
            public List<OutlookContact> Recipients;
            public string RecipientsStr;
            public string oldTBName;
        }

        /// <summary>
        /// Ordered by strength, so ReceivingItems_ItemAdd can test the value as an int greater than
        /// zero to mean "signal". Only TBM_SIGNAL_AND_OPEN may also launch an external program.
        /// </summary>
        public enum SignalTBMLevvel : int
        {
            TBM_DONT_SIGNAL = 0,
            TBM_SIGNAL_ONLY = 1,
            TBM_SIGNAL_AND_OPEN = 2,
        }

        public enum enTBIntSetting : int
        {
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
            SETTINGS_TBMGR_CONFIRMATION = 11,
            SETTINGS_TBMGR_USAGE_TRACKING = 12,
        }

        /// <summary>
        /// Values returned by IsExchangeFile for the three attachment extensions; 0 means the file
        /// is not an exchange file.
        /// </summary>
        const int RE_INVITER_INVITATION = 1;
        const int RE_INVITEE_ACCEPTANCE = 2;
        const int RE_INVITER_CONFIRMATION = 3;

        /// <summary>
        /// Negative, so Success treats them as failure. DoSendMail returns the send-failed code for
        /// a resolve failure or an exception, and the cancelled code when the backend no longer
        /// lists the work item.
        /// </summary>
        const int TBGUI_OUTLOOKADDIN_SEND_EMAIL_FAILED = -9012;
        
        const int ERROR_SENDING_WORKITEM = -9013;
        const int ERROR_SENDING_CANCELED = -9019;
         

        /// <summary>
        /// Set only by initialize; every Outlook lookup and item creation goes through it.
        /// </summary>
        private static Microsoft.Office.Interop.Outlook.Application app;

        /// <summary>
        /// Created on the sending thread and not before. Code that reads it from another thread
        /// should first call WaitForTbmgcpp, because until then the field is null.
        /// </summary>
        private static tbmgcpp.TBBackendProxy _tbbkProxy = null;
        public static tbmgcpp.TBBackendProxy tbbkProxy
        {
            get { return _tbbkProxy; }
            set { _tbbkProxy = value; }
        }

        /// <summary>
        /// Used as a raw prefix: file names are appended with no separator added, so the value
        /// itself must end with a directory separator for temporary files to land inside the
        /// folder.
        /// </summary>
        private static string _tmpPath;
        public static string tmpPath
        {
            get { return _tmpPath; }
            set { _tmpPath = value; }
        }

        private static Thread SendingmailListener = null;
        private static LocalizationService localize = null;

        /// <summary>
        /// Passed to LocalizationService and also compared with a fixed string, which turns off the
        /// CurrentUser address fallback in SaveAccounts and GetMatchedAccount.
        /// </summary>
        private static string addinNamespace = null;

        /// <summary>
        /// A shared list of open-item wrappers; removal happens on Outlook's event thread and no
        /// lock is taken.
        /// </summary>
        public static List<MailItemWrapper> curMailItems = new List<MailItemWrapper>();

        private static Dictionary<string, string> _GALtable = null;

        /// <summary>
        /// Must run before StartSendingThread or any other member that touches app.
        /// </summary>
        public static void initialize(Microsoft.Office.Interop.Outlook.Application _app, string _addinnamespace)
        {
            MailDebug.Start();
            app = _app;
            addinNamespace = _addinnamespace;
            // Both fields already have values from their declarations, so these checks only guard
            // against them having been set to null; an existing queue is kept.
            if (mut == null)
            {
                mut = new Mutex();

            }
            if (localSendingList == null)
            {
                localSendingList = new List<TBMLetter>();
            }
            MailDebug.End();
           
        }
        

        /// <summary>
        /// Read by the sending loop at the top of each pass; FinishSendingThread clears it.
        /// </summary>
        static bool SendingmailListener_keepRunning = true;
        /// <summary>
        /// Null until the sending thread asks the backend to create it. AppandTask, the sending
        /// loop and FinishSendingThread all use it, so none of them may run before the thread has
        /// set it.
        /// </summary>
        static EventWaitHandle SendMailWaitHandle = null;


        /// <summary>
        /// Extensions of the three exchange files; IsExchangeFile compares them without regard to
        /// case, and constructMailBodySubjectAttachment appends them to the boundary name to form
        /// attachment names.
        /// </summary>
        static string _dotTMI = ".tmi";
        static string _dotTMA = ".tma";
        static string _dotTMC = ".tmc";
        public static string DotTMI
        {
            get { return _dotTMI; }
        }
        public static string DotTMA
        {
            get { return _dotTMA; }
        } 
        public static string DotTMC
        {
            get { return _dotTMC; }
        }
        /// <summary>
        /// Passes the file name to the backend by reference, logs it before and after, and returns
        /// the backend's code. A nonzero code together with a non-blank returned name is what the
        /// attachment handler treats as a reason to refuse the file.
        /// </summary>
        public static int IsGoodaAttachFile(ref string fn)
        {
            MailDebug.WriteLine(fn);
            int ret = _tbbkProxy.IsThisFileAGoodOutlookAttachment(ref fn);
            MailDebug.WriteLine(fn);
            MailDebug.End(ret.ToString());
            return ret;
        }

        /// <summary>
        /// Backend and sending calls report errors as negative integers, so zero and positive
        /// values both count as success.
        /// </summary>
        public static bool Success(int ret)
        {
            return ret >= 0;
        }


        /// <summary>
        /// Starts the one background worker that owns the backend proxy and sends all outgoing
        /// mail; calling it twice would start two such loops sharing the same static state.
        /// </summary>
        public static void StartSendingThread()
        {
            MailDebug.Start();
            SendingmailListener = new Thread(() =>
            {
                // The proxy is created on this thread, which is why WaitForTbmgcpp exists for
                // callers on other threads.
                tbbkProxy = new tbmgcpp.TBBackendProxy();
                try
                {
                    // A failure in SetComponent is ignored; the proxy is still marked as loaded
                    // and used afterwards.
                    tbbkProxy.SetComponent();
                }
                catch
                { }

                // The flag is set before the event, so callers that arrive later take the fast
                // path in WaitForTbmgcpp without waiting on the event.
                _isTbmgcppLoaded = true;
                _LoadTbmgcppEvent.Set();

                // The backend creates the wait handle that every producer signals; once it is set,
                // AppandTask and FinishSendingThread can use it.
                tbbkProxy.CreateNamedEventHandler(ref SendMailWaitHandle, 0);

                try
                {
                    // Runs once at startup, so Outlook accounts added later are not published to
                    // the backend until the add-in starts again.
                    SaveAccounts();
                }
                catch {
                }
                // The in-memory letters go out before the backend's listed work items on every
                // pass. Each step swallows its own exceptions so that one failed mail cannot end
                // the loop.
                while (SendingmailListener_keepRunning == true)
                {

                    try
                    {
                        DoSendLocalMail();
                    }
                    catch
                    { }
                    try
                    {
                        DoSendMails();
                    }
                    catch
                    { }
                    // Sleeps until AppandTask, FinishSendingThread or anything else holding the
                    // named event signals it; each wake-up causes one full sending pass.
                    SendMailWaitHandle.WaitOne();
                }

            });

            SendingmailListener.Start();
            MailDebug.End();
        }

        /// <summary>
        /// Stops the loop by clearing the flag first and then waking the thread, so the thread sees
        /// false as soon as it wakes. It does not join the thread; a pass that is already running
        /// finishes first.
        /// </summary>
        public static void FinishSendingThread()
        {
            MailDebug.Start();
            SendingmailListener_keepRunning = false;
            if (SendMailWaitHandle != null)
            {
                SendMailWaitHandle.Set();
            }
            MailDebug.End();
        }

        /// <summary>
        /// Letters waiting to be sent. Access is guarded by mut, and DoSendLocalMail replaces the
        /// whole list instead of clearing it.
        /// </summary>
        static List<tbmgcpp.TBMLetter> localSendingList = new List<TBMLetter>();
        
        /// <summary>
        /// Queues a backend letter for the sending thread and wakes it. The mutex is held only for
        /// the Add, and the handle is set after the lock is released so the woken thread can take
        /// the mutex at once.
        /// </summary>
        public static void AppandTask(tbmgcpp.TBMLetter letter)
        {
            MailDebug.Start();
            mut.WaitOne();

            localSendingList.Add(letter);

            mut.ReleaseMutex();
            // Throws if the sending thread has not yet created SendMailWaitHandle, so this may
            // only be called after StartSendingThread's thread has reached that point.
            SendMailWaitHandle.Set();
            MailDebug.End();
        }
        /// <summary>
        /// Maps an attachment file name to its exchange kind by extension, ignoring case:
        /// "Team.TMA" gives 2 (acceptance) and "notes.txt" gives 0. A null name throws.
        /// </summary>
        public static int IsExchangeFile(string filename)
        {
            MailDebug.Start(filename);
            int ret = 0;
            if (filename.EndsWith(DotTMI, true, null))
            {
                ret = RE_INVITER_INVITATION;
            }
            if (filename.EndsWith(DotTMA, true, null))
            {
                ret = RE_INVITEE_ACCEPTANCE;
            }
            if (filename.EndsWith(DotTMC, true, null))
            {
                ret = RE_INVITER_CONFIRMATION;
            }
            
            MailDebug.End(ret);
            return ret;
        }
        /// <summary>
        /// Manual reset, so once it is set every current and future waiter passes.
        /// </summary>
        static EventWaitHandle _LoadTbmgcppEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
        static bool _isTbmgcppLoaded = false;
        static bool IsTbmgcppLoaded {
            get { return _isTbmgcppLoaded; }
        }

        /// <summary>
        /// Blocks the calling thread until the sending thread has created the backend proxy.
        /// IsSettingAddin calls it before using tbbkProxy.
        /// </summary>
        public static void WaitForTbmgcpp()
        {
            if (!IsTbmgcppLoaded)
            {
                _LoadTbmgcppEvent.WaitOne();
            }
        }

       /// <summary>
       /// Sends one entry per Outlook account to the backend and marks as default the account whose
       /// address equals the session's current user address.
       /// </summary>
       private static void SaveAccounts()
        {
            MailDebug.Start();
            Microsoft.Office.Interop.Outlook.NameSpace outlookNS = app.GetNamespace("MAPI");
            // Sized to at least one so that the placeholder entry written below has a slot when
            // there are no accounts.
            uiOutlookAccount[] accounts = new uiOutlookAccount[outlookNS.Accounts.Count == 0 ? 1 : outlookNS.Accounts.Count];
            string currentUserAddress = outlookNS.CurrentUser.Address;
            int i = 0;
            foreach (Account acc in outlookNS.Accounts)
            {
                MailDebug.WriteLine("smtp Address:" + acc.SmtpAddress);
                MailDebug.WriteLine("acc.UserName :" + acc.UserName);
                MailDebug.WriteLine("acc.DisplayName: " + acc.DisplayName);
                accounts[i] = new uiOutlookAccount();
                accounts[i].Default = 0;
                // The display name is used only when the account's user name is null.
                accounts[i].Name = acc.UserName == null ? acc.DisplayName : acc.UserName;
                // The SMTP address is used when it is a valid email. Otherwise the account's
                // current-user address is used, except under the one namespace value that skips
                // this fallback, in which case Email is not assigned here.
                if (RegexUtilities.IsValidEmail(acc.SmtpAddress))
                {
                    accounts[i].Email = acc.SmtpAddress;
                }
                else if (addinNamespace != "LorneNo")
                {
                    accounts[i].Email = acc.CurrentUser.Address;
                    MailDebug.WriteLine("using acc.CurrentUser.Address " + accounts[i].Email);
                }
                MailDebug.WriteLine("Address: " + accounts[i].Email);

                // With two accounts where only the second matches the session user address, the
                // array becomes [Default 0, Default 1].
                if (accounts[i].Email == currentUserAddress)
                {
                    accounts[i].Default = 1;
                }
                i++;
            }

            // With zero accounts the backend still receives one entry, named and addressed
            // "NOACCOUNT".
            if (outlookNS.Accounts.Count == 0)
            {
                accounts[0] = new uiOutlookAccount();
                accounts[0].Default = 0;
                accounts[0].Name = "NOACCOUNT";
                accounts[0].Email = "NOACCOUNT";
            }
            try
            {
                tbbkProxy.SetOutlookAccounts(accounts);
            }
            catch
            { }
            MailDebug.End();
        }
        /// <summary>
        /// Returns the Outlook account whose user name or SMTP address equals the given email (or,
        /// outside the excluded namespace, whose current-user address equals it), or null when none
        /// matches or the email is null.
        /// </summary>
        private static Account GetMatchedAccount(string email)
        {
            MailDebug.Start(email);
            if (email == null) { return null; }
            Microsoft.Office.Interop.Outlook.NameSpace outlookNS = app.GetNamespace("MAPI");
            Account ret = null;
            foreach (Account acc in outlookNS.Accounts)
            {
                try
                {
                    // There is no break, so when several accounts match, the last one in Outlook's
                    // order is returned. An exception while reading one account only skips that
                    // account.
                    if (acc.UserName == email || acc.SmtpAddress == email)
                    {
                        ret = acc;
                        MailDebug.WriteLine("Matched:" + ret.SmtpAddress);
                    }
                    else if (addinNamespace != "LorneNo" && acc.CurrentUser.Address == email)
                    {
                        ret = acc;
                    }
                }
                catch { }
            }
            MailDebug.End();
            return ret;
        }
        /// <summary>
        /// Finds the account that owns whatever the user is looking at: the open item's parent
        /// folder when an inspector is active, otherwise the explorer's current folder. The account
        /// is the one whose delivery store ID equals that folder's store ID.
        /// </summary>
        public static Microsoft.Office.Interop.Outlook.Account actualUsedAccount()
        {
            Microsoft.Office.Interop.Outlook.MAPIFolder folder;
            Account ret;
            try
            {
                if (app.ActiveWindow() is Microsoft.Office.Interop.Outlook.Inspector)
                {
                    folder = app.ActiveInspector().CurrentItem.Parent;
                }
                else
                {
                    folder = app.ActiveExplorer().CurrentFolder;
                }
                // The first account whose store matches is returned straight away.
                foreach (Account account in app.Session.Accounts)
                {
                    if (account.DeliveryStore.StoreID == folder.Store.StoreID)
                    {
                        MailDebug.WriteLine("this mail belongs to " + account.SmtpAddress);
                        return account;
                    }
                }
                // With no store match, the first account is returned; Outlook collections start at
                // index 1. Any exception, including that lookup on an empty collection, gives
                // null.
                ret = app.Session.Accounts[1];
            }
            catch
            {
                ret = null;
            }


            return ret;
        }
        /// <summary>
        /// True only when the account's SMTP address is not null and equals the owner email the
        /// backend reports; if the backend has no owner email the result is false.
        /// </summary>
        private static bool IsOBSATECAccount(Account account)
        {
            bool ret = false;
            MailDebug.WriteLine("the mail belongs to "+ account.SmtpAddress);
            if (account.SmtpAddress != null && account.SmtpAddress == GetOwnerEmail())
            {
                ret = true;
            } else {
                ret= false;
            }
            MailDebug.End(ret.ToString());
            return ret;
        }

        /// <summary>
        /// Returns true when the backend cannot report the distribution method (negative result) or
        /// reports server distribution, and false otherwise.
        /// </summary>
        public static bool IsSettingAddin()
        {
            WaitForTbmgcpp();
            uiDistroSettings setting=null;
            if (0 > tbbkProxy.GetTbDistributionMethod(ref setting))
            { return true; }
            if (setting != null && setting.method == enTBDistroMethod.TB_DISTRIBUTED_SERVER)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handler for a newly received item. It accepts only unread mail items that belong to the
        /// owner's account and passes each .tmi, .tma or .tmc attachment's text to the backend.
        /// Afterwards it either signals a running manager process or launches creoexepath,
        /// depending on what SaveToWorkItem reports.
        /// </summary>
        public static void ReceivingItems_ItemAdd(object Item, Random randObj, string creoexepath)
        {
            MailDebug.Start(null);

            if (Item is Microsoft.Office.Interop.Outlook.MailItem == false)
            {
                return;
            }
            Microsoft.Office.Interop.Outlook.MailItem mail = (Microsoft.Office.Interop.Outlook.MailItem)Item;

            // Uses the mail-item overload, which lets everything through when there is only one
            // account or when the check throws.
            if (IsOBSATECAccount(mail) == false) { return; }

           

            MailDebug.WriteLine("ReceivingItems_ItemAdd: mail subject<" + mail.Subject + "> attach#:" + mail.Attachments.Count);
            // Mail that is already read is skipped, so marking it read further down also keeps it
            // from being processed again.
            if (mail.UnRead == false)
            {
                return;
            }

            // A mail showing no attachments is saved to a random temporary file, loaded again as a
            // new item from that file, and the file is then deleted; the attachment loop below
            // reads the reloaded item.
            if (mail.Attachments.Count == 0)
            {
                string fn = tmpPath + randObj.Next();
                mail.SaveAs(fn);
                MailDebug.WriteLine("Reconstruct the mail: " + fn); 
                mail = (Microsoft.Office.Interop.Outlook.MailItem)app.CreateItemFromTemplate(fn);
                File.Delete(fn);
            }
            SignalTBMLevvel actionFlag = SignalTBMLevvel.TBM_DONT_SIGNAL;
            foreach (Microsoft.Office.Interop.Outlook.Attachment attach in mail.Attachments)
            {

                // Non-exchange attachments give 0 and are skipped. Each exchange attachment is
                // saved under a random-number prefix so that two files with the same name do not
                // collide.
                int fileType = IsExchangeFile(attach.FileName);
                if (fileType != 0)
                {
                    string fn = tmpPath + randObj.Next() + Path.GetFileName(attach.FileName);
                    attach.SaveAsFile(fn);
                    MailDebug.WriteLine("mail Save attachment to " + fn);
                   
                    // SaveToWorkItem resets actionFlag at its start, so the last exchange
                    // attachment decides the outcome. For example, a .tmi giving SIGNAL_AND_OPEN
                    // followed by a .tmc giving SIGNAL_ONLY ends with SIGNAL_ONLY.
                    SaveToWorkItem(fileType, fn, ref actionFlag);
                    File.Delete(fn);

                }
            }

            // The original Item is marked read rather than a reloaded copy, because only the
            // original exists in the mailbox.
            if ((int)actionFlag > 0)
            {
                (Item as Microsoft.Office.Interop.Outlook.MailItem).UnRead = false;
                EventWaitHandle waitHandle = null;
                // A result of 0 means another process has created the named event, so setting it
                // is enough to notify that process.
                int ret=tbbkProxy.OpenNamedEventHandler(ref waitHandle, (uint)enTBMgrEventHandle.EVENT_NEW_TBXCHANGE_COMING);
                if (ret==0)
                {
                    MailDebug.WriteLine("EVENT_NEW_TBXCHANGE_COMING is signaled.");
                    waitHandle.Set();
                    waitHandle.Close();
                } else if (actionFlag == SignalTBMLevvel.TBM_SIGNAL_AND_OPEN)
                {
                    // The external program is launched only when no process holds the event and
                    // the flag asks for opening. It runs with tmpPath as its working directory and
                    // the "-tmi" argument.
                    MailDebug.WriteLine("The tbmgr is not running, launch " + creoexepath);
                    System.Diagnostics.Process process = new System.Diagnostics.Process
                    {
                        StartInfo =
                        {
                            UseShellExecute = false,
                            RedirectStandardOutput = true,
                            FileName = creoexepath,
                            WorkingDirectory = tmpPath,
                            Arguments = "-tmi"
                        }

                    };
                    process.Start();
                    MailDebug.WriteLine("tbmgr has been launched!");
                }

            }
            MailDebug.End();


        }

        /// <summary>
        /// Guards localSendingList. AppandTask and DoSendLocalMail each hold it only long enough to
        /// add to the list or swap it out.
        /// </summary>
        static Mutex mut = new Mutex(); 
       
        /// <summary>
        /// Sends every letter queued by AppandTask. It always returns 0; the logged value is the
        /// parse result of the last letter.
        /// </summary>
        private static int DoSendLocalMail()
        {

            MailDebug.Start();

            int i = 0;
            List<tbmgcpp.TBMLetter> letters = null;
            SendWorkItem workItem;

            // Swapping in a new empty list under the mutex lets producers go on queueing while the
            // taken letters are sent without the lock held.
            mut.WaitOne();
            letters = localSendingList;
            localSendingList = new List<TBMLetter>();
            mut.ReleaseMutex();

            foreach (tbmgcpp.TBMLetter letter in letters)
            {
                i = parseTBMLetterForSending(letter, out workItem);

                // A letter whose parse fails is dropped; it is not put back in the queue.
                if (i >= 0)
                {
                    DoSendMail(workItem);
                }
            }
           
            MailDebug.End(i);
            return 0;
        }

        /*
         *  Send the work item return negative value indicates failure
         * 
         */
        private static int DoSendMail( string exchangeCode,long sendEmailWorkItemId)
        {
            MailDebug.Start(exchangeCode);
            int ret = 0;
            SendWorkItem workItem;
            // The exchange code is the raw text of a backend work item. It is sent only if it
            // parses, and the work item ID is passed along so the send can check whether the
            // backend still lists that item.
            ret=parseWorkItemForSending(exchangeCode, out workItem);
            if (ret >= 0) {
                ret = DoSendMail(workItem,sendEmailWorkItemId);
            }

            MailDebug.End(ret);
            return ret;
        }


        /// <summary>
        /// Replaces the address of every contact whose first channel address equals OldEmail with
        /// NewEmail. Only the first channel of each contact is compared, and contacts without
        /// channels are skipped.
        /// </summary>
        private static int updateContacts(string OldEmail, string NewEmail)
        {
            int ret = 0;
            tbmgcpp.uiUserContact[] contacts = null;
            ret = _tbbkProxy.GetContactList(ref contacts);

            foreach (tbmgcpp.uiUserContact c in contacts) {
                if (c.channels != null)
                {
                    if (c.channels[0].address == OldEmail)
                    {
                        _tbbkProxy.UpdateContactEmail(c.userId, NewEmail, tbmgcpp.enContactChannelType.CHANNEL_EMAIL_ADDRESS);
                    }
                }
            }

            return ret;
        }
        /// <summary>
        /// After a .tmi invitation is sent, switches backend contacts from each Exchange
        /// recipient's Outlook address to that recipient's primary SMTP address.
        /// </summary>
        private static int updateContacts(Recipients recips)
        {
            int ret = 0;
            MailDebug.Start();
            tbmgcpp.uiUserContact[] contacts = null;
            ret = _tbbkProxy.GetContactList(ref contacts);
            foreach (Recipient r in recips)
            {
                MailDebug.WriteLine("Address:" + r.Address);
                MailDebug.WriteLine("Name:" + r.Name);
                MailDebug.WriteLine("Type" + r.AddressEntry.AddressEntryUserType.ToString());
                // Only Exchange user, remote user and distribution list entries have a separate
                // primary SMTP address; plain SMTP recipients are left alone.
                if (r.AddressEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeDistributionListAddressEntry
                    || r.AddressEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeRemoteUserAddressEntry
                    || r.AddressEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry)
                {
                    // Only the first contact whose first channel matches the recipient's address
                    // is updated, because of the break below.
                    foreach (tbmgcpp.uiUserContact c in contacts)
                    {
                        if (c.channels != null && c.channels[0].address == r.Address)
                        {
                            string smtpaddr = null;
                            GetStmpAddrFromAddrEntry(r.AddressEntry, out smtpaddr);
                            _tbbkProxy.UpdateContactEmail(c.userId, smtpaddr, tbmgcpp.enContactChannelType.CHANNEL_EMAIL_ADDRESS);
                            MailDebug.WriteLine("Update " + c.userId.ToString() + " " + r.Address + " with " + smtpaddr);
                            break;
                        }
                    }
                }
            }
            MailDebug.End(ret.ToString());
            return ret;
        }
        

        /// <summary>
        /// Finds the display name that the work item's recipient string gives for an address
        /// Outlook could not convert. idx is the zero-based position, one less than the one-based
        /// Outlook recipient index.
        /// </summary>
        private static string GetNameFromQFUN(ref SendWorkItem sendItem, int idx, string x500)
        {
            MailDebug.Start(x500);
            string ret = null;
            // The recipient string is parsed on first use and stored in sendItem, which is passed
            // by reference so later calls reuse the list.
            if (sendItem.Recipients == null)
            {
                ParseRecipientsFromString(ref sendItem);
            }
            if (sendItem.Recipients != null)
            {
                // When the recipient at the same position has this address (ignoring case), its
                // name is taken at once; otherwise the whole list is searched and the first
                // address match wins. With no match the result is null.
                if (sendItem.Recipients.Count > idx
                    && idx >= 0
                    && string.Compare(sendItem.Recipients[idx].Email, x500, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    ret = sendItem.Recipients[idx].Name;
                }
                else
                {
                    foreach (var c in sendItem.Recipients)
                    {

                        if (string.Compare(c.Email, x500, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            ret = c.Name;
                            break;
                        }
                    }
                }
            }
            MailDebug.End(ret);
            return ret;
        }
        //send work item returns negative value indicate failure.
        private static int DoSendMail(SendWorkItem sendItem, long sendEmailWorkItemId=0)
        {
            // Builds, resolves and sends one Outlook mail from a SendWorkItem. For each invitation
            // ID it then reports to the backend whether the send succeeded. The result is negative
            // when resolving fails, when sending throws, or when the backend work item is gone.
            MailDebug.Start();
            int ret = 0;
            /*Outlook go to account 1, send from account 1, received by account 2, sendAs account 2 */
            Microsoft.Office.Interop.Outlook.MailItem mail = (Microsoft.Office.Interop.Outlook.MailItem)app.CreateItem(OlItemType.olMailItem);

            // Several addresses separated by semicolons all go into BCC, while a single address
            // goes into To.
            if (sendItem.to != null && sendItem.to.Contains(";"))
            {
               
                mail.BCC = sendItem.to;
            }
            else
            {
               
                mail.To = sendItem.to;
            }
            mail.Subject = sendItem.subject;
            mail.HTMLBody = sendItem.body;
            // When no account matches, SendUsingAccount is left alone and Outlook sends from its
            // default account.
            object a = GetMatchedAccount(sendItem.sendingAccount);
            if (a != null)
            {
                mail.SendUsingAccount = (Account)a;
             }
            

            // The attachment text is written as UTF-8 to a temporary file, and that file is
            // attached by value with attachmentName as its display name. By-value attaching embeds
            // a copy, so the file can be deleted right after Add.
            if (sendItem.attachment != null && sendItem.attachmentName!=null)
            {
                string fullName;
                // An unsafe name only changes the name of the temporary file on disk; the
                // recipient still sees the original attachmentName.
                if (RegexUtilities.IsValidFileName(sendItem.attachmentName))
                {
                    fullName = tmpPath + sendItem.attachmentName;
                }
                else
                {
                    fullName = tmpPath + RegexUtilities.NewValidFileName(sendItem.attachmentName);
                }
                // OpenWrite does not truncate, so if a longer file with the same name already
                // exists its extra tail bytes remain after this write.
                FileStream attachment = System.IO.File.OpenWrite(fullName);
                var Bytes = System.Text.Encoding.UTF8.GetBytes(sendItem.attachment);
                attachment.Write(Bytes, 0, Bytes.Length);
                attachment.Close();
                object fileMissing = Type.Missing;
                Attachments attachments = mail.Attachments;
                attachments.Add(fullName, OlAttachmentType.olByValue, fileMissing, sendItem.attachmentName);
                File.Delete(fullName);
            }
          
            _MailItem outLookMail = mail;
            try
            {

                bool OK = false;
                // ResolveAll returns true only when every recipient resolved; in that case each
                // one is also checked for an Exchange address that has no valid SMTP form.
                if (outLookMail.Recipients.ResolveAll())
                {
                    bool changed = false;

                    // The loop runs from the last index down to 1. When entry i is removed and a
                    // replacement is added at the end, the lower indices still to be visited do
                    // not shift, and the added entries are never visited.
                    for (int i = outLookMail.Recipients.Count; i > 0; i--)
                    {
                        MailDebug.WriteLine("Resolved: " + outLookMail.Recipients[i].Address);
                        MailDebug.WriteLine(outLookMail.Recipients[i].Name);
                        MailDebug.WriteLine(outLookMail.Recipients[i].AddressEntry.AddressEntryUserType.ToString());
                        MailDebug.WriteLine("Index " + outLookMail.Recipients[i].Index.ToString());
                        bool smartREsolveRetry = false;
                        string x500addr = null;
                        string smtpaddr = null;
                        bool smtpMeetsRFCStandard = false;
                        // Returns true only for Exchange user and distribution list entries; it
                        // sets smtpaddr to the primary SMTP address, which may still fail the
                        // email check.
                        smtpMeetsRFCStandard = GetStmpAddrFromAddrEntry(outLookMail.Recipients[i].AddressEntry, out smtpaddr);
                        // An Exchange entry whose primary SMTP address is not a valid email is
                        // retried using its Outlook address as the X.500 key.
                        if (smtpMeetsRFCStandard == true && RegexUtilities.IsValidEmail(smtpaddr) == false)
                        {
                            smartREsolveRetry = true;
                            x500addr = outLookMail.Recipients[i].Address;
                        }
                        else if (outLookMail.Recipients[i].AddressEntry.AddressEntryUserType == OlAddressEntryUserType.olSmtpAddressEntry
                            && outLookMail.Recipients[i].Address != null
                            && outLookMail.Recipients[i].Address.StartsWith("/cn=", StringComparison.OrdinalIgnoreCase)
                            && outLookMail.Recipients[i].Name != null
                            && outLookMail.Recipients[i].Name.StartsWith("/o=", StringComparison.OrdinalIgnoreCase))
                        {
                            // An SMTP-typed entry whose address starts with "/cn=" and whose name
                            // starts with "/o=" is also retried, with a key built from the name, a
                            // ")" and the address.
                            x500addr = outLookMail.Recipients[i].Name + ")" + outLookMail.Recipients[i].Address;
                            MailDebug.WriteLine("Found bad SMTP address, the EX is:" + x500addr);
                            smartREsolveRetry = true;
                        }

                        if (smartREsolveRetry)
                        {
                            // Looks up a display name for the key in the work item's own recipient
                            // list, first at position i - 1 and then anywhere in the list.
                            string name =  GetNameFromQFUN(ref sendItem, i - 1,x500addr );
                            if (name != null)
                            {
                                MailDebug.WriteLine("Relove Name");
                                // The unconvertible entry is replaced by the display name, which
                                // Outlook is then asked to resolve on its own.
                                outLookMail.Recipients.Remove(i);
                                Recipient recp;
                                recp = outLookMail.Recipients.Add(name);
                                if (recp.Resolve())
                                {
                                    MailDebug.WriteLine("reloved by name: " + name + "address:" + GetStmpAddressFromAddressEnty(recp.AddressEntry));
                                    // When the name resolves, backend contacts stored under the
                                    // resolved entry's Outlook address are switched to its SMTP
                                    // address.
                                    updateContacts(recp.Address, GetStmpAddressFromAddressEnty(recp.AddressEntry));

                                } else {
                                    outLookMail.Recipients.Remove(recp.Index);
                                    // When the name does not resolve, a binary search of the
                                    // global address list by name is tried first, and then a full
                                    // linear scan by exact address.
                                    string   smtpAddress = GetSmtpAddressFromX500Bi(x500addr, name);
                                    if (smtpAddress == null) {
                                        MailDebug.WriteLine("Bi Search failed, we have to search it one by one!");
                                        smtpAddress = GetSmtpAddressFromX500( x500addr );
                                    }
                                    // If neither search finds the person, the method returns at
                                    // once, before the invitation IDs below are reported to the
                                    // backend.
                                    if (smtpAddress == null)
                                    {
                                        MailDebug.WriteLine("can not find out the person");
                                        ret = TBGUI_OUTLOOKADDIN_SEND_EMAIL_FAILED;
                                        return ret;
                                    }
                                    else
                                    {
                                        MailDebug.WriteLine(" Got it. Add it");
                                        outLookMail.Recipients.Add( (smtpAddress));
                                    }
                                }
                                changed = true;
                            }
                            else
                            {
                                // Without a display name, only the linear scan is tried. If it
                                // fails, the entry stays as it is and the final ResolveAll decides
                                // the outcome.
                                string smtpAddress = GetSmtpAddressFromX500(x500addr );
                                if (smtpAddress != null)
                                {
                                    outLookMail.Recipients.Remove(i);
                                    outLookMail.Recipients.Add( (smtpAddress));
                                    MailDebug.WriteLine(" remove " + x500addr + "; Add " + smtpAddress);
                                    changed = true;
                                    updateContacts(x500addr, smtpAddress);
                                }
                            }
                        }

                    }

                    // Any replacement means the new entries have not been resolved yet, so
                    // everything is resolved again and that result decides whether the mail is
                    // sent.
                    if (changed == true)
                    {

                        if (outLookMail.Recipients.ResolveAll() == true)
                        {
                            OK = true;
                        }
                        else { OK = false; }
                        MailDebug.WriteLine("Recipients has been changed! resolve again :" + OK.ToString());
                    }
                    else
                    {
                        OK = true;
                    }
                }
                else
                {
                    // When the first ResolveAll fails, the unresolved recipients are logged and
                    // ResolveAll is tried once more; the mail is sent only if that second attempt
                    // succeeds.
                    MailDebug.WriteLine("#Recipient " + outLookMail.Recipients.Count.ToString());
                    for (int j = outLookMail.Recipients.Count; j > 0; j--)
                    {
                        MailDebug.WriteLine("Failed to Resolve: " + outLookMail.Recipients[j].Address);
                        MailDebug.WriteLine(outLookMail.Recipients[j].Name);
                    }
                    if (outLookMail.Recipients.ResolveAll() == true)
                    {
                        OK = true;
                    }
                    else { OK = false; }
                }

                    if (OK)
                {
                  
                    // Contacts are updated to SMTP addresses only for invitation mails, which are
                    // the ones carrying a .tmi attachment.
                    if (sendItem.attachmentName != null && sendItem.attachmentName.EndsWith(DotTMI, StringComparison.OrdinalIgnoreCase))
                    {
                        updateContacts(outLookMail.Recipients);
                    }
                    // Only work items from the backend carry a positive ID. Local letters pass 0
                    // and are never checked for cancellation.
                    if (sendEmailWorkItemId > 0 && IsSendEmailCanceled(sendEmailWorkItemId) == true)
                    {
                        ret = ERROR_SENDING_CANCELED;
                    }           
                    else
                    {
                        // Send hands the mail to Outlook's outbox. Delivery happens later, so a
                        // success here does not mean the mail has been delivered.
                        outLookMail.Send();
                        MailDebug.WriteLine("Send successfully");
                    }
                } else {
                   ret = TBGUI_OUTLOOKADDIN_SEND_EMAIL_FAILED;
                   MailDebug.WriteLine("Resolve failed!");
                }

            }
            catch (System.Exception)
            {
                // Any exception from resolving or sending becomes the generic send-failed code.
                ret = TBGUI_OUTLOOKADDIN_SEND_EMAIL_FAILED;
            }
            // The cancelled code is negative, so a cancelled mail is reported to the backend as
            // not sent.
            bool succeed = false;
            if (Success(ret) )
            {
                succeed = true;
            }
                // ret is overwritten by every confirmation call, so when any invitation ID is
                // positive the method returns the last confirmation's result rather than the send
                // result. IDs of zero or below are skipped.
                foreach (var invitationid in sendItem.invitationids)
            {
                try
                {
                    if (invitationid > 0)
                    {
                        ret = tbbkProxy.ConfirmInvitationWasSent(invitationid, succeed);
                    }
                }
                catch
                { }
            }

            MailDebug.End(ret);
            return ret;
        }
        /// <summary>
        /// Asks the backend for the work item with this ID. It counts as still wanted only if the
        /// call succeeds and returns at least one item; an error or an empty result counts as
        /// cancelled.
        /// </summary>
        private static bool IsSendEmailCanceled(long sendEmailWorkItemId)
        {
            MailDebug.Start();

            dBWorkItem[] workItems = null;
            int ret = tbbkProxy.ListWorkItems(sendEmailWorkItemId,  ref workItems);

            MailDebug.WriteLine(ret.ToString());

            if (ret >= 0 &&
                workItems != null &&
                workItems.Count() > 0)
            {
                //The we found the work item which is the sendEmail request.
                MailDebug.End(false.ToString());
                return false;
            }

            //Otherwise, we found nothing so this workitem has been removed/canceled.
            MailDebug.End(true.ToString());
            return true;
        }
        /// <summary>
        /// Sends every Outlook email work item the backend lists, removes each one whatever
        /// happened during sending, and then signals the named sent-mail event so another process
        /// can refresh.
        /// </summary>
        private static void DoSendMails()
        {
            MailDebug.Start(null);
            int ret = 0;
            dBWorkItem[] workItems = null;
            try
            {
                // The call is made with ID 0; if it throws, this pass sends nothing.
                ret = tbbkProxy.ListWorkItems(0, ref workItems);
            }
            catch
            {
                ret = -1;
            }
            if (ret >= 0 && workItems != null)
            {
                foreach (tbmgcpp.dBWorkItem workItem in workItems)
                {
                    // Work items of other types are left in the backend untouched.
                    if (workItem.type == tbmgcpp.enWorkItemType.ITEM_OUTLOOK_EMAIL)
                    {
                        try
                        {
                            ret = DoSendMail(workItem.content,workItem.workItemId);
                        }
                        catch
                        {
                        }
                        // The item is removed even when parsing or sending failed or threw, so a
                        // failed mail is not retried on a later pass.
                        ret = tbbkProxy.RemoveWorkItem(workItem.workItemId);

                        EventWaitHandle waitHandle = null;
                        // Result 0 means the named event exists and can be set; otherwise no
                        // process is waiting on it and nothing is signalled.
                        ret = tbbkProxy.OpenNamedEventHandler(ref waitHandle, (uint)tbmgcpp.enTBMgrEventHandle.EVENT_OUTLOOKADDIN_SENTMAIL);
                        MailDebug.WriteLine("Open NamedEVent  EVENT_OUTLOOKADDIN_SENTMAIL " + ret.ToString());
                        if (ret == 0)
                        {
                            waitHandle.Set();
                            waitHandle.Close();
                        }


                    }
                }

            }
            MailDebug.End();
        }


        /// <summary>
        /// Picks the work item text format: text that contains the marker string uses the newer
        /// layout with recipient and old-name lines, and anything else uses the older layout.
        /// </summary>
        private static int parseWorkItemForSending(string workItem, out SendWorkItem sendItem)
        {
            if (workItem.Contains("<HPTC-T-9BC1F7CD-1C60-3E2A-D528-7EC141246B08>"))
            {
                return parseWorkItemForSendingVersion2(workItem, out sendItem);
            }
            else
            {
                return parseWorkItemForSendingVersion1(workItem,out sendItem);
            }
                
        }

        /// <summary>
        /// Fills sendItem.Recipients from RecipientsStr once. Recipients are separated by one
        /// marker, and each recipient's name is separated from its address by another. For example,
        /// "N1{name marker}E1{recipient marker}N2{name marker}E2" gives two contacts, (N1, E1) and
        /// (N2, E2).
        /// </summary>
        private static int ParseRecipientsFromString(ref SendWorkItem sendItem)
        {
            // An existing list, even an empty one, is kept, so the string is parsed at most once
            // per item.
            if (sendItem.Recipients != null)
            {
                return 0;
            }

            // A blank recipient string leaves Recipients null, and GetNameFromQFUN then finds no
            // name.
            if (string.IsNullOrWhiteSpace(sendItem.RecipientsStr))
            {
                return 0;
            }

            sendItem.Recipients = new List<OutlookContact>();
            string subjectLine = sendItem.RecipientsStr;
            string[] objBreakers = { "<HPTCrecipients13658>" };
            string[] objBreakers2 = { "<HPTCname13658>" };

            // Empty pieces are dropped, so extra recipient markers at the start or end add no
            // entries.
            string[] parts = subjectLine.Split(objBreakers, StringSplitOptions.RemoveEmptyEntries);

            foreach (string part in parts)
            {
                MailDebug.WriteLine("Items " + parts.Length);
                string[] finalparts = part.Split(objBreakers2, StringSplitOptions.None);
                // Only a piece that splits into exactly a name and an address is added to the
                // list.
                if (finalparts.Length == 2)
                {
                    OutlookContact o;
                    o.Name = finalparts[0];
                    o.Email = finalparts[1];
                    sendItem.Recipients.Add(o);
                    MailDebug.WriteLine("One Item: " + o.Name + " " + o.Email);
                }
                else
                {
                    OutlookContact o;
                    o.Name = finalparts[0];
                    o.Email = finalparts[1];
                }
            }
            return 0;

        }
        private static int parseWorkItemForSendingVersion2(string workItem, out SendWorkItem sendItem)
        {
            MailDebug.Start(workItem);
            int ret = 0;
            sendItem = default(SendWorkItem);
            sendItem.from = null;
            string senderName = "";
            
            string[] lines = workItem.Split('\n');
            // At least ten lines are required; shorter text returns ERROR_SENDING_WORKITEM with
            // sendItem left at its default.
            if (lines.Length < 10)
            { return ERROR_SENDING_WORKITEM; }

            // A first line that is not an integer throws here; DoSendMails catches that and still
            // removes the work item.
            int type = Convert.ToInt32(lines[0]);
            // IDs are separated by spaces; blank pieces and pieces that are not integers are
            // skipped, so "12  x 7" gives [12, 7].
            string[] invitationIds = lines[1].Split(' ');
            sendItem.invitationids = new List<int>();
            foreach (string id in invitationIds)
            {
                if (!string.IsNullOrWhiteSpace(id))
                {
                    try
                    {
                        sendItem.invitationids.Add(Convert.ToInt32(id));
                    }
                    catch
                    { }
                }
            }
            // A sender in the form "Name <addr>" gives the name "Name" and the from value "addr".
            // Without a closing '>' after the last '<', the whole line becomes the name and from
            // stays null.
            string sender = lines[3];
            int greaterLeftIndex = sender.LastIndexOf('>');
            int leftIndex = sender.LastIndexOf('<');
            if (leftIndex != -1 && greaterLeftIndex > leftIndex)
            {
                senderName = sender.Substring(0, leftIndex).Trim();
                sendItem.from = sender.Substring(leftIndex + 1, greaterLeftIndex - leftIndex - 1);
            }
            else
            {
                senderName = sender;
            }



            if (lines[2].Length < 3 || lines[2].IndexOf('@') < 0)
            {
                sendItem.sendingAccount = (sendItem.from != null) ? sendItem.from : senderName;
            }
            else
            {
                sendItem.sendingAccount = lines[2];
            }




            // May hold several semicolon-separated addresses, which DoSendMail puts into BCC.
            sendItem.to = lines[4];

            string tbName = lines[5];
            sendItem.RecipientsStr = lines[6];
            sendItem.oldTBName = lines[7];
            string attachment = null;

            int i = 0;

            // If the marker were missing, IndexOf would return -1 and this would give 0, but this
            // method is only reached when the marker is present.
            i = workItem.IndexOf("<HPTC-T-9BC1F7CD-1C60-3E2A-D528-7EC141246B08>", i) + 1;
            // Skips to the start of the line after the marker, so the attachment text is
            // everything from there to the end of the work item.
            i = workItem.IndexOf('\n', i) + 1; 
            if (i > 0)
            {
                attachment = workItem.Substring(i, workItem.Length - i);
            }
            sendItem.attachment = attachment;

            ret = constructMailBodySubjectAttachment((enEmailType)type, tbName, senderName, ref sendItem);
            MailDebug.End(ret);
            return ret;
        }

        private static int parseWorkItemForSendingVersion1(string workItem, out SendWorkItem sendItem)
        {
            MailDebug.Start(workItem);
            int ret = 0;
            sendItem = default(SendWorkItem);
            sendItem.from = null;
            string senderName="";
            string[] lines = workItem.Split('\n');
            // At least seven lines are required, which also guarantees the six newlines the
            // attachment search below steps over.
            if (lines.Length < 7)
            { return ERROR_SENDING_WORKITEM; }

            int type = Convert.ToInt32(lines[0]);
            string[] invitationIds = lines[1].Split(' ');
            sendItem.invitationids = new List<int>();
            foreach (string id in invitationIds)
            {
                if (!string.IsNullOrWhiteSpace(id))
                {
                    try
                    {
                        sendItem.invitationids.Add(Convert.ToInt32(id));
                    }
                    catch
                    { }
                }
            }
            string sender = lines[3];
            int greaterLeftIndex = sender.LastIndexOf('>');
            int leftIndex = sender.LastIndexOf('<');

            if (leftIndex != -1 && greaterLeftIndex > leftIndex)
            {
                senderName = sender.Substring(0, leftIndex).Trim();
                sendItem.from = sender.Substring(leftIndex + 1, greaterLeftIndex - leftIndex - 1);
            }
            else
            {
                senderName = sender;
            }
           

           
            if (lines[2].Length<3 || lines[2].IndexOf('@') < 0)
            {
                sendItem.sendingAccount = (sendItem.from != null) ? sendItem.from : senderName;
            }else
            {
                sendItem.sendingAccount = lines[2];
            }
            


            
            sendItem.to = lines[4];
            
           
            string tbName = lines[5];
            string attachment = null;
            
            int i = 0;
            for (int n = 0; n < 6; n++)
            {
                i = workItem.IndexOf('\n', i) + 1;
            }
            if (i > 0)
            {
                attachment = workItem.Substring(i, workItem.Length - i);
            }
            sendItem.attachment = attachment;
            
            
            

           
            ret =constructMailBodySubjectAttachment((enEmailType)type, tbName, senderName, ref sendItem);
            MailDebug.End(ret);
            return ret;
        }

        /// <summary>
        /// Fills in the subject, the HTML body and the attachment name for the mail type. The
        /// subject is the localized prefix, the boundary name and the localized "Trust Boundary",
        /// joined by spaces. With the default strings an invitation for "Alpha" gets the subject
        /// "Invitation to Alpha Trust Boundary" and the attachment "Alpha.tmi".
        /// </summary>
        private static int constructMailBodySubjectAttachment(enEmailType mailType, string tbName, string senderName, ref SendWorkItem sendItem)
        {
            MailDebug.Start();
            int ret = 0;
            // The localization service is created on first use and kept for later calls, all of
            // which run on the sending thread.
            if (localize == null)
            {
                localize = new LocalizationService(addinNamespace);
            }
            string stb = "Trust Boundary";
            string si = "Invitation to";
            string sa = "Accepted";
            string sc = "Confirmed";
            string sd = "Deleted";
            // If any resource lookup throws, all five strings go back to their English defaults,
            // so a partly localized subject is never used.
            try
            {
                stb = localize.GetString("TBProxy_String_TB");
                si = localize.GetString("TBProxy_String_InvitationTo");
                sa = localize.GetString("Common_Text_Accepted");
                sc = localize.GetString("TBProxy_String_Confirmed");
                 sd = localize.GetString("TBProxy_String_Deleted");
            }
            catch
            {
                MailDebug.WriteLine("Failed to read resource, using the default string");
                stb = "Trust Boundary";
                si = "Invitation to";
                sa = "Accepted";
                sc = "Confirmed";
                sd = "Deleted";
            }
            string messageHTML = null;
            string messageText = null;

            switch (mailType)
            {
                case enEmailType.EMAIL_TYPE_INVITATION:
                    messageHTML = localize.GetEmailTemplate(EmailTemplateType.InviteHTML);
                    messageText = localize.GetEmailTemplate(EmailTemplateType.InviteText);
                    // Each case replaces the placeholder tokens in the template with the sender
                    // name and the boundary name, and picks the matching attachment extension.
                    sendItem.subject = si;
                    sendItem.subject = sendItem.subject + " ";
                    sendItem.subject = sendItem.subject + tbName;
                    sendItem.subject = sendItem.subject + " ";
                    sendItem.subject = sendItem.subject + stb;

                    messageHTML = messageHTML.Replace("{INVAEE025D68FA441DEADEB40D9C0BC04B0}", senderName);
                    messageHTML = messageHTML.Replace("{TB4328901CCCEE45F8A96BE5DFA9300889}", tbName);
                    messageText = messageText.Replace("{INVAEE025D68FA441DEADEB40D9C0BC04B0}", senderName);
                    messageText = messageText.Replace("{TB4328901CCCEE45F8A96BE5DFA9300889}", tbName);
                    // The extension chosen here decides how the receiving side's IsExchangeFile
                    // classifies the attachment.
                    sendItem.attachmentName = tbName + DotTMI;
                    break;
                case enEmailType.EMAIL_TYPE_ACCEPTANCE:
                    messageHTML = localize.GetEmailTemplate(EmailTemplateType.AcceptHTML);
                    messageText = localize.GetEmailTemplate(EmailTemplateType.AcceptText);
                    sendItem.subject = sa;
                    sendItem.subject = sendItem.subject + " ";
                    sendItem.subject = sendItem.subject + tbName;
                    sendItem.subject = sendItem.subject + " ";
                    sendItem.subject = sendItem.subject + stb;

                    messageHTML = messageHTML.Replace("{INVITEEAD43B4A94E6D40F4800B56B6F8C20611}", senderName);
                    messageHTML = messageHTML.Replace("{TB4328901CCCEE45F8A96BE5DFA9300889}", tbName);
                    messageText = messageText.Replace("{INVITEEAD43B4A94E6D40F4800B56B6F8C20611}", senderName);
                    messageText = messageText.Replace("{TB4328901CCCEE45F8A96BE5DFA9300889}", tbName);
                    sendItem.attachmentName = tbName + DotTMA;
                    break;
                case enEmailType.EMAIL_TYPE_CONFIRMATION:
                    messageHTML = localize.GetEmailTemplate(EmailTemplateType.ConfirmHTML);
                    messageText = localize.GetEmailTemplate(EmailTemplateType.ConfirmText);

                    sendItem.subject = sc;
                    sendItem.subject = sendItem.subject + " ";
                    sendItem.subject = sendItem.subject + tbName;
                    sendItem.subject = sendItem.subject + " ";
                    sendItem.subject = sendItem.subject + stb;

                    messageHTML = messageHTML.Replace("{INVAEE025D68FA441DEADEB40D9C0BC04B0}", senderName);
                    messageHTML = messageHTML.Replace("{TB4328901CCCEE45F8A96BE5DFA9300889}", tbName);
                    messageText = messageText.Replace("{INVAEE025D68FA441DEADEB40D9C0BC04B0}", senderName);
                    messageText = messageText.Replace("{TB4328901CCCEE45F8A96BE5DFA9300889}", tbName);
                    sendItem.attachmentName = tbName + DotTMC;
                    break;
                // A deletion mail has no attachment. Setting attachmentName to null makes
                // DoSendMail skip writing and attaching the text.
                case enEmailType.EMAIL_TYPE_DELETION:

                    messageHTML = LocalizationService.Instance.GetEmailTemplate(EmailTemplateType.DeleteTBHTML);
                    messageText = LocalizationService.Instance.GetEmailTemplate(EmailTemplateType.DeleteTBText);

                    sendItem.subject = sd;
                    sendItem.subject = sendItem.subject + " ";
                    sendItem.subject = sendItem.subject + tbName;
                    sendItem.subject = sendItem.subject + " ";
                    sendItem.subject = sendItem.subject + stb;

                    messageHTML = messageHTML.Replace("{INVAEE025D68FA441DEADEB40D9C0BC04B0}", senderName);
                    messageHTML = messageHTML.Replace("{TB4328901CCCEE45F8A96BE5DFA9300889}", tbName);
                    messageText = messageText.Replace("{INVAEE025D68FA441DEADEB40D9C0BC04B0}", senderName);
                    messageText = messageText.Replace("{TB4328901CCCEE45F8A96BE5DFA9300889}", tbName);
                    sendItem.attachmentName = null;

                    break;
                // A member deletion reuses the invitation subject prefix and sends a .tmi
                // attachment. Its templates are filled from the old boundary name, which only the
                // newer work item layout provides.
                case enEmailType.EMAIL_TYPE_DELETION_FOR_MEMBER:
                    messageHTML = LocalizationService.Instance.GetEmailTemplate(EmailTemplateType.DeleteMemberHTML);
                    messageText = LocalizationService.Instance.GetEmailTemplate(EmailTemplateType.DeleteMemberText);
                    sendItem.subject = si;
                    sendItem.subject = sendItem.subject + " ";
                    sendItem.subject = sendItem.subject + tbName;
                    sendItem.subject = sendItem.subject + " ";
                    sendItem.subject = sendItem.subject + stb;

                    // For items from the older layout or from letters, oldTBName is null, and
                    // String.Replace then removes the placeholder.
                    messageHTML = messageHTML.Replace("{OLDTB4328901CCCEE45F8A96BE5DFA9300889}", sendItem.oldTBName );
                    messageHTML = messageHTML.Replace("{TB4328901CCCEE45F8A96BE5DFA9300889}", tbName);
                    messageText = messageText.Replace("{OLDTB4328901CCCEE45F8A96BE5DFA9300889}", sendItem.oldTBName);
                    messageText = messageText.Replace("{TB4328901CCCEE45F8A96BE5DFA9300889}", tbName);
                    sendItem.attachmentName = tbName + DotTMI;
                    break;
                default: break;
            }
            // Only the HTML template becomes the body, and DoSendMail puts it into HTMLBody. For a
            // type not handled by the switch, the body is null and the subject is not set.
            sendItem.body = messageHTML;
            MailDebug.End(ret);
            return ret;
        }
        /// <summary>
        /// Turns an in-memory backend letter into a SendWorkItem. The letter's sender serves as the
        /// from address, the sending account and the sender name, so GetMatchedAccount must find an
        /// account with that address for it to be used.
        /// </summary>
        private static int parseTBMLetterForSending(TBMLetter letter, out SendWorkItem sendItem)
        {
            MailDebug.Start();
            int ret = 0;
            sendItem = default(SendWorkItem);
            sendItem.from = letter.sender;
            sendItem.sendingAccount = letter.sender;

            sendItem.to = letter.to;
            sendItem.attachment = letter.attachment;
            sendItem.invitationids = new List<int>();
            // A letter carries exactly one invitation ID. DoSendMail reports it to the backend
            // only when it is positive.
            sendItem.invitationids.Add((int)letter.invitationId);

            ret = constructMailBodySubjectAttachment( letter.type, letter.tbName, letter.sender,ref sendItem);
            MailDebug.End(ret);
            return ret;
        }

        /// <summary>
        /// Hands the text of one received exchange file to the backend. A confirmation completes
        /// the exchange. An acceptance is confirmed automatically when the policy and the license
        /// allow it. Everything else is stored as a work item for the manager. MustSignalTBM
        /// reports what the caller should do afterwards.
        /// </summary>
        private static void SaveToWorkItem(int cmd, string filename, ref SignalTBMLevvel MustSignalTBM)
        {
            MailDebug.Start();
            // Resetting the flag here means that, across several attachments, only the last call's
            // outcome survives in the caller.
            MustSignalTBM = SignalTBMLevvel.TBM_DONT_SIGNAL;
            int ret = 0;
            bool b = true;
            // The whole file is read as one string and passed to the backend unchanged.
            StreamReader s = new StreamReader(filename);
            string line = s.ReadToEnd();
            s.Close();
            // A confirmation is completed directly and never becomes a work item. The signal is
            // set only if the backend call does not throw.
            if (cmd == RE_INVITER_CONFIRMATION)
            {

                uiConfirmationInfo cInfo = null;
                b = false;
                try
                {
                    MailDebug.WriteLine("tbbkProxy.TBCompleteConfirmation ...");
                    ret = tbbkProxy.TBCompleteConfirmation(line, ref cInfo);
                    MailDebug.WriteLine("tbbkProxy.TBCompleteConfirmation returns " + ret);
                    MustSignalTBM = SignalTBMLevvel.TBM_SIGNAL_ONLY;
                }
                catch
                { }
            }
            else if (cmd == RE_INVITEE_ACCEPTANCE)
            {
              
                // The setting comes back boxed as ValueType; casting it to ConfirmationEnum
                // unboxes it, which only works if the backend boxes an int or an int-based enum.
                ValueType confirmation_policy = 0;
                ret = tbbkProxy.GetIntSettings(tbmgcpp.enTBIntSetting.SETTINGS_TBMGR_CONFIRMATION, ref confirmation_policy);
                if ((ConfirmationEnum)confirmation_policy == ConfirmationEnum.ConfirmAutomatically)
                {
                    try
                    {

                        MailDebug.WriteLine("Auto Confirm start");
                        TBMLetter confMailLetter=null;
                        uiTBExchangeInfo info = null;
                        // The code is checked with the backend first, to get the boundary ID
                        // needed for the license check.
                        ret = tbbkProxy.TBSetupFromCode(line, ref info);
                        if (Success(ret))
                        {
                            // When confirmation is allowed, the backend builds a confirmation
                            // letter. Its sender is switched to the owner email when one is known,
                            // and the letter is queued for the sending thread.
                            if (_tbbkProxy.CanConfirmNewMembers(info.tb.tbId, (int) uiConfirmationVerificationPolicy.CONFIRMATION) == true)
                            {
                                ret = tbbkProxy.TBConfirm(line, null, ref confMailLetter);
                                if (ret >= 0)
                                {
                                    string acc = GetOwnerEmail();
                                    if (acc != null) { confMailLetter.sender = acc; }
                                    AppandTask(confMailLetter);
                                    MustSignalTBM = SignalTBMLevvel.TBM_SIGNAL_ONLY;
                                }
                                // Once confirmation was attempted, the acceptance is not also
                                // stored as a work item, even if TBConfirm failed.
                                b = false;
                            }
                            else {
                                MailDebug.WriteLine("License Limitation reached.");
                                // When the license limit is reached, the acceptance falls through
                                // to the work item path so it can be handled manually.
                                b = true;
                            }
                        }
                        MailDebug.WriteLine("Auto Confirm finish with " + ret);
                    }
                    catch
                    { }
                }

            }
            // Reached for invitations, for acceptances under manual or verification policy, and
            // for auto-confirm cases that did not get as far as confirming. The code is checked
            // with the backend and, if valid, stored for the manager, which is then also asked to
            // open.
            if (b)
            {
                dBWorkItem wit = null;
                try
                {
                    uiTBExchangeInfo info = null;
                    ret = tbbkProxy.TBSetupFromCode(line, ref info);
                    if (Success(ret))
                    {
                        tbbkProxy.AppendWorkItem(enWorkItemType.ITEM_TBXCHANGE, line, ref wit);
                        MustSignalTBM = SignalTBMLevvel.TBM_SIGNAL_AND_OPEN;
                    }
                }
                catch
                { }
            }

            MailDebug.End();
        }

        /// <summary>
        /// Returns the address of the first channel in the backend's owner settings, or null when
        /// the call fails or the owner has no channels.
        /// </summary>
        private static string GetOwnerEmail()
        {
            MailDebug.Start(null);
            tbmgcpp.uiOwnerSettings o = null;
            string ret = null;
            if (0 > tbbkProxy.GetTbOwnerSettings(ref o))
            {
                ret = null;
            }

            else if (o.channels != null && o.channels[0] != null)
            {
                ret = o.channels[0].address;
            }
            MailDebug.End(ret);
            return ret;
        }

       
       
       
        
        private static void EnumerateGAL()
        {
            MailDebug.Start(null);
            AddressList addrList = null;
            try
            {
                addrList = app.Session.GetGlobalAddressList();
            } catch (System.Exception e)
            {
                MailDebug.WriteLine(e.Message);
            }
          
            if (addrList != null)
            {
                for (int i = 1; i <= Math.Min(100, addrList.AddressEntries.Count - 1); i++)
                {
                    AddressEntry addrEntry = addrList.AddressEntries.Item(i);
                    if (addrEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry
                    || addrEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeRemoteUserAddressEntry)
                    {
                        addrEntry.GetExchangeUser();
                    }
                    if (addrEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeDistributionListAddressEntry)
                    {
                        addrEntry.GetExchangeDistributionList();
                    }
                }
            }

        }
        
        /// <summary>
        /// For Exchange users and distribution lists, sets smtpaddr to the primary SMTP address and
        /// returns true. For every other entry type it returns false with smtpaddr null.
        /// </summary>
        private static bool GetStmpAddrFromAddrEntry(Microsoft.Office.Interop.Outlook.AddressEntry addrEntry, out string smtpaddr)
        {
            smtpaddr = null;
            bool r = false;
            MailDebug.Start();
            if (addrEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry
                || addrEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeRemoteUserAddressEntry)
            {
                Microsoft.Office.Interop.Outlook.ExchangeUser user = addrEntry.GetExchangeUser();
                MailDebug.WriteLine(user.Name + " " + user.PrimarySmtpAddress + " " + user.Address);
                smtpaddr = user.PrimarySmtpAddress;
                r = true;
            }
            if (addrEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeDistributionListAddressEntry)
            {
                Microsoft.Office.Interop.Outlook.ExchangeDistributionList distrList = addrEntry.GetExchangeDistributionList();
                MailDebug.WriteLine(distrList.Name + " " + distrList.PrimarySmtpAddress + " " + distrList.Address);
                smtpaddr = distrList.PrimarySmtpAddress;
                r = true;
            }
            MailDebug.WriteLine(r.ToString());
            return r;
        }
    
        /// <summary>
        /// Resolving by X.500 address always uses the full linear scan of the global address list.
        /// </summary>
        private static string GetSmtpAddressFromX500(string x500)
        {
            return GetSmtpAddressFromX500Force(x500);
        }

        //should be used when x500 is an exactly match
        private static string GetSmtpAddressFromX500Hash(string x500)
        {
            MailDebug.Start(x500);
            string X500 = x500;

            string ret = null;
            if (string.IsNullOrWhiteSpace(x500) || x500.StartsWith("/o=", StringComparison.OrdinalIgnoreCase) == false)
                return null;
            if (_GALtable != null)
            {
                _GALtable.TryGetValue(X500, out ret);
            }
            

            if (ret == null)
            {
                ConstructGALHashTable(out _GALtable);
                if (_GALtable != null)
                {
                    _GALtable.TryGetValue(X500, out ret);
                }
            }
            MailDebug.End(ret);
            return ret;
        }
        /// <summary>
        /// Walks the whole global address list in order and returns the primary SMTP address of the
        /// first user or distribution list whose Outlook address equals x500 exactly
        /// (case-sensitive). Returns null when nothing matches or the list cannot be opened.
        /// </summary>
        private static string GetSmtpAddressFromX500Force(string x500)
        {
            MailDebug.Start(x500);

            DateTime t1 = DateTime.Now;
            string ret = null;

            AddressList addrList = null;
            try
            {
                addrList = app.Session.GetGlobalAddressList();
            }
            catch (System.Exception e)
            {
                MailDebug.WriteLine(e.Message);
            }

            if (addrList != null)
            {
                string addr = x500;
                int size = addr.Length;

                DateTime t2 = DateTime.Now;
                MailDebug.WriteLine("GetGlobalAddressList time:" + (t2 - t1).TotalSeconds);

                MailDebug.WriteLine("GAL Size " + addrList.AddressEntries.Count.ToString());


                // Address list indexes start at 1, so the loop runs from 1 up to and including
                // Count; each entry is fetched through COM, which makes large lists slow.
                for (int i = 1; i <= addrList.AddressEntries.Count; i++)
                {
                    AddressEntry addrEntry = addrList.AddressEntries.Item(i);
                    MailDebug.WriteLine(addrEntry.Name);
                    // An entry with the right address but some other type does not stop the scan;
                    // later entries are still checked.
                    if (x500 == addrEntry.Address)
                    {
                        if (addrEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry
                        || addrEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeRemoteUserAddressEntry)
                        {
                            Microsoft.Office.Interop.Outlook.ExchangeUser user = addrEntry.GetExchangeUser();

                            ret = user.PrimarySmtpAddress;
                            MailDebug.WriteLine("Found out");
                            break;
                        }
                        if (addrEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeDistributionListAddressEntry)
                        {
                            Microsoft.Office.Interop.Outlook.ExchangeDistributionList distrList = addrEntry.GetExchangeDistributionList();
                            ret = distrList.PrimarySmtpAddress;
                            MailDebug.WriteLine("Found out");
                            break;
                        }
                    }
                }
            }
            DateTime t3 = DateTime.Now;
            MailDebug.End("Time:" + (t3 - t1).TotalSeconds);
            MailDebug.End(ret);
            return ret;
        }

        /// <summary>
        /// Returns the primary SMTP address for Exchange users and distribution lists, and the
        /// entry's own address for plain SMTP entries; any other type gives null.
        /// </summary>
        private static string GetStmpAddressFromAddressEnty(Microsoft.Office.Interop.Outlook.AddressEntry addrEntry)
        {
            string ret = null;
            if (
                        addrEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry
                        || addrEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeRemoteUserAddressEntry)
            {
                Microsoft.Office.Interop.Outlook.ExchangeUser user = addrEntry.GetExchangeUser();

                ret = user.PrimarySmtpAddress;

            }
            else if (addrEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeDistributionListAddressEntry)
            {
                Microsoft.Office.Interop.Outlook.ExchangeDistributionList distrList = addrEntry.GetExchangeDistributionList();
                ret = distrList.PrimarySmtpAddress;
            } else if (addrEntry.AddressEntryUserType == OlAddressEntryUserType.olSmtpAddressEntry) { 
            //If the user is configured with smtp addresses in GAL.
                ret = addrEntry.Address;
            }
            return ret;

        }
       
        private static string GetSmtpAddressFromAddrListBi(Microsoft.Office.Interop.Outlook.AddressList addrList, string xName)
        {
            MailDebug.Start(xName);
            DateTime t1 = DateTime.Now;

            string ret = null;
            if (addrList != null)
            {
                MailDebug.WriteLine("address book Size " + addrList.AddressEntries.Count.ToString());
                for (int i = 1, j = addrList.AddressEntries.Count; i <= j;)
                {
                    int pos = (i + j) / 2;

                    string yName = addrList.AddressEntries.Item(pos).Name;
                    ContactItem con1 = (ContactItem)addrList.AddressEntries.Item(pos).GetContact();
                    if (con1 != null)
                    {
                        yName = con1.FullName;
                    }
                    int cmp = string.Compare(xName, yName);
                    if (cmp == 0)
                    {
                        if (pos - 1 > 0)
                        {
                            string preName = addrList.AddressEntries.Item(pos - 1).Name;
                            ContactItem con2 = (ContactItem)addrList.AddressEntries.Item(pos - 1).GetContact();
                            if (con2 != null)
                            {
                                preName = con2.FullName;
                            }
                            if (string.Compare(xName, preName) == 0)
                            {
                                break;
                            }
                        }
                        if (pos + 1 <= addrList.AddressEntries.Count)
                        {
                            string nextName = addrList.AddressEntries.Item(pos + 1).Name;
                            ContactItem con3 = (ContactItem)addrList.AddressEntries.Item(pos + 1).GetContact();
                            if (con3 != null)
                            {
                                nextName = con3.FullName;
                            }
                            if (string.Compare(xName, nextName) == 0)
                            {
                                break;
                            }
                        }
                        ret = GetStmpAddressFromAddressEnty(addrList.AddressEntries.Item(pos));
                        break;
                    }
                    else if (cmp < 0)
                    {
                        j = pos - 1;
                    }
                    else
                    {
                        i = pos + 1;
                    }

                }
            }
            DateTime t3 = DateTime.Now;
            MailDebug.End("Time:" + (t3 - t1).TotalSeconds);
            MailDebug.End(ret);
            return ret;
        }

        /// <summary>
        /// Binary search of the global address list by display name, which only works if the list
        /// is ordered by name. When a name matches, nearby entries with the same name are checked
        /// for the exact X.500 address. Returns null when no entry matches.
        /// </summary>
        private static string GetSmtpAddressFromX500Bi(string x500, string xName)
        {
            MailDebug.Start(x500);
            DateTime t1 = DateTime.Now;

            string ret = null;

            AddressList addrList = null;
            try
            {
                addrList = app.Session.GetGlobalAddressList();
            }
            catch (System.Exception e)
            {
                MailDebug.WriteLine(e.Message);
            }

            if (addrList != null)
            {
                string addr = x500;
                int size = addr.Length;

                DateTime t2 = DateTime.Now;
                MailDebug.WriteLine("GetGlobalAddressList time:" + (t2 - t1).TotalSeconds);

                MailDebug.WriteLine("GAL Size " + addrList.AddressEntries.Count.ToString());
                // Bounds are one-based and inclusive; pos is their midpoint, so entries 1 to 9 are
                // first probed at 5.
                for (int i = 1, j = addrList.AddressEntries.Count; i <= j;)
                {
                    int pos = (i + j) / 2;
                    // The search steers by a case-insensitive comparison; only when that differs
                    // does it fall back to the default culture comparison to choose a direction.
                    int cmp = string.Compare(xName, addrList.AddressEntries.Item(pos).Name, StringComparison.OrdinalIgnoreCase);
                    if (cmp != 0)
                    {
                        cmp = string.Compare(xName, addrList.AddressEntries.Item(pos).Name);
                    }

                    if (cmp == 0)
                    {
                        // The entry that was hit is taken directly when its address is the one
                        // sought.
                        int yy = pos;
                        if (addrList.AddressEntries.Item(yy).Address == x500)
                        {
                            ret = GetStmpAddressFromAddressEnty(addrList.AddressEntries.Item(yy));

                            break;
                        }

                        // Scans downward through the entries that have exactly the same name. For
                        // example, with entries 4 to 7 named "Lee" and x500 at 7, a hit at 6 scans
                        // down to 3, finds no match there, and then the upward scan from 7 matches
                        // at once.
                        yy = pos - 1;
                        while (yy > 1 && (addrList.AddressEntries.Item(yy).Name == xName && addrList.AddressEntries.Item(yy).Address != x500))
                        {
                            yy--;

                        }
                        if (addrList.AddressEntries.Item(yy).Address == x500)
                        {
                            ret = GetStmpAddressFromAddressEnty(addrList.AddressEntries.Item(yy));

                            break;
                        }

                        // Scans upward through the entries with the same name. Running past the
                        // end of the list ends the search with no result.
                        yy = pos + 1;
                        while (yy <= addrList.AddressEntries.Count && (addrList.AddressEntries.Item(yy).Name == xName && addrList.AddressEntries.Item(yy).Address != x500))
                        {

                            yy++;
                        }
                        if (yy > addrList.AddressEntries.Count)
                        {
                            break;
                        }
                        if (addrList.AddressEntries.Item(yy).Address == x500)
                        {
                            ret = GetStmpAddressFromAddressEnty(addrList.AddressEntries.Item(yy));
                            break;
                        }
                        break;
                    }
                    else if (cmp < 0)
                    {
                        j = pos - 1;
                    }
                    else
                    {
                        i = pos + 1;
                    }

                }
            }
            DateTime t3 = DateTime.Now;
            MailDebug.End("Time:" + (t3 - t1).TotalSeconds);
            MailDebug.End(ret);

            return ret;
        }

        //should be used when x500 is an exactly match
        private static bool ConstructGALHashTable(out Dictionary<string, string> GALtbl)
        {
            MailDebug.Start(null);
            DateTime t1 = DateTime.Now;

            bool ret = true;
            GALtbl = null;
            AddressList addrList = null;
            try
            {
                addrList = app.Session.GetGlobalAddressList();
            }
            catch (System.Exception e)
            {
                MailDebug.WriteLine(e.Message);
                ret = false;
                addrList = null;
            }

            if (addrList != null)
            {
                MailDebug.WriteLine("GAL Size:" + addrList.AddressEntries.Count.ToString());
                GALtbl = new Dictionary<string, string>(addrList.AddressEntries.Count * 2);
                foreach (AddressEntry addrEntry in addrList.AddressEntries)
                {
                    if (addrEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry
                    || addrEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeRemoteUserAddressEntry)
                    {
                        Microsoft.Office.Interop.Outlook.ExchangeUser user = addrEntry.GetExchangeUser();
                        GALtbl.Add(user.Address, user.PrimarySmtpAddress);
                    }


                    if (addrEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeDistributionListAddressEntry)
                    {
                        Microsoft.Office.Interop.Outlook.ExchangeDistributionList distrList = addrEntry.GetExchangeDistributionList();
                        GALtbl.Add(distrList.Address, distrList.PrimarySmtpAddress);
                    }

                }
            }
            DateTime t3 = DateTime.Now;
            MailDebug.End("Time:" + (t3 - t1).TotalSeconds);
            return ret;
        }

        private static string GetStmpAddrFromLocalAddressLists(string name)
        {
            AddressLists alists = app.Session.AddressLists;
            string result = null;
            for (int j = 1; j <= alists.Count; j++)
            {
                try
                {
                    result = GetSmtpAddressFromAddrListBi(alists.Item(j), name);
                }
                catch
                { }
                if (result != null)
                {
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns true for Windows reporting version 6.3. For a reported 6.2, the registry
        /// CurrentVersion value decides: "6.3" gives true and any other value gives false. If the
        /// value is absent the result stays true, and every other version gives false.
        /// </summary>
        public static bool IsWin81()
        {
            MailDebug.Start(null);
            bool ret = false;
            OperatingSystem os = Environment.OSVersion;
            MailDebug.WriteLine("OS Version" + os.Version.Major);
            MailDebug.WriteLine("OS Version" + os.Version.Minor);
            MailDebug.WriteLine("OS Version" + os.Version.Revision);
            if (os.Version.Major == 6 && os.Version.Minor == 3)
            {
                ret = true;
            }
            else if (os.Version.Major == 6 && os.Version.Minor == 2)
            {
                ret = true;
                // Reads the version string Windows stores under the CurrentVersion key, separately
                // from the Environment.OSVersion value.
                object value = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CurrentVersion", null);
                if (value != null)
                {
                    string version = (string)value;
                    if (string.Compare(version, "6.3") == 0)
                    {
                        ret = true;
                    }
                    else
                    {
                        ret = false;
                    }
                }
            }
            else
            {
                ret = false;
            }
            MailDebug.End(ret.ToString());
            return ret;
        }
    
        /// <summary>
        /// Checks whether the account that owns the item or folder the user is viewing is the
        /// owner's account; if no account can be found, the answer is false.
        /// </summary>
        public static bool IsOBSATECAccount()
        {
            Account account = actualUsedAccount();
            return account != null && IsOBSATECAccount(account);
        }
        /// <summary>
        /// Unlike the parameterless overload, this one defaults to true: it accepts the mail when
        /// there is only one account or when any lookup throws.
        /// </summary>
        public static bool IsOBSATECAccount( MailItem mail )
        {
            bool ret = true;
            try
            {
                // With one account there is no choice of sender, so the mail is accepted without
                // comparing it with the owner email.
                if (app.GetNamespace("MAPI").Accounts.Count == 1)
                {
                    ret = true;
                } else {
                    ret = IsOBSATECAccount(mail.SendUsingAccount);
                }
            }
            catch
            {
                ret=true;
            }
            return ret;
            
        }
    }

   



}
