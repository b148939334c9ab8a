// Stands in for the CDO for Windows mail library (cdosys): the coclasses CDO.Message and
// CDO.Configuration and the CDO.CdoConfiguration field names, beside the programs' own CDO and
// ADODB interface declarations. Message.Send hands the mail on to MailKit's SmtpClient, with the
// server, port, SSL and credentials taken from the configuration fields: smtpusessl opens TLS on
// connect (implicit SSL, as CDO does), else the connection stays plain; the server certificate is
// checked against what the system trusts. These are managed classes called directly; no COM
// binding is involved.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;

namespace CDO
{
    /// <summary>
    /// The names of the configuration fields that the programs set.
    /// </summary>
    public static class CdoConfiguration
    {
        public const string cdoSendUsing = "http://schemas.microsoft.com/cdo/configuration/sendusing";
        public const string cdoSMTPServer = "http://schemas.microsoft.com/cdo/configuration/smtpserver";
        public const string cdoSMTPAuthenticate = "http://schemas.microsoft.com/cdo/configuration/smtpauthenticate";
        public const string cdoSendUserName = "http://schemas.microsoft.com/cdo/configuration/sendusername";
        public const string cdoSendPassword = "http://schemas.microsoft.com/cdo/configuration/sendpassword";
        public const string cdoSMTPServerPort = "http://schemas.microsoft.com/cdo/configuration/smtpserverport";
        public const string cdoSMTPUseSSL = "http://schemas.microsoft.com/cdo/configuration/smtpusessl";
        public const string cdoSMTPConnectionTimeout = "http://schemas.microsoft.com/cdo/configuration/smtpconnectiontimeout";
    }

    /// <summary>
    /// The settings a message is sent with. Values set through Fields[name].Value take effect
    /// when Fields.Update() commits them.
    /// </summary>
    public class Configuration
    {
        private readonly ConfigurationFields _fields = new ConfigurationFields();

        public ADODB.Fields Fields
        {
            get { return _fields; }
        }

        /// <summary>
        /// The committed value of a field; null when it was never committed.
        /// </summary>
        internal object this[string name]
        {
            get { return _fields.Committed(name); }
        }
    }

    /// <summary>
    /// A mail message: addresses, subject, a text and an HTML body, attachments.
    /// </summary>
    public class Message : IMessage
    {
        private readonly MessageBodyPart _bodyPart = new MessageBodyPart();
        private readonly MessageBodyPart _textBodyPart = new MessageBodyPart();
        private readonly MessageBodyPart _htmlBodyPart = new MessageBodyPart();
        private readonly List<KeyValuePair<string, byte[]>> _attachments = new List<KeyValuePair<string, byte[]>>();

        public Message()
        {
            Configuration = new Configuration();
        }

        public string From { get; set; }
        /// <summary>One or more addresses, separated by ';'.</summary>
        public string To { get; set; }
        public string Subject { get; set; }
        public string TextBody { get; set; }
        public string HTMLBody { get; set; }
        public Configuration Configuration { get; set; }

        public IBodyPart TextBodyPart
        {
            get { return _textBodyPart; }
        }

        public IBodyPart HTMLBodyPart
        {
            get { return _htmlBodyPart; }
        }

        public IBodyPart BodyPart
        {
            get { return _bodyPart; }
        }

        /// <summary>
        /// Attaches the file at URL (a file path). Its content is read now, so the file may be
        /// deleted before Send.
        /// </summary>
        public IBodyPart AddAttachment(string URL, string UserName, string Password)
        {
            _attachments.Add(new KeyValuePair<string, byte[]>(URL.Substring(URL.LastIndexOfAny(new char[] { '/', '\\' }) + 1), File.ReadAllBytes(URL)));
            return new MessageBodyPart() { ContentMediaType = "application/octet-stream" };
        }

