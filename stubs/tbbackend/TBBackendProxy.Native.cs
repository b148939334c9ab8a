// Stands in for the native half of TBBackendProxy: the members that the mixed assembly implemented
// over its C++ engine. They work on the shared database of TBStore (see its header), encrypt with
// TBCrypto and speak the exchange-code layout of ExchangeCode.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using tbmgcpp.Engine;

namespace tbmgcpp
{
    public partial class TBBackendProxy
    {
        private const int OK = 0, ERR = -1, INVALID_PARAMETER = -3;
        private const int INVITE_ALREADY_MEMBER = -10207, INVALID_EXCHANGE_CODE = -10208, GET_OWNER_SETTING_FAILED = -10210;
        private const int PARSE_XCHANGECODE_FAILED = -10214, INVALID_VERIFICATION_CODE = -10216, WRONG_TBXCHANGE_STATE = -10218;
        private const int TB_NAME_ALREADY_EXIST = -914, LICENCE_INVALID_CODE = -934, RESTORE_BADPSW = -10259;
        private const int PWD_WRONG_BKUPPWD = -10265, PWD_UNABLE_TO_RESTORE_EVEN_WITH_PWD = -10268;
        private const int EVENT_NOT_EXISTED = -9100, EVENT_CANNOT_CREATED = -9101, INVALID_WORKITEM = -10500;
        private const int ADDRESSBOOK_CANCELLED = -9004;
        private const int LICENCE_FREEMIUM = 2;
        private const string AddinKey = @"Software\Microsoft\Office\Outlook\Addins\LorneNo";

        /// <summary>Names of the backend events, by enTBMgrEventHandle index.</summary>
        private static readonly string[] EventNames =
        {
            "TBMgr_v1_OutlookAddinWakeUp_3E1B8A52-6F0C-4D57-9A3E-2C7D94B1F650",
            "TBMgr_v1_NewTBXchangeComing_8C2F4E19-7A61-4B0D-B5D3-91E6A0C7F2B4",
            "TBMgr_v1_OutlookAddinSentMail_D47A0B6E-25C8-4F93-8E1A-6B3C59D0E7F1",
        };

        /// <summary>The five words of a verification code are taken from these.</summary>
        private static readonly string[] Words = { "Alpha", "Bravo", "Charlie", "Delta", "Echo", "Foxtrot", "Golf", "Hotel",
            "India", "Juliet", "Kilo", "Lima", "Mike", "November", "Oscar", "Papa", "Quebec",
            "Romeo", "Sierra", "Tango", "Uniform", "Victor", "Whiskey", "X-ray", "Yankee", "Zulu" };

        // ---- set-up, events, notifications ----

        public unsafe int SetComponent()
        {
            try
            {
                long user = TBStore.Write(db => db.NextId);
                DeleteConfigs();
                m_sysPtr = Module1.sys_new();
                m_usrPtr = Module1.usr_new(user);
                return OK;
            }
            catch (Exception)
            {
                return ERR;
            }
        }

        public int CreateNamedEventHandler(ref EventWaitHandle handle, uint index)
        {
            if (index >= EventNames.Length)
            {
                return INVALID_PARAMETER;
            }
            try
            {
                handle = new EventWaitHandle(false, EventResetMode.AutoReset, EventNames[index]);
                return OK;
            }
            catch (Exception)
            {
                return EVENT_CANNOT_CREATED;
            }
        }

        public int OpenNamedEventHandler(ref EventWaitHandle handle, uint index)
        {
            if (index >= EventNames.Length)
            {
                return INVALID_PARAMETER;
            }
            try
            {
                handle = EventWaitHandle.OpenExisting(EventNames[index]);
                return OK;
            }
            catch (Exception)
            {
                return EVENT_NOT_EXISTED;
            }
        }

        /// <summary>
        /// Starts the thread that watches the group folders and raises NT_CHANGE_IN_FOLDER through the
        /// notifier until DestroyNotificationThread sets the stop event.
        /// </summary>
        public unsafe void CreateNotificationThread()
        {
            void* stop = Module1.CreateEvent(true);
            Module1.hTBNotificationStopEvent = stop;
            Notifier notifier = GetBackendNotifier();
            Thread t = new Thread(() => WatchFolders(Module1.GetHandle(stop), notifier));
            t.IsBackground = true;
            t.Name = "TB notifications";
            t.Start();
        }

        private static void WatchFolders(EventWaitHandle stop, Notifier notifier)
        {
            Dictionary<string, FileSystemWatcher> watchers = new Dictionary<string, FileSystemWatcher>();
            Queue<tbNotificationItem> changes = new Queue<tbNotificationItem>();
            try
            {
                while (stop != null && !stop.WaitOne(500))
                {
                    List<DbFolder> folders = TBStore.Read(db => db.Folders.ToList());
                    foreach (string gone in watchers.Keys.Where(p => !folders.Any(f => f.Path == p)).ToList())
                    {
                        watchers[gone].Dispose();
                        watchers.Remove(gone);
                    }
                    foreach (DbFolder f in folders.Where(f => !watchers.ContainsKey(f.Path) && Directory.Exists(f.Path)))
                    {
                        string id = f.Id.ToString();
                        FileSystemWatcher w = new FileSystemWatcher(f.Path) { IncludeSubdirectories = true };
                        FileSystemEventHandler h = (s, e) => { lock (changes) changes.Enqueue(new tbNotificationItem(tbNotificationItem.enType.NT_CHANGE_IN_FOLDER, e.FullPath, id)); };
                        w.Changed += h;
                        w.Created += h;
                        w.Deleted += h;
                        w.Renamed += (s, e) => h(s, e);
                        w.EnableRaisingEvents = true;
                        watchers[f.Path] = w;
                    }
                    while (true)
                    {
                        tbNotificationItem item;
                        lock (changes)
                        {
                            if (changes.Count == 0)
                            {
                                break;
                            }
                            item = changes.Dequeue();
                        }
                        UINotificationList list = GetNotificationList();
                        if (list != null)
                        {
                            list.Enqueue(item);
                        }
                        notifier.RaiseEvent(item);
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                // The stop event was closed: stop as if it had been set.
            }
            foreach (FileSystemWatcher w in watchers.Values)
            {
                w.Dispose();
            }
        }

        // ---- trust boundaries ----

        private static dBTB ToDbTB(DbTB t)
        {
            return new dBTB { tbId = t.Id, name = t.Name, desc = t.Desc, alias = t.Alias, guid = t.Guid };
        }

        /// <summary>0 = every group of this user, else the groups that contact belongs to.</summary>
        public int GetTrustBoundaries(long userId, ref dBTB[] tbs)
        {
            tbs = TBStore.Read(db => db.TBs.Where(t => userId == 0 || db.Members.Any(m => m.TbId == t.Id && m.UserId == userId)).Select(ToDbTB).ToArray());
            return OK;
        }

        public int CreateTrustBoundary(string name, string desc, ref dBTB tb)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return INVALID_PARAMETER;
            }
            DbTB created = TBStore.Write(db =>
            {
                if (db.TBs.Any(t => t.Mine && string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)))
                {
                    return null;
                }
                DbTB t2 = new DbTB { Id = db.NewId(), Guid = Guid.NewGuid().ToString(), Name = name, Desc = desc, Mine = true, Key = TBCrypto.NewKey() };
                db.TBs.Add(t2);
                return t2;
            });
            if (created == null)
            {
                return TB_NAME_ALREADY_EXIST;
            }
            tb = ToDbTB(created);
            return OK;
        }

