// Stands in for Outlook's mail item (Microsoft.Office.Interop.Outlook.MailItem, _MailItem, ItemEvents_10_Event,
// Attachments, Attachment). Send() resolves the recipients and writes the message as a file (MIME, .eml)
// into the outbox folder that the environment variable OUTLOOK_OUTBOX_DIR names (default: "Outlook Outbox"
// under the temp folder), then files the item under Sent Items. SaveAs writes the same file format and
// Application.CreateItemFromTemplate reads it back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Microsoft.Office.Interop.Outlook
{
    public interface _MailItem
    {
        Recipients Recipients { get; }
        string To { get; set; }
        string Subject { get; set; }
        Attachments Attachments { get; }
        void Send();
    }

    public delegate void ItemEvents_10_AttachmentAddEventHandler(Attachment Attachment);
    public delegate void ItemEvents_10_BeforeAttachmentAddEventHandler(Attachment Attachment, ref bool Cancel);
    public delegate void ItemEvents_10_BeforeAttachmentWriteToTempFileEventHandler(Attachment Attachment, ref bool Cancel);
    public delegate void ItemEvents_10_BeforeAttachmentReadEventHandler(Attachment Attachment, ref bool Cancel);
    public delegate void ItemEvents_10_CloseEventHandler(ref bool Cancel);

    public interface ItemEvents_10_Event
    {
        event ItemEvents_10_AttachmentAddEventHandler AttachmentAdd;
        event ItemEvents_10_BeforeAttachmentAddEventHandler BeforeAttachmentAdd;
        event ItemEvents_10_BeforeAttachmentWriteToTempFileEventHandler BeforeAttachmentWriteToTempFile;
        event ItemEvents_10_BeforeAttachmentReadEventHandler BeforeAttachmentRead;
        event ItemEvents_10_CloseEventHandler Close;
    }

    public class MailItem : _MailItem, ItemEvents_10_Event
    {
        private static int _sentCount;

        private readonly Application _application;
        private readonly Recipients _recipients;
        private readonly Attachments _attachments;
        private MAPIFolder _parent;
        private string _entryId;

        internal ItemEvents_10_AttachmentAddEventHandler attachmentAdd;
        internal ItemEvents_10_BeforeAttachmentAddEventHandler beforeAttachmentAdd;
        internal ItemEvents_10_BeforeAttachmentWriteToTempFileEventHandler beforeAttachmentWriteToTempFile;
        internal ItemEvents_10_BeforeAttachmentReadEventHandler beforeAttachmentRead;
        private ItemEvents_10_CloseEventHandler _close;

        internal MailItem(Application application)
        {
            _application = application;
            _recipients = new Recipients(application.Session);
            _attachments = new Attachments(this);
        }

        public Application Application
        {
            get { return _application; }
        }

        public string EntryID
        {
            get { return _entryId; }
        }

        /// <summary>The folder the item is in (null until sent or delivered); typed dynamic, as embedded interop types give it.</summary>
        public dynamic Parent
        {
            get { return _parent; }
        }

        public string Subject { get; set; }
        public string HTMLBody { get; set; }
        public bool UnRead { get; set; }
        public bool Sent { get; private set; }
        public Account SendUsingAccount { get; set; }
        public string SenderName { get; set; }
        public string SenderEmailAddress { get; set; }

        public string To
        {
            get { return _recipients.Get(OlMailRecipientType.olTo); }
            set { _recipients.Set(OlMailRecipientType.olTo, value); }
        }

        public string CC
        {
            get { return _recipients.Get(OlMailRecipientType.olCC); }
            set { _recipients.Set(OlMailRecipientType.olCC, value); }
        }

        public string BCC
        {
            get { return _recipients.Get(OlMailRecipientType.olBCC); }
            set { _recipients.Set(OlMailRecipientType.olBCC, value); }
        }

        public Recipients Recipients
        {
            get { return _recipients; }
        }

        public Attachments Attachments
        {
            get { return _attachments; }
        }

        /// <summary>The inspector the item is open in, or a new one.</summary>
        public Inspector GetInspector
        {
            get { return _application.Inspectors.Find(this) ?? new Inspector(_application, this); }
        }

        /// <summary>
        /// Real Outlook places the item in the Outbox, and its transport sends it later. This stub
        /// sends nothing over the network. In the same call it writes the message as a .eml file in
        /// OutboxFolder and files the item under Sent Items.
        /// </summary>
        public void Send()
        {
            if (Sent)
            {
                throw new COMException("The item has been moved or deleted.");
            }
            if (_recipients.Count == 0)
            {
                throw new COMException("There must be at least one name or contact group in the To, Cc, or Bcc box.");
            }
            if (!_recipients.ResolveAll())
            {
                throw new COMException("Outlook does not recognize one or more names.");
            }
            Account account = SendUsingAccount ?? (_application.Session.Accounts.Count > 0 ? _application.Session.Accounts[1] : null);
            if (account != null)
            {
                SenderName = account.DisplayName;
                SenderEmailAddress = account.SmtpAddress;
            }
            string outbox = OutboxFolder;
            Directory.CreateDirectory(outbox);
            string name = DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fff") + "-" + Interlocked.Increment(ref _sentCount).ToString("D4") + ".eml";
            MailFile.Write(this, Path.Combine(outbox, name));
            Sent = true;
            UnRead = false;
            _application.Session.GetDefaultFolder(OlDefaultFolders.olFolderSentMail).Items.Add(this, false);
        }

        /// <summary>The folder that Send() writes into: OUTLOOK_OUTBOX_DIR, else "Outlook Outbox" under the temp folder.</summary>
        public static string OutboxFolder
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("OUTLOOK_OUTBOX_DIR");
                return string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "Outlook Outbox") : dir;
            }
        }

        /// <summary>
        /// The Type argument is ignored, so the file is always the MIME text of MailFile. Outlook
        /// chooses the format from Type and saves .msg when Type is omitted.
        /// </summary>
        public void SaveAs(string Path, object Type = null)
        {
            MailFile.Write(this, Path);
        }

        /// <summary>
        /// SaveMode is ignored in this stub, so nothing is saved, discarded or prompted for.
        /// Outlook saves, discards or asks according to SaveMode. Here only the Close event runs,
        /// and then the item's inspector, if one is open, is removed.
        /// </summary>
        public void Close(OlInspectorClose SaveMode)
        {
            object[] args = { false };
            _application.Raise(_close, args);
            if ((bool)args[0])
            {
                return;
            }
            Inspector inspector = _application.Inspectors.Find(this);
            if (inspector != null)
            {
                _application.Inspectors.Remove(inspector);
            }
        }

        internal void MoveTo(MAPIFolder folder)
        {
            _parent = folder;
            if (_entryId == null)
            {
                _entryId = _application.Session.NewEntryId();
            }
        }

        event ItemEvents_10_AttachmentAddEventHandler ItemEvents_10_Event.AttachmentAdd
        {
            add { attachmentAdd += value; }
            remove { attachmentAdd -= value; }
        }

        event ItemEvents_10_BeforeAttachmentAddEventHandler ItemEvents_10_Event.BeforeAttachmentAdd
        {
            add { beforeAttachmentAdd += value; }
            remove { beforeAttachmentAdd -= value; }
        }

        event ItemEvents_10_BeforeAttachmentWriteToTempFileEventHandler ItemEvents_10_Event.BeforeAttachmentWriteToTempFile
        {
            add { beforeAttachmentWriteToTempFile += value; }
            remove { beforeAttachmentWriteToTempFile -= value; }
        }

        event ItemEvents_10_BeforeAttachmentReadEventHandler ItemEvents_10_Event.BeforeAttachmentRead
        {
            add { beforeAttachmentRead += value; }
            remove { beforeAttachmentRead -= value; }
        }

        event ItemEvents_10_CloseEventHandler ItemEvents_10_Event.Close
        {
            add { _close += value; }
            remove { _close -= value; }
        }
    }

    public class Attachments : IEnumerable
    {
        private readonly MailItem _parent;
        private readonly List<Attachment> _attachments = new List<Attachment>();

        internal Attachments(MailItem parent)
        {
            _parent = parent;
        }

        public int Count
        {
            get { return _attachments.Count; }
        }

        public Attachment this[object Index]
        {
            get { return _attachments[(int)Index - 1]; }
        }

        public IEnumerator GetEnumerator()
        {
            return _attachments.ToArray().GetEnumerator();
        }

        /// <summary>Attaches a copy of the file at Source (by value). BeforeAttachmentAdd may cancel it.</summary>
        public Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null)
        {
            // In this stub Source must be a file path string. Type and Position are ignored, so
            // every attachment is a copy held by value and is appended at the end. Outlook also
            // accepts an Outlook item as Source and uses Type to attach by value, by reference or
            // as an embedded item.
            string path = (string)Source;
            string fileName = System.IO.Path.GetFileName(path);
            string displayName = DisplayName as string ?? fileName;
            Attachment attachment = new Attachment(_parent, fileName, displayName, File.ReadAllBytes(path));
            object[] args = { attachment, false };
            _parent.Application.Raise(_parent.beforeAttachmentAdd, args);
            if ((bool)args[1])
            {
                return null;
            }
            Insert(attachment);
            _parent.Application.Raise(_parent.attachmentAdd, attachment);
            return attachment;
        }

        internal void Insert(Attachment attachment)
        {
            _attachments.Add(attachment);
            attachment.Index = _attachments.Count;
        }
    }

    public class Attachment
    {
        private readonly MailItem _parent;
        private readonly string _fileName;
        private readonly string _displayName;
        private readonly byte[] _content;

        internal Attachment(MailItem parent, string fileName, string displayName, byte[] content)
        {
            _parent = parent;
            _fileName = fileName;
            _displayName = displayName;
            _content = content;
        }

        public string FileName
        {
            get { return _fileName; }
        }

        public string DisplayName
        {
            get { return _displayName; }
        }

        /// <summary>Empty for an attachment held by value.</summary>
        public string PathName
        {
            get { return ""; }
        }

        /// <summary>Typed dynamic, as embedded Outlook interop types give it.</summary>
        public dynamic Parent
        {
            get { return _parent; }
        }

        public int Index { get; internal set; }

        public int Size
        {
            get { return _content.Length; }
        }

        internal byte[] Content
        {
            get { return _content; }
        }

        public void SaveAsFile(string Path)
        {
            object[] args = { this, false };
            _parent.Application.Raise(_parent.beforeAttachmentRead, args);
            if ((bool)args[1])
            {
                throw new COMException("Reading the attachment was cancelled.");
            }
            File.WriteAllBytes(Path, _content);
        }

        /// <summary>Writes the content to Outlook's temporary attachment folder and gives that file's path.</summary>
        public string GetTemporaryFilePath()
        {
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Outlook Temp");
            Directory.CreateDirectory(dir);
            string path = System.IO.Path.Combine(dir, _fileName);
            File.WriteAllBytes(path, _content);
            return path;
        }
    }
}