        /// <summary>
        /// Sends the message to the configured SMTP server. Failures are thrown.
        /// </summary>
        public void Send()
        {
            MimeMessage mail = new MimeMessage();
            mail.From.Add(MailboxAddress.Parse(From));
            foreach (string address in (To ?? "").Split(';'))
            {
                if (address.Trim().Length > 0) mail.To.Add(MailboxAddress.Parse(address.Trim()));
            }
            mail.Subject = Subject;
            Multipart bodies = new Multipart("alternative");
            if (!String.IsNullOrEmpty(TextBody)) bodies.Add(PartOf(TextBody, _textBodyPart, "plain"));
            if (!String.IsNullOrEmpty(HTMLBody)) bodies.Add(PartOf(HTMLBody, _htmlBodyPart, "html"));
            mail.Body = bodies;
            if (_attachments.Count > 0)
            {
                Multipart mixed = new Multipart("mixed") { bodies };
                foreach (KeyValuePair<string, byte[]> attachment in _attachments)
                {
                    mixed.Add(new MimePart("application", "octet-stream")
                    {
                        Content = new MimeContent(new MemoryStream(attachment.Value)),
                        ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                        ContentTransferEncoding = ContentEncoding.Base64,
                        FileName = attachment.Key
                    });
                }
                mail.Body = mixed;
            }

            using (SmtpClient client = new SmtpClient())
            {
                object timeout = Configuration[CdoConfiguration.cdoSMTPConnectionTimeout];
                if (timeout != null) client.Timeout = Convert.ToInt32(timeout) * 1000;
                object port = Configuration[CdoConfiguration.cdoSMTPServerPort];
                object useSsl = Configuration[CdoConfiguration.cdoSMTPUseSSL];
                client.Connect((string)Configuration[CdoConfiguration.cdoSMTPServer], port == null ? 25 : Convert.ToInt32(port),
                    useSsl != null && Convert.ToBoolean(useSsl) ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);
                object authenticate = Configuration[CdoConfiguration.cdoSMTPAuthenticate];
                // As CDO: a user name and password go to a server that offers AUTH.
                if (authenticate != null && Convert.ToInt32(authenticate) == (int)CdoProtocolsAuthentication.cdoBasic
                    && Configuration[CdoConfiguration.cdoSendUserName] != null && client.Capabilities.HasFlag(SmtpCapabilities.Authentication))
                {
                    client.Authenticate(Convert.ToString(Configuration[CdoConfiguration.cdoSendUserName]),
                        Convert.ToString(Configuration[CdoConfiguration.cdoSendPassword]));
                }
                client.Send(mail);
                client.Disconnect(true);
            }
        }

        /// <summary>
        /// A body as a text part in its part's charset (else the message's; else UTF-8) and
        /// transfer encoding.
        /// </summary>
        private TextPart PartOf(string body, MessageBodyPart part, string subtype)
        {
            Encoding encoding = Encoding.UTF8;
            string charset = part.Charset ?? _bodyPart.Charset;
            try
            {
                if (!String.IsNullOrEmpty(charset)) encoding = Encoding.GetEncoding(charset);
            }
            catch (ArgumentException)
            {
            }
            catch (NotSupportedException)
            {
            }
            TextPart text = new TextPart(subtype);
            text.SetText(encoding, body);
            switch ((part.ContentTransferEncoding ?? "").ToLowerInvariant())
            {
                case "quoted-printable": text.ContentTransferEncoding = ContentEncoding.QuotedPrintable; break;
                case "base64": text.ContentTransferEncoding = ContentEncoding.Base64; break;
                case "7bit": text.ContentTransferEncoding = ContentEncoding.SevenBit; break;
            }
            return text;
        }
    }

    /// <summary>
    /// The content settings of one part of a message.
    /// </summary>
    internal class MessageBodyPart : IBodyPart
    {
        public string ContentTransferEncoding { get; set; }
        public string ContentMediaType { get; set; }
        public string Charset { get; set; }
    }

    /// <summary>
    /// The fields of a configuration, by name. A field is created on first use; Update commits
    /// the values set since.
    /// </summary>
    internal class ConfigurationFields : ADODB.Fields
    {
        private readonly Dictionary<string, ConfigurationField> _fields = new Dictionary<string, ConfigurationField>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, object> _committed = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public ADODB.Field this[object Index]
        {
            get
            {
                string name = Convert.ToString(Index);
                ConfigurationField field;
                if (!_fields.TryGetValue(name, out field))
                {
                    field = new ConfigurationField();
                    _fields.Add(name, field);
                }
                return field;
            }
        }

        public void Update()
        {
            foreach (KeyValuePair<string, ConfigurationField> field in _fields)
            {
                _committed[field.Key] = field.Value.Value;
            }
        }

        internal object Committed(string name)
        {
            object value;
            return _committed.TryGetValue(name, out value) ? value : null;
        }

        public IEnumerator GetEnumerator()
        {
            return _fields.Values.GetEnumerator();
        }
    }

    internal class ConfigurationField : ADODB.Field
    {
        public object Value { get; set; }
    }
}
