/*
 * Exercises TBBackendProxy from tbmgcpp end to end: creating trust boundaries, the invite, accept,
 * confirm and complete exchange, member removal, folder encryption, notifications, work items,
 * backup, licensing and named events. xUnit builds a new instance for each test, and each instance
 * has its own temporary root. Side points TB_DATA_DIR at a subfolder of that root, so one process
 * plays owner and invitee in turn, handing letters across as attachments or as files in the mail
 * folder. The constructor starts on the owner side with SetComponent. Dispose restores the
 * variable, disposes the proxy and removes the root. Return codes are checked by value, with 0
 * expected for success.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using tbmgcpp;
using Xunit;

namespace Tests
{
    /// <summary>
    /// tbmgcpp as tbmgr's TBProxy drives it. Each side of an exchange has its own data folder,
    /// chosen through TB_DATA_DIR, so these tests share one collection and never run at once.
    /// </summary>
    [Collection("TB_DATA_DIR")]
    public class TbmgcppTests : IDisposable
    {
        /// <summary>
        /// The GUID in N format gives each test instance its own root, so folders left over from
        /// other runs do not clash.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "tbmgcpp-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read before any call to Side, so Dispose can put the process-wide variable back as it
        /// was; if it was unset, the saved null removes it again.
        /// </summary>
        private readonly string _oldDir = Environment.GetEnvironmentVariable("TB_DATA_DIR");
        private readonly TBBackendProxy _proxy = new TBBackendProxy();

        public TbmgcppTests()
        {
            Side("owner");
            // Every test starts with the owner's data folder selected and with SetComponent
            // returning 0.
            Assert.Equal(0, _proxy.SetComponent());
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TB_DATA_DIR", _oldDir);
            _proxy.Dispose();
            // Only IOException is swallowed, so a busy file leaves the folder behind instead of
            // failing the test. Other exceptions still surface.
            try { Directory.Delete(_root, true); } catch (IOException) { }
        }

        private void Side(string name)
        {
            // Only the environment variable changes; the same _proxy object is used for every
            // side.
            Environment.SetEnvironmentVariable("TB_DATA_DIR", Path.Combine(_root, name));
        }

        private string Dir(string name)
        {
            // CreateDirectory returns the existing folder when it is already there, so Dir("mail")
            // can be called for each letter and gives the same path each time.
            return Directory.CreateDirectory(Path.Combine(_root, name)).FullName;
        }

        private string Write(string name, string text)
        {
            // Letters are written to the mail folder under the root, outside every side's data
            // folder.
            string file = Path.Combine(Dir("mail"), name);
            File.WriteAllText(file, text);
            return file;
        }

        private dBTB NewTB(string name)
        {
            dBTB tb = null;
            Assert.Equal(0, _proxy.CreateTrustBoundary(name, "", ref tb));
            return tb;
        }

        private int Status(string path)
        {
            // The status comes back boxed in a ValueType. The cast unboxes it as an int.
            ValueType v = 0;
            Assert.Equal(0, _proxy.GetPathStatus(path, ref v));
            return (int)v;
        }

        [Fact]
        public void Exchange_InviteAcceptVerifyConfirmComplete_MakesBothSidesMembers()
        {
            _proxy.SetTbOwnerSettings("Olga Owner", "olga@example.org");
            dBTB tb = NewTB("Project");
            uiUserContact ivan = null, petra = null;
            _proxy.CreateContact("Ivan", "ivan@example.org", enContactChannelType.ECCH_EMAIL, ref ivan);
            _proxy.CreateContact("Petra", "petra@example.org", enContactChannelType.ECCH_EMAIL, ref petra);
            TBMLetter invitation = null;
            // The null between the two contacts is skipped: two invitation ids result, and the To
            // line joins the two addresses with a semicolon in argument order.
            Assert.Equal(0, _proxy.TBInvite(tb, ref invitation, ivan, null, petra));
            Assert.Equal(2, invitation.invitationIds.Length);
            Assert.Equal("ivan@example.org;petra@example.org", invitation.to);
            string shared = Path.Combine(Dir("shared"), "plan.txt");
            File.WriteAllText(shared, "the plan");
            // Encrypting the shared file for the new TB gives the invitee something that can be
            // read only after joining.
            Assert.Equal(0, _proxy.SpotEncrypt(tb.tbId, new[] { shared }));

            // The invitee reads the .tmi, accepts and reads out her verification code.
            Side("invitee");
            _proxy.SetTbOwnerSettings("Petra P", "petra@example.org");
            dBWorkItem item = null;
            uiTBExchangeInfo info = null;
            // A Subject line is placed before the attachment text, and setup still finds the
            // invitation in it.
            Assert.Equal(0, _proxy.TBSetupFromFile(Write("Project.tmi", "Subject: invitation\n" + invitation.attachment), ref item, ref info));
            Assert.Equal(enExchangeStatus.ES_NEW_INVITATION, info.invitation.state);
            // Before acceptance the invitation has no local TB, reported as tbId -1. The invitee
            // is matched by the address on the last channel.
            Assert.Equal(-1, info.tb.tbId);
            Assert.Equal("petra@example.org", info.invitee.channels.Last().address);
            TBMLetter acceptance = null;
            Assert.Equal(0, _proxy.TBAccept(info, item.content, ref acceptance));
            Assert.Equal(enEmailType.TB_EMAIL_ACCEPTANCE, acceptance.type);
            Assert.Equal("olga@example.org", acceptance.to);
            dBTB[] joined = null;
            _proxy.GetTrustBoundaries(0, ref joined);
            // Accepting creates exactly one local TB. Its id is kept for the code and for the
            // later member checks.
            long joinedId = Assert.Single(joined).tbId;
            string code = null;
            Assert.Equal(0, _proxy.GenerateTBInvitationOOBCheck(joinedId, ref code));
            // The verification code is five words separated by spaces.
            Assert.Equal(5, code.Split(' ').Length);
            // With tbId 0, a side that is not yet a member cannot open the owner's encrypted file,
            // and the call returns non-zero.
            Assert.NotEqual(0, _proxy.SpotEncrypt(0, new[] { shared }));

            // The owner requires the code: a wrong one is refused and the acceptance stays pending.
            Side("owner");
            // Setting 2 makes the owner's TBConfirm require the code. Enrol leaves the setting
            // unchanged and confirms with a null code.
            Assert.Equal(0, _proxy.SetIntSettings(enTBIntSetting.SETTINGS_TBMGR_CONFIRMATION, 2));
            Assert.Equal(0, _proxy.TBSetupFromFile(Write("Project.tma", acceptance.attachment), ref item, ref info));
            Assert.Equal(enExchangeStatus.ES_NEW_ACCEPTANCE, info.invitation.state);
            // The wrong code differs from the real one in its first word: a real code that starts
            // with Zulu gets a Yankee first word, and any other code gets Zulu.
            string wrong = code.StartsWith("Zulu") ? "Yankee Zulu Zulu Zulu Zulu" : "Zulu Zulu Zulu Zulu Zulu";
            TBMLetter confirmation = null;
            Assert.Equal(-10216, _proxy.TBConfirm(item.content, wrong, ref confirmation));
            // A null code is refused with the same -10216 as a wrong one.
            Assert.Equal(-10216, _proxy.TBConfirm(item.content, null, ref confirmation));
            // Reloading the work item from the database shows the refused attempts left the
            // acceptance pending and added no member.
            Assert.Equal(0, _proxy.TBSetupFromDatabase(item, ref info));
            Assert.Equal(enExchangeStatus.ES_NEW_ACCEPTANCE, info.invitation.state);
            uiTBMember[] members = null;
            _proxy.ListMembers(tb.tbId, ref members);
            Assert.Empty(members);
            // The real code in upper case is accepted, so the comparison ignores letter case.
            Assert.Equal(0, _proxy.TBConfirm(item.content, code.ToUpperInvariant(), ref confirmation));
            Assert.Equal(enEmailType.TB_EMAIL_CONFIRMATION, confirmation.type);
            TBMLetter again = null;
            // A second confirmation of the same acceptance is refused with -10207.
            Assert.Equal(-10207, _proxy.TBConfirm(item.content, code, ref again));
            _proxy.ListMembers(tb.tbId, ref members);
            // The new member is identified by the address on its last channel, as on the invitee
            // side.
            Assert.Equal("petra@example.org", Assert.Single(members).channels.Last().address);

            // The invitee completes the confirmation and can read the group's files.
            Side("invitee");
            Assert.Equal(0, _proxy.TBSetupFromFile(Write("Project.tmc", confirmation.attachment), ref item, ref info));
            Assert.Equal(enExchangeStatus.ES_NEW_CONFIRMED, info.invitation.state);
            // Once the confirmation is loaded, accepting the invitation again is refused with
            // -10218.
            Assert.Equal(-10218, _proxy.TBAccept(info, item.content, ref acceptance));
            uiConfirmationInfo done = null;
            Assert.Equal(0, _proxy.TBCompleteConfirmation(item.content, ref done));
            _proxy.ListMembers(joinedId, ref members);
            Assert.Equal("olga@example.org", Assert.Single(members).channels.Last().address);
            uiTBRepository[] repos = null;
            _proxy.GetAllUITBRepository(ref repos);
            Assert.Contains(repos, r => r.dbTb.tbId == joinedId && r.memberStatus == enMemberShipOrInvitationStatus.TB_MEMBER);
            // With membership complete, the call with tbId 0 succeeds and the file reads as plain
            // text again.
            Assert.Equal(0, _proxy.SpotEncrypt(0, new[] { shared }));
            Assert.Equal("the plan", File.ReadAllText(shared));
        }

        [Fact]
        public void Invitation_ForSomeoneElse_IsNotTakenWhenSeveralAreInvited()
        {
            dBTB tb = NewTB("Two");
            uiUserContact a = null, b = null;
            _proxy.CreateContact("A", "a@example.org", enContactChannelType.ECCH_EMAIL, ref a);
            _proxy.CreateContact("B", "b@example.org", enContactChannelType.ECCH_EMAIL, ref b);
            TBMLetter invitation = null;
            _proxy.TBInvite(tb, ref invitation, a, b);

            Side("stranger");
            _proxy.SetTbOwnerSettings("C", "c@example.org");
            uiTBExchangeInfo info = null;
            // The third address is on neither invitation, so reading the code returns -10208
            // instead of taking one of the two.
            Assert.Equal(-10208, _proxy.TBSetupFromCode(invitation.attachment, ref info));
        }

        /// <summary>Runs the whole exchange for one contact with automatic confirmation, back on the owner's side.</summary>
        private void Enrol(dBTB tb, uiUserContact contact, string side)
        {
            // One letter variable carries every step: first the invitation, then the acceptance,
            // then the confirmation. Each attachment is fed to the next call as work-item content.
            TBMLetter letter = null;
            _proxy.TBInvite(tb, ref letter, contact);
            Side(side);
            // The invitee side takes the contact's own name and the address on its first channel,
            // so the invitation matches this side.
            _proxy.SetTbOwnerSettings(contact.name, contact.channels[0].address);
            uiTBExchangeInfo info = null;
            _proxy.TBSetupFromCode(letter.attachment, ref info);
            Assert.Equal(0, _proxy.TBAccept(info, letter.attachment, ref letter));
            Side("owner");
            // A null code passes here because the confirmation setting is left unchanged on the
            // owner side.
            Assert.Equal(0, _proxy.TBConfirm(letter.attachment, null, ref letter));
            Side(side);
            uiConfirmationInfo done = null;
            Assert.Equal(0, _proxy.TBCompleteConfirmation(letter.attachment, ref done));
            // Ends on the owner side, so callers carry on as the owner.
            Side("owner");
        }

        [Fact]
        public void RemoveMember_MovesTheGroupToANewKeyAndInvitesTheSelected()
        {
            dBTB tb = NewTB("Team");
            string folder = Dir("team");
            string file = Path.Combine(folder, "a.txt");
            File.WriteAllText(file, "secret");
            // The folder is put under the TB before anyone joins, so its file is encrypted before
            // the members are enrolled.
            _proxy.SetTBFolders(tb.tbId, new[] { folder });
            uiUserContact ivan = null, petra = null;
            _proxy.CreateContact("Ivan", "ivan@example.org", enContactChannelType.ECCH_EMAIL, ref ivan);
            _proxy.CreateContact("Petra", "petra@example.org", enContactChannelType.ECCH_EMAIL, ref petra);
            Enrol(tb, ivan, "ivan");
            Enrol(tb, petra, "petra");

            dBTB newTb = null;
            TBMLetter letter = null;
            // tbmgr passes the members left selected, the ones carried into the new group: Ivan is removed.
            Assert.Equal(0, _proxy.TBRemoveMember(tb.tbId, "Team", ref newTb, ref letter, petra));
            // Only the kept member is addressed; the removed one is not on the To line.
            Assert.Equal(enEmailType.TB_EMAIL_REMOVE_MEMBER, letter.type);
            Assert.Equal("petra@example.org", letter.to);
            dBTB[] tbs = null;
            _proxy.GetTrustBoundaries(0, ref tbs);
            // The old TB is gone: the owner side lists a single TB, the new one returned by the
            // call.
            Assert.Equal(newTb.tbId, Assert.Single(tbs).tbId);
            uiFolder[] folders = null;
            _proxy.GetTBFolders(newTb.tbId, ref folders);
            Assert.Single(folders);
            // The file keeps status 8, the same value the folder test reports right after
            // encryption.
            Assert.Equal(8, Status(file));

            Side("ivan");
            // The removed member's side can no longer decrypt the file, while the owner's side
            // still can.
            Assert.NotEqual(0, _proxy.SpotEncrypt(0, new[] { file }));
            Side("owner");
            Assert.Equal(0, _proxy.SpotEncrypt(0, new[] { file }));
            Assert.Equal("secret", File.ReadAllText(file));
        }

        [Fact]
        public void MemberList_TbIdZero_GivesMembersAndInviteesOfEveryTBOncePerContact()
        {
            dBTB a = NewTB("A"), b = NewTB("B");
            uiUserContact ivan = null, petra = null;
            _proxy.CreateContact("Ivan", "ivan@example.org", enContactChannelType.ECCH_EMAIL, ref ivan);
            _proxy.CreateContact("Petra", "petra@example.org", enContactChannelType.ECCH_EMAIL, ref petra);
            Enrol(a, ivan, "ivan");
            TBMLetter letter = null;
            _proxy.TBInvite(b, ref letter, ivan, petra);

            uiTBMemberRepository[] list = null;
            // TbId 0 lists every TB, and a contact in several TBs appears once.
            Assert.Equal(0, _proxy.ListUITBRepositoryMembers(0, ref list));
            Assert.Equal(2, list.Length);
            uiTBMemberRepository i = list.Single(m => m.userId == ivan.userId), p = list.Single(m => m.userId == petra.userId);
            // The first contact is a member of A and is invited to B; its single row is the
            // membership in A. The second contact is only invited, to B.
            Assert.Equal(new object[] { a.tbId, enMemberShipOrInvitationStatus.TB_MEMBER }, new object[] { i.tbId, i.memberStatus });
            Assert.Equal(new object[] { b.tbId, enMemberShipOrInvitationStatus.INVITED_TO_TB }, new object[] { p.tbId, p.memberStatus });
        }

        private uiTBRepository SharedRow(long userId)
        {
            uiTBRepository[] rows = null;
            // Gives the rows for the TBs shared with one contact. Each step of the exchange below
            // expects exactly one.
            Assert.Equal(0, _proxy.GetUITBRepositoryCommonWithAGivenMember(userId, ref rows));
            return Assert.Single(rows);
        }

        [Fact]
        public void SharedTBRows_OfferEachExchangeStep_AndTheFinishedExchangeLeavesTheTBsOwnRow()
        {
            _proxy.SetTbOwnerSettings("Olga", "olga@example.org");
            dBTB tb = NewTB("Project");
            uiUserContact petra = null;
            _proxy.CreateContact("Petra", "petra@example.org", enContactChannelType.ECCH_EMAIL, ref petra);
            TBMLetter letter = null;
            _proxy.TBInvite(tb, ref letter, petra);
            // Right after the invitation, the owner's row for the invitee shows INVITED_TO_TB.
            Assert.Equal(enMemberShipOrInvitationStatus.INVITED_TO_TB, SharedRow(petra.userId).memberStatus);

            // The invitee opens the inviter's page: the invitation's row accepts with its work item, as TBAction does.
            Side("invitee");
            _proxy.SetTbOwnerSettings("Petra", "petra@example.org");
            dBWorkItem item = null;
            uiTBExchangeInfo info = null;
            _proxy.TBSetupFromFile(Write("Project.tmi", letter.attachment), ref item, ref info);
            // The inviter's userId, taken from the exchange info on the invitee side, keys the
            // shared rows there.
            long olga = info.inviter.userId;
            uiTBRepository row = SharedRow(olga);
            // Before acceptance the row has no local TB (-1), is not the invitee's own, offers
            // ACCEPT_INVITATION and carries the invitation's work item.
            Assert.Equal(new object[] { -1L, false, enMemberShipOrInvitationStatus.INVITED_TO_TB, enInviteeActions.ACCEPT_INVITATION, item.workItemId },
                new object[] { row.dbTb.tbId, row.isMine, row.memberStatus, row.inviteeActions, row.workItem.workItemId });
            Assert.Equal(0, _proxy.TBSetupFromDatabase(row.workItem, ref info));
            Assert.Equal(0, _proxy.TBAccept(info, row.workItem.content, ref letter));
            row = SharedRow(olga);
            // After acceptance the row keeps the same work item and moves to ACCEPTED_TB_INVITE.
            // Its tbId is now the joined TB's id.
            Assert.Equal(new object[] { enMemberShipOrInvitationStatus.ACCEPTED_TB_INVITE, item.workItemId }, new object[] { row.memberStatus, row.workItem.workItemId });
            string code = null;
            Assert.Equal(0, _proxy.GenerateTBInvitationOOBCheck(row.dbTb.tbId, ref code));
            long joined = row.dbTb.tbId;
            // The acceptance was sent: the send-completion handler removes CureentWorkitemID, the row's item.
            Assert.Equal(0, _proxy.RemoveWorkItem(row.workItem.workItemId));

            // The owner's row for Petra carries the acceptance's work item, which TBConfirmAsync confirms.
            Side("owner");
            _proxy.TBSetupFromFile(Write("Project.tma", letter.attachment), ref item, ref info);
            row = SharedRow(petra.userId);
            // On the owner side the row carries the acceptance's work item, and confirming from
            // its content with a null code succeeds.
            Assert.Equal(new object[] { enMemberShipOrInvitationStatus.ACCEPTED_TB_INVITE, item.workItemId }, new object[] { row.memberStatus, row.workItem.workItemId });
            Assert.Equal(0, _proxy.TBConfirm(row.workItem.content, null, ref letter));

            // tcshext completes the .tmc and removes its item: the TB list has the TB's own row.
            Side("invitee");
            _proxy.TBSetupFromFile(Write("Project.tmc", letter.attachment), ref item, ref info);
            uiConfirmationInfo done = null;
            Assert.Equal(0, _proxy.TBCompleteConfirmation(item.content, ref done));
            _proxy.RemoveWorkItem(item.workItemId);
            uiTBRepository[] repos = null;
            _proxy.RenameTrustBoundary(joined, "Ours");
            _proxy.GetAllUITBRepository(ref repos);
            // After the rename, the single row shows the new alias with TB_MEMBER, so the finished
            // exchange leaves no separate invitation row.
            Assert.Equal(new object[] { joined, "Ours", enMemberShipOrInvitationStatus.TB_MEMBER }, new object[] { Assert.Single(repos).dbTb.tbId, repos[0].Alias, repos[0].memberStatus });
            _proxy.TBDeletion(joined, ref letter);
            _proxy.GetAllUITBRepository(ref repos);
            // Deleting the TB leaves no rows at all.
            Assert.Empty(repos);
        }

        [Fact]
        public void AddressBook_GivesTheFilesEntries_NoFileIsACancelledDialog()
        {
            uiUserContact[] picked = null;
            // With no addressbook.txt in the owner data folder, the call returns -9004.
            Assert.Equal(-9004, _proxy.GetContactsFromAddressBook(ref picked));
            File.WriteAllText(Path.Combine(_root, "owner", "addressbook.txt"), "Ivan Ivanov <ivan@example.org>\n\npetra@example.org\n");
            Assert.Equal(0, _proxy.GetContactsFromAddressBook(ref picked));
            // The blank line is skipped, and the bare address line gets the address as its name
            // too: two entries give four strings.
            Assert.Equal(new[] { "Ivan Ivanov", "ivan@example.org", "petra@example.org", "petra@example.org" },
                picked.SelectMany(c => new[] { c.name, c.channels[0].address }));
        }

        [Fact]
        public void OwnerAddress_TheOneSavedLastIsFirstAndLast()
        {
            uiOwnerSettings owner = null;
            // Saving the first address again after a different one shows that the last address
            // saved sits at both ends of the channel list.
            foreach (string email in new[] { "old@example.org", "new@example.org", "old@example.org" })
            {
                _proxy.SetTbOwnerSettings("Olga", email);
                _proxy.GetTbOwnerSettings(ref owner);
                Assert.Equal(new[] { email, email }, new[] { owner.channels[0].address, owner.channels.Last().address });
            }
        }

        [Fact]
        public void Folder_EncryptedAndDecrypted_KeepsItsBytesAndReportsStatus()
        {
            dBTB tb = NewTB("Files");
            string folder = Dir("docs");
            string file = Path.Combine(folder, "a.bin");
            // Bytes follow the pattern i*7, which wraps modulo 256: i = 40 gives 280 - 256 = 24.
            byte[] bytes = Enumerable.Range(0, 1000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(file, bytes);
            string outside = Path.Combine(Dir("other"), "b.txt");
            File.WriteAllText(outside, "plain");
            // A file and its folder outside any TB report 9 and 6, the values they return to after
            // removal below.
            Assert.Equal(9, Status(outside));
            Assert.Equal(6, Status(Path.GetDirectoryName(outside)));

            Assert.Equal(0, _proxy.SetTBFolders(tb.tbId, new[] { folder }));
            // Adding the folder encrypts its existing file in place, so the bytes differ at once.
            Assert.NotEqual(bytes, File.ReadAllBytes(file));
            Assert.Equal(8, Status(file));
            Assert.Equal(3, Status(folder));
            uiFolder[] folders = null;
            _proxy.GetTBFolders(tb.tbId, ref folders);
            // The single file is counted as in progress, with nothing left to convert.
            Assert.Equal(1, Assert.Single(folders).progressFiles);
            Assert.Equal(0, folders[0].toBeConvertedFiles);

            Assert.Equal(0, _proxy.RemoveTBFolders(new[] { folder }));
            // Removing the folder decrypts the file back to the exact original bytes.
            Assert.Equal(bytes, File.ReadAllBytes(file));
            Assert.Equal(9, Status(file));
            Assert.Equal(6, Status(folder));
        }

        [Fact]
        public void Folder_Change_RaisesChangeInFolderOnTheNotificationThread()
        {
            dBTB tb = NewTB("Watched");
            string folder = Dir("watched");
            _proxy.SetTBFolders(tb.tbId, new[] { folder });
            uiFolder[] folders = null;
            _proxy.GetTBFolders(tb.tbId, ref folders);
            ManualResetEvent seen = new ManualResetEvent(false);
            tbNotificationItem got = null;
            // The handler keeps the item and signals the event, because notifications arrive on
            // another thread.
            eventHappened handler = n => { got = n; seen.Set(); };
            _proxy.GetBackendNotifier().OnEvent += handler;
            try
            {
                _proxy.CreateNotificationList();
                _proxy.CreateNotificationThread();
                // The pause gives the notification thread time to start before the write.
                Thread.Sleep(1500);
                File.WriteAllText(Path.Combine(folder, "new.txt"), "x");
                Assert.True(seen.WaitOne(10000));
                Assert.Equal(tbNotificationItem.enType.NT_CHANGE_IN_FOLDER, got.type);
                // The second parameter carries the watched folder's id as text.
                Assert.Equal(folders[0].folderId.ToString(), got.parameters[1]);
            }
            finally
            {
                // Stopping the thread and unsubscribing in finally keeps a failed wait from
                // leaving a live watcher or handler behind.
                _proxy.DestroyNotificationThread();
                _proxy.GetBackendNotifier().OnEvent -= handler;
            }
        }

        [Fact]
        public void WorkItem_AppendedListedAndRemoved()
        {
            dBWorkItem item = null;
            // The content mixes CRLF and LF line breaks, a trailing space and a control character,
            // and must come back unchanged.
            string content = "0\r\n1 2 \nname<HPTCname13658>a@b\u0001\n";
            Assert.Equal(0, _proxy.AppendWorkItem(enWorkItemType.TBCMDLINE_SPOTENCFILE, content, ref item));
            dBWorkItem[] items = null;
            // Listing with the item's id returns just that item. With 0, as after the removal,
            // every item is listed.
            Assert.Equal(0, _proxy.ListWorkItems(item.workItemId, ref items));
            Assert.Equal(content, Assert.Single(items).content);
            Assert.Equal(enWorkItemType.TBCMDLINE_SPOTENCFILE, items[0].type);
            Assert.Equal(0, _proxy.RemoveWorkItem(item.workItemId));
            _proxy.ListWorkItems(0, ref items);
            Assert.Empty(items);
            // A second removal of the same id returns a negative code.
            Assert.True(_proxy.RemoveWorkItem(item.workItemId) < 0);
        }

        [Fact]
        public void Backup_RestoredOnlyWithItsPassword()
        {
            NewTB("Kept");
            string file = Path.Combine(Dir("backup"), "db.tsb");
            Assert.Equal(0, _proxy.BackupDB(file, "s3cret"));
            dBTB[] tbs = null;
            _proxy.GetTrustBoundaries(0, ref tbs);
            TBMLetter letter = null;
            // The backed-up TB is deleted and another is created, so a restore can be told apart
            // from the current state.
            _proxy.TBDeletion(tbs[0].tbId, ref letter);
            NewTB("Later");

            // The wrong password gives -10259 and leaves the current database as it was.
            Assert.Equal(-10259, _proxy.RestoreDB(file, "wrong"));
            _proxy.GetTrustBoundaries(0, ref tbs);
            Assert.Equal("Later", Assert.Single(tbs).name);
            Assert.Equal(0, _proxy.RestoreDB(file, "s3cret"));
            _proxy.GetTrustBoundaries(0, ref tbs);
            // The right password replaces the current state: only the backed-up TB remains, and
            // the later one is gone.
            Assert.Equal("Kept", Assert.Single(tbs).name);
        }

        [Fact]
        public void Licence_CodeRefusedAndFreeLimitsApply()
        {
            // The code is refused with -934, and the licence type then reads as 2.
            Assert.Equal(-934, _proxy.SetLicence("ABCD-EFGH-IJKL"));
            ValueType type = 0;
            Assert.Equal(0, _proxy.GetLicenceType(ref type, true));
            Assert.Equal(2, (int)type);
            Assert.True(_proxy.CanCreateTBs(1));
            NewTB("One");
            NewTB("Two");
            NewTB("Three");
            // CanCreateTBs(1) was true with no TBs and turns false after three are created.
            Assert.False(_proxy.CanCreateTBs(1));
        }

        [Fact]
        public void NamedEvent_CreatedThenOpenedIsTheSameEvent()
        {
            EventWaitHandle created = null, opened = null;
            // Opening an event that this test has not created fails with -9100.
            Assert.Equal(-9100, _proxy.OpenNamedEventHandler(ref opened, (uint)enTBMgrEventHandle.EVENT_OUTLOOKADDIN_SENTMAIL));
            Assert.Equal(0, _proxy.CreateNamedEventHandler(ref created, 0));
            // Id 0 is created and then opened. Setting the opened handle wakes a wait on the
            // created one, so both refer to the same event.
            Assert.Equal(0, _proxy.OpenNamedEventHandler(ref opened, 0));
            opened.Set();
            Assert.True(created.WaitOne(1000));
            created.Close();
            opened.Close();
        }
    }
}
