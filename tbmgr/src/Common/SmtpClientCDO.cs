/*
 * Sends a MailMessage through CDO behind an SmtpClient-like surface of Host, Port, EnableSsl,
 * Credentials, Send, SendAsync, SendCompleted and SendAsyncCancel. Send and SendAsync both store
 * the message in _message and run BgDoWork, which builds a CDO.Message, sets the SMTP
 * configuration fields, copies attachments through temp files and sends. BgDoWork stores a failure
 * in args.Result instead of throwing it: Send rethrows it on the caller's thread, while for
 * SendAsync BgWorkDone reports it through SendCompleted. Because the message and user state live
 * in instance fields, sends on one instance must not overlap, or a later call replaces _message
 * while an earlier one still reads it.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Mail;
using System.Threading;
using System.IO;
using tbmgr.Service;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using CDO;

namespace tbmgr.Common
{
    public class SmtpClientCDO
    {
        private string _host;
        /// <summary>
        /// Used when Port is never set.
        /// </summary>
        private Int32 _port = 587;
        private Boolean _enableSSL;
        private NetworkCredential _credentials;
        private MailMessage _message;
        private string _userState;
        private BackgroundWorker _worker;

        /// <summary>
        /// Raised only from BgWorkDone, so only SendAsync reports through this event.
        /// </summary>
        public event SendCompletedEventHandler SendCompleted;

        public string Host
        {
            get
            {
                return _host;
            }
            set
            {
                _host = value;
            }
        }

        public Int32 Port 
        { 
            get 
            { 
                return _port;
            } 
            set 
            { 
                _port = value;
            } 
        }

        public Boolean EnableSsl
        {
            get
            {
                return _enableSSL;
            }
            set
            {
                _enableSSL = value;
            }
        }

        public NetworkCredential Credentials
        {
            get
            {
                return _credentials;
            }
            set
            {
                _credentials = value;
            }
        }

        /// <summary>
        /// Each call creates a new worker; BgDoWork reads the message from _message rather than
        /// from the worker argument.
        /// </summary>
        public void SendAsync(MailMessage message, String userState)
        {
            _message = message;
            _userState = userState;

            //start on separate thread
            _worker = new BackgroundWorker();
            _worker.DoWork += new DoWorkEventHandler(BgDoWork);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BgWorkDone);

            // Needed for SendAsyncCancel's CancelAsync, which throws InvalidOperationException on
            // a worker that does not support cancellation.
            _worker.WorkerSupportsCancellation = true;
            _worker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the calling thread. A failure that BgDoWork caught is thrown again here, as
        /// SmtpClient.Send throws it.
        /// </summary>
        public void Send(MailMessage message)
        {
            _message = message;

            // BgDoWork ignores both the argument and the sender, so a placeholder object and a
            // null sender are enough.
            DoWorkEventArgs args = new DoWorkEventArgs(new object());

            BgDoWork(null, args);
            if (args.Result != null)
            {
                throw (Exception)args.Result;
            }
        }

        protected void BgDoWork(Object o, DoWorkEventArgs args)
        {
            TcDebug.Start();

            try
            {
                TcDebug.WriteLine("BgDoWork");

                CDO.Message msg = new CDO.Message();
                msg.Subject = _message.Subject;
                // Example: display name Name with address addr gives Name<addr>; an empty display
                // name gives just addr.
                string fromAddress = _message.From.DisplayName.Length > 0 ? (_message.From.DisplayName + "<" + _message.From.Address + ">") : _message.From.Address;
                msg.From = fromAddress;
                string to = "";
                // Recipients are joined with ';' in the same Name<addr> form.
                foreach (MailAddress address in _message.To)
                {
                    if (to.Length > 0) to += ";";
                    to += address.DisplayName.Length > 0 ? (address.DisplayName + "<" + address.Address + ">") : address.Address;
                }
                msg.To = to;
                TcDebug.WriteLine("To:");
                TcDebug.WriteLine(msg.To);

                // utf-8 everywhere except Yahoo hosts, where the text charset follows the UI
                // culture.
                string charset = "utf-8";
                // Host must be set before sending; a null host throws here, and the catch stores
                // that exception as the result.
                if (_host.Contains(".mail.yahoo."))
                {
                    // The culture name is lower-cased and compared with known forms first; for
                    // example, nb-no becomes no and later selects ISO-8859-1, while zh-tw selects
                    // big5 and keeps its name, so no later branch changes it.
                    string sLang = Thread.CurrentThread.CurrentUICulture.ToString();
                    // check for special cases first
                    sLang = sLang.ToLower();
                    if( sLang == "zh-hans" || 
                        sLang == "zh-cn" || 
                        sLang == "zh-ch" ||
                        sLang == "zh-chs" ||
                        sLang == "zh-sg" )
                    {
                        charset = "gb2312";
                    }
                    else if( sLang == "zh-hant" || 
                             sLang == "zh-tw" ||
                             sLang == "zh-cht" ||
                             sLang == "zh-hk" )
                    {
                        charset = "big5";
                    }
                    else if( sLang == "nb-no" || sLang == "nn-no" )
                    {
                        sLang = "no";
                    }
                    else if( sLang == "cy-sr-sp" || sLang == "lt-sr-sp" ) 
                    {
                        sLang = "sr"; 
                    }
                    else if( sLang == "pt-pt" || sLang == "pt-br" ) {
                        sLang = "pt"; 
                    }
                    else
                    {
                        // Otherwise the first two letters pick the charset, for example de-de
                        // gives de and ISO-8859-1; an empty culture name makes Substring throw,
                        // and the send fails through the catch.
                        sLang = sLang.Substring(0, 2);
                        if (sLang == "zh")
                        {
                            charset = "gb2312";
                        }
                    }

                    if( sLang == "ja" )
                    {
                        charset = "iso-2022-jp";
                    }
                    else if (sLang == "ko")
                    {
                        charset = "iso-2022-kr";
                    }
                    else if( sLang == "tr" ) 
                    { 
                        charset = "iso-8859-9"; 
                    }
                    else if( "*da*fr*de*fi*nl*it*no*es*sv*sk*sl*pt*".Contains(sLang) ) {
                        charset = "ISO-8859-1"; 
                    }
                    else if( "*cs*hu*pl*ro*hr*".Contains(sLang) ) 
                        charset = "ISO-8859-2"; 
                    else if( "*et*lv*lt*".Contains(sLang) ) 
                        charset = "ISO-8859-4"; 
                    else if( "*bg*ru*sr*".Contains(sLang) ) 
                        charset = "ISO-8859-5"; 
                    else if( sLang == "ar" ) 
                        charset = "ISO-8859-6"; 
                    else if( sLang == "el" ) 
                        charset = "ISO-8859-7"; 
                    else if( sLang == "he" ) 
                        charset = "ISO-8859-8"; 
                    else if( sLang == "th" ) 
                        charset = "ISO-8859-11"; 
                }

                // The main body goes to the HTML or text slot according to IsBodyHtml.
                if (_message.IsBodyHtml)
                {
                    msg.HTMLBody = _message.Body;
                }
                else
                {
                    msg.TextBody = _message.Body;
                }
                // The text part always uses quoted-printable with the chosen charset, while the
                // overall body part stays utf-8.
                msg.TextBodyPart.ContentTransferEncoding = "quoted-printable";
                msg.TextBodyPart.ContentMediaType = "text/plain";
                msg.TextBodyPart.Charset = charset;
                msg.BodyPart.Charset = "utf-8";

                // Alternate views replace the body set above; StreamReader decodes them as UTF-8
                // unless a byte order mark says otherwise, reading from the stream's current
                // position.
                foreach (AlternateView view in _message.AlternateViews)
                {
                    if (view.ContentType.MediaType == "text/html")
                    {
                        msg.HTMLBody = new StreamReader(view.ContentStream).ReadToEnd();
                        msg.HTMLBodyPart.ContentMediaType = view.ContentType.MediaType;
                        msg.HTMLBodyPart.ContentTransferEncoding = "quoted-printable";
                    }

                    if (view.ContentType.MediaType == "text/plain")
                    {
                        msg.TextBody = new StreamReader(view.ContentStream).ReadToEnd();
                        msg.TextBodyPart.ContentTransferEncoding = "quoted-printable";
                        msg.TextBodyPart.ContentMediaType = view.ContentType.MediaType;
                        msg.TextBodyPart.Charset = charset;
                    }
                }

                //It is often necessary to explicitly specify the appropriate authentication 
                //fields when sending messages this way. 
                msg.Configuration.Fields["http://schemas.microsoft.com/cdo/configuration/sendusing"].Value = CdoSendUsing.cdoSendUsingPort;
                msg.Configuration.Fields["http://schemas.microsoft.com/cdo/configuration/smtpserver"].Value = _host;
                // Basic authentication is requested even when Credentials is null, in which case
                // no user name or password is set.
                msg.Configuration.Fields["http://schemas.microsoft.com/cdo/configuration/smtpauthenticate"].Value = CdoProtocolsAuthentication.cdoBasic;
                if (_credentials != null)
                {
                    msg.Configuration.Fields["http://schemas.microsoft.com/cdo/configuration/sendusername"].Value = _credentials.UserName;
                    msg.Configuration.Fields["http://schemas.microsoft.com/cdo/configuration/sendpassword"].Value = _credentials.Password;
                }
                msg.Configuration.Fields["http://schemas.microsoft.com/cdo/configuration/smtpserverport"].Value = _port;
                TcDebug.WriteLine("Server port");
                TcDebug.WriteLine(_port.ToString());

                msg.Configuration.Fields["http://schemas.microsoft.com/cdo/configuration/smtpusessl"].Value = _enableSSL;
                TcDebug.WriteLine("Enable SSL");
                TcDebug.WriteLine(_enableSSL.ToString());

                // Connection timeout in seconds.
                msg.Configuration.Fields["http://schemas.microsoft.com/cdo/configuration/smtpconnectiontimeout"].Value = 30;
                msg.Configuration.Fields.Update();

                //Call this Update method to validate the 
                //recently set fields and commit the changes. 

                foreach (System.Net.Mail.Attachment file in _message.Attachments)
                {
                    // Each attachment is written to a temp file under its Name, added to the
                    // message, and then deleted.
                    String strAttachmentfile = Path.GetTempPath();
                    strAttachmentfile = strAttachmentfile + "\\" + file.Name;

                    // Removes any leftover file of that name; File.Delete does not throw when the
                    // file is missing.
                    File.Delete(strAttachmentfile);

                    try
                    {
                        using (FileStream fs = File.Create(strAttachmentfile))
                        {
                            // The attachment's bytes are copied as they are.
                            file.ContentStream.CopyTo(fs);
                            fs.Close();

                            // The finally deletes the file before msg.Send, so the content has to
                            // be taken in by AddAttachment here; attachments sharing a Name do not
                            // collide, because each file is gone before the next one is written.
                            msg.AddAttachment(strAttachmentfile, null, null);
                        }
                    }
                    finally
                    {
                        File.Delete(strAttachmentfile);
                    }
                }

                TcDebug.WriteLine("CD send email.");
                msg.Send();

                // A null Result is the success signal that both Send and BgWorkDone check.
                args.Result = null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                // Stored rather than thrown, so the worker's own Error stays null and BgWorkDone
                // takes the failure from Result.
                args.Result = ex;

                TcDebug.WriteLine("Exception after Sending email");
                TcDebug.WriteLine(ex.ToString());
            }

            TcDebug.End();
        }

        /// <summary>
        /// Reports the worker's own error if there is one, otherwise the exception stored in
        /// Result, to the SendCompleted subscribers if there are any.
        /// </summary>
        protected void BgWorkDone(object o, RunWorkerCompletedEventArgs args)
        {
            TcDebug.WriteLine("Email background work done.");
            // args.Cancelled is passed through from the worker.
            AsyncCompletedEventArgs mailArgs = new AsyncCompletedEventArgs(
                args.Error == null ? (Exception)args.Result : args.Error, args.Cancelled, _userState);

            SendCompleted?.Invoke(this, mailArgs);
        }

        /// <summary>
        /// Does nothing before SendAsync has created _worker. CancelAsync only sets
        /// CancellationPending, and BgDoWork never checks it.
        /// </summary>
        public void SendAsyncCancel()
        {
            if (_worker == null)
            {
                return;
            }
            TcDebug.Start(_worker.WorkerSupportsCancellation.ToString());

            try
            {
                // Always true for a worker created by SendAsync.
                if (_worker.WorkerSupportsCancellation == true)
                {
                    // Cancel the asynchronous operation.
                    _worker.CancelAsync();
                }
            }
            catch (Exception ex)
            {
                TcDebug.WriteLine("CancelAsync " + ex.Message);
            }

            TcDebug.End();
        }
    }
}
