/*
 * Sends a System.Net.Mail.MailMessage through a CDO COM Message, with the same Host, Port,
 * EnableSsl, Credentials, Send, SendAsync and SendCompleted members as SmtpClient. BgDoWork does
 * the work: it copies subject, sender, recipients, bodies, alternate views and attachments into a
 * CDO message, applies the SMTP settings held in the fields, and sends. Send runs it on the
 * caller's thread, while SendAsync runs it on a BackgroundWorker whose completion handler,
 * BgWorkDone, raises SendCompleted. Failures caught inside the send are stored in
 * DoWorkEventArgs.Result rather than thrown. Set the connection properties before sending, because
 * BgDoWork reads them only when it runs.
 */
using CDO;
using tcshext.Service;
using System;
using System.IO;

namespace tcshext.Common
{
	public class SmtpClientCDO
	{
		private string _host;
		/// <summary>
		/// Defaults to 587 until Port is assigned.
		/// </summary>
		private int _port = 587;
		private bool _enableSSL;
		private System.Net.NetworkCredential _credentials;
		/// <summary>
		/// Shared between the calling thread and the worker thread: SendAsync stores the message
		/// and user state here, and BgDoWork and BgWorkDone read them later.
		/// </summary>
		private System.Net.Mail.MailMessage _message;
		private string _userState;
		/// <summary>
		/// Kept so SendAsyncCancel can reach the most recent worker. It stays null until the first
		/// SendAsync call.
		/// </summary>
		private System.ComponentModel.BackgroundWorker _worker;

		public event System.Net.Mail.SendCompletedEventHandler SendCompleted;


		/// <summary>
		/// SMTP Host
		/// </summary>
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

		/// <summary>
		/// SMTP Port
		/// </summary>
		public int Port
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

		/// <summary>
		/// Is SSL enabled
		/// </summary>
		public bool EnableSsl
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

		/// <summary>
		/// Credentials
		/// </summary>
		public System.Net.NetworkCredential Credentials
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
		/// Sends email using CDO in asynchronous manner
		/// </summary>
		/// <param name="message">Message</param>
		/// <param name="userState">User State</param>
		public void SendAsync(System.Net.Mail.MailMessage message, string userState)
		{
			this._message = message;
			this._userState = userState;
			// Each call builds a new worker and wires BgDoWork and BgWorkDone to it, so handlers
			// from earlier calls stay on their own workers.
			_worker = new System.ComponentModel.BackgroundWorker();
			_worker.WorkerSupportsCancellation = true;
			_worker.DoWork += new System.ComponentModel.DoWorkEventHandler(BgDoWork);
			_worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(BgWorkDone);
			_worker.RunWorkerAsync();
		}

		public void Send(System.Net.Mail.MailMessage message)
		{
			this._message = message;
			// BgDoWork never reads the argument object, and Result starts out null.
			System.ComponentModel.DoWorkEventArgs args = new System.ComponentModel.DoWorkEventArgs(new object());
			// Runs the worker body on the caller's thread. A failure stored in args.Result is thrown
			// again, as SmtpClient.Send throws it.
			BgDoWork(null, args);
			if (args.Result != null)
			{
				throw (Exception)args.Result;
			}
		}

