// Part of the Outlook stand-in (Microsoft.Office.Interop.Outlook): the file a sent or saved mail item becomes.
// A MIME message (.eml): From/To/Cc/Bcc/Subject headers, the HTML body, each attachment in base64.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Real Outlook does not use this MIME text as its item file format. Its MailItem.SaveAs saves
    /// in .msg format when no type is given, and CreateItemFromTemplate opens .oft or .msg files.
    /// This stub writes and reads only the MIME text built here, so a template saved by real
    /// Outlook cannot be read by Read.
    /// </summary>
    internal static class MailFile
    {
        internal static void Write(MailItem mail, string path)
        {
            string boundary = "=_part_" + Guid.NewGuid().ToString("N");
            StringBuilder sb = new StringBuilder();
            string from = string.IsNullOrEmpty(mail.SenderEmailAddress) ? "" : mail.SenderName + " <" + mail.SenderEmailAddress + ">";
            sb.Append("From: ").Append(from).Append("\r\n");
            sb.Append("To: ").Append(Addresses(mail.Recipients, OlMailRecipientType.olTo)).Append("\r\n");
            sb.Append("Cc: ").Append(Addresses(mail.Recipients, OlMailRecipientType.olCC)).Append("\r\n");
            sb.Append("Bcc: ").Append(Addresses(mail.Recipients, OlMailRecipientType.olBCC)).Append("\r\n");
            sb.Append("Subject: ").Append(mail.Subject ?? "").Append("\r\n");
            sb.Append("Date: ").Append(DateTime.UtcNow.ToString("r")).Append("\r\n");
            sb.Append("MIME-Version: 1.0\r\n");
            sb.Append("Content-Type: multipart/mixed; boundary=\"").Append(boundary).Append("\"\r\n\r\n");
            sb.Append("--").Append(boundary).Append("\r\n");
            sb.Append("Content-Type: text/html; charset=utf-8\r\n");
            sb.Append("Content-Transfer-Encoding: 8bit\r\n\r\n");
            sb.Append(mail.HTMLBody ?? "").Append("\r\n");
            foreach (Attachment a in mail.Attachments)
            {
                sb.Append("--").Append(boundary).Append("\r\n");
                sb.Append("Content-Type: application/octet-stream; name=\"").Append(a.FileName).Append("\"\r\n");
                sb.Append("Content-Disposition: attachment; filename=\"").Append(a.FileName).Append("\"\r\n");
                sb.Append("Content-Transfer-Encoding: base64\r\n\r\n");
                sb.Append(Convert.ToBase64String(a.Content, Base64FormattingOptions.InsertLineBreaks)).Append("\r\n");
            }
            sb.Append("--").Append(boundary).Append("--\r\n");
            File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
        }

        /// <summary>Reads a file written by Write into a new, unsent mail item.</summary>
        internal static MailItem Read(Application application, string path)
        {
            string text = File.ReadAllText(path, Encoding.UTF8);
            int headerEnd = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            if (headerEnd < 0)
            {
                throw new System.Runtime.InteropServices.COMException("Cannot open the file " + path + ".");
            }
            Dictionary<string, string> headers = Headers(text.Substring(0, headerEnd));
            MailItem mail = new MailItem(application);
            mail.Subject = Get(headers, "Subject");
            mail.To = Get(headers, "To");
            mail.CC = Get(headers, "Cc");
            mail.BCC = Get(headers, "Bcc");
            string from = Get(headers, "From");
            int lt = from.LastIndexOf('<');
            if (lt >= 0 && from.EndsWith(">"))
            {
                mail.SenderName = from.Substring(0, lt).Trim();
                mail.SenderEmailAddress = from.Substring(lt + 1, from.Length - lt - 2);
            }
            string contentType = Get(headers, "Content-Type");
            int b = contentType.IndexOf("boundary=\"", StringComparison.Ordinal);
            if (b < 0)
            {
                return mail;
            }
            string boundary = "--" + contentType.Substring(b + 10, contentType.IndexOf('"', b + 10) - b - 10);
            string[] parts = text.Substring(headerEnd + 4).Split(new[] { boundary }, StringSplitOptions.None);
            foreach (string part in parts)
            {
                int partHeaderEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (partHeaderEnd < 0)
                {
                    continue;
                }
                Dictionary<string, string> partHeaders = Headers(part.Substring(0, partHeaderEnd).Trim('\r', '\n'));
                string body = part.Substring(partHeaderEnd + 4);
                if (body.EndsWith("\r\n"))
                {
                    body = body.Substring(0, body.Length - 2);
                }
                string disposition = Get(partHeaders, "Content-Disposition");
                int f = disposition.IndexOf("filename=\"", StringComparison.Ordinal);
                if (f >= 0)
                {
                    string fileName = disposition.Substring(f + 10, disposition.IndexOf('"', f + 10) - f - 10);
                    mail.Attachments.Insert(new Attachment(mail, fileName, fileName, Convert.FromBase64String(body)));
                }
                else if (Get(partHeaders, "Content-Type").StartsWith("text/html", StringComparison.Ordinal))
                {
                    mail.HTMLBody = body;
                }
            }
            return mail;
        }

        private static string Addresses(Recipients recipients, OlMailRecipientType type)
        {
            List<string> list = new List<string>();
            foreach (Recipient r in recipients)
            {
                if (r.Type == (int)type)
                {
                    list.Add(r.SmtpAddress ?? r.Name);
                }
            }
            return string.Join(", ", list.ToArray());
        }

        private static Dictionary<string, string> Headers(string block)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in block.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
            }
            return headers;
        }

        private static string Get(Dictionary<string, string> headers, string name)
        {
            string value;
            return headers.TryGetValue(name, out value) ? value : "";
        }
    }
}
