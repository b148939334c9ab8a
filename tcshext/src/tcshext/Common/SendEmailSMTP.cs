using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Net.Mail;
#if TBMGR
using tbmgr.Exceptions;
using tbmgr.Service;
#else
using tbmgr.Common;
using tcshext.Exceptions;
using tcshext.Service;
#endif
using System.ComponentModel;
using System.Net.Sockets;

#if TBMGR
namespace tbmgr.Common
#else
namespace tcshext.Common
#endif
{
    /// <summary>
    /// Sends one invitation or test e-mail per SendEmail call. Completion callbacks are static and
    /// read static state, so they use the values set by the most recently constructed instance.
    /// </summary>
    public class SendEmailSMTP
    {
        #region Constructor and Destructor
        static AppHelper _appHelper;
        object _smtpClient = null;
        tbdistchannelinfo _info;
        MemoryStream _memoryStream;
        /// <summary>
        /// These are static and shared by every instance. Each constructor overwrites them, and the
        /// completion callback confirms whichever ids were stored last.
        /// </summary>
        private static long _invitationId;
        private static long[] _invitationIds;
        private bool _syncMode;

        public SendEmailSMTP(tbdistchannelinfo info, AppHelper appHelper)
        {
            _info = info;
            _appHelper = appHelper;
            _invitationId = _info.invitationId;
            _invitationIds = _info.invitationIds;
            _syncMode = false;
        }

        public SendEmailSMTP(tbdistchannelinfo info, AppHelper appHelper, bool sync)
        {
            _info = info;
            _appHelper = appHelper;
            _invitationId = _info.invitationId;
            _invitationIds = _info.invitationIds;
            _syncMode = sync;
        }
        #endregion

        #region Private Methods

        private static void SendTestSMTPEmailCompletedCallback(Object sender, AsyncCompletedEventArgs e)
        {
            // Only "SMTP_EMAIL" is passed as the user state, so the token here is always that
            // value.
            string token = (string)e.UserState;
            TestSMTPEventArgs data = new TestSMTPEventArgs();
            data.Error = null;
            // On cancellation no result is filled in: isSuccess keeps its default and Error stays
            // null, yet the event is still published.
            if (!e.Cancelled)
            {
                if (e.Error != null)
                {
                    data.isSuccess = false;
                    data.Error = e.Error;
                    // param1 receives any URL pulled from the server message, and is empty
                    // otherwise.
                    data.explanation = ParseSMTPError(data.Error, out data.param1);
                }
                else
                {
                    data.isSuccess = true;
                }
            }
            _appHelper.mailSent = true;
            if (_appHelper != null && _appHelper.TBEventService != null && _appHelper.TBEventService.testSMTPEventPublisher != null)
            {
                _appHelper.TBEventService.testSMTPEventPublisher.SendEvent(data);
            }
        }

        private static void SendCompletedCallback(Object sender, AsyncCompletedEventArgs e)
        {
            TcDebug.Start();
            string token = (string)e.UserState;
            EmailBySMTPEventArgs data = new EmailBySMTPEventArgs();
            if (!e.Cancelled)
            {
                if (e.Error != null)
                {
                    data.isSuccess = false;
                    data.Error = e.Error;
                    data.explanation = ParseSMTPError(data.Error, out data.param1);
                }
                else
                {
                    data.isSuccess = true;
                    TcDebug.WriteLine("Message sent.");
                }
            }
            _appHelper.mailSent = true;
            if (_appHelper != null && _appHelper.TBEventService != null && _appHelper.TBEventService.emailBySMTPEventPublisher != null)
            {
                // A batch send confirms every id in the array. The single InvitaionId is confirmed
                // only when no array was supplied.
                if (_invitationIds != null)
                {
                    foreach (long l in _invitationIds)
                    {
#if TBMGR
                        _appHelper.TBProxy.ConfirmInvitationWasSent(l, data.isSuccess);
#else
                        _appHelper.TCProxy.ConfirmInvitationWasSent(l, data.isSuccess);
#endif
                    }
                }
                else
                {
#if TBMGR
                    _appHelper.TBProxy.ConfirmInvitationWasSent(InvitaionId, data.isSuccess);
#else
                    _appHelper.TCProxy.ConfirmInvitationWasSent(InvitaionId, data.isSuccess);
#endif
                }
                _appHelper.TBEventService.emailBySMTPEventPublisher.SendEvent(data);
            }            
            TcDebug.End();

        }

        private void CancelSendEmail(object sender, SMTPCancelEventArgs e)
        {       
            // Cancelling does nothing once mailSent is set, because a completed send cannot be
            // cancelled. The type test selects which client's SendAsyncCancel to call.
            if (_smtpClient is SmtpClient && _smtpClient != null && !_appHelper.mailSent)
            {
                ((SmtpClient)_smtpClient).SendAsyncCancel();
            }
            else if (_smtpClient is SmtpClientCDO && _smtpClient != null && !_appHelper.mailSent)
            {
                ((SmtpClientCDO)_smtpClient).SendAsyncCancel();
            }          
        }

        /// <summary>
        /// Returns false only if no TCP connection could be made. A connection that opens but does
        /// not give a plain "220" greeting sets guessSSLNotTLS. That suggests the server expects
        /// TLS from the first byte rather than after STARTTLS.
        /// </summary>
        public static Boolean TestSMTP(string host, int port, ref Boolean guessSSLNotTLS)
        {
            string line;
            bool connectSucess = false;
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    var result = client.BeginConnect(host, port, null, null);
                    System.Threading.WaitHandle waitHandle = result.AsyncWaitHandle;
                    try
                    {
                        // The connect wait is capped at 10 seconds. On timeout the exception is
                        // caught below and, because connectSucess is still false, the method
                        // returns false.
                        var success = result.AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(10000), false);
                        if (!success)
                        {
                            client.Close();
                            throw new TimeoutException();
                        }
                        client.EndConnect(result);
                    }
                    finally
                    {
                        waitHandle.Close();
                    }

                    // A 2 second read timeout keeps a silent server from blocking. A timed-out
                    // read throws after connectSucess is set, so it counts as an SSL guess.
                    client.ReceiveTimeout = 2000;
                    // From here on, any failure still means the host is reachable. The catch block
                    // uses this flag to tell such failures apart from connect failures.
                    connectSucess = true;
                    using (var reader = new StreamReader(client.GetStream()))
                    {
                        // ReadLine returns null if the server closes without a greeting.
                        // StartsWith then throws, which also ends as an SSL guess.
                        line = reader.ReadLine();
                        if (!line.StartsWith("220", StringComparison.InvariantCulture))
                        {
                            guessSSLNotTLS = true;
                        }
                        else
                        {
                            // end the SMTP communication cleanly
                            try
                            {
                                // Errors while sending QUIT are ignored. The reachability answer
                                // is already known at this point.
                                using (var writer = new StreamWriter(client.GetStream()))
                                {
                                    writer.WriteLine("QUIT");
                                    writer.Flush();
                                    reader.ReadLine();
                                }
                            }
                            catch
                            {
                            }

                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                // Reaching this branch with a live connection means the plaintext greeting failed,
                // so the method reports reachable and guesses SSL.
                if (connectSucess)
                {
                    guessSSLNotTLS = true;
                    return true;
                }
                return false;
            }
        }

        
        #endregion

        #region Public Methods

        public TBMgrError SendEmail()
        {
            TBMgrError retCode = TBMgrError.TBGUI_SUCCESS;
            TcDebug.Start();
            _appHelper.mailSent = false;
            // 587 is used when the configured port is zero or negative.
            int port = 587;
            if (_info.port > 0)
            {
                port = _info.port;
            }
            bool guessSSLNotTLS=false;
            bool connectable;
            connectable = TestSMTP(_info.hostName, port, ref guessSSLNotTLS);
            if (!connectable)
            {
                TcDebug.WriteLine("Unable to connect");
                throw new TBMException(TBMgrError.TBGUI_SMTP_TEST_EMAIL_FAILED, _appHelper.ProductName);
            }
            // SmtpClientCDO is used only when the probe guessed implicit SSL and SSL is also
            // configured. Every other case uses System.Net.Mail.SmtpClient.
            if (guessSSLNotTLS && _info.useSSL)
            {
                TcDebug.WriteLine("Using SmtpClientCDO");
                _smtpClient = new SmtpClientCDO();
            }
            else
            {
                TcDebug.WriteLine("Using SmtpClient");
                _smtpClient = new SmtpClient();
            }
            TcDebug.WriteLine("HOST=" + _info.hostName);
            ((dynamic)_smtpClient).Host = _info.hostName;
            TcDebug.WriteLine("PORT=" + port);
            ((dynamic)_smtpClient).Port = port;
            System.Net.NetworkCredential mailAuthentication = new System.Net.NetworkCredential(_info.userName, _info.password);
            TcDebug.WriteLine("USERNAME=" + _info.userName);
            TcDebug.WriteLine("PWD=*****");
            ((dynamic)_smtpClient).Credentials = mailAuthentication;
            TcDebug.WriteLine("SSL=" + _info.useSSL);
            ((dynamic)_smtpClient).EnableSsl = _info.useSSL;

            if (_info.to.Length <= 0)
            {
                TcDebug.WriteLine("Invalid TO field");
                throw new TBMException(TBMgrError.TBGUI_EMAIL_TO_FIELD_INVALID, _appHelper.ProductName);
            }

            // MailMessage parses a comma-separated recipient list, so semicolon separators are
            // turned into commas first. For example "a@x;b@y" becomes "a@x,b@y".
            string to = _info.to.Replace(';', ',');
            TcDebug.WriteLine("MESSAGE: to:" + to + " from: " + _info.from + " subj:" + _info.subject);
            MailMessage mailMsg = new MailMessage(_info.from, to, _info.subject, _info.textemailbody);
            System.Net.Mime.ContentType contentType = new System.Net.Mime.ContentType("text/html");
            AlternateView alternateView = AlternateView.CreateAlternateViewFromString(_info.htmlemailbody, contentType);
            mailMsg.AlternateViews.Add(alternateView);

            // The stream is kept in a field rather than disposed here, because an asynchronous
            // send reads the attachment after this method returns.
            _memoryStream = new MemoryStream();

            // fileContent holds either a path to an existing file or the literal attachment text.
            // Either way the text is encoded as UTF-8.
            if(_info.fileContent!=null)
            {
                bool readFile = false;
                try
                {
                    string stringContent = "";
                    if (File.Exists(_info.fileContent))
                    {
                        var stmReader = new System.IO.StreamReader(_info.fileContent);
                        stringContent = stmReader.ReadToEnd();
                        stmReader.Close();
                        readFile = true;
                    }
                    else
                    {
                        stringContent = _info.fileContent;
                    }

                    byte[] byteArray = Encoding.UTF8.GetBytes(stringContent);

                    _memoryStream.Write(byteArray, 0, byteArray.Length);
                    // The position is rewound to 0 so that the attachment is read from the start
                    // and not from the end of the written bytes.
                    _memoryStream.Seek(0, SeekOrigin.Begin);

                    System.Net.Mime.ContentType ct = new System.Net.Mime.ContentType();

                    ct.MediaType = "application/octet-stream";
                    // A file on disk keeps its own file name. Literal content takes its name from
                    // fileName.
                    if (readFile)
                    {
                        ct.Name = System.IO.Path.GetFileName(_info.fileContent);
                    }
                    else
                    {
                        ct.Name = _info.fileName;
                    }
                    System.Net.Mail.Attachment att = new Attachment(_memoryStream, ct);
                    mailMsg.Attachments.Add(att);                        
                }
                catch (Exception ex)
                {
                    TcDebug.WriteLine("Failed to send mail:" + ex.Message);
                    throw new TBMException(TBMgrError.TBGUI_EMAIL_CONTENT_INVALID, _appHelper.ProductName);
                }
            }

            // Test mails report through the test SMTP event and do not confirm any invitation.
            if (_info.isTestMail)
            {
                ((dynamic)_smtpClient).SendCompleted += new System.Net.Mail.SendCompletedEventHandler(SendTestSMTPEmailCompletedCallback);
            }
            else
            {
                ((dynamic)_smtpClient).SendCompleted += new System.Net.Mail.SendCompletedEventHandler(SendCompletedCallback);                 
            }
            
            
            try
            {
                string userState = "SMTP_EMAIL";
                if (_appHelper != null && _appHelper.TBEventService != null && _appHelper.TBEventService.smtpCancelEmailPublisher != null)
                {
                    // Earlier handlers are cleared first so that a cancel request reaches only the
                    // client of this send.
                    _appHelper.TBEventService.smtpCancelEmailPublisher.RemoveAllEvents();
                    _appHelper.TBEventService.smtpCancelEmailPublisher.cancelSMTPEmailEvent += new SMTPCancelEventPublisher.CancelSMTPEmailEventDelegate(CancelSendEmail);
                }
                // This is reset just before sending, because the completion callback sets it to
                // true.
                _appHelper.mailSent = false;
                // In sync mode, Send blocks and errors surface through the catch blocks below. In
                // async mode, send errors arrive in the completion callback instead.
                if (_syncMode)
                {
                    ((dynamic)_smtpClient).Send(mailMsg);
                    TcDebug.WriteLine("Sync Send finish");
                }
                else
                {
                    ((dynamic)_smtpClient).SendAsync(mailMsg, userState);
                    TcDebug.WriteLine("SendAsync");
                }
            }
            catch (ArgumentNullException ex)
            {
                TcDebug.WriteLine("ArgumentNullException:" + ex.Message);
                throw new TBMException(TBMgrError.TBGUI_EMAIL_TO_OR_FROM_FIELD_EMPTY, _appHelper.ProductName);
            }
            catch (ArgumentException ex)
            {
                TcDebug.WriteLine("ArgumentException:" + ex.Message);
                throw new TBMException(TBMgrError.TBGUI_EMAIL_TO_OR_FROM_FIELD_EMPTY, _appHelper.ProductName);
            }
            catch (InvalidOperationException ex)
            {
                TcDebug.WriteLine("InvalidOperationException:" + ex.Message);
                throw new TBMException(TBMgrError.TBGUI_EMAIL_INVALID_OPERATION_ISSUE, _appHelper.ProductName);
            }
            catch (SmtpException ex)
            {
                TcDebug.WriteLine("SmtpException: " + ex.Message);
                TcDebug.WriteLine("SmtpException (status code): " + ex.StatusCode);
                string urlString = "";
                // SMTP failures become an application exception that carries the localized
                // explanation. Any URL extracted from the message is discarded here.
                string explanation = ParseSMTPError(ex, out urlString);
                throw new TBMAppException(explanation);
            }
            catch (Exception)
            {
                TcDebug.WriteLine("SendAsync failed - exception occurred.");
                throw new TBMException(TBMgrError.TBGUI_SMTP_SEND_EMAIL_FAILED, _appHelper.ProductName);
            }
            // This success code means the message was sent, or in async mode only that it was
            // handed to the client.
            retCode = TBMgrError.TBGUI_SUCCESS;
            return retCode;
        }
        public static long InvitaionId
        {
            get { return _invitationId; }
            set { _invitationId = value; }
        }
        #endregion

        #region Misc Methods

        /// <summary>
        /// Maps an SMTP status code to a localized message key. A null exception yields the
        /// internal-error text. Non-SMTP exceptions and unmapped codes yield null.
        /// </summary>
        private static string ParseSMTPError(Exception ex, out string UrlString)
        {
            TcDebug.Start();
            UrlString = String.Empty;
            string explanation = _appHelper.LocalizationService.GetString("App_ErrMsg_InternalErr");
            if (ex == null)
                return explanation;

            explanation = null;
            TcDebug.Write(ex.Message);
            if (ex is SmtpException)
            {
                SmtpException smtpex = (SmtpException)ex;
                TcDebug.Write(smtpex.StatusCode.ToString());
                switch (smtpex.StatusCode)
                {
                    case SmtpStatusCode.UserNotLocalWillForward:
                        explanation = _appHelper.LocalizationService.GetString("SendEmailSMTP_ErrMsg_UnKnownEmail");
                        break;
                    case SmtpStatusCode.CannotVerifyUserWillAttemptDelivery:
                        explanation = _appHelper.LocalizationService.GetString("SendEmailSMTP_ErrMsg_UnKnownEmail");
                        break;
                    case SmtpStatusCode.ServiceNotAvailable:
                        explanation = _appHelper.LocalizationService.GetString("SendEmailSMTP_ErrMsg_NotAvailableServer");
                        break;
                    case SmtpStatusCode.MailboxBusy:
                        explanation = _appHelper.LocalizationService.GetString("SendEmailSMTP_ErrMsg_ServerBusy");
                        break;
                    case SmtpStatusCode.LocalErrorInProcessing:
                        explanation = _appHelper.LocalizationService.GetString("SendEmailSMTP_ErrMsg_ErrorProcessing");
                        break;
                    case SmtpStatusCode.InsufficientStorage:
                        explanation = _appHelper.LocalizationService.GetString("SendEmailSMTP_ErrMsg_FullMailBox");
                        break;              
                    case SmtpStatusCode.ClientNotPermitted:
                        explanation = _appHelper.LocalizationService.GetString("SendEmailSMTP_ErrMsg_WrongEmailPSW");
                        break;
                    case SmtpStatusCode.MustIssueStartTlsFirst:
                        // The same status code leads to different advice depending on whether the
                        // server text mentions STARTTLS, checked without regard to case.
                        if (ex.Message.ToLower().IndexOf("starttls")>=0){
                            explanation = _appHelper.LocalizationService.GetString("SendEmailSMTP_ErrMsg_RequireSSL");
                        }
                        else{
                            explanation = _appHelper.LocalizationService.GetString("SendEmailSMTP_ErrMsg_BadEmailsettings");
                        }
                        break;
                    case SmtpStatusCode.MailboxUnavailable:
                        explanation = _appHelper.LocalizationService.GetString("SendEmailSMTP_ErrMsg_UnKnownEmail");
                        break;
                    case SmtpStatusCode.ExceededStorageAllocation:
                        explanation = _appHelper.LocalizationService.GetString("SendEmailSMTP_ErrMsg_FullMailBox");
                        break;
                    case SmtpStatusCode.MailboxNameNotAllowed:
                        explanation = _appHelper.LocalizationService.GetString("SendEmailSMTP_ErrMsg_WrongEmailPSW");
                        break;                  
                    case SmtpStatusCode.TransactionFailed:
                        explanation = _appHelper.LocalizationService.GetString("SendEmailSMTP_ErrMsg_WrongEmailInfo");
                        break;
                    case (SmtpStatusCode)555:
                        {
                            string linkUrlString = null;                            
                            // For this code the first "http" in the server message starts a link,
                            // which runs up to the next space or to the end of the message. When a
                            // link is found it is returned through UrlString and a different
                            // explanation key is used.
                            int httpIndex = smtpex.Message.IndexOf("http");
                            if (httpIndex >= 0)
                            {
                                linkUrlString = smtpex.Message.Substring(httpIndex);
                                httpIndex = linkUrlString.IndexOf(" ");
                                if (httpIndex>0)
                                {
                                    linkUrlString = linkUrlString.Substring(0, httpIndex);
                                }
                            }
                            explanation = _appHelper.LocalizationService.GetString("SendEmailSMTP_ErrMsg_RequireExtraValidate");
                            if(linkUrlString!=null){
                                explanation = _appHelper.LocalizationService.GetString("SendEmailSMTP_ErrMsg_ExtraValidate");
                                UrlString = linkUrlString;
                            }
                        }
                        break;
                }
            }
            TcDebug.End(explanation);
            return explanation;
        }
        #endregion
    }
}