        /// <summary>Sets the local name (the alias) of any group, -914 when another has it.</summary>
        public int RenameTrustBoundary(long tbId, string name)
        {
            return TBStore.Write(db =>
            {
                DbTB t = db.TB(tbId);
                if (t == null)
                {
                    return INVALID_PARAMETER;
                }
                if (db.TBs.Any(o => o.Id != tbId && (string.Equals(o.Name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(o.Alias, name, StringComparison.OrdinalIgnoreCase))))
                {
                    return TB_NAME_ALREADY_EXIST;
                }
                t.Alias = name;
                return OK;
            });
        }

        public bool IsTBOwner(long tbId)
        {
            return TBStore.Read(db => db.TB(tbId) != null && db.TB(tbId).Mine);
        }

        /// <summary>
        /// Decrypts the group's folders, then forgets the group. The owner gets the deletion letter
        /// for the members (no attachment); it is null when nobody is to be told.
        /// </summary>
        public int TBDeletion(long tbId, ref TBMLetter letter)
        {
            string[] folders = TBStore.Read(db => db.Folders.Where(f => f.TbId == tbId).Select(f => f.Path).ToArray());
            int ret = RemoveTBFolders(folders);
            if (ret < 0)
            {
                return ret;
            }
            TBMLetter l = null;
            ret = TBStore.Write(db =>
            {
                DbTB t = db.TB(tbId);
                if (t == null)
                {
                    return INVALID_PARAMETER;
                }
                if (t.Mine)
                {
                    string[] to = db.Members.Where(m => m.TbId == tbId).Select(m => db.Contact(m.UserId)).Where(c => c != null && c.Email != null).Select(c => c.Email).ToArray();
                    if (to.Length > 0)
                    {
                        l = new TBMLetter(t.Alias ?? t.Name, string.Join(";", to), Sender(db), null, enEmailType.TB_EMAIL_TBDELETION, 0);
                    }
                }
                db.TBs.Remove(t);
                db.Members.RemoveAll(m => m.TbId == tbId);
                db.Invitations.RemoveAll(i => i.TbId == tbId || i.TbGuid == t.Guid);
                return OK;
            });
            letter = l;
            return ret;
        }

        private static string Sender(TBDatabase db)
        {
            return db.OwnerName;
        }

        private static string TBName(DbTB t)
        {
            return string.IsNullOrWhiteSpace(t.Alias) ? t.Name : t.Alias;
        }

        /// <summary>A repository entry for a local group, its status from the invitation when joined.</summary>
        private uiTBRepository ToRepository(TBDatabase db, DbTB t)
        {
            uiTBRepository r = new uiTBRepository { dbTb = ToDbTB(t), TBName = t.Name, Alias = t.Alias, isMine = t.Mine };
            DbContact owner = db.Contact(t.OwnerUserId);
            r.ownerName = t.Mine ? db.OwnerName : owner != null ? owner.Name : null;
            r.ownerEmail = t.Mine ? db.OwnerEmail : owner != null ? owner.Email : null;
            DbInvitation inv = db.Invitations.FirstOrDefault(i => i.Role == enRole.ROLE_INVITEE && i.TbId == t.Id);
            if (t.Mine || inv == null)
            {
                r.memberStatus = enMemberShipOrInvitationStatus.TB_MEMBER;
            }
            else
            {
                SetInvitationAndActionStateForInvitee(inv.State, r);
            }
            return r;
        }

        private static void Append<T>(ref T[] array, IEnumerable<T> items)
        {
            array = (array ?? new T[0]).Concat(items).ToArray();
        }

        private int GetFullTCs(ref uiTBRepository[] tbs)
        {
            Append(ref tbs, TBStore.Read(db => db.TBs.Select(t => ToRepository(db, t)).ToList()));
            return OK;
        }

        /// <summary>Invitations received and not accepted yet, with tbId -1 and their code as work item.</summary>
        private unsafe int GetInboundInvitations(ref uiTBRepository[] tbs)
        {
            List<DbInvitation> invs = TBStore.Read(db => db.Invitations.Where(i => i.Role == enRole.ROLE_INVITEE && i.TbId == -1).ToList());
            List<dBWorkItem> items = ListWorkItemsOfType(enWorkItemType.TBEXCHANGE);
            List<uiTBRepository> list = new List<uiTBRepository>();
            foreach (DbInvitation inv in invs)
            {
                uiTBExchangeInfo x = null;
                if (TBSetupFromCode(inv.Code, ref x) < 0)
                {
                    continue;
                }
                dBWorkItem wi = items.FirstOrDefault(w => w.content == inv.Code) ?? new dBWorkItem { type = enWorkItemType.TBEXCHANGE, content = inv.Code };
                uiTBRepository r = new uiTBRepository();
                WithNativeItem(wi, p => FillInTBRepoWorkItemFields(r, x, p));
                list.Add(r);
            }
            Append(ref tbs, list);
            return OK;
        }

        /// <summary>Pending exchanges: attached to their group, or added when none is listed.</summary>
        private unsafe int GetWorkItemsForTBRepositories(ref uiTBRepository[] tbs)
        {
            foreach (dBWorkItem wi in ListWorkItemsOfType(enWorkItemType.TBEXCHANGE))
            {
                uiTBExchangeInfo x = null;
                if (TBSetupFromDatabase(wi, ref x) < 0)
                {
                    continue;
                }
                int index;
                if (CheckExchangeInfoAgainstTBList(x, ref tbs, &index))
                {
                    continue;
                }
                uiTBRepository r = new uiTBRepository();
                WithNativeItem(wi, p => FillInTBRepoWorkItemFields(r, x, p));
                if (index >= 0)
                {
                    tbs[index] = r;
                }
                else
                {
                    Append(ref tbs, new[] { r });
                }
            }
            return OK;
        }

        private unsafe delegate int NativeItemAction(DBWorkItem* item);

        /// <summary>Hands a work item to code that takes the engine's record.</summary>
        private static unsafe void WithNativeItem(dBWorkItem wi, NativeItemAction action)
        {
            DBWorkItem item = new DBWorkItem { workItemId = wi.workItemId, type = (int)wi.type, content = Marshal.StringToHGlobalUni(wi.content) };
            try
            {
                action(&item);
            }
            finally
            {
                Marshal.FreeHGlobal(item.content);
            }
        }

        public int GetAllFullyEnrolledUITBRepository(ref uiTBRepository[] tbs)
        {
            tbs = TBStore.Read(db => db.TBs.Select(t => ToRepository(db, t)).Where(r => r.memberStatus == enMemberShipOrInvitationStatus.TB_MEMBER).ToArray());
            return OK;
        }

        /// <summary>
        /// The groups that contact belongs to, then those with a pending exchange with it: from the
        /// exchange's work item when one is queued, else from the invitation, with the exchange's status.
        /// </summary>
        public unsafe int GetUITBRepositoryCommonWithAGivenMember(long userId, ref uiTBRepository[] tbs)
        {
            List<uiTBRepository> pending = new List<uiTBRepository>();
            foreach (dBWorkItem wi in ListWorkItemsOfType(enWorkItemType.TBEXCHANGE))
            {
                uiTBExchangeInfo x = null;
                if (TBSetupFromDatabase(wi, ref x) < 0 || x.invitation.state == enExchangeStatus.XCHNG_STATE_COMPLETED
                    || (x.invitation.type == enRole.ROLE_INVITER ? x.invitee : x.inviter).userId != userId)
                {
                    continue;
                }
                uiTBRepository r = new uiTBRepository();
                WithNativeItem(wi, p => FillInTBRepoWorkItemFields(r, x, p));
                pending.Add(r);
            }
            tbs = TBStore.Read(db => db.TBs.Where(t => db.Members.Any(m => m.TbId == t.Id && m.UserId == userId)).Select(t => ToRepository(db, t)).Concat(pending)
                .Concat(db.Invitations.Where(i => i.UserId == userId && i.State != DBInvitation.tState.XCHNG_STATE_COMPLETED && db.TB(i.TbId) != null && !pending.Any(r => r.dbTb.tbId == i.TbId))
                    .Select(i =>
                    {
                        uiTBRepository r = ToRepository(db, db.TB(i.TbId));
                        if (i.Role == enRole.ROLE_INVITER)
                        {
                            SetInvitationAndActionStateForInviter(i.State, r);
                        }
                        return r;
                    })).ToArray());
            return OK;
        }

        // ---- contacts and members ----

        private static uiUserContact ToContact(DbContact c)
        {
            return FillContact(new uiUserContact(), c);
        }

        private static T FillContact<T>(T u, DbContact c) where T : uiUserContact
        {
            u.userContactId = c.Id;
            u.userId = c.Id;
            u.name = c.Name;
            u.alias = c.Alias;
            u.invitation_date = c.Date;
            u.status = c.Status;
            u.channels = c.Channels.Select(ch => new uiUserContactChannel { address = ch.address, type = ch.type }).ToArray();
            return u;
        }

        private static uiTBMember ToMember(TBDatabase db, DbContact c, long tbId, long memberId)
        {
            uiTBMember m = FillContact(new uiTBMember(), c);
            m.tbId = tbId;
            m.memberId = memberId;
            m.guid = c.Guid;
            DbTB t = db.TB(tbId);
            m.ownership = t == null ? 0 : t.Mine ? 1 : 2;
            return m;
        }

        public int GetDbContactList(ref uiUserContact[] contacts)
        {
            contacts = TBStore.Read(db => db.Contacts.Select(ToContact).ToArray());
            return OK;
        }

        /// <summary>
        /// The address book belongs to the mail program, which this engine cannot reach: the people picked
        /// there are the lines "Name &lt;address&gt;" of addressbook.txt in the data folder; no file = a cancelled dialog.
        /// </summary>
        public int GetContactsFromAddressBook(ref uiUserContact[] contacts)
        {
            string file = Path.Combine(TBStore.DataDir, "addressbook.txt");
            if (!File.Exists(file))
            {
                return ADDRESSBOOK_CANCELLED;
            }
            contacts = File.ReadAllLines(file).Where(l => l.Trim().Length > 0).Select(l =>
            {
                int lt = l.IndexOf('<');
                string address = l.Substring(lt + 1).Trim().TrimEnd('>').Trim();
                string name = lt > 0 ? l.Substring(0, lt).Trim() : "";
                return new uiUserContact { name = name.Length > 0 ? name : address, channels = new[] { new uiUserContactChannel { address = address, type = enContactChannelType.ECCH_EMAIL } } };
            }).ToArray();
            return OK;
        }

        public int CreateContact(string name, string email, enContactChannelType type, ref uiUserContact contact)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return INVALID_PARAMETER;
            }
            contact = TBStore.Write(db =>
            {
                DbContact c = new DbContact { Id = db.NewId(), Name = string.IsNullOrWhiteSpace(name) ? email : name, Date = DateTime.Now.ToString("yyyy-MM-dd") };
                c.Channels.Add(new uiUserContactChannel { address = email, type = type });
                db.Contacts.Add(c);
                return ToContact(c);
            });
            return OK;
        }

        public int UpdateContact(long userId, string name)
        {
            return TBStore.Write(db =>
            {
                DbContact c = db.Contact(userId);
                if (c == null)
                {
                    return INVALID_PARAMETER;
                }
                c.Name = name;
                return OK;
            });
        }

        /// <summary>The new address becomes the contact's last channel.</summary>
        public int UpdateContactEmail(long userId, string email, enContactChannelType type)
        {
            return TBStore.Write(db =>
            {
                DbContact c = db.Contact(userId);
                if (c == null || string.IsNullOrWhiteSpace(email))
                {
                    return INVALID_PARAMETER;
                }
                c.Channels.RemoveAll(ch => string.Equals(ch.address, email, StringComparison.OrdinalIgnoreCase));
                c.Channels.Add(new uiUserContactChannel { address = email, type = type });
                return OK;
            });
        }

        public int RemoveContact(long userContactId)
        {
            return TBStore.Write(db => db.Contacts.RemoveAll(c => c.Id == userContactId) > 0 ? OK : INVALID_PARAMETER);
        }

        /// <summary>Renames a member: the contact's alias.</summary>
        public int EditMember(string name, long userId)
        {
            return TBStore.Write(db =>
            {
                DbContact c = db.Contact(userId);
                if (c == null)
                {
                    return INVALID_PARAMETER;
                }
                c.Alias = name;
                return OK;
            });
        }

        public int RemoveMembers(long tbId, long[] userIds)
        {
            return TBStore.Write(db =>
            {
                db.Members.RemoveAll(m => m.TbId == tbId && userIds != null && userIds.Contains(m.UserId));
                db.Invitations.RemoveAll(i => i.TbId == tbId && i.Role == enRole.ROLE_INVITER && userIds != null && userIds.Contains(i.UserId));
                return OK;
            });
        }

        public int RemoveTBMember(long memberId)
        {
            return TBStore.Write(db => db.Members.RemoveAll(m => m.Id == memberId) > 0 ? OK : INVALID_PARAMETER);
        }

        /// <summary>tbId 0 = the members of every group, one entry per contact.</summary>
        public int ListMembers(long tbId, ref uiTBMember[] members)
        {
            members = TBStore.Read(db => db.Members.Where(m => (tbId == 0 || m.TbId == tbId) && db.Contact(m.UserId) != null)
                .GroupBy(m => m.UserId).Select(g => g.First())
                .Select(m => ToMember(db, db.Contact(m.UserId), m.TbId, m.Id)).ToArray());
            return OK;
        }

        public bool IsAlreadyMember(long tbId, long userId)
        {
            return TBStore.Read(db => db.Members.Any(m => m.TbId == tbId && m.UserId == userId));
        }

        private int ListFullTCsForMembers(long tbId, ref uiTBMemberRepository[] members)
        {
            uiTBMember[] list = null;
            ListMembers(tbId, ref list);
            Append(ref members, list.Select(m => new uiTBMemberRepository { tbId = m.tbId, userId = m.userId, UserName = m.name, uimember = m, memberStatus = enMemberShipOrInvitationStatus.TB_MEMBER }));
            return OK;
        }

        /// <summary>
        /// People invited to the group and not members yet (inviter side, or the inviter seen by an invitee);
        /// tbId 0 = of every group, leaving out contacts already listed.
        /// </summary>
        private int ListInvitationsForMemberList(long tbId, enRole role, ref uiTBMemberRepository[] members)
        {
            uiTBMemberRepository[] listed = members ?? new uiTBMemberRepository[0];
            Append(ref members, TBStore.Read(db => db.Invitations
                .Where(i => (tbId == 0 || i.TbId == tbId) && i.Role == role && i.State != DBInvitation.tState.XCHNG_STATE_COMPLETED && db.Contact(i.UserId) != null)
                .Where(i => !listed.Any(m => m.userId == i.UserId)).GroupBy(i => i.UserId).Select(g => g.First())
                .Select(i =>
                {
                    uiTBMemberRepository r = new uiTBMemberRepository { tbId = i.TbId, userId = i.UserId, uimember = ToMember(db, db.Contact(i.UserId), i.TbId, 0) };
                    r.UserName = r.uimember.name;
                    r.memberStatus = ToStatus(i.State);
                    return r;
                }).ToList()));
            return OK;
        }

        private int ListOutBoundInvitationsForMemberList(long tbId, ref uiTBMemberRepository[] members)
        {
            return ListInvitationsForMemberList(tbId, enRole.ROLE_INVITER, ref members);
        }

        private int ListInBoundInvitationsForMemberList(long tbId, ref uiTBMemberRepository[] members)
        {
            return ListInvitationsForMemberList(tbId, enRole.ROLE_INVITEE, ref members);
        }

        private static enMemberShipOrInvitationStatus ToStatus(DBInvitation.tState state)
        {
            switch (state)
            {
                case DBInvitation.tState.XCHNG_STATE_INVITED: return enMemberShipOrInvitationStatus.INVITED_TO_TB;
                case DBInvitation.tState.XCHNG_STATE_ACCEPTED: return enMemberShipOrInvitationStatus.ACCEPTED_TB_INVITE;
                case DBInvitation.tState.XCHNG_STATE_VERIFIED: return enMemberShipOrInvitationStatus.OOB_VERIFIED;
                case DBInvitation.tState.XCHNG_STATE_COMPLETED: return enMemberShipOrInvitationStatus.TB_MEMBER;
                default: return enMemberShipOrInvitationStatus.UNKNOWN_STATE;
            }
        }

        /// <summary>Pending exchanges of the group (tbId 0: of every group) go to the person they concern, in that group.</summary>
        private int ListWorkItemsForMemberList(long tbId, ref uiTBMemberRepository[] members)
        {
            foreach (dBWorkItem wi in ListWorkItemsOfType(enWorkItemType.TBEXCHANGE))
            {
                uiTBExchangeInfo x = null;
                if (TBSetupFromDatabase(wi, ref x) < 0 || (tbId != 0 && x.tb.tbId != tbId))
                {
                    continue;
                }
                uiTBMember peer = x.invitation.type == enRole.ROLE_INVITER ? x.invitee : x.inviter;
                uiTBMemberRepository r = (members ?? new uiTBMemberRepository[0]).FirstOrDefault(m => m.userId == peer.userId && peer.userId != 0);
                if (r == null)
                {
                    r = new uiTBMemberRepository { tbId = x.tb.tbId, userId = peer.userId, UserName = peer.name, uimember = peer };
                    Append(ref members, new[] { r });
                }
                else if (r.tbId != x.tb.tbId)
                {
                    continue;
                }
                r.memberStatus = ToStatus((DBInvitation.tState)x.invitation.state);
                r.exchangeInfo = x;
                r.workItem = wi;
            }
            return OK;
        }

        // ---- exchange ----

        /// <summary>The invitee's entry of an invitation: the one with one of this user's addresses, else the only one.</summary>
        private static string[] PickInvitee(TBDatabase db, ExchangeCode code)
        {
            List<string[]> entries = code.All("inv").Select(ExchangeCode.SplitPerson).ToList();
            IEnumerable<string> mine = db.OwnerChannels.Select(c => c.address).Concat(db.Accounts.Select(a => a.Email)).Where(a => !string.IsNullOrEmpty(a));
            return entries.FirstOrDefault(e => mine.Any(a => string.Equals(a, e[1], StringComparison.OrdinalIgnoreCase)))
                ?? (entries.Count == 1 ? entries[0] : null);
        }

        private static uiTBMember Person(TBDatabase db, string[] p, long tbId)
        {
            DbContact c = db.Contacts.FirstOrDefault(x => x.Guid != null && x.Guid == p[0]) ?? (p[1] != "" ? db.ContactByEmail(p[1]) : null);
            uiTBMember m = c != null ? ToMember(db, c, tbId, 0) : new uiTBMember { tbId = tbId, name = p[2], channels = new[] { new uiUserContactChannel { address = p[1] } } };
            m.guid = p[0] == "-" ? null : p[0];
            return m;
        }

        private static uiTBMember Self(TBDatabase db, long tbId)
        {
            return Person(db, new[] { db.UserGuid, db.OwnerEmail, db.OwnerName }, tbId);
        }

        /// <summary>Reads an exchange code against the database; nothing is stored.</summary>
        private static int Describe(TBDatabase db, string text, out uiTBExchangeInfo x, out DbInvitation local, out ExchangeCode code)
        {
            x = null;
            local = null;
            code = ExchangeCode.Parse(text);
            if (code == null)
            {
                return PARSE_XCHANGECODE_FAILED;
            }
            string tbGuid = code["tb"];
            string[] from = ExchangeCode.SplitPerson(code["from"]);
            DbTB t;
            x = new uiTBExchangeInfo { invitation = new dBInvitation() };
            switch (code.Kind)
            {
                case ExchangeCode.INVITE:
                    {
                        string[] me = PickInvitee(db, code);
                        if (me == null)
                        {
                            return INVALID_EXCHANGE_CODE;
                        }
                        local = db.Invitations.FirstOrDefault(i => i.Guid == me[0] && i.Role == enRole.ROLE_INVITEE);
                        x.invitation.type = enRole.ROLE_INVITEE;
                        x.invitation.state = local == null ? enExchangeStatus.XCHNG_STATE_INVITED : (enExchangeStatus)local.State;
                        t = db.TBs.FirstOrDefault(o => o.Guid == tbGuid && !o.Mine);
                        x.tb = t != null ? ToDbTB(t) : new dBTB { tbId = -1, name = code["name"], guid = tbGuid };
                        x.inviter = Person(db, from, x.tb.tbId);
                        x.invitee = Person(db, new[] { db.UserGuid, me[1], me[2] }, x.tb.tbId);
                        break;
                    }
                case ExchangeCode.ACCEPT:
                    {
                        string invGuid = ExchangeCode.SplitPerson(code["inv"])[0];
                        local = db.Invitations.FirstOrDefault(i => i.Guid == invGuid && i.Role == enRole.ROLE_INVITER);
                        t = db.TBs.FirstOrDefault(o => o.Guid == tbGuid && o.Mine);
                        if (local == null || t == null)
                        {
                            return INVALID_EXCHANGE_CODE;
                        }
                        x.invitation.type = enRole.ROLE_INVITER;
                        x.invitation.state = local.State == DBInvitation.tState.XCHNG_STATE_COMPLETED ? enExchangeStatus.XCHNG_STATE_COMPLETED : enExchangeStatus.ES_NEW_ACCEPTANCE;
                        x.tb = ToDbTB(t);
                        x.inviter = Self(db, t.Id);
                        x.invitee = Person(db, from, t.Id);
                        x.invitee.userId = x.invitee.userContactId = local.UserId;
                        break;
                    }
                case ExchangeCode.CONFIRM:
                    {
                        string invGuid = ExchangeCode.SplitPerson(code["inv"])[0];
                        local = db.Invitations.FirstOrDefault(i => i.Guid == invGuid && i.Role == enRole.ROLE_INVITEE);
                        t = local == null ? null : db.TB(local.TbId);
                        if (t == null)
                        {
                            return INVALID_EXCHANGE_CODE;
                        }
                        x.invitation.type = enRole.ROLE_INVITEE;
                        x.invitation.state = local.State == DBInvitation.tState.XCHNG_STATE_COMPLETED ? enExchangeStatus.XCHNG_STATE_COMPLETED : enExchangeStatus.ES_NEW_CONFIRMED;
                        x.tb = ToDbTB(t);
                        x.inviter = Person(db, from, t.Id);
                        x.invitee = Self(db, t.Id);
                        break;
                    }
                default:
                    return PARSE_XCHANGECODE_FAILED;
            }
            x.invitation.invitationId = local == null ? 0 : local.Id;
            return OK;
        }

        public int TBSetupFromCode(string code, ref uiTBExchangeInfo info)
        {
            uiTBExchangeInfo x = null;
            DbInvitation local;
            ExchangeCode c;
            int ret = TBStore.Read(db => Describe(db, code, out x, out local, out c));
            info = x;
            return ret;
        }

        public int TBSetupFromDatabase(dBWorkItem workItem, ref uiTBExchangeInfo info)
        {
            if (workItem == null)
            {
                return INVALID_PARAMETER;
            }
            return TBSetupFromCode(workItem.content, ref info);
        }

        /// <summary>
        /// Reads an exchange file, records a received invitation or acceptance, and queues the code as
        /// a work item (an identical pending item is reused).
        /// </summary>
        public int TBSetupFromFile(string file, ref dBWorkItem workItem, ref uiTBExchangeInfo info)
        {
            string text;
            try
            {
                text = File.ReadAllText(file, Encoding.UTF8);
            }
            catch (Exception)
            {
                return INVALID_PARAMETER;
            }
            uiTBExchangeInfo x = null;
            int ret = TBStore.Write(db =>
            {
                DbInvitation local;
                ExchangeCode code;
                int r = Describe(db, text, out x, out local, out code);
                if (r < 0)
                {
                    return r;
                }
                if (code.Kind == ExchangeCode.INVITE && local == null)
                {
                    DbContact inviter = db.EnsureContact(x.inviter.name, x.inviter.channels.Last().address, x.inviter.guid);
                    db.Invitations.Add(new DbInvitation { Id = db.NewId(), Guid = PickInvitee(db, code)[0], TbGuid = code["tb"], TbName = code["name"], Role = enRole.ROLE_INVITEE, UserId = inviter.Id, Code = code.ToString() });
                }
                else if (code.Kind == ExchangeCode.ACCEPT && local.State == DBInvitation.tState.XCHNG_STATE_INVITED)
                {
                    RecordAcceptance(db, local, code);
                }
                return Describe(db, text, out x, out local, out code);
            });
            if (ret < 0)
            {
                return ret;
            }
            string content = ExchangeCode.Parse(text).ToString();
            dBWorkItem existing = ListWorkItemsOfType(enWorkItemType.TBEXCHANGE).FirstOrDefault(w => w.content == content);
            if (existing != null)
            {
                workItem = existing;
            }
            else if ((ret = AppendWorkItem(enWorkItemType.TBEXCHANGE, content, ref workItem)) < 0)
            {
                return ret;
            }
            info = x;
            return OK;
        }

        private static void RecordAcceptance(TBDatabase db, DbInvitation inv, ExchangeCode code)
        {
            string[] from = ExchangeCode.SplitPerson(code["from"]);
            inv.State = DBInvitation.tState.XCHNG_STATE_ACCEPTED;
            inv.Nonce = code["nonce"];
            inv.PeerGuid = from[0];
            inv.PeerName = from[2];
            inv.PeerEmail = from[1];
        }

        /// <summary>
        /// Records invitations (INVITED) for each invitee and returns one letter whose attachment is
        /// the invitation code for all of them.
        /// </summary>
        public int TBInvite(dBTB tb, ref TBMLetter letter, params uiUserContact[] invitees)
        {
            if (tb == null || invitees == null)
            {
                return INVALID_PARAMETER;
            }
            TBMLetter l = null;
            int ret = TBStore.Write(db =>
            {
                DbTB t = db.TB(tb.tbId);
                if (t == null || !t.Mine)
                {
                    return INVALID_PARAMETER;
                }
                l = Invite(db, t, invitees.Where(u => u != null).Select(u => db.Contact(u.userContactId)).Where(c => c != null && c.Email != null), enEmailType.TB_EMAIL_INVITATION);
                return l == null ? INVALID_PARAMETER : OK;
            });
            letter = l;
            return ret;
        }

        private static TBMLetter Invite(TBDatabase db, DbTB t, IEnumerable<DbContact> contacts, enEmailType type)
        {
            ExchangeCode code = new ExchangeCode(ExchangeCode.INVITE).Add("tb", t.Guid).Add("name", t.Name)
                .Add("from", ExchangeCode.Person(db.UserGuid, db.OwnerEmail, db.OwnerName));
            List<long> ids = new List<long>();
            List<DbContact> to = contacts.ToList();
            foreach (DbContact c in to)
            {
                DbInvitation inv = db.Invitations.FirstOrDefault(i => i.TbId == t.Id && i.UserId == c.Id && i.Role == enRole.ROLE_INVITER);
                if (inv == null)
                {
                    inv = new DbInvitation { Id = db.NewId(), Guid = Guid.NewGuid().ToString(), TbId = t.Id, TbGuid = t.Guid, TbName = t.Name, UserId = c.Id, Role = enRole.ROLE_INVITER };
                    db.Invitations.Add(inv);
                }
                inv.State = DBInvitation.tState.XCHNG_STATE_INVITED;
                inv.Email = c.Email;
                inv.MailStatus = 0;
                ids.Add(inv.Id);
                code.Add("inv", ExchangeCode.Person(inv.Guid, c.Email, c.Name));
            }
            if (to.Count == 0)
            {
                return null;
            }
            TBMLetter l = new TBMLetter(TBName(t), string.Join(";", to.Select(c => c.Email)), Sender(db), code.ToString(), type, ids[0]);
            l.invitationIds = ids.ToArray();
            // The add-in's layout: name<HPTCname13658>address<HPTCrecipients13658> per entry.
            l.recipients = string.Concat(to.Select(c => c.Name + "<HPTCname13658>" + c.Email + "<HPTCrecipients13658>"));
            return l;
        }

        /// <summary>Accepts a received invitation: records the group locally (ACCEPTED) and gives the acceptance code.</summary>
        private int AcceptTBInvitation(string code, ref uiAccpetanceInfo info)
        {
            uiAccpetanceInfo a = null;
            int ret = TBStore.Write(db =>
            {
                uiTBExchangeInfo x;
                DbInvitation local;
                ExchangeCode c;
                int r = Describe(db, code, out x, out local, out c);
                if (r < 0 || c.Kind != ExchangeCode.INVITE)
                {
                    return r < 0 ? r : WRONG_TBXCHANGE_STATE;
                }
                DbContact inviter = db.EnsureContact(x.inviter.name, x.inviter.channels.Last().address, x.inviter.guid);
                if (local == null)
                {
                    local = new DbInvitation { Id = db.NewId(), Guid = PickInvitee(db, c)[0], TbGuid = c["tb"], TbName = c["name"], Role = enRole.ROLE_INVITEE, Code = c.ToString() };
                    db.Invitations.Add(local);
                }
                local.UserId = inviter.Id;
                if (local.State != DBInvitation.tState.XCHNG_STATE_INVITED)
                {
                    return WRONG_TBXCHANGE_STATE;
                }
                DbTB t = db.TBs.FirstOrDefault(o => o.Guid == local.TbGuid && !o.Mine);
                if (t == null)
                {
                    t = new DbTB { Id = db.NewId(), Guid = local.TbGuid, Name = local.TbName, Mine = false };
                    db.TBs.Add(t);
                }
                t.OwnerUserId = inviter.Id;
                local.TbId = t.Id;
                local.State = DBInvitation.tState.XCHNG_STATE_ACCEPTED;
                local.Email = x.invitee.channels.Last().address;
                local.Nonce = Guid.NewGuid().ToString("N");
                a = Acceptance(db, local);
                return OK;
            });
            info = a;
            return ret;
        }

        /// <summary>Gives the acceptance code of an invitation accepted before.</summary>
        private int AcceptTBInvitation(long invitationId, ref uiAccpetanceInfo info)
        {
            uiAccpetanceInfo a = null;
            int ret = TBStore.Read(db =>
            {
                DbInvitation local = db.Invitations.FirstOrDefault(i => i.Id == invitationId && i.Role == enRole.ROLE_INVITEE);
                if (local == null || local.State != DBInvitation.tState.XCHNG_STATE_ACCEPTED)
                {
                    return WRONG_TBXCHANGE_STATE;
                }
                a = Acceptance(db, local);
                return OK;
            });
            info = a;
            return ret;
        }

        private static uiAccpetanceInfo Acceptance(TBDatabase db, DbInvitation inv)
        {
            ExchangeCode code = new ExchangeCode(ExchangeCode.ACCEPT).Add("tb", inv.TbGuid).Add("name", inv.TbName)
                .Add("from", ExchangeCode.Person(db.UserGuid, inv.Email, db.OwnerName))
                .Add("inv", inv.Guid).Add("nonce", inv.Nonce);
            return new uiAccpetanceInfo { acceptanceCode = code.ToString(), invitationId = inv.Id };
        }

        /// <summary>The five words both sides derive from the accepted invitation.</summary>
        private static string VerificationWords(DbInvitation inv)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] h = sha.ComputeHash(Encoding.UTF8.GetBytes(inv.Guid + "|" + inv.Nonce));
                return string.Join(" ", h.Take(5).Select(b => Words[b % Words.Length]));
            }
        }

        /// <summary>The invitee's verification code for an accepted group.</summary>
        public int GenerateTBInvitationOOBCheck(long tbId, ref string code)
        {
            string words = TBStore.Read(db =>
            {
                DbInvitation inv = db.Invitations.FirstOrDefault(i => i.TbId == tbId && i.Role == enRole.ROLE_INVITEE && i.Nonce != null);
                return inv == null ? null : VerificationWords(inv);
            });
            if (words == null)
            {
                return WRONG_TBXCHANGE_STATE;
            }
            code = words;
            return OK;
        }

        /// <summary>
        /// The owner confirms an acceptance: checks the verification code when the confirmation setting
        /// asks for it, makes the invitee a member and gives the confirmation letter with the group key.
        /// </summary>
        public int TBConfirm(string code, string verificationCode, ref TBMLetter letter)
        {
            TBMLetter l = null;
            int ret = TBStore.Write(db =>
            {
                uiTBExchangeInfo x;
                DbInvitation inv;
                ExchangeCode c;
                int r = Describe(db, code, out x, out inv, out c);
                if (r < 0 || c.Kind != ExchangeCode.ACCEPT)
                {
                    return r < 0 ? r : WRONG_TBXCHANGE_STATE;
                }
                if (inv.State == DBInvitation.tState.XCHNG_STATE_COMPLETED || db.Members.Any(m => m.TbId == inv.TbId && m.UserId == inv.UserId))
                {
                    return INVITE_ALREADY_MEMBER;
                }
                if (inv.State == DBInvitation.tState.XCHNG_STATE_INVITED || inv.Nonce != c["nonce"])
                {
                    RecordAcceptance(db, inv, c);
                }
                DbSetting policy = db.Settings.FirstOrDefault(s => s.Key == (int)enTBIntSetting.SETTINGS_TBMGR_CONFIRMATION);
                if (policy != null && policy.Value == (int)uiConfirmationVerificationPolicy.VERIFICATION && !SameWords(verificationCode, VerificationWords(inv)))
                {
                    return INVALID_VERIFICATION_CODE;
                }
                DbTB t = db.TB(inv.TbId);
                DbContact invitee = db.Contact(inv.UserId) ?? db.EnsureContact(inv.PeerName, inv.PeerEmail, null);
                invitee.Guid = inv.PeerGuid;
                inv.UserId = invitee.Id;
                inv.State = DBInvitation.tState.XCHNG_STATE_COMPLETED;
                db.Members.Add(new DbMember { Id = db.NewId(), TbId = t.Id, UserId = invitee.Id });
                ExchangeCode conf = new ExchangeCode(ExchangeCode.CONFIRM).Add("tb", t.Guid).Add("name", t.Name)
                    .Add("from", ExchangeCode.Person(db.UserGuid, db.OwnerEmail, db.OwnerName)).Add("inv", inv.Guid).Add("key", t.Key);
                l = new TBMLetter(TBName(t), inv.PeerEmail ?? invitee.Email, Sender(db), conf.ToString(), enEmailType.TB_EMAIL_CONFIRMATION, inv.Id);
                return OK;
            });
            letter = l;
            return ret;
        }

        private static bool SameWords(string a, string b)
        {
            Func<string, string> norm = s => string.Join(" ", (s ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).ToUpperInvariant();
            return norm(a).Length > 0 && norm(a) == norm(b);
        }

        /// <summary>The invitee completes a confirmation: keeps the group key, the owner becomes a member.</summary>
        public int TBCompleteConfirmation(string code, ref uiConfirmationInfo info)
        {
            uiConfirmationInfo ci = null;
            int ret = TBStore.Write(db =>
            {
                uiTBExchangeInfo x;
                DbInvitation inv;
                ExchangeCode c;
                int r = Describe(db, code, out x, out inv, out c);
                if (r < 0 || c.Kind != ExchangeCode.CONFIRM || inv.State != DBInvitation.tState.XCHNG_STATE_ACCEPTED || string.IsNullOrEmpty(c["key"]))
                {
                    return r < 0 ? r : WRONG_TBXCHANGE_STATE;
                }
                DbTB t = db.TB(inv.TbId);
                t.Key = c["key"];
                inv.State = DBInvitation.tState.XCHNG_STATE_COMPLETED;
                DbContact owner = db.EnsureContact(x.inviter.name, x.inviter.channels.Last().address, x.inviter.guid);
                if (!db.Members.Any(m => m.TbId == t.Id && m.UserId == owner.Id))
                {
                    db.Members.Add(new DbMember { Id = db.NewId(), TbId = t.Id, UserId = owner.Id });
                }
                ci = new uiConfirmationInfo { tbId = t.Id, tbName = t.Name };
                return OK;
            });
            info = ci;
            return ret;
        }

        /// <summary>
        /// Removes members by moving the group into a new one: the folders are encrypted again with the
        /// new key, the contacts passed (the ones carried into it) are invited to it, and the old group is forgotten.
        /// </summary>
        public int TBRemoveMember(long oldTbId, string newTbName, ref dBTB newTb, ref TBMLetter letter, params uiUserContact[] kept)
        {
            long[] stay = (kept ?? new uiUserContact[0]).Where(u => u != null).Select(u => u.userContactId).ToArray();
            if (!IsTBOwner(oldTbId))
            {
                return INVALID_PARAMETER;
            }
            string[] folders = TBStore.Read(db => db.Folders.Where(f => f.TbId == oldTbId).Select(f => f.Path).ToArray());
            TBStore.Write(db => { DbTB old = db.TB(oldTbId); old.Name = old.Name + " (old)"; old.Alias = null; return OK; });
            dBTB created = null;
            int ret = CreateTrustBoundary(newTbName, "", ref created);
            if (ret < 0 || (ret = RemoveTBFolders(folders)) < 0 || (folders.Length > 0 && (ret = SetTBFolders(created.tbId, folders)) < 0))
            {
                return ret;
            }
            TBMLetter l = null;
            TBStore.Write(db =>
            {
                l = Invite(db, db.TB(created.tbId), stay.Select(db.Contact).Where(c => c != null && c.Email != null), enEmailType.TB_EMAIL_REMOVE_MEMBER);
                return OK;
            });
            TBMLetter ignored = null;
            TBDeletion(oldTbId, ref ignored);
            newTb = created;
            letter = l;
            return OK;
        }

        public int ConfirmInvitationWasSent(long id, bool sent)
        {
            return TBStore.Write(db =>
            {
                DbInvitation inv = db.Invitations.FirstOrDefault(i => i.Id == id);
                if (inv == null)
                {
                    return INVALID_PARAMETER;
                }
                inv.MailStatus = sent ? 1 : 2;
                return OK;
            });
        }

        /// <summary>1 = sent, 2 = failed, 0 = not known yet.</summary>
        public int GetInvitationMailStatus(long id)
        {
            return TBStore.Read(db =>
            {
                DbInvitation inv = db.Invitations.FirstOrDefault(i => i.Id == id);
                return inv == null ? INVALID_PARAMETER : inv.MailStatus;
            });
        }

        // ---- folders and files ----

        private static bool IsUnder(string path, string folder)
        {
            string f = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(f, StringComparison.OrdinalIgnoreCase);
        }

        private static bool SamePath(string a, string b)
        {
            return string.Equals(Path.GetFullPath(a).TrimEnd(Path.DirectorySeparatorChar), Path.GetFullPath(b).TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase);
        }

        private static long Now()
        {
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        /// <summary>Adds folders to a group and encrypts what they hold.</summary>
        public int SetTBFolders(long tbId, string[] paths)
        {
            if (paths == null || paths.Any(p => string.IsNullOrEmpty(p) || !Directory.Exists(p)))
            {
                return INVALID_PARAMETER;
            }
            int ret = TBStore.Write(db =>
            {
                if (db.TB(tbId) == null || db.TB(tbId).Key == null)
                {
                    return INVALID_PARAMETER;
                }
                if (paths.Any(p => db.Folders.Any(f => SamePath(f.Path, p) || IsUnder(p, f.Path) || IsUnder(f.Path, p))))
                {
                    return ERR;
                }
                foreach (string p in paths)
                {
                    db.Folders.Add(new DbFolder { Id = db.NewId(), TbId = tbId, Path = Path.GetFullPath(p).TrimEnd(Path.DirectorySeparatorChar), ConvStatus = 3, ChangedOn = Now() });
                }
                return OK;
            });
            if (ret < 0)
            {
                return ret;
            }
            ret = ProcessCEF(tbId, true, paths.Select(p => new uiFolderFiles(p, true)).ToArray());
            TBStore.Write(db =>
            {
                foreach (DbFolder f in db.Folders.Where(f => paths.Any(p => SamePath(p, f.Path))))
                {
                    f.ConvStatus = ret < 0 ? 5 : 4;
                    f.ChangedOn = Now();
                }
                return OK;
            });
            return ret;
        }

        /// <summary>Decrypts the folders and takes them out of their groups.</summary>
        public int RemoveTBFolders(string[] paths)
        {
            if (paths == null)
            {
                return INVALID_PARAMETER;
            }
            foreach (string p in paths)
            {
                DbFolder f = TBStore.Read(db => db.Folders.FirstOrDefault(x => SamePath(x.Path, p)));
                if (f == null)
                {
                    return INVALID_PARAMETER;
                }
                int ret = Directory.Exists(f.Path) ? ProcessCEF(f.TbId, false, new uiFolderFiles(f.Path, true)) : OK;
                if (ret < 0)
                {
                    return ret;
                }
                TBStore.Write(db => db.Folders.RemoveAll(x => x.Id == f.Id));
            }
            return OK;
        }

        /// <summary>Encrypts files or folders with the group's key; tbId 0 decrypts them.</summary>
        public int SpotEncrypt(long tbId, string[] paths)
        {
            if (paths == null)
            {
                return INVALID_PARAMETER;
            }
            return ProcessCEF(tbId, tbId != 0, paths.Select(p => new uiFolderFiles(p, Directory.Exists(p))).ToArray());
        }

        private unsafe int ProcessCEFbyFolder(long tbId, char* path, bool isEncrypt)
        {
            string folder = new string(path);
            if (!Directory.Exists(folder))
            {
                return INVALID_PARAMETER;
            }
            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                fixed (char* f = file)
                {
                    int ret = ProcessCEFbyFile(tbId, f, isEncrypt);
                    if (ret < 0)
                    {
                        return ret;
                    }
                }
            }
            return OK;
        }

        /// <summary>Encrypting skips a file already encrypted; decrypting uses the key of the group named in the file.</summary>
        private unsafe int ProcessCEFbyFile(long tbId, char* path, bool isEncrypt)
        {
            string file = new string(path);
            if (!File.Exists(file))
            {
                return INVALID_PARAMETER;
            }
            string by = TBCrypto.EncryptedBy(file);
            DbTB t = TBStore.Read(db => isEncrypt ? db.TB(tbId) : db.TBs.FirstOrDefault(o => o.Guid == by));
            try
            {
                if (isEncrypt && by == null && t != null && t.Key != null)
                {
                    TBCrypto.EncryptFile(file, t.Guid, t.Key);
                }
                else if (!isEncrypt && by != null && t != null && t.Key != null)
                {
                    TBCrypto.DecryptFile(file, t.Key);
                }
                else if (isEncrypt ? by == null : by != null)
                {
                    return ERR;
                }
                return OK;
            }
            catch (Exception)
            {
                return ERR;
            }
        }

        private uiFolder ToFolder(DbFolder f)
        {
            uiFolder u = new uiFolder { folderId = f.Id, fullPath = f.Path, directoryName = Path.GetFileName(f.Path), convStatus = f.ConvStatus, conversionStatusChangedOn = f.ChangedOn };
            if (f.ConvStatus == 4)
            {
                u.conversionFinishedOn = f.ChangedOn;
            }
            if (Directory.Exists(f.Path))
            {
                string[] files = Directory.GetFiles(f.Path, "*", SearchOption.AllDirectories);
                string[] plain = files.Where(x => TBCrypto.EncryptedBy(x) == null).ToArray();
                u.totalFiles = files.Length;
                u.totalFolders = Directory.GetDirectories(f.Path, "*", SearchOption.AllDirectories).Length;
                u.totalSize = files.Sum(x => new FileInfo(x).Length);
                u.toBeConvertedFiles = plain.Length;
                u.toBeConvertedSize = plain.Sum(x => new FileInfo(x).Length);
                u.progressFiles = files.Length - plain.Length;
                u.progressSize = u.totalSize - u.toBeConvertedSize;
                u.totalGatheredOn = u.toBeConvertedGatheredOn = u.progressGatheredOn = Now();
            }
            return u;
        }

        public int GetTBFolders(long tbId, ref uiFolder[] folders)
        {
            folders = TBStore.Read(db => db.Folders.Where(f => f.TbId == tbId).ToList()).Select(ToFolder).ToArray();
            return OK;
        }

        public int GetTBFolderInfo(long folderId, ref uiFolder folder)
        {
            DbFolder f = TBStore.Read(db => db.Folders.FirstOrDefault(x => x.Id == folderId));
            if (f == null)
            {
                return INVALID_PARAMETER;
            }
            folder = ToFolder(f);
            return OK;
        }

        /// <summary>Boxed FileFolderState number (0 unknown ... 9 regular file).</summary>
        public int GetPathStatus(string path, ref ValueType status)
        {
            if (string.IsNullOrEmpty(path))
            {
                return INVALID_PARAMETER;
            }
            status = TBStore.Read(db =>
            {
                bool inTB = db.Folders.Any(f => IsUnder(path, f.Path));
                if (File.Exists(path))
                {
                    string by = TBCrypto.EncryptedBy(path);
                    if (by == null)
                    {
                        return 9;
                    }
                    DbTB t = db.TBs.FirstOrDefault(o => o.Guid == by);
                    return t == null ? 2 : inTB ? 8 : 7;
                }
                if (Directory.Exists(path))
                {
                    if (db.Folders.Any(f => SamePath(f.Path, path)))
                    {
                        return 3;
                    }
                    return inTB ? 4 : db.Folders.Any(f => IsUnder(f.Path, path)) ? 5 : 6;
                }
                return 0;
            });
            return OK;
        }

        /// <summary>Non-zero for an encrypted file, whose full path then replaces the name.</summary>
        public int IsThisFileAGoodOutlookAttachment(ref string name)
        {
            string n = name;
            if (string.IsNullOrEmpty(n))
            {
                return OK;
            }
            string found = File.Exists(n) ? n : TBStore.Read(db => db.Folders.Where(f => Directory.Exists(f.Path))
                .SelectMany(f => Directory.GetFiles(f.Path, Path.GetFileName(n), SearchOption.AllDirectories)).FirstOrDefault());
            if (found == null || TBCrypto.EncryptedBy(found) == null)
            {
                return OK;
            }
            name = found;
            return 1;
        }

        // ---- work items ----

        private static dBWorkItem ToWorkItem(DbWorkItem w)
        {
            return new dBWorkItem { workItemId = w.Id, type = (enWorkItemType)w.Type, content = w.Content };
        }

        private static List<dBWorkItem> ListWorkItemsOfType(enWorkItemType type)
        {
            return TBStore.Read(db => db.WorkItems.Where(w => w.Type == (int)type).Select(ToWorkItem).ToList());
        }

        /// <summary>0 = every item, else that item only.</summary>
        public int ListWorkItems(long id, ref dBWorkItem[] items)
        {
            items = TBStore.Read(db => db.WorkItems.Where(w => id == 0 || w.Id == id).Select(ToWorkItem).ToArray());
            return OK;
        }

        public int AppendWorkItem(enWorkItemType type, string content, ref dBWorkItem item)
        {
            if (content == null)
            {
                return INVALID_PARAMETER;
            }
            item = TBStore.Write(db =>
            {
                DbWorkItem w = new DbWorkItem { Id = db.NewId(), Type = (int)type, Content = content };
                db.WorkItems.Add(w);
                return ToWorkItem(w);
            });
            return OK;
        }

        public int RemoveWorkItem(long id)
        {
            return TBStore.Write(db => db.WorkItems.RemoveAll(w => w.Id == id) > 0 ? OK : INVALID_WORKITEM);
        }

        // ---- settings ----

        private static int DefaultSetting(enTBIntSetting s)
        {
            switch (s)
            {
                case enTBIntSetting.SETTINGS_AUTH_TIMEOUT: return 15;
                case enTBIntSetting.SETTINGS_TRAY_NOTIFICATIONS: return 1;
                default: return 0;
            }
        }

        public int GetIntSettings(enTBIntSetting setting, ref ValueType value)
        {
            value = TBStore.Read(db =>
            {
                DbSetting s = db.Settings.FirstOrDefault(x => x.Key == (int)setting);
                return s == null ? DefaultSetting(setting) : s.Value;
            });
            return OK;
        }

        public int SetIntSettings(enTBIntSetting setting, int value)
        {
            return TBStore.Write(db =>
            {
                db.Settings.RemoveAll(x => x.Key == (int)setting);
                db.Settings.Add(new DbSetting { Key = (int)setting, Value = value });
                return OK;
            });
        }

        /// <summary>The owner's name ("" until set) and the address saved last; no address gives null channels.</summary>
        public int GetTbOwnerSettings(ref uiOwnerSettings owner)
        {
            owner = TBStore.Read(db => new uiOwnerSettings { ownername = db.OwnerName ?? "", channels = db.OwnerChannels.Count > 0 ? db.OwnerChannels.ToArray() : null });
            return OK;
        }

        public int SetTbOwnerSettings(string name, string email)
        {
            return TBStore.Write(db =>
            {
                if (name != null)
                {
                    db.OwnerName = name;
                }
                if (!string.IsNullOrWhiteSpace(email))
                {
                    // The new address replaces the old one, so the first and the last channel agree.
                    db.OwnerChannels = new List<uiUserContactChannel> { new uiUserContactChannel { address = email } };
                }
                return OK;
            });
        }

        public int GetTbDistributionMethod(ref uiDistroSettings settings)
        {
            settings = TBStore.Read(db => db.Distro ?? new uiDistroSettings());
            if (settings.smtp == null)
            {
                settings.smtp = new uiSmtp();
            }
            return OK;
        }

        /// <summary>Without SMTP details the stored ones are kept.</summary>
        public int SetTbDistributionMethod(uiDistroSettings settings)
        {
            if (settings == null)
            {
                return INVALID_PARAMETER;
            }
            return TBStore.Write(db =>
            {
                uiSmtp smtp = settings.smtp ?? (db.Distro != null ? db.Distro.smtp : null);
                db.Distro = new uiDistroSettings { method = settings.method, smtp = smtp };
                return OK;
            });
        }

        public int GetOAUTHToken(ref uiOAUTH token)
        {
            token = TBStore.Read(db => db.OAuth ?? new uiOAUTH());
            return OK;
        }

        public int SetOAUTHToken(uiOAUTH token)
        {
            return TBStore.Write(db => { db.OAuth = token; return OK; });
        }

        /// <summary>None stored: one entry whose Name and Email are "NOACCOUNT".</summary>
        public int GetOutlookAccounts(ref uiOutlookAccount[] accounts)
        {
            accounts = TBStore.Read(db => db.Accounts.ToArray());
            if (accounts.Length == 0)
            {
                accounts = new[] { new uiOutlookAccount { Name = "NOACCOUNT", Email = "NOACCOUNT" } };
            }
            return OK;
        }

        public int SetOutlookAccounts(uiOutlookAccount[] accounts)
        {
            return TBStore.Write(db =>
            {
                db.Accounts = (accounts ?? new uiOutlookAccount[0]).Where(a => a != null && a.Email != "NOACCOUNT").ToList();
                return OK;
            });
        }

        // ---- backup, passwords ----

        /// <summary>Writes the database to a .tsb file protected by the password.</summary>
        public int BackupDB(string file, string pwd)
        {
            try
            {
                byte[] data = TBStore.Write(db =>
                {
                    db.BackupPasswordHash = TBStore.Hash(pwd);
                    return TBStore.Serialize(db);
                });
                File.WriteAllBytes(file, TBCrypto.Protect(data, pwd));
                return OK;
            }
            catch (Exception)
            {
                return ERR;
            }
        }

        /// <summary>Replaces the database by a backup; -10259 for a wrong password.</summary>
        public int RestoreDB(string file, string pwd)
        {
            byte[] data;
            try
            {
                data = TBCrypto.Unprotect(File.ReadAllBytes(file), pwd);
            }
            catch (Exception)
            {
                return ERR;
            }
            if (data == null)
            {
                return RESTORE_BADPSW;
            }
            TBDatabase restored;
            try
            {
                restored = TBStore.Deserialize(data);
            }
            catch (Exception)
            {
                return RESTORE_BADPSW;
            }
            return TBStore.Write(db =>
            {
                foreach (System.Reflection.FieldInfo f in typeof(TBDatabase).GetFields())
                {
                    f.SetValue(db, f.GetValue(restored));
                }
                return OK;
            });
        }

        public bool HasBackupPassword()
        {
            return TBStore.Read(db => db.BackupPasswordHash != null);
        }

        public int DoDPAPIRecovery(string pwd)
        {
            string hash = TBStore.Read(db => db.BackupPasswordHash);
            if (hash == null)
            {
                return PWD_UNABLE_TO_RESTORE_EVEN_WITH_PWD;
            }
            return hash == TBStore.Hash(pwd) ? OK : PWD_WRONG_BKUPPWD;
        }

        /// <summary>True when a password protects the program; hasNoPwd tells that none is set.</summary>
        public bool NeedsAuthPassword(ref bool hasNoPwd)
        {
            bool none = TBStore.Read(db => db.AuthPasswordHash == null);
            hasNoPwd = none;
            return !none;
        }

        public int SetAuthPassword(string pwd)
        {
            return TBStore.Write(db => { db.AuthPasswordHash = string.IsNullOrEmpty(pwd) ? null : TBStore.Hash(pwd); return OK; });
        }

        // ---- licence ----

        private static readonly int[][] Limits =
        {
            // own groups, joined groups, members per group, folders per group; by licence type
            new[] { 0, 0, 0, 0 },           // unknown
            new[] { 0, 3, 0, 0 },           // reader
            new[] { 3, 3, 5, 3 },           // freemium
            new[] { 1000, 1000, 1000, 1000 }, // pro
        };

        private int[] Limit()
        {
            ValueType type = 0;
            GetLicenceType(ref type, false);
            return Limits[(int)type];
        }

        public bool CanCreateTBs(int n)
        {
            return TBStore.Read(db => db.TBs.Count(t => t.Mine)) + n <= Limit()[0];
        }

        public bool CanAcceptNewTBInvitation()
        {
            return TBStore.Read(db => db.TBs.Count(t => !t.Mine)) + 1 <= Limit()[1];
        }

        /// <summary>tbId 0 = a new group.</summary>
        public bool CanInviteNewMembers(long tbId, int n)
        {
            return TBStore.Read(db => db.Invitations.Count(i => i.TbId == tbId && i.Role == enRole.ROLE_INVITER)) + n <= Limit()[2];
        }

        public bool CanConfirmNewMembers(long tbId, int n)
        {
            return TBStore.Read(db => db.Members.Count(m => m.TbId == tbId)) + n <= Limit()[2];
        }

        public bool CanAddFolders(long tbId, int n)
        {
            return TBStore.Read(db => db.Folders.Count(f => f.TbId == tbId)) + n <= Limit()[3];
        }

        /// <summary>The licence server stand-in refuses every code.</summary>
        public int SetLicence(string code)
        {
            return LICENCE_INVALID_CODE;
        }

        public int CancelLicenceCheck()
        {
            return OK;
        }

        /// <summary>Always the unpaid licence: LICENCE_FREEMIUM.</summary>
        public int GetLicenceType(ref ValueType type, bool refresh)
        {
            type = LICENCE_FREEMIUM;
            return OK;
        }

        // ---- installation, Outlook ----

        private static RegistryKey OpenKey(string path, bool write)
        {
            try
            {
                return write ? Registry.CurrentUser.CreateSubKey(path) : Registry.CurrentUser.OpenSubKey(path);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static bool HasKey(RegistryKey root, string path)
        {
            try
            {
                using (RegistryKey k = root.OpenSubKey(path))
                {
                    return k != null;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static readonly string[] OfficeVersions = { "16.0", "15.0", "14.0", "12.0" };

        /// <summary>Outlook 2010 and later record their bitness.</summary>
        public bool Hasx64outlook()
        {
            return OfficeVersions.Any(v =>
            {
                try
                {
                    using (RegistryKey k = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Office\" + v + @"\Outlook"))
                    {
                        return k != null && "x64".Equals(k.GetValue("Bitness"));
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            });
        }

        public bool HasOutlookInstalled()
        {
            return HasKey(Registry.LocalMachine, @"Software\Clients\Mail\Microsoft Outlook") || HasKey(Registry.CurrentUser, @"Software\Microsoft\Office\Outlook");
        }

        private bool SearchOutlookAddin(int hive)
        {
            return HasKey(hive == 0 ? Registry.CurrentUser : Registry.LocalMachine, AddinKey);
        }

        public int SetOutlook2007Registry()
        {
            using (RegistryKey k = OpenKey(@"Software\Microsoft\Office\12.0\Outlook\Security", true))
            {
                if (k == null)
                {
                    return ERR;
                }
                k.SetValue("ObjectModelGuard", 2, RegistryValueKind.DWord);
                return OK;
            }
        }

        /// <summary>Loads the add-in at Outlook's start-up.</summary>
        public int EnableOutlookAddin()
        {
            using (RegistryKey k = OpenKey(AddinKey, true))
            {
                if (k == null)
                {
                    return ERR;
                }
                k.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                return OK;
            }
        }

        /// <summary>Clears Outlook's list of disabled add-ins, so it loads the add-in again.</summary>
        public void ForceOutlookIntegrationCheck()
        {
            foreach (string version in OfficeVersions)
            {
                try
                {
                    using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\" + version + @"\Outlook\Resiliency", true))
                    {
                        if (k != null)
                        {
                            k.DeleteSubKeyTree("DisabledItems", false);
                        }
                    }
                }
                catch (Exception)
                {
                    // Not allowed here: Outlook keeps its list.
                }
            }
        }

        private static string InstallDir()
        {
            return Path.GetDirectoryName(typeof(TBBackendProxy).Assembly.Location);
        }

        /// <summary>The host console, when installed.</summary>
        public bool GetDPPath(ref string path)
        {
            string p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "DigitalPersona", "Bin", "DPClientConsole.exe");
            if (!File.Exists(p))
            {
                return false;
            }
            path = p;
            return true;
        }

        public bool GetInstallDirPath(ref string path)
        {
            path = InstallDir();
            return Directory.Exists(path);
        }

        /// <summary>The folder holding tbmgr.exe, ending with a separator.</summary>
        public bool GetOurUglyUILocation(ref string path)
        {
            path = InstallDir() + Path.DirectorySeparatorChar;
            return File.Exists(path + "tbmgr.exe");
        }

        /// <summary>A DWORD under HKEY_LOCAL_MACHINE, or -1 when absent.</summary>
        public int GetSleepValue(string key, string value)
        {
            try
            {
                using (RegistryKey k = Registry.LocalMachine.OpenSubKey(key))
                {
                    object v = k == null ? null : k.GetValue(value);
                    return v is int ? (int)v : -1;
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
