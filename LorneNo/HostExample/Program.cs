// Plays Outlook's part for the LorneNo add-in, with the Outlook stand-in (stubs/Outlook), and no more:
// loads the add-in as the VSTO loader does, lets it send the mails that the backend queued as tbmgr
// queues them, delivers received mails with exchange attachments, and unloads it. The backend's data
// folder is TB_DATA_DIR; the other people's backends (Carol, Bob) use folders beside it. Sent mails are
// written into OUTLOOK_OUTBOX_DIR.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using LorneNo;
using Microsoft.Office.Interop.Outlook;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using tbmgcpp;

namespace LorneNoHostExample
{
    /// <summary>
    /// Runs one fixed scenario in order: set up Alice's backend, load the add-in, send a queued
    /// invitation, deliver Carol's invitation, then unload. Each step depends on the state that the
    /// earlier steps left behind.
    /// </summary>
    internal static class Program
    {
        // tbmgr's marker line in a queued mail (TBProxy.VALIDATION_KEY).
        private const string VALIDATION_KEY = "<HPTC-T-9BC1F7CD-1C60-3E2A-D528-7EC141246B08>";

        /// <summary>
        /// Alice's absolute data folder, set once by Main. AsOtherUser derives the other backends'
        /// folders from it and restores TB_DATA_DIR to it, so Main must set it before AsOtherUser
        /// runs.
        /// </summary>
        private static string _aliceDir;