		/// <summary>
		/// Worker function to send email
		/// </summary>
		/// <param name="o">Object</param>
		/// <param name="args">DoWorkEventArgs</param>
		protected void BgDoWork(object o, System.ComponentModel.DoWorkEventArgs args)
		{
			TcDebug.Start(null);

			try
			{
				TcDebug.WriteLine("BgDoWork");
				CDO.Message msg = new Message();
				msg.Subject = _message.Subject;

				// A non-empty display name gives "Name<address>", otherwise the bare address. The
				// recipients below use the same format, joined by ";".
				string fromAddress = (_message.From.DisplayName.Length > 0) ? _message.From.DisplayName + "<" + _message.From.Address + ">" : _message.From.Address;
				msg.From = fromAddress;
				string toAddress = "";
				foreach (var address in _message.To)
				{
					if (toAddress.Length > 0)
					{
						toAddress += ";";
					}
					toAddress += (address.DisplayName.Length > 0) ? address.DisplayName + "<" + address.Address + ">" : address.Address;
				}
				msg.To = toAddress;
				TcDebug.WriteLine("To:");
				TcDebug.WriteLine(msg.To);
				string charset = "utf-8";
				// The charset is chosen only for hosts containing ".mail.yahoo."; every other host
				// keeps utf-8.
				if (this._host.Contains(".mail.yahoo."))
				{
					string language = System.Threading.Thread.CurrentThread.CurrentUICulture.ToString();
					language = language.ToLower();
					// Chinese variants pick a charset directly and keep the full culture name, so
					// none of the later checks match it. Norwegian, Serbian and Portuguese are
					// folded to a two-letter code. Every other culture is cut to its first two
					// letters. Example: "de-DE" lowers to "de-de", the default branch gives "de",
					// and the list below picks ISO-8859-1.
					switch (language)
					{
						case "zh-hans":
						case "zh-cn":
						case "zh-ch":
						case "zh-chs":
						case "zh-sg":
							charset = "gb2312";
							break;
						case "zh-hant":
						case "zh-tw":
						case "zh-cht":
						case "zh-hk":
							charset = "big5";
							break;
						case "nb-no":
						case "nn-no":
							language = "no";
							break;
						case "cy-sr-sp":
						case "lt-sr-sp":
							language = "sr";
							break;
						case "pt-pt":
						case "pt-br":
							language = "pt";
							break;
						default:
							language = language.Substring(0, 2);
							if (language == "zh")
							{
								charset = "gb2312";
							}
							break;
					}
					if (language == "ja")
					{
						charset = "iso-2022-jp";
					}
					else if (language == "ko")
					{
						charset = "iso-2022-kr";
					}
					else if (language == "tr")
					{
						charset = "iso-8859-9";
					}
					else if ("*da*fr*de*fi*nl*it*no*es*sv*sk*sl*pt*".Contains(language))
					{
						charset = "ISO-8859-1";
					}
					else if ("*cs*hu*pl*ro*hr*".Contains(language))
					{
						charset = "ISO-8859-2";
					}
					else if ("*et*lv*lt*".Contains(language))
					{
						charset = "ISO-8859-4";
					}
					else if ("*bg*ru*sr*".Contains(language))
					{
						charset = "ISO-8859-5";
					}
					else if (language == "ar")
					{
						charset = "ISO-8859-6";
					}
					else if (language == "el")
					{
						charset = "ISO-8859-7";
					}
					else if (language == "he")
					{
						charset = "ISO-8859-8";
					}
					else if (language == "th")
					{
						charset = "ISO-8859-11";
					}
				}
				if (_message.IsBodyHtml)
				{
					msg.HTMLBody = _message.Body;
				}
				else
				{
					msg.TextBody = _message.Body;
				}
				// The text part is always set to quoted-printable text/plain in the chosen
				// charset, even when only an HTML body was set. The outer body part stays utf-8.
				msg.TextBodyPart.ContentTransferEncoding = "quoted-printable";
				msg.TextBodyPart.ContentMediaType = "text/plain";
				msg.TextBodyPart.Charset = charset;

				msg.BodyPart.Charset = "utf-8";

				// An HTML view replaces the HTML body and a plain-text view replaces the text
				// body, so a later view of the same type overrides an earlier one.
				foreach (System.Net.Mail.AlternateView alternateView in _message.AlternateViews)
				{
					if (alternateView.ContentType.MediaType == "text/html")
					{
						msg.HTMLBody = new StreamReader(alternateView.ContentStream).ReadToEnd();
						msg.HTMLBodyPart.ContentMediaType = alternateView.ContentType.MediaType;
						msg.HTMLBodyPart.ContentTransferEncoding = "quoted-printable";
					}
					if (alternateView.ContentType.MediaType == "text/plain")
					{
						msg.TextBody = new StreamReader(alternateView.ContentStream).ReadToEnd();
						msg.TextBodyPart.ContentTransferEncoding = "quoted-printable";
						msg.TextBodyPart.ContentMediaType = alternateView.ContentType.MediaType;
						msg.TextBodyPart.Charset = charset;
					}
				}

				//Setting up the CDO 
				msg.Configuration.Fields[CDO.CdoConfiguration.cdoSendUsing].Value = CDO.CdoSendUsing.cdoSendUsingPort;
				msg.Configuration.Fields[CDO.CdoConfiguration.cdoSMTPServer].Value = _host;
				// Basic authentication is requested in every case. A user name and password are
				// supplied only when Credentials is non-null.
				msg.Configuration.Fields[CDO.CdoConfiguration.cdoSMTPAuthenticate].Value = CDO.CdoProtocolsAuthentication.cdoBasic;
				if (_credentials != null)
				{
					msg.Configuration.Fields[CDO.CdoConfiguration.cdoSendUserName].Value = _credentials.UserName;
					msg.Configuration.Fields[CDO.CdoConfiguration.cdoSendPassword].Value = _credentials.Password;
				}
				msg.Configuration.Fields[CDO.CdoConfiguration.cdoSMTPServerPort].Value = _port;
				TcDebug.WriteLine("Server port");
				TcDebug.WriteLine(_port.ToString());
				msg.Configuration.Fields[CDO.CdoConfiguration.cdoSMTPUseSSL].Value = _enableSSL;
				TcDebug.WriteLine("Enable SSL");
				TcDebug.WriteLine(_enableSSL.ToString());
				msg.Configuration.Fields[CDO.CdoConfiguration.cdoSMTPConnectionTimeout].Value = 30;
				// Commits the configuration fields before the message is sent.
				msg.Configuration.Fields.Update();

				foreach (System.Net.Mail.Attachment attachment in this._message.Attachments)
				{
					// Each attachment is written to a temp file named after the attachment,
					// because AddAttachment takes a file path. Any existing file with that name is
					// deleted first.
					var tmpFile = Path.GetTempPath();
					tmpFile = tmpFile + @"\" + attachment.Name;
					File.Delete(tmpFile);
					try
					{
						using (var fs = File.Create(tmpFile))
						{
							attachment.ContentStream.CopyTo(fs);
							// Closed before AddAttachment so the file on disk is complete when it
							// is added.
							fs.Close();
							msg.AddAttachment(tmpFile, null, null);
						}
					}
					finally
					{
						// Runs even if the copy or AddAttachment throws, so no temp file is left
						// behind.
						File.Delete(tmpFile);
					}
				}

				TcDebug.WriteLine("CD send email.");
				msg.Send();
				// A null Result means success to both Send and BgWorkDone.
				args.Result = null;
			}
			catch (Exception e)
			{

				Console.WriteLine(e.ToString());
				args.Result = e;
				TcDebug.WriteLine("Exception after Sending email");
				TcDebug.WriteLine(e.ToString());
			}
			TcDebug.End(null);
		}

		/// <summary>
		/// Worker complete
		/// </summary>
		/// <param name="o">Object</param>
		/// <param name="args">RunWorkerCompletedEventArgs</param>
		protected void BgWorkDone(object o, System.ComponentModel.RunWorkerCompletedEventArgs args)
		{
			TcDebug.WriteLine("Email background work done.");
			// args.Error is used if something escaped BgDoWork. Otherwise the exception stored in
			// Result is used, which is null after a successful send. The user state comes from the
			// field set by SendAsync.
			System.ComponentModel.AsyncCompletedEventArgs asyncCompletedEventArgs = new System.ComponentModel.AsyncCompletedEventArgs((args.Error == null) ? (Exception)args.Result : args.Error, args.Cancelled, _userState);
			SendCompleted?.Invoke(this, asyncCompletedEventArgs);
		}

		/// <summary>
		/// Cancels async static email operation
		/// </summary>
		public void SendAsyncCancel()
		{
			// Before the first SendAsync there is no worker, so the call does nothing.
			if (_worker != null)
			{
				_worker.CancelAsync();
			}
		}
	}
}
