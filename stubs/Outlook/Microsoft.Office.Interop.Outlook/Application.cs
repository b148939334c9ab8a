// Stands in for Outlook itself as the host of the add-in (Microsoft.Office.Interop.Outlook.Application and
// its windows): one profile session with its accounts, folders and address book; mail items; the events
// Outlook raises (NewMailEx, Inspectors.NewInspector). DeliverMail is the host's part: a mail arrives in
// the Inbox (Items.ItemAdd, NewMailEx). As Outlook does, an exception thrown by an add-in's event handler
// does not reach the host's caller; it is kept in HandlerExceptions.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ApplicationEvents_11_NewMailExEventHandler(string EntryIDCollection);

    public class Application
    {
        private readonly NameSpace _session;
        private readonly Inspectors _inspectors;
        private readonly Explorer _explorer;
        private readonly List<Exception> _handlerExceptions = new List<Exception>();

        public Application()
        {
            _session = new NameSpace(this);
            _inspectors = new Inspectors(this);
            _explorer = new Explorer(_session.GetDefaultFolder(OlDefaultFolders.olFolderInbox));
        }

        public event ApplicationEvents_11_NewMailExEventHandler NewMailEx;

        public NameSpace Session
        {
            get { return _session; }
        }

        public Inspectors Inspectors
        {
            get { return _inspectors; }
        }

        /// <summary>Exceptions that add-in event handlers threw; the host went on.</summary>
        public List<Exception> HandlerExceptions
        {
            get { return _handlerExceptions; }
        }

        public NameSpace GetNamespace(string Type)
        {
            if (Type != "MAPI")
            {
                throw new ArgumentException("Only the MAPI namespace exists.", "Type");
            }
            return _session;
        }

        public object CreateItem(OlItemType ItemType)
        {
            if (ItemType != OlItemType.olMailItem)
            {
                throw new ArgumentException("Only mail items can be created.", "ItemType");
            }
            return new MailItem(this);
        }

        /// <summary>Opens a saved item (MailItem.SaveAs) as a new item.</summary>
        public object CreateItemFromTemplate(string TemplatePath, object InFolder = null)
        {
            return MailFile.Read(this, TemplatePath);
        }

        public object ActiveWindow()
        {
            Inspector inspector = _inspectors.Last;
            return inspector != null ? (object)inspector : _explorer;
        }

        public Inspector ActiveInspector()
        {
            return _inspectors.Last;
        }

        public Explorer ActiveExplorer()
        {
            return _explorer;
        }

        /// <summary>
        /// The host's part: a mail arrives for this profile. It lands unread in the Inbox, which raises
        /// the Inbox items' ItemAdd and then NewMailEx with its entry id.
        /// </summary>
        public void DeliverMail(MailItem mail)
        {
            mail.UnRead = true;
            if (mail.SendUsingAccount == null)
            {
                mail.SendUsingAccount = _session.Accounts.FindForRecipients(mail.Recipients);
            }
            MAPIFolder inbox = _session.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
            inbox.Items.Add(mail, false);
            Raise(NewMailEx, mail.EntryID);
            inbox.Items.RaiseItemAdd(mail);
        }

        /// <summary>Calls each handler in turn; one that throws does not stop the others.</summary>
        internal void Raise(Delegate handlers, params object[] args)
        {
            if (handlers == null)
            {
                return;
            }
            foreach (Delegate handler in handlers.GetInvocationList())
            {
                try
                {
                    handler.DynamicInvoke(args);
                }
                catch (TargetInvocationException e)
                {
                    _handlerExceptions.Add(e.InnerException ?? e);
                }
            }
        }
    }

    public class Explorer
    {
        private readonly MAPIFolder _currentFolder;

        internal Explorer(MAPIFolder currentFolder)
        {
            _currentFolder = currentFolder;
        }

        public MAPIFolder CurrentFolder
        {
            get { return _currentFolder; }
        }
    }

    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);

    public class Inspectors
    {
        private readonly Application _application;
        private readonly List<Inspector> _open = new List<Inspector>();

        internal Inspectors(Application application)
        {
            _application = application;
        }

        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        public int Count
        {
            get { return _open.Count; }
        }

        internal Inspector Last
        {
            get { return _open.Count == 0 ? null : _open[_open.Count - 1]; }
        }

        /// <summary>Opens an item in a new inspector window and raises NewInspector.</summary>
        public Inspector Add(object Item)
        {
            Inspector inspector = new Inspector(_application, Item);
            _open.Add(inspector);
            _application.Raise(NewInspector, inspector);
            return inspector;
        }

        internal void Remove(Inspector inspector)
        {
            _open.Remove(inspector);
        }

        internal Inspector Find(object item)
        {
            return _open.Find(i => (object)i.CurrentItem == item);
        }
    }

    public delegate void InspectorEvents_10_PageChangeEventHandler(ref string ActivePageName);

    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_PageChangeEventHandler PageChange;
    }

    public class Inspector : InspectorEvents_10_Event
    {
        private readonly Application _application;
        private readonly object _currentItem;
        private InspectorEvents_10_PageChangeEventHandler _pageChange;

        internal Inspector(Application application, object currentItem)
        {
            _application = application;
            _currentItem = currentItem;
        }

        /// <summary>Typed dynamic, as embedded Outlook interop types give it.</summary>
        public dynamic CurrentItem
        {
            get { return _currentItem; }
        }

        event InspectorEvents_10_PageChangeEventHandler InspectorEvents_10_Event.PageChange
        {
            add { _pageChange += value; }
            remove { _pageChange -= value; }
        }

        /// <summary>Shows another page of the item's form, raising PageChange.</summary>
        public void SetCurrentFormPage(string PageName)
        {
            object[] args = { PageName };
            _application.Raise(_pageChange, args);
        }
    }
}