        /// <summary>
        /// Returns 2 when TB_DATA_DIR is unset or empty, else 0 after shutdown. WaitUntil never
        /// reports a timeout, so a step that never completes shows only in what is printed
        /// afterwards.
        /// </summary>
        private static int Main()
        {
            _aliceDir = Environment.GetEnvironmentVariable("TB_DATA_DIR");
            if (string.IsNullOrEmpty(_aliceDir))
            {
                Console.WriteLine("Set TB_DATA_DIR to the data folder of the backend (and OUTLOOK_OUTBOX_DIR to the folder sent mails go to).");
                return 2;
            }
            // Trailing separators are trimmed before GetFullPath so that AsOtherUser's suffix
            // makes a sibling folder. For example, "/data/tb/" becomes "/data/tb", and Carol's
            // folder becomes "/data/tb-carol" rather than "/data/tb/-carol".
            _aliceDir = Path.GetFullPath(_aliceDir.TrimEnd('/', '\\'));
            // The outbox must exist before SendQueued counts its .eml files; CreateDirectory
            // leaves an existing folder as it is.
            Directory.CreateDirectory(MailItem.OutboxFolder);
            Console.WriteLine("Backend data folder (Alice): " + _aliceDir);
            Console.WriteLine("Outbox of the Outlook stand-in: " + MailItem.OutboxFolder);

            // Alice's tbmgr was set up before: her profile, mail through the Outlook add-in, new members
            // confirmed automatically.
            TBBackendProxy alice = new TBBackendProxy();
            alice.SetComponent();
            alice.SetTbOwnerSettings("Alice", "alice@example.com");
            alice.SetTbDistributionMethod(new uiDistroSettings { method = enTBDistroMethod.TBDIST_OUTLOOKADDIN });
            alice.SetIntSettings(enTBIntSetting.SETTINGS_TBMGR_CONFIRMATION, 0);

            Console.WriteLine();
            Console.WriteLine("== Outlook starts with Alice's account and loads the add-in");
            Application outlook = new Application();
            outlook.Session.AddAccount("Alice", "alice@example.com");
            ThisAddIn addin = new ThisAddIn();
            // The three IEntryPoint calls follow in the loader's order. Initialize gets a
            // HostServices that answers requests for Application with this Outlook instance.
            IEntryPoint entry = addin;
            entry.Initialize(new HostServices(outlook));
            entry.InitializeDataBindings();
            entry.FinishInitialization();
            uiOutlookAccount[] accounts = null;
            // Polls for up to 15 seconds until Alice's address is among the published accounts. A
            // negative result counts as not yet; if it never succeeds, accounts can stay null,
            // hence the empty-array fallback below.
            WaitUntil(() => alice.GetOutlookAccounts(ref accounts) >= 0 && accounts.Any(a => a.Email == "alice@example.com"));
            foreach (uiOutlookAccount a in accounts ?? new uiOutlookAccount[0])
            {
                Console.WriteLine("  account published to the backend: " + a.Name + " <" + a.Email + ">" + (a.Default == 1 ? " (default)" : ""));
            }
            EventWaitHandle wakeUp = null;
            // Index 0 selects the wake-up event. A result of 0 means it was opened, and SendQueued
            // later signals this handle.
            Console.WriteLine("  the add-in's wake-up event (index 0) is open: " + (alice.OpenNamedEventHandler(ref wakeUp, 0) == 0));

            Console.WriteLine();
            Console.WriteLine("== tbmgr invites Bob and Dave to the new TB \"Alpha\" and queues the mail for the add-in");
            uiUserContact bob = null;
            uiUserContact dave = null;
            dBTB alpha = null;
            TBMLetter invitation = null;
            alice.CreateContact("Bob", "bob@example.com", enContactChannelType.ECCH_EMAIL, ref bob);
            alice.CreateContact("Dave", "dave@example.com", enContactChannelType.ECCH_EMAIL, ref dave);
            alice.CreateTrustBoundary("Alpha", "", ref alpha);
            Console.WriteLine("  TBInvite: " + alice.TBInvite(alpha, ref invitation, bob, dave) + ", to: " + invitation.to);
            // Waits for one new mail in the outbox, although the invitation goes to both Bob and
            // Dave.
            SendQueued(alice, wakeUp, invitation, 1);
            foreach (long id in invitation.invitationIds)
            {
                Console.WriteLine("  invitation " + id + " mail status in the backend: " + alice.GetInvitationMailStatus(id) + " (1 = sent)");
            }

            Console.WriteLine();
            Console.WriteLine("== Carol (her own backend) invites Alice to \"Beta\"; the mail arrives in Alice's Inbox");
            // Carol's steps run against her own folder; only the returned letter comes back, and
            // its attachment becomes the file delivered to Alice.
            TBMLetter carolsLetter = AsOtherUser("carol", "Carol", "carol@example.com", carol =>
            {
                uiUserContact aliceContact = null;
                dBTB beta = null;
                TBMLetter letter = null;
                carol.CreateContact("Alice", "alice@example.com", enContactChannelType.ECCH_EMAIL, ref aliceContact);
                carol.CreateTrustBoundary("Beta", "", ref beta);
                carol.TBInvite(beta, ref letter, aliceContact);
                return letter;
            });
            MailItem received = Deliver(outlook, "Carol", "carol@example.com", "Invitation to Beta Trust Boundary", "Beta.tmi", carolsLetter.attachment);
            Console.WriteLine("  the mail is now read: " + !received.UnRead);
            PrintTBs(alice);
            PrintWorkItems(alice);

            Console.WriteLine();
            Console.WriteLine("== Outlook unloads the add-in");
            // Unloading comes after every mail has been handled. Exceptions that Outlook collected
            // from the add-in's handlers are listed afterwards instead of having stopped the run.
            entry.OnShutdown();
            Console.WriteLine("  shut down; the sending thread ends");
            foreach (System.Exception e in outlook.HandlerExceptions)
            {
                Console.WriteLine("  an add-in event handler threw, Outlook went on: " + e.GetType().Name + ": " + e.Message
                    + (e is InvalidOperationException ? " (the add-in starts tbmgr when it is not running; tbmgr is not installed here)" : ""));
            }
            return 0;
        }

