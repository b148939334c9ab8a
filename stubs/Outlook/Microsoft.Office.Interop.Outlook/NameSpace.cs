// Stands in for Outlook's MAPI session (Microsoft.Office.Interop.Outlook.NameSpace, Account, Accounts, Store,
// MAPIFolder, Items): the profile's accounts, one store with an Inbox and Sent Items, the address book.
// AddAccount is the host's part: an account is set up and its auto-discovery finishes
// (Accounts.AutoDiscoverComplete).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public class NameSpace
    {
        private readonly Application _application;
        private readonly Accounts _accounts;
        private readonly Store _store;
        private readonly MAPIFolder _inbox;
        private readonly MAPIFolder _sentMail;
        private readonly AddressLists _addressLists;
        private int _lastEntryId;

        internal NameSpace(Application application)
        {
            _application = application;
            _accounts = new Accounts(application);
            _store = new Store("Outlook Data File", Guid.NewGuid().ToString("N"));
            _inbox = new MAPIFolder(application, "Inbox", _store);
            _sentMail = new MAPIFolder(application, "Sent Items", _store);
            _addressLists = new AddressLists();
            _addressLists.Add(new AddressList("Global Address List"));
            _addressLists.Add(new AddressList("Contacts"));
        }

        public Accounts Accounts
        {
            get { return _accounts; }
        }

        /// <summary>The profile's user: the first account's, or an empty one without accounts.</summary>
        public Recipient CurrentUser
        {
            get { return _accounts.Count > 0 ? _accounts[1].CurrentUser : new Recipient(this, "", OlMailRecipientType.olOriginator); }
        }

        public AddressLists AddressLists
        {
            get { return _addressLists; }
        }

        public AddressList GetGlobalAddressList()
        {
            return _addressLists.Item(1);
        }

        /// <summary>
        /// Only the Inbox and Sent Items exist in this stub, so any other default folder (Outbox,
        /// Drafts, Calendar, Contacts and the rest) throws a COMException, unlike Outlook, which
        /// returns each of its default folders.
        /// </summary>
        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            switch (FolderType)
            {
                case OlDefaultFolders.olFolderInbox:
                    return _inbox;
                case OlDefaultFolders.olFolderSentMail:
                    return _sentMail;
            }
            throw new COMException("The folder does not exist.");
        }

        /// <summary>
        /// EntryIDStore is ignored in this stub, and only the Inbox and Sent Items are searched;
        /// Outlook looks the item up in the given store, in whatever folder it lies.
        /// </summary>
        public object GetItemFromID(string EntryIDItem, object EntryIDStore = null)
        {
            object item = _inbox.Items.Find(EntryIDItem) ?? _sentMail.Items.Find(EntryIDItem);
            if (item == null)
            {
                throw new COMException("The item " + EntryIDItem + " could not be found.");
            }
            return item;
        }

        /// <summary>The host's part: an account is added to the profile and its auto-discovery completes.</summary>
        public Account AddAccount(string displayName, string smtpAddress)
        {
            Account account = new Account(this, displayName, smtpAddress, _store);
            _accounts.Add(account);
            _accounts.RaiseAutoDiscoverComplete(account);
            return account;
        }

        internal string NewEntryId()
        {
            return (++_lastEntryId).ToString("X8") + _store.StoreID;
        }
    }

    public class Store
    {
        private readonly string _displayName;
        private readonly string _storeId;

        internal Store(string displayName, string storeId)
        {
            _displayName = displayName;
            _storeId = storeId;
        }

        public string DisplayName
        {
            get { return _displayName; }
        }

        public string StoreID
        {
            get { return _storeId; }
        }
    }

    public class Account
    {
        private readonly string _displayName;
        private readonly string _smtpAddress;
        private readonly Store _deliveryStore;
        private readonly Recipient _currentUser;

        internal Account(NameSpace session, string displayName, string smtpAddress, Store deliveryStore)
        {
            _displayName = displayName;
            _smtpAddress = smtpAddress;
            _deliveryStore = deliveryStore;
            _currentUser = new Recipient(session, displayName + " <" + smtpAddress + ">", OlMailRecipientType.olOriginator);
            _currentUser.Resolve();
        }

        public string DisplayName
        {
            get { return _displayName; }
        }

        /// <summary>
        /// UserName gives the display name in this stub, whereas Outlook's Account.UserName is the
        /// account's own user name, which can differ from its display name.
        /// </summary>
        public string UserName
        {
            get { return _displayName; }
        }

        public string SmtpAddress
        {
            get { return _smtpAddress; }
        }

        public Recipient CurrentUser
        {
            get { return _currentUser; }
        }

        public Store DeliveryStore
        {
            get { return _deliveryStore; }
        }
    }

    public delegate void AccountsEvents_AutoDiscoverCompleteEventHandler(Account Account);

    public class Accounts : IEnumerable
    {
        private readonly Application _application;
        private readonly List<Account> _accounts = new List<Account>();

        internal Accounts(Application application)
        {
            _application = application;
        }

        public event AccountsEvents_AutoDiscoverCompleteEventHandler AutoDiscoverComplete;

        public int Count
        {
            get { return _accounts.Count; }
        }

        /// <summary>By position (1-based) or by display name.</summary>
        public Account this[object Index]
        {
            get
            {
                if (Index is int)
                {
                    int i = (int)Index;
                    if (i < 1 || i > _accounts.Count)
                    {
                        throw new COMException("Array index out of bounds.");
                    }
                    return _accounts[i - 1];
                }
                Account named = _accounts.Find(a => string.Equals(a.DisplayName, Index as string, StringComparison.OrdinalIgnoreCase));
                if (named == null)
                {
                    throw new COMException("The account " + Index + " does not exist.");
                }
                return named;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _accounts.ToArray().GetEnumerator();
        }

        internal void Add(Account account)
        {
            _accounts.Add(account);
        }

        internal void RaiseAutoDiscoverComplete(Account account)
        {
            _application.Raise(AutoDiscoverComplete, account);
        }

        /// <summary>The account a received mail belongs to: the one it is addressed to, else the first.</summary>
        internal Account FindForRecipients(Recipients recipients)
        {
            foreach (Recipient r in recipients)
            {
                Account match = _accounts.Find(a => string.Equals(a.SmtpAddress, r.SmtpAddress, StringComparison.OrdinalIgnoreCase));
                if (match != null)
                {
                    return match;
                }
            }
            return _accounts.Count > 0 ? _accounts[0] : null;
        }
    }

    public class MAPIFolder
    {
        private readonly string _name;
        private readonly Store _store;
        private readonly Items _items;

        internal MAPIFolder(Application application, string name, Store store)
        {
            _name = name;
            _store = store;
            _items = new Items(application, this);
        }

        public string Name
        {
            get { return _name; }
        }

        public Store Store
        {
            get { return _store; }
        }

        public Items Items
        {
            get { return _items; }
        }
    }

    public delegate void ItemsEvents_ItemAddEventHandler(object Item);

    public class Items : IEnumerable
    {
        private readonly Application _application;
        private readonly MAPIFolder _folder;
        private readonly List<MailItem> _items = new List<MailItem>();

        internal Items(Application application, MAPIFolder folder)
        {
            _application = application;
            _folder = folder;
        }

        public event ItemsEvents_ItemAddEventHandler ItemAdd;

        public int Count
        {
            get { return _items.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return _items.ToArray().GetEnumerator();
        }

        internal void Add(MailItem item, bool raise)
        {
            item.MoveTo(_folder);
            _items.Add(item);
            if (raise)
            {
                RaiseItemAdd(item);
            }
        }

        internal void RaiseItemAdd(MailItem item)
        {
            _application.Raise(ItemAdd, item);
        }

        internal MailItem Find(string entryId)
        {
            return _items.Find(i => i.EntryID == entryId);
        }
    }
}
