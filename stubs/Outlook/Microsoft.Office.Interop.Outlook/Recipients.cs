// Stands in for Outlook's recipients and address book (Microsoft.Office.Interop.Outlook.Recipients, Recipient,
// AddressLists, AddressList, AddressEntries, AddressEntry, ExchangeUser, ExchangeDistributionList, ContactItem).
// A recipient resolves against the session's address lists (by address, else by a unique name); failing
// that, a plain SMTP address ("a@b" or "Name <a@b>") resolves to a one-off SMTP entry. Address lists keep
// their entries sorted by name, as Outlook shows them. AddressEntries.Add with type "EX" makes an Exchange
// user whose PrimarySmtpAddress the host sets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook
{
    public class Recipients : IEnumerable
    {
        private readonly NameSpace _session;
        private readonly List<Recipient> _recipients = new List<Recipient>();

        internal Recipients(NameSpace session)
        {
            _session = session;
        }

        public int Count
        {
            get { return _recipients.Count; }
        }

        /// <summary>By position (1-based) or by name.</summary>
        public Recipient this[object Index]
        {
            get
            {
                if (Index is int)
                {
                    int i = (int)Index;
                    if (i < 1 || i > _recipients.Count)
                    {
                        throw new COMException("Array index out of bounds.");
                    }
                    return _recipients[i - 1];
                }
                Recipient named = _recipients.Find(r => string.Equals(r.Name, Index as string, StringComparison.OrdinalIgnoreCase));
                if (named == null)
                {
                    throw new COMException("The recipient " + Index + " does not exist.");
                }
                return named;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _recipients.ToArray().GetEnumerator();
        }

        public Recipient Add(string Name)
        {
            return Add(Name, OlMailRecipientType.olTo);
        }

        public void Remove(int Index)
        {
            _recipients.RemoveAt(Index - 1);
            Renumber();
        }

        public bool ResolveAll()
        {
            bool all = true;
            foreach (Recipient r in _recipients)
            {
                if (!r.Resolved && !r.Resolve())
                {
                    all = false;
                }
            }
            return all;
        }

        internal Recipient Add(string name, OlMailRecipientType type)
        {
            Recipient r = new Recipient(_session, name, type);
            _recipients.Add(r);
            Renumber();
            return r;
        }

        internal string Get(OlMailRecipientType type)
        {
            List<string> names = new List<string>();
            foreach (Recipient r in _recipients)
            {
                if (r.Type == (int)type)
                {
                    names.Add(r.Name);
                }
            }
            return string.Join("; ", names.ToArray());
        }

        /// <summary>Replaces the recipients of one kind by the ';'-separated names.</summary>
        internal void Set(OlMailRecipientType type, string names)
        {
            _recipients.RemoveAll(r => r.Type == (int)type);
            if (names != null)
            {
                foreach (string name in names.Split(';'))
                {
                    if (name.Trim().Length > 0)
                    {
                        _recipients.Add(new Recipient(_session, name.Trim(), type));
                    }
                }
            }
            Renumber();
        }

        private void Renumber()
        {
            for (int i = 0; i < _recipients.Count; i++)
            {
                _recipients[i].Index = i + 1;
            }
        }
    }

    public class Recipient
    {
        private static readonly Regex SmtpPattern = new Regex(@"^[^@\s<>;,]+@[^@\s<>;,]+$");
        private static readonly Regex NameAndAddress = new Regex(@"^\s*(.*?)\s*<([^<>]+)>\s*$");

        private readonly NameSpace _session;

        internal Recipient(NameSpace session, string name, OlMailRecipientType type)
        {
            _session = session;
            Name = name;
            Type = (int)type;
        }

        public string Name { get; private set; }
        public string Address { get; private set; }
        public AddressEntry AddressEntry { get; private set; }
        public bool Resolved { get; private set; }
        public int Index { get; internal set; }
        public int Type { get; set; }

        /// <summary>The SMTP address the message goes to (an Exchange user's primary SMTP address).</summary>
        internal string SmtpAddress
        {
            get
            {
                ExchangeUser user = AddressEntry == null ? null : AddressEntry.GetExchangeUser();
                if (user != null && !string.IsNullOrEmpty(user.PrimarySmtpAddress))
                {
                    return user.PrimarySmtpAddress;
                }
                ExchangeDistributionList list = AddressEntry == null ? null : AddressEntry.GetExchangeDistributionList();
                if (list != null && !string.IsNullOrEmpty(list.PrimarySmtpAddress))
                {
                    return list.PrimarySmtpAddress;
                }
                return Address;
            }
        }

        public bool Resolve()
        {
            string display = null;
            string key = Name.Trim();
            Match m = NameAndAddress.Match(key);
            if (m.Success)
            {
                display = m.Groups[1].Value.Trim('"', ' ');
                key = m.Groups[2].Value.Trim();
            }
            AddressEntry entry = _session.AddressLists.Find(key);
            if (entry == null && SmtpPattern.IsMatch(key))
            {
                entry = new AddressEntry("SMTP", string.IsNullOrEmpty(display) ? key : display, key);
            }
            if (entry == null)
            {
                return false;
            }
            AddressEntry = entry;
            Name = entry.Name;
            Address = entry.Address;
            Resolved = true;
            return true;
        }
    }

    public class AddressLists : IEnumerable
    {
        private readonly List<AddressList> _lists = new List<AddressList>();

        public int Count
        {
            get { return _lists.Count; }
        }

        /// <summary>By position (1-based) or by name.</summary>
        public AddressList Item(object Index)
        {
            // An index below 1 or above Count gives the ArgumentOutOfRangeException of List in
            // this stub, not the COMException that Outlook raises for an index out of range.
            if (Index is int)
            {
                return _lists[(int)Index - 1];
            }
            AddressList named = _lists.Find(l => string.Equals(l.Name, Index as string, StringComparison.OrdinalIgnoreCase));
            if (named == null)
            {
                throw new COMException("The address list " + Index + " does not exist.");
            }
            return named;
        }

        public IEnumerator GetEnumerator()
        {
            return _lists.ToArray().GetEnumerator();
        }

        internal void Add(AddressList list)
        {
            _lists.Add(list);
        }

        /// <summary>The entry with this address in any list; else the one entry with this name.</summary>
        internal AddressEntry Find(string key)
        {
            List<AddressEntry> byName = new List<AddressEntry>();
            foreach (AddressList list in _lists)
            {
                foreach (AddressEntry e in list.AddressEntries)
                {
                    if (string.Equals(e.Address, key, StringComparison.OrdinalIgnoreCase))
                    {
                        return e;
                    }
                    if (string.Equals(e.Name, key, StringComparison.OrdinalIgnoreCase))
                    {
                        byName.Add(e);
                    }
                }
            }
            return byName.Count == 1 ? byName[0] : null;
        }
    }

    public class AddressList
    {
        private readonly string _name;
        private readonly AddressEntries _entries = new AddressEntries();

        internal AddressList(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }

        public AddressEntries AddressEntries
        {
            get { return _entries; }
        }
    }

    public class AddressEntries : IEnumerable
    {
        private readonly List<AddressEntry> _entries = new List<AddressEntry>();

        public int Count
        {
            get { return _entries.Count; }
        }

        /// <summary>By position (1-based) or by name.</summary>
        public AddressEntry Item(object Index)
        {
            // As in AddressLists.Item, an index out of range throws the List's
            // ArgumentOutOfRangeException here, unlike Outlook, which raises a COMException.
            if (Index is int)
            {
                return _entries[(int)Index - 1];
            }
            AddressEntry named = _entries.Find(e => string.Equals(e.Name, Index as string, StringComparison.OrdinalIgnoreCase));
            if (named == null)
            {
                throw new COMException("The address entry " + Index + " does not exist.");
            }
            return named;
        }

        public IEnumerator GetEnumerator()
        {
            return _entries.ToArray().GetEnumerator();
        }

        /// <summary>Adds an entry of the address type ("EX" = Exchange user, "SMTP"), kept in name order.</summary>
        public AddressEntry Add(string Type, object Name = null, object Address = null)
        {
            AddressEntry entry = Type == "EX"
                ? new ExchangeUser((string)Name, (string)Address)
                : new AddressEntry(Type, (string)Name, (string)Address);
            int i = 0;
            while (i < _entries.Count && string.Compare(_entries[i].Name, entry.Name) <= 0)
            {
                i++;
            }
            _entries.Insert(i, entry);
            return entry;
        }
    }

    public class AddressEntry
    {
        internal AddressEntry(string type, string name, string address)
        {
            Type = type;
            Name = name;
            Address = address;
        }

        public string Type { get; private set; }
        public string Name { get; private set; }
        public string Address { get; private set; }

        public virtual OlAddressEntryUserType AddressEntryUserType
        {
            get { return Type == "SMTP" ? OlAddressEntryUserType.olSmtpAddressEntry : OlAddressEntryUserType.olOtherAddressEntry; }
        }

        public ExchangeUser GetExchangeUser()
        {
            return this as ExchangeUser;
        }

        public ExchangeDistributionList GetExchangeDistributionList()
        {
            return this as ExchangeDistributionList;
        }

        /// <summary>The contact behind an entry of the Contacts list; address-book entries have none.</summary>
        public object GetContact()
        {
            return null;
        }
    }

    public class ExchangeUser : AddressEntry
    {
        internal ExchangeUser(string name, string x500Address)
            : base("EX", name, x500Address)
        {
        }

        public string PrimarySmtpAddress { get; set; }

        public override OlAddressEntryUserType AddressEntryUserType
        {
            get { return OlAddressEntryUserType.olExchangeUserAddressEntry; }
        }
    }

    public class ExchangeDistributionList : AddressEntry
    {
        internal ExchangeDistributionList(string name, string x500Address)
            : base("EX", name, x500Address)
        {
        }

        public string PrimarySmtpAddress { get; set; }

        public override OlAddressEntryUserType AddressEntryUserType
        {
            get { return OlAddressEntryUserType.olExchangeDistributionListAddressEntry; }
        }
    }

    public class ContactItem
    {
        public string FullName { get; set; }
    }
}