        /// <summary>Queues the letter as tbmgr does (TBProxy.AppendSendingWorkItem), wakes the add-in, waits for its mails.</summary>
        private static string[] SendQueued(TBBackendProxy backend, EventWaitHandle wakeUp, TBMLetter letter, int mails, string oldTBName = "")
        {
            // The mails already present are counted so that the new ones are those after this
            // index in the name-sorted listing. This relies on new file names sorting after the
            // old ones.
            int before = Directory.GetFiles(MailItem.OutboxFolder, "*.eml").Length;
            string ids = "";
            // Invitation and remove-member letters carry several ids, written space-separated with
            // a trailing space: ids 7 and 8 give "7 8 ". Every other type writes its single
            // invitationId.
            if (letter.invitationIds != null && (letter.type == enEmailType.TB_EMAIL_INVITATION || letter.type == enEmailType.TB_EMAIL_REMOVE_MEMBER))
            {
                foreach (long id in letter.invitationIds)
                {
                    ids += id + " ";
                }
            }
            else
            {
                ids = letter.invitationId.ToString();
            }
            // The reply address defaults to the letter's sender. It is replaced by the last
            // channel address in the owner settings when those can be read and list at least one
            // channel.
            string to = letter.sender;
            uiOwnerSettings owner = null;
            if (backend.GetTbOwnerSettings(ref owner) >= 0 && owner != null && owner.channels.Length > 0)
            {
                to = owner.channels.Last().address;
            }
            // Ten newline-separated fields in a fixed order: type number, ids, reply address,
            // sender, to, TB name, recipients, old TB name, the marker line, and the attachment.
            // Because the attachment is last, it may itself span several lines.
            string content = string.Format("{0}\n{1}\n{2}\n{3}\n{4}\n{5}\n{6}\n{7}\n{8}\n{9}",
                (int)letter.type, ids, to, letter.sender, letter.to, letter.tbName, letter.recipients, oldTBName, VALIDATION_KEY, letter.attachment);
            dBWorkItem item = null;
            // The stored item is kept in item so that its workItemId can be checked after the
            // mails are sent.
            Console.WriteLine("  queued work item type " + (int)enWorkItemType.TBCMDLINE_NAVTOTBLIST + ": " + backend.AppendWorkItem(enWorkItemType.TBCMDLINE_NAVTOTBLIST, content, ref item));
            // The event is set only after AppendWorkItem has stored the item, so the item is
            // already queued when the signal goes out.
            wakeUp.Set();
            string[] files = WaitForMail(before + mails);
            dBWorkItem[] left = null;
            // A null or empty list for this item's id is reported as the add-in having removed the
            // item.
            backend.ListWorkItems(item.workItemId, ref left);
            Console.WriteLine("  the add-in removed the work item: " + (left == null || left.Length == 0));
            foreach (string f in files.Skip(before))
            {
                PrintMail(null, f);
            }
            // Returns only the mails produced during this call, by skipping the count taken at the
            // start.
            return files.Skip(before).ToArray();
        }

        private static string[] WaitForMail(int count)
        {
            string[] files = null;
            // The wait ends once at least count files exist. The 300 ms pause and the fresh
            // listing let a just-created file be completed, and pick up any file written
            // meanwhile.
            WaitUntil(() => (files = Directory.GetFiles(MailItem.OutboxFolder, "*.eml").OrderBy(f => f).ToArray()).Length >= count);
            Thread.Sleep(300);
            return Directory.GetFiles(MailItem.OutboxFolder, "*.eml").OrderBy(f => f).ToArray();
        }

        private static void PrintMail(Application outlook, string file)
        {
            Console.WriteLine("  sent mail " + Path.GetFileName(file) + ":");
            // Headers end at the first empty line, so only the header block's From, To, Bcc and
            // Subject lines print. Attachment disposition lines are then searched for in the whole
            // file.
            foreach (string line in File.ReadAllLines(file).TakeWhile(l => l.Length > 0))
            {
                if (line.StartsWith("From:") || line.StartsWith("To:") || line.StartsWith("Bcc:") || line.StartsWith("Subject:"))
                {
                    Console.WriteLine("    " + line);
                }
            }
            foreach (string line in File.ReadAllLines(file).Where(l => l.StartsWith("Content-Disposition: attachment")))
            {
                Console.WriteLine("    " + line);
            }
        }

