/*
 * Sends one email through a native SMTP library, passing it the host and port of the system's HTTP
 * proxy, and reports the outcome to invitation tracking and an event publisher. The constructor
 * copies the channel info and shares the AppHelper and invitation ids through static fields.
 * SendEmail checks the recipient, packs the message settings into a list and starts bw_DoWork on a
 * BackgroundWorker, returning before the mail goes out. bw_DoWork finds the proxy with
 * GetProxySetting, turns any attachment into a file, calls the native Send with the callback
 * delegate, then spins until the callback sets AppHelper.mailSent. The callback confirms the
 * invitation ids and publishes the result, using ParseSMTPError for the explanation on failure.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using tbmgr.Exceptions;
using System.Runtime.InteropServices;
using tbmgr.Service;
using System.IO;

namespace tbmgr.Common
{
    public class SendEmailSMTPviaProxyServer
    {
        /// <summary>
        /// Static, so every instance shares it and the latest constructor call wins; the callback
        /// lambda and ParseSMTPError read it from here.
        /// </summary>
        private static AppHelper _appHelper;
        private tbdistchannelinfo _info;
        /// <summary>
        /// Static; the callback confirms this id only when _invitationIds is null.
        /// </summary>
        private static Int64 _invitationId;
        /// <summary>
        /// When non-null, the callback confirms every id in it instead of _invitationId.
        /// </summary>
        private static Int64[] _invitationIds;
        private Boolean _syncMode;


        // check the return to see whether the file sent correctly
        // 1. success in sending: zero
        // 2. failure: nonzero
        [DllImport("SmtpHttpProxy.dll", EntryPoint = "Send", CharSet = CharSet.Ansi,
            ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Send(String szFrom,
                                         String szTo,
                                         String szUserName,
                                         String szPassword,
                                         String szSubject,
                                         String szTextBody,
                                         String szHtmlBody,
                                         String szFileName,
                                         String szSmtpHost,
                                         Int32 iSmtpPort,
                                         String szProxyServer,
                                         String szProxyPort,
                                         Boolean bUseTLS,
                                         Callback callback
                                        );

        /// <summary>
        /// Overwrites the static AppHelper and invitation ids, so creating another instance before
        /// an earlier send's callback runs changes which ids that callback confirms.
        /// </summary>
        public SendEmailSMTPviaProxyServer(tbdistchannelinfo info, AppHelper appHelper)
        {
            _info = info;
            _appHelper = appHelper;
            _invitationId = _info.invitationId;
            _invitationIds = _info.invitationIds;
            _syncMode = false;
        }

        /// <summary>
        /// Same as the two-argument constructor, but stores sync in _syncMode instead of false.
        /// </summary>
        public SendEmailSMTPviaProxyServer(tbdistchannelinfo info, AppHelper appHelper, bool sync)
        {
            _info = info;
            _appHelper = appHelper;
            _invitationId = _info.invitationId;
            _invitationIds = _info.invitationIds;
            _syncMode = sync;
        }

        private void CancelSendEmail(Object sender, SMTPCancelEventArgs e)
        {
        }

        /// <summary>
        /// Returns TBGUI_SUCCESS as soon as the worker is started, not when the mail is delivered;
        /// the real outcome arrives later through callback.
        /// </summary>
        public TBMgrError SendEmail()
        {
            TcDebug.Start();

            // Reset before the worker starts, because bw_DoWork's wait loop ends only when the
            // callback sets it back to true.
            _appHelper.mailSent = false;
            // An empty recipient string throws here, before any worker starts, so no callback runs
            // and no invitation is confirmed.
            if (_info.to.Length <= 0)
            {
                TcDebug.WriteLine("[SendEmailSMTPviaProxyServer] Invalid TO field");
                throw new TBMException(TBMgrError.TBGUI_EMAIL_TO_FIELD_INVALID,
                                       _appHelper.ProductName);
            }

            try
            {
                BackgroundWorker bw = new BackgroundWorker();

                //start on separate thread
                bw.WorkerSupportsCancellation = true;
                bw.DoWork += new DoWorkEventHandler(bw_DoWork);


                // The order here must match the indexes bw_DoWork reads, 0 to 11; its unboxing
                // casts need port boxed as int and useSSL as bool, or they throw
                // InvalidCastException.
                List<object> args = new List<object>();
                args.Add(_info.from);
                args.Add(_info.to);
                args.Add(_info.userName);
                args.Add(_info.password);
                args.Add(_info.subject);
                args.Add(_info.textemailbody);
                args.Add(_info.htmlemailbody);
                args.Add(_info.fileContent);
                args.Add(_info.hostName);
                args.Add(_info.port);
                args.Add(_info.useSSL);
                // The instance's callback delegate travels with the arguments so the worker can
                // hand it to the native Send.
                args.Add(callback);

                // An exception thrown inside DoWork is captured by BackgroundWorker and does not
                // reach this catch, which covers only the worker setup.
                bw.RunWorkerAsync(args);

            }
            catch (Exception e)
            {
                TcDebug.WriteLine("SendEmailSMTPviaProxyServer failed: " + e.Message);
                throw new TBMException(TBMgrError.TBGUI_SMTP_SEND_EMAIL_FAILED, _appHelper.ProductName);
            }

            TcDebug.End();

            return TBMgrError.TBGUI_SUCCESS;
        }

        /// <summary>
        /// Runs on a thread-pool thread. It unpacks the arguments, resolves the proxy, turns
        /// fileContent into an attachment path, calls the native Send and waits for the callback;
        /// when no proxy is found it reports failure through callback(1) without sending.
        /// </summary>
        void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            TcDebug.Start();

            try
            {
                BackgroundWorker worker = sender as BackgroundWorker;
                List<object> arguments = e.Argument as List<object>;

                string fromEmail = (string)arguments.ElementAt(0);
                string toEmail = (string)arguments.ElementAt(1);
                string userName = (string)arguments.ElementAt(2);
                string password = (string)arguments.ElementAt(3);
                string subj = (string)arguments.ElementAt(4);
                string textEmailBody = (string)arguments.ElementAt(5);
                string htmlEmailBody = (string)arguments.ElementAt(6);
                string fileContent = (string)arguments.ElementAt(7);
                string hostName = (string)arguments.ElementAt(8);
                int port = (int)arguments.ElementAt(9);
                bool useSSL = (bool)arguments.ElementAt(10);
                Callback callback = (Callback)arguments.ElementAt(11);

                string serverProxy = "";
                string serverProxyPort = "0";
                string proxySetting = null;

                // The probe URI is only used to ask the default proxy which proxy, if any, it
                // would route that address through.
                if (GetProxySetting(new Uri("http://www.proxycheck.example/"), ref proxySetting))
                {
                    string str1 = proxySetting.Substring(proxySetting.LastIndexOf(':') + 1);
                    serverProxyPort = str1.Substring(0, str1.IndexOf('/'));

                    str1 = proxySetting.Substring(0, proxySetting.LastIndexOf(':'));
                    serverProxy = str1.Substring(str1.LastIndexOf('/') + 1);

                    string sAttachmentFileName = null;

                    // A null fileContent means no attachment, and a null file name is passed to
                    // Send.
                    if (fileContent != null)
                    {
                        try
                        {
                            bool bIsLocalFile = false;
                            string sFileContent = "";

                            // fileContent is either the path of an existing file or the attachment
                            // text itself.
                            if (File.Exists(fileContent))
                            {
                                StreamReader sr1 = new StreamReader(fileContent);
                                sFileContent = sr1.ReadToEnd();
                                sr1.Close();
                                bIsLocalFile = true;
                            }
                            else
                            {
                                sFileContent = fileContent;
                            }

                            // Either source is encoded as UTF-8, but the stream is only written
                            // out in the temporary-file branch below.
                            Byte[] FileByteArray = Encoding.UTF8.GetBytes(sFileContent);
                            MemoryStream stream = new MemoryStream();

                            // write buffer to the stream
                            stream.Write(FileByteArray, 0, FileByteArray.Length);
                            // move the readhead to the beginning
                            stream.Seek(0, SeekOrigin.Begin);

                            // create an attachment obj
                            ContentType ct = new ContentType();
                            ct.MediaType = "application/octet-stream";

                            if (bIsLocalFile)
                            {
                                // An existing file is attached from its own location, by full
                                // path.
                                ct.Name = Path.GetFullPath(fileContent);
                            }
                            else
                            {
                                // Inline content goes to the temp folder under _info.fileName, and
                                // FileMode.Create replaces any file of that name; GetTempPath ends
                                // with a separator, so plain concatenation forms the path.
                                ct.Name = Path.GetTempPath() + _info.fileName;

                                using (FileStream binWriter = new FileStream(ct.Name, FileMode.Create, FileAccess.Write))
                                {
                                    stream.WriteTo(binWriter);
                                    binWriter.Close();
                                }
                            }

                            sAttachmentFileName = ct.Name;
                        }
                        catch (Exception ex)
                        {
                            TcDebug.WriteLine("Failed to send mail:" + ex.Message);
                            // This exception is caught by the outer catch, which calls callback(1)
                            // and rethrows it as a send failure.
                            throw new TBMException(TBMgrError.TBGUI_EMAIL_CONTENT_INVALID, _appHelper.ProductName);
                        }
                    }

                    TcDebug.WriteLine("Calling native email sender from SendEmailSMTPviaProxyServer::bw_DoWork...");
                    // The outcome is taken from the callback's ReturnValue, where 0 means success.
                    Send(fromEmail, toEmail, userName, password, subj, textEmailBody, htmlEmailBody, sAttachmentFileName, hostName, port, serverProxy, serverProxyPort, useSSL, callback);

                    // Busy-waits with no sleep until the callback sets mailSent or cancellation is
                    // requested; cancelling sets e.Cancel and leaves the loop.
                    do
                    {
                        if (worker.CancellationPending)
                        {
                            e.Cancel = true;
                            break;
                        }
                    }
                    while (!_appHelper.mailSent);
                }
                else
                {
                    // No proxy was found, so nothing is sent, and callback(1) records a failure
                    // for the invitations and publishes it.
                    callback(1);
                }
            }
            catch (Exception ex)
            {
                TcDebug.WriteLine("SendEmailSMTPviaProxyServer bw_DoWork failed: " + ex.Message);
                // Skips callback(1) when the callback has already run, so the invitations are not
                // confirmed a second time.
                if (!_appHelper.mailSent)
                {
                    callback(1);
                }
                // BackgroundWorker captures this exception and passes it to RunWorkerCompleted as
                // Error.
                throw new TBMException(TBMgrError.TBGUI_SMTP_SEND_EMAIL_FAILED, _appHelper.ProductName);
            }

            TcDebug.End();
        }

        /// <summary>
        /// Static like its field; setting it changes the id the next callback confirms when
        /// _invitationIds is null.
        /// </summary>
        public static Int64 InvitaionId
        {
            get { return _invitationId; }
            set { _invitationId = value; }
        }

        /// <summary>
        /// StdCall marshaling for the function pointer that native code calls back; ReturnValue 0
        /// means the mail was sent.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
        delegate void Callback(Int32 ReturnValue);

        /// <summary>
        /// The lambda reads only static fields because a field initializer cannot refer to the
        /// instance; keeping it in this field holds the delegate reachable as long as this object
        /// is.
        /// </summary>
        Callback callback = (int ReturnValue) =>
        {
            TcDebug.Start();

            EmailBySMTPEventArgs bySMTPEventArgs = new EmailBySMTPEventArgs();
            Boolean isSucess = false;

            if (ReturnValue == 0)
            {
                bySMTPEventArgs.isSuccess = true;
                isSucess = true;

                TcDebug.WriteLine("[SendEmailSMTPviaProxyServer] Message sent.");
            }
            else
            {
                bySMTPEventArgs.isSuccess = false;
                string param;
                // ParseSMTPError gives the internal-error text for a null exception and may also
                // return a URL in param.
                bySMTPEventArgs.explanation = ParseSMTPError(bySMTPEventArgs.Error, out param);
                bySMTPEventArgs.param1 = param;
            }

            // Set before the confirmations so that bw_DoWork's wait loop can end.
            _appHelper.mailSent = true;

            // Invitation confirmations and the event both happen only when the event publisher
            // exists.
            if (_appHelper != null &&
                _appHelper.TBEventService != null &&
                _appHelper.TBEventService.emailBySMTPEventPublisher != null)
            {
                if (_invitationIds != null)
                {
                    foreach (Int64 id in _invitationIds)
                    {
                        _appHelper.TBProxy.ConfirmInvitationWasSent(id, isSucess);
                    }
                }
                else
                {
                    _appHelper.TBProxy.ConfirmInvitationWasSent(InvitaionId, isSucess);
                }
                _appHelper.TBEventService.emailBySMTPEventPublisher.SendEvent(bySMTPEventArgs);
            }

            TcDebug.End();

        };

        /// <summary>
        /// Maps an SmtpException status code to localized text, and for status 555 may return a
        /// URL. A null ex gives the internal-error text; a non-SMTP exception or an unmapped status
        /// gives null, and UrlString stays empty unless a URL is found.
        /// </summary>
        private static String ParseSMTPError(Exception ex, out string UrlString)
        {
            TcDebug.Start();

            UrlString = string.Empty;
            String retStr = _appHelper.LocalizationService.GetString("App_ErrMsg_InternalErr");

            if (ex == null)
            {
                return retStr;
            }
            retStr = null;
            TcDebug.Write(ex.Message);

            if (ex is SmtpException)
            {
                SmtpException immediate = (SmtpException)ex;
                TcDebug.Write(immediate.StatusCode.ToString());

                switch (immediate.StatusCode)
                {
                    case SmtpStatusCode.CommandUnrecognized:
                    case SmtpStatusCode.SyntaxError:
                    case SmtpStatusCode.CommandNotImplemented:
                    case SmtpStatusCode.BadCommandSequence:
                    case SmtpStatusCode.CommandParameterNotImplemented:
                    case SmtpStatusCode.GeneralFailure:
                    case SmtpStatusCode.UserNotLocalTryAlternatePath:
                        break;

                    case SmtpStatusCode.SystemStatus:
                    case SmtpStatusCode.ServiceReady:
                    case SmtpStatusCode.StartMailInput:
                    case SmtpStatusCode.ServiceClosingTransmissionChannel:
                    case SmtpStatusCode.Ok:
                    case SmtpStatusCode.HelpMessage:
                        break; // no error

                    case SmtpStatusCode.MustIssueStartTlsFirst:
                        // Lower-cased so that STARTTLS in any letter case selects the SSL-required
                        // message.
                        if (immediate.Message.ToLower().IndexOf("starttls") >= 0)
                        {
                            retStr = _appHelper.LocalizationService.GetString("SendEmailSMTP_ErrMsg_RequireSSL");
                        }
                        else
                        {
                            retStr = _appHelper.LocalizationService.GetString("SendEmailSMTP_ErrMsg_BadEmailsettings");
                        }
                        break;


                    case SmtpStatusCode.MailboxUnavailable:
                    case SmtpStatusCode.UserNotLocalWillForward:
                    case SmtpStatusCode.CannotVerifyUserWillAttemptDelivery:
                        {
                            retStr = _appHelper.LocalizationService.GetString("SendEmailSMTP_ErrMsg_UnKnownEmail");
                        }
                        break;

                    case SmtpStatusCode.ServiceNotAvailable:
                        {
                            retStr = _appHelper.LocalizationService.GetString("SendEmailSMTP_ErrMsg_NotAvailableServer");
                        }
                        break;

                    case SmtpStatusCode.MailboxBusy:
                        {
                            retStr = _appHelper.LocalizationService.GetString("SendEmailSMTP_ErrMsg_ServerBusy");
                        }
                        break;

                    case SmtpStatusCode.LocalErrorInProcessing:
                        {
                            retStr = _appHelper.LocalizationService.GetString("SendEmailSMTP_ErrMsg_ErrorProcessing");
                        }
                        break;

                    case SmtpStatusCode.InsufficientStorage:
                    case SmtpStatusCode.ExceededStorageAllocation:
                        {
                            retStr = _appHelper.LocalizationService.GetString("SendEmailSMTP_ErrMsg_FullMailBox");
                        }
                        break;

                    case SmtpStatusCode.MailboxNameNotAllowed:
                    case SmtpStatusCode.ClientNotPermitted:
                        {
                            retStr = _appHelper.LocalizationService.GetString("SendEmailSMTP_ErrMsg_WrongEmailPSW");
                        }
                        break;

                    case SmtpStatusCode.TransactionFailed:
                        {
                            retStr = _appHelper.LocalizationService.GetString("SendEmailSMTP_ErrMsg_WrongEmailInfo");
                        }
                        break;

                    // Example: a message holding 'http' followed by a token and a space yields
                    // that token as UrlString with the ExtraValidate text; without 'http', only
                    // the RequireExtraValidate text is returned.
                    case (SmtpStatusCode)555:
                        {
                            String Url = null;
                            int index = immediate.Message.IndexOf("http");

                            if (index >= 0)
                            {
                                Url = immediate.Message.Substring(index);
                                index = Url.IndexOf(" ");

                                // When no space follows, index is -1 and the whole remainder of
                                // the message is kept as the URL.
                                if (index > 0)
                                {
                                    Url = Url.Substring(0, index);
                                }
                            }
                            retStr = _appHelper.LocalizationService.GetString("SendEmailSMTP_ErrMsg_RequireExtraValidate");
                            if (Url != null)
                            {
                                retStr = _appHelper.LocalizationService.GetString("SendEmailSMTP_ErrMsg_ExtraValidate");
                                UrlString = Url;
                            }
                        }
                        break;

                    // 453 shares the default branch, so retStr stays null.
                    case (SmtpStatusCode)453:
                    default:
                        break;
                }
            }

            TcDebug.End(retStr);

            return retStr;
        }

        /// <summary>
        /// Asks the system default proxy settings how resource would be reached, where GetProxy
        /// returns resource itself when no proxy applies. In that case it returns false and leaves
        /// resProxy as passed; otherwise it returns true with the proxy Uri string.
        /// </summary>
        public static bool GetProxySetting(Uri resource, ref string resProxy)
        {
            bool bret;
            WebProxy wproxy = WebProxy.GetDefaultProxy();
            Uri proxydresource = wproxy.GetProxy(resource);

            // Uri's == compares by value, not by reference.
            if (proxydresource == resource)
            {
                bret = false;
                TcDebug.WriteLine("SendEmailSMTPviaProxyServer GetProxySetting detected: no proxy server");
            }
            else
            {
                resProxy = proxydresource.ToString();
                bret = true;
                TcDebug.WriteLine("SendEmailSMTPviaProxyServer GetProxySetting detected: " + resProxy);
            }
            return bret;
        }
    }
}
