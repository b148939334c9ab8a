/*
 * Loads the Outlook add-in once for all tests and drives it from two sides: tests write queued
 * mail into a backend and read what the add-in writes into the outbox folder, or deliver mail into
 * Outlook and then inspect a backend. Which backend a new TBBackendProxy opens depends on the
 * process-wide TB_DATA_DIR variable, set by Backend, so the last Backend call decides which
 * person's data a later proxy sees. The add-in was set up while TB_DATA_DIR pointed at Alice's
 * folder. Tests that deliver mail check the backend straight after Deliver returns, with no
 * waiting.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using LorneNo;
using Microsoft.Office.Interop.Outlook;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using tbmgcpp;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Outlook (the stand-in) with the LorneNo add-in loaded as the VSTO loader loads it. The add-in's
    /// sending thread and backend proxy are process-wide, so it is loaded once for all AddinTests and
    /// unloaded after them. Its user is Alice; her backend's data folder is "alice" under Root.
    /// </summary>
    public sealed class AddinFixture : IDisposable
    {
        // tbmgr's marker line in a queued mail (TBProxy.VALIDATION_KEY).
        private const string VALIDATION_KEY = "<HPTC-T-9BC1F7CD-1C60-3E2A-D528-7EC141246B08>";

        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each fixture gets its own folder,
        /// which Dispose removes.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "addin-" + Guid.NewGuid().ToString("N"));
        public readonly Application Outlook = new Application();
        private readonly ThisAddIn _addin = new ThisAddIn();
        /// <summary>
        /// Both old values are read when the fixture is built so that Dispose can put them back; an
        /// unset variable reads as null, and setting null removes it again.
        /// </summary>
        private readonly string _oldDir = Environment.GetEnvironmentVariable("TB_DATA_DIR");
        private readonly string _oldOutbox = Environment.GetEnvironmentVariable("OUTLOOK_OUTBOX_DIR");

        public AddinFixture()
        {
            // Set and created before the add-in starts, so the mail it writes lands under Root,
            // where Outbox looks for it.
            Environment.SetEnvironmentVariable("OUTLOOK_OUTBOX_DIR", Path.Combine(Root, "outbox"));
            Directory.CreateDirectory(Path.Combine(Root, "outbox"));
            // Backend leaves TB_DATA_DIR on Root/alice, and it is still there when the add-in is
            // initialized below.
            TBBackendProxy alice = Backend("alice");
            alice.SetTbOwnerSettings("Alice", "alice@example.com");
            alice.SetTbDistributionMethod(new uiDistroSettings { method = enTBDistroMethod.TBDIST_OUTLOOKADDIN });
            // The Outlook account uses the same address as the owner settings made just above.
            Outlook.Session.AddAccount("Alice", "alice@example.com");
            // The three IEntryPoint calls run in this order. The host services given to Initialize
            // answer only a request for Application.
            IEntryPoint entry = _addin;
            entry.Initialize(new HostServices(Outlook));
            entry.InitializeDataBindings();
            entry.FinishInitialization();
        }

        public void Dispose()
        {
            ((IEntryPoint)_addin).OnShutdown();
            Environment.SetEnvironmentVariable("TB_DATA_DIR", _oldDir);
            Environment.SetEnvironmentVariable("OUTLOOK_OUTBOX_DIR", _oldOutbox);
            // An IOException, for example from a file still held open, is swallowed so that
            // teardown does not fail; the folder then stays behind.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }

        /// <summary>Switches to the named person's data folder and gives a proxy on it.</summary>
        public TBBackendProxy Backend(string side)
        {
            // This is a process-wide setting, which is why the test class sits in the
            // "TB_DATA_DIR" xUnit collection: tests in one collection do not run in parallel.
            Environment.SetEnvironmentVariable("TB_DATA_DIR", Path.Combine(Root, side));
            TBBackendProxy proxy = new TBBackendProxy();
            // SetComponent has to return 0, or the calling test fails here.
            Assert.Equal(0, proxy.SetComponent());
            return proxy;
        }

        public string[] Outbox()
        {
            // Sorted by file name. Callers take the count before sending, skip that many files and
            // expect exactly one file to be left.
            return Directory.GetFiles(Path.Combine(Root, "outbox"), "*.eml").OrderBy(f => f).ToArray();
        }

        /// <summary>
        /// Queues the letter as tbmgr does (TBProxy.AppendSendingWorkItem: ten fields, type 8), sets the
        /// add-in's wake-up event and waits until the add-in has removed the item.
        /// </summary>
        public void QueueAndWake(TBBackendProxy backend, TBMLetter letter)
        {
            // With invitationIds { 5, 6 } this gives "5 6 ", each id followed by a space. When
            // invitationIds is null it gives the single invitationId, for example "0".
            string ids = letter.invitationIds != null ? string.Concat(letter.invitationIds.Select(id => id + " ")) : letter.invitationId.ToString();
            uiOwnerSettings owner = null;
            // The sender-address field below is the address of the last channel in the owner
            // settings filled in here.
            backend.GetTbOwnerSettings(ref owner);
            // The ten lines, in order: numeric letter type, ids, owner address, sender, to, TB
            // name, recipients, an empty field, the marker line and the attachment text.
            string content = string.Format("{0}\n{1}\n{2}\n{3}\n{4}\n{5}\n{6}\n{7}\n{8}\n{9}",
                (int)letter.type, ids, owner.channels.Last().address, letter.sender, letter.to, letter.tbName, letter.recipients, "", VALIDATION_KEY, letter.attachment);
            dBWorkItem item = null;
            // AppendWorkItem fills item; its workItemId is what the wait below polls for.
            Assert.Equal(0, backend.AppendWorkItem(enWorkItemType.TBCMDLINE_NAVTOTBLIST, content, ref item));
            EventWaitHandle wakeUp = null;
            Assert.Equal(0, backend.OpenNamedEventHandler(ref wakeUp, 0));
            wakeUp.Set();
            dBWorkItem[] left = null;
            // Done when the lookup by the item's id succeeds (a result of 0 or more) and returns
            // no items; WaitUntil gives up after about 20 seconds.
            Assert.True(WaitUntil(() => backend.ListWorkItems(item.workItemId, ref left) >= 0 && (left == null || left.Length == 0)), "the add-in did not take the queued mail");
        }

        /// <summary>A mail for Alice arrives in the Inbox, with an attachment when a name is given.</summary>
        public MailItem Deliver(string subject, string attachmentName, string content)
        {
            MailItem mail = (MailItem)Outlook.CreateItem(OlItemType.olMailItem);
            mail.SenderName = "Carol";
            mail.SenderEmailAddress = "carol@example.com";
            mail.To = "alice@example.com";
            mail.Subject = subject;
            mail.HTMLBody = "<p>" + subject + "</p>";
            if (attachmentName != null)
            {
                // Each attachment gets a fresh subfolder, so the file can carry exactly
                // attachmentName even when the same name is used again.
                string file = Path.Combine(Directory.CreateDirectory(Path.Combine(Root, "attach-" + Guid.NewGuid().ToString("N"))).FullName, attachmentName);
                File.WriteAllText(file, content);
                mail.Attachments.Add(file, OlAttachmentType.olByValue, Type.Missing, attachmentName);
            }
            Outlook.DeliverMail(mail);
            return mail;
        }

        public string AttachmentText(string mailFile, string name)
        {
            // Opens the written .eml file again as a mail item. Single throws when no attachment,
            // or more than one, has the given file name.
            MailItem mail = (MailItem)Outlook.CreateItemFromTemplate(mailFile);
            Attachment a = mail.Attachments.Cast<Attachment>().Single(x => x.FileName == name);
            // Saved under a random name inside Root, so Dispose cleans it up.
            string file = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            a.SaveAsFile(file);
            return File.ReadAllText(file);
        }

        /// <summary>
        /// Checks done before any wait, so it returns true at once if the condition already holds.
        /// Otherwise it polls every 50 ms until a 20-second UTC deadline, roughly 400 checks, and
        /// then returns false.
        /// </summary>
        public static bool WaitUntil(Func<bool> done)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(20);
            while (!done())
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }

        private sealed class HostServices : IServiceProvider
        {
            private readonly Application _outlook;

            public HostServices(Application outlook)
            {
                _outlook = outlook;
            }

            public object GetService(Type serviceType)
            {
                // Only Application is served; a request for any other type gets null.
                return serviceType == typeof(Application) ? _outlook : null;
            }
        }
    }

    /// <summary>The Outlook add-in's jobs: send what tbmgr queued, take in received exchange mails.</summary>
    [Collection("TB_DATA_DIR")]
    public class AddinTests : IClassFixture<AddinFixture>
    {
        /// <summary>
        /// One AddinFixture, and so one loaded add-in, is shared by every test of this class
        /// through IClassFixture.
        /// </summary>
        private readonly AddinFixture _f;

        public AddinTests(AddinFixture f)
        {
            _f = f;
        }

        [Fact]
        public void QueuedInvitationForTwoIsSentWithItsCodeAndMarkedSent()
        {
            TBBackendProxy alice = _f.Backend("alice");
            uiUserContact bob = null;
            uiUserContact dave = null;
            dBTB tb = null;
            TBMLetter letter = null;
            alice.CreateContact("Bob", "bob@example.com", enContactChannelType.ECCH_EMAIL, ref bob);
            alice.CreateContact("Dave", "dave@example.com", enContactChannelType.ECCH_EMAIL, ref dave);
            alice.CreateTrustBoundary("Alpha", "", ref tb);
            // Inviting two contacts fills letter with two invitation ids, as asserted below.
            Assert.Equal(0, alice.TBInvite(tb, ref letter, bob, dave));
            int before = _f.Outbox().Length;

            _f.QueueAndWake(alice, letter);

            string mail = _f.Outbox().Skip(before).Single();
            string text = File.ReadAllText(mail);
            Assert.Contains("bob@example.com", text);
            Assert.Contains("dave@example.com", text);
            Assert.Contains("Subject: Invitation to Alpha", text);
            // The attachment named after the TB must carry the letter's attachment text unchanged.
            Assert.Equal(letter.attachment, _f.AttachmentText(mail, "Alpha.tmi"));
            Assert.Equal(2, letter.invitationIds.Length);
            foreach (long id in letter.invitationIds)
            {
                // Each invitation's mail status must read 1 once the add-in has sent the mail.
                Assert.Equal(1, alice.GetInvitationMailStatus(id));
            }
        }

        [Fact]
        public void ReceivedInvitationMailSetsUpTheTBInTheInviteesBackend()
        {
            // Carol plays the inviter here. The switch back to alice below puts TB_DATA_DIR back
            // on the folder the add-in was set up with.
            TBBackendProxy carol = _f.Backend("carol");
            carol.SetTbOwnerSettings("Carol", "carol@example.com");
            uiUserContact alice = null;
            dBTB beta = null;
            TBMLetter letter = null;
            carol.CreateContact("Alice", "alice@example.com", enContactChannelType.ECCH_EMAIL, ref alice);
            carol.CreateTrustBoundary("Beta", "", ref beta);
            Assert.Equal(0, carol.TBInvite(beta, ref letter, alice));
            TBBackendProxy invitee = _f.Backend("alice");

            MailItem mail = _f.Deliver("Invitation to Beta Trust Boundary", "Beta.tmi", letter.attachment);

            uiTBRepository[] tbs = null;
            invitee.GetAllUITBRepository(ref tbs);
            uiTBRepository got = tbs.Single(t => t.TBName == "Beta");
            Assert.False(got.isMine);
            Assert.Equal(enMemberShipOrInvitationStatus.INVITED_TO_TB, got.memberStatus);
            dBWorkItem[] items = null;
            invitee.ListWorkItems(0, ref items);
            // Taking in the mail must queue a TBEXCHANGE work item whose content equals the
            // attachment, and must mark the mail as read.
            Assert.Contains(items, i => i.type == enWorkItemType.TBEXCHANGE && i.content == letter.attachment);
            Assert.False(mail.UnRead);
        }

        [Fact]
        public void ReceivedMailWithoutExchangeAttachmentLeavesTheBackendAsItWas()
        {
            TBBackendProxy alice = _f.Backend("alice");
            string before = Snapshot(alice);

            MailItem withText = _f.Deliver("Minutes", "minutes.txt", "nothing to exchange");
            MailItem plain = _f.Deliver("Lunch?", null, null);

            // Neither a .txt attachment nor a mail without attachments may change the backend, and
            // both mails stay unread.
            Assert.Equal(before, Snapshot(alice));
            Assert.True(withText.UnRead);
            Assert.True(plain.UnRead);
        }

        [Fact]
        public void InvitationToAnExchangeAddressGoesToItsSmtpAddressAndRepairsTheContact()
        {
            const string x500 = "/o=Example/ou=Exchange Administrative Group/cn=Recipients/cn=erin";
            // A global address list entry whose X.500 path resolves to an SMTP address through
            // PrimarySmtpAddress.
            ExchangeUser erin = (ExchangeUser)_f.Outlook.Session.GetGlobalAddressList().AddressEntries.Add("EX", "Erin", x500);
            erin.PrimarySmtpAddress = "erin@example.com";
            TBBackendProxy alice = _f.Backend("alice");
            uiUserContact contact = null;
            dBTB tb = null;
            TBMLetter letter = null;
            // The contact is stored with the X.500 path as its address on an ECCH_NET channel.
            alice.CreateContact("Erin", x500, enContactChannelType.ECCH_NET, ref contact);
            alice.CreateTrustBoundary("Delta", "", ref tb);
            Assert.Equal(0, alice.TBInvite(tb, ref letter, contact));
            int before = _f.Outbox().Length;

            _f.QueueAndWake(alice, letter);

            Assert.Contains("To: erin@example.com", File.ReadAllText(_f.Outbox().Skip(before).Single()));
            uiUserContact[] contacts = null;
            alice.GetContactList(ref contacts);
            // After sending, the contact's last channel holds the SMTP address in place of the
            // X.500 path.
            Assert.Equal("erin@example.com", contacts.Single(c => c.name == "Erin").channels.Last().address);
        }

        [Fact]
        public void QueuedMailFromNameAndAddressSenderIsSent()
        {
            TBBackendProxy alice = _f.Backend("alice");
            int before = _f.Outbox().Length;
            // The sender is given in "Name <address>" form. With no invitation ids, the ids field
            // becomes the invitationId 0.
            TBMLetter letter = new TBMLetter("Gamma", "bob@example.com", "Alice <alice@example.com>", null, enEmailType.TB_EMAIL_TBDELETION, 0);

            _f.QueueAndWake(alice, letter);

            string text = File.ReadAllText(_f.Outbox().Skip(before).Single());
            Assert.Contains("Subject: Deleted Gamma", text);
            Assert.Contains("To: bob@example.com", text);
        }

        /// <summary>
        /// Builds a comparable string from TB name:status pairs, work item id:type:content triples
        /// and the contact count, treating a null array as empty. With no TBs, no work items and 3
        /// contacts it gives "##3".
        /// </summary>
        private static string Snapshot(TBBackendProxy backend)
        {
            uiTBRepository[] tbs = null;
            dBWorkItem[] items = null;
            uiUserContact[] contacts = null;
            backend.GetAllUITBRepository(ref tbs);
            backend.ListWorkItems(0, ref items);
            backend.GetContactList(ref contacts);
            return string.Join("|", (tbs ?? new uiTBRepository[0]).Select(t => t.TBName + ":" + t.memberStatus))
                + "#" + string.Join("|", (items ?? new dBWorkItem[0]).Select(i => i.workItemId + ":" + i.type + ":" + i.content))
                + "#" + (contacts ?? new uiUserContact[0]).Length;
        }
    }
}