        /// <summary>A mail with one exchange attachment arrives in Alice's Inbox.</summary>
        private static MailItem Deliver(Application outlook, string senderName, string senderEmail, string subject, string fileName, string content)
        {
            // The mail is built through Outlook's object model and then handed to DeliverMail as
            // an incoming message for Alice.
            MailItem mail = (MailItem)outlook.CreateItem(OlItemType.olMailItem);
            mail.SenderName = senderName;
            mail.SenderEmailAddress = senderEmail;
            mail.To = "alice@example.com";
            mail.Subject = subject;
            mail.HTMLBody = "<html><body>" + subject + "</body></html>";
            // A fresh temp folder lets the attachment file carry exactly fileName, such as
            // Beta.tmi, without clashing with other files. The folder is removed right after
            // Attachments.Add and before delivery.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, fileName);
            File.WriteAllText(path, content);
            mail.Attachments.Add(path, OlAttachmentType.olByValue, Type.Missing, fileName);
            Directory.Delete(dir, true);
            Console.WriteLine("  delivering \"" + subject + "\" from " + senderEmail + " with " + fileName);
            outlook.DeliverMail(mail);
            return mail;
        }

        /// <summary>Runs a step in another person's backend (a data folder beside Alice's).</summary>
        private static T AsOtherUser<T>(string folder, string name, string email, Func<TBBackendProxy, T> step)
        {
            // Only the backend created inside sees the switched folder: Alice at /data/tb gives
            // Carol /data/tb-carol. The finally block restores Alice's folder even when the step
            // throws.
            Environment.SetEnvironmentVariable("TB_DATA_DIR", _aliceDir + "-" + folder);
            try
            {
                TBBackendProxy other = new TBBackendProxy();
                other.SetComponent();
                other.SetTbOwnerSettings(name, email);
                return step(other);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TB_DATA_DIR", _aliceDir);
            }
        }

        private static void PrintTBs(TBBackendProxy backend)
        {
            uiTBRepository[] tbs = null;
            // The return code is not checked; a null array prints nothing.
            backend.GetAllUITBRepository(ref tbs);
            foreach (uiTBRepository tb in tbs ?? new uiTBRepository[0])
            {
                Console.WriteLine("  Alice's backend: TB \"" + tb.TBName + "\" of " + tb.ownerName + ", " + tb.memberStatus + (tb.isMine ? " (hers)" : ""));
            }
        }

        private static void PrintWorkItems(TBBackendProxy backend)
        {
            dBWorkItem[] items = null;
            backend.ListWorkItems(0, ref items);
            // A null result prints nothing; each item's type is shown both as its number and as
            // its name.
            foreach (dBWorkItem item in items ?? new dBWorkItem[0])
            {
                Console.WriteLine("  Alice's backend: work item " + item.workItemId + " of type " + (int)item.type + " (" + item.type + ") for tbmgr");
            }
        }

        private static void WaitUntil(Func<bool> done)
        {
            // Polls every 100 ms for at most 15 seconds and returns silently on timeout. done is
            // evaluated at least once, even when the deadline has already passed.
            DateTime end = DateTime.UtcNow.AddSeconds(15);
            while (!done() && DateTime.UtcNow < end)
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>What the VSTO loader hands the add-in: Outlook's Application.</summary>
        private sealed class HostServices : IServiceProvider
        {
            private readonly Application _outlook;

            public HostServices(Application outlook)
            {
                _outlook = outlook;
            }

            public object GetService(Type serviceType)
            {
                // Only a request for Application is answered; any other service type gets null.
                return serviceType == typeof(Application) ? _outlook : null;
            }
        }
    }
}
