/*
 * Connects Outlook to a backend proxy so that invitation, acceptance, confirmation and deletion
 * messages travel as mail attachments. At startup it keeps the Outlook application, starts
 * MailService's sending thread, takes that service's proxy, and subscribes to new-mail, inspector,
 * account-autodiscovery and inbox item-add events. Unread inbox mail with .tmi, .tma or .tmc
 * attachments is saved to temp, read and given to the backend by SaveToWorkItem, which may queue a
 * reply letter in localSendingList under mut and signal SendMailWaitHandle. The listener loop
 * drains that list and the backend's mail work items, building a SendWorkItem for each, which
 * DoSendMail sends before reporting the outcome for each invitation id.
 */
namespace LorneNo
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using System.IO;
    using System.Threading;
    using tbmgcpp;
    using tbmgr.Service;
    using Office = Microsoft.Office.Core;
    using Microsoft.Office.Interop.Outlook;
    
    public partial class ThisAddIn
    {
		/// <summary>
		/// Command codes that IsExchangeFile returns for the .tmi, .tma and .tmc extensions, with 0
		/// meaning no match; SaveToWorkItem and ExeCmd branch on them.
		/// </summary>
		private const int	RE_INVITER_INVITATION		= 1;
		private const int	RE_INVITEE_ACCEPTANCE		= 2;
		private const int	RE_INVITER_CONFIRMATION		= 3;

		/// <summary>
		/// Negative code that DoSendMail returns when creating, resolving or sending the item
		/// fails; Success treats it, like any negative value, as failure.
		/// </summary>
		private const int TBGUI_OUTLOOKADDIN_SEND_EMAIL_FAILED = -9012;

		/// <summary>
		/// Paths are built by plain concatenation with this prefix, which works because GetTempPath
		/// returns a path ending in a directory separator; ThisAddIn_Startup sets it again.
		/// </summary>
		private static string tmpPath = Path.GetTempPath();
		private Random randObj;
		/// <summary>
		/// Shared by the static send methods and assigned in ThisAddIn_Startup, so SaveAccounts,
		/// GetMatchedAccount and DoSendMail need startup to have run first.
		/// </summary>
		private static Microsoft.Office.Interop.Outlook.Application app;
		/// <summary>
		/// Executable launched by ReceivingItems_ItemAdd and ExeCmd; it stays null when the backend
		/// reports no UI location.
		/// </summary>
		private string creoexepath = null;
		private string tbsaname = null;

		/// <summary>
		/// Set by StartSendingThread or copied from MailService at startup, then used by both
		/// static and instance methods.
		/// </summary>
		private static TBBackendProxy tbbkProxy = null;

        /// <summary>
        /// SaveToWorkItem casts the confirmation setting to this enum; only ConfirmAutomatically
        /// lets an acceptance be confirmed and answered without the setup path.
        /// </summary>
        public enum ConfirmationEnum {ConfirmAutomatically=0, ConfirmManually=1,RequireVerification=2} ;

		/// <summary>
		/// SaveToWorkItem reads its setting through tbmgcpp's enum of the same name, not through
		/// this one.
		/// </summary>
		public enum enTBIntSetting
		{
			SETTINGS_TBWIZARD_STARTCOUNT = 0,
			SETTINGS_TBWIZARD_HELPBUBBLES = 1,
			SETTINGS_TBMGR_STARTCOUNT = 2,
			SETTINGS_AUTH_TIMEOUT = 3,
			SETTINGS_TRAY_NOTIFICATIONS = 4,
			SETTINGS_TBMGR_PID = 5,
			SETTINGS_TBMGR_PERIODICAUTH = 6,
			SETTINGS_TBMGR_ISAUTHENTICATED = 7,
			SETTINGS_TBMGR_EMAIL_PROVIDER = 8,
			SETTINGS_TBMGR_WELCOME = 9,
			SETTINGS_TBMGR_EMAIL_SETUP_PROMPT = 10,
			SETTINGS_TBMGR_CONFIRMATION = 11,
			SETTINGS_TBMGR_USAGE_TRACKING = 12
		}
		
		/// <summary>
		/// Kept in a field because a COM event source held only by a local can be garbage
		/// collected, which silently drops its handlers.
		/// </summary>
		private Microsoft.Office.Interop.Outlook.Inspectors objinspectors;
		private Microsoft.Office.Interop.Outlook.Inspector mInspector;

		/// <summary>
		/// Records the latest inspector and, only when it shows a mail item, wraps that item and
		/// adds it to MailService.curMailItems.
		/// </summary>
		private void This_InspectorsEvents_NewInspectorEventHandler(Microsoft.Office.Interop.Outlook.Inspector Inspector)
		{
			mInspector = Inspector;
			if(Inspector.CurrentItem is MailItem)
			{
				tbmgr.Service.MailDebug.WriteLine("new message now");
				MailItem mailItem = Inspector.CurrentItem as MailItem;
				
				MailService.MailItemWrapper tmp = new MailService.MailItemWrapper(mailItem);
				MailService.curMailItems.Add(tmp);
			}
		}

		/// <summary>
		/// Zero or positive codes count as success and negatives as errors; for example -9012 fails
		/// and 0 passes.
		/// </summary>
		public static bool Success(int ret) { return (ret >= 0); }

		/// <summary>
		/// The listener thread checks SendingmailListener_keepRunning only after it wakes, so it
		/// leaves the loop only after the flag is cleared and the handle is then signalled.
		/// </summary>
		private static Thread SendingmailListener = null;
        private static LocalizationService localize = null;
        private static bool SendingmailListener_keepRunning = true;
		private static EventWaitHandle SendMailWaitHandle = null;

		/// <summary>
		/// Publishes the account list again once Outlook finishes autodiscovery, so the backend
		/// sees the new address.
		/// </summary>
		private void AccountsEvents_AutoDiscoverCompleteEventHandler(Account Account)
		{
			SaveAccounts();
		}

		/// <summary>
		/// Sends the backend one entry per Outlook account, holding its name, its chosen address
		/// and a flag marking the session user's address.
		/// </summary>
		private static void SaveAccounts()
		{
			MailDebug.Start();
			Microsoft.Office.Interop.Outlook.NameSpace ns = app.GetNamespace("MAPI");

			// At least one slot is needed because with no accounts a single NOACCOUNT entry is
			// sent; 0 accounts gives length 1, 3 accounts give length 3.
			tbmgcpp.uiOutlookAccount[] naccounts = new tbmgcpp.uiOutlookAccount[(ns.Accounts.Count == 0) ? 1 : ns.Accounts.Count];
			// An account whose chosen address equals this exactly (case-sensitive ==) gets Default
			// = 1, so several accounts can be flagged if they share it.
			string defaultEmail = ns.CurrentUser.Address;
			
			{
				int idc = 0;
				foreach(Microsoft.Office.Interop.Outlook.Account ac in ns.Accounts)
				{
					naccounts[idc] = new tbmgcpp.uiOutlookAccount();
					naccounts[idc].Default = 0;
					naccounts[idc].Name = ac.UserName;

					// The SMTP address is used when it is a valid email; otherwise the account's
					// current-user address is taken.
					if (RegexUtilities.IsValidEmail(ac.SmtpAddress))
					{
						naccounts[idc].Email = ac.SmtpAddress;
					}
					else
					{
						naccounts[idc].Email = ac.CurrentUser.Address;
					}

					if (naccounts[idc].Email == defaultEmail)
					{
						naccounts[idc].Default = 1;
					}
					++idc;
				}
				if(ns.Accounts.Count == 0)
				{
					naccounts[0] = new tbmgcpp.uiOutlookAccount();
					naccounts[0].Default = 0;
					naccounts[0].Name = "NOACCOUNT";
					naccounts[0].Email = "NOACCOUNT";
				}
				// Proxy errors are swallowed, so publishing accounts cannot break startup or the
				// autodiscovery handler.
				try {
					tbbkProxy.SetOutlookAccounts(naccounts);
				} catch {}
				
			}
			MailDebug.End();
		}

		/// <summary>
		/// Makes a new proxy, registers it and publishes accounts, ignoring errors, then creates
		/// named event 0 into SendMailWaitHandle and starts the listener; each pass sends queued
		/// letters, then backend work items, then sleeps until signalled.
		/// </summary>
		public static void StartSendingThread()
		{
			MailDebug.Start();
			tbbkProxy = new TBBackendProxy();
			try
			{
				tbbkProxy.SetComponent();
				
				SaveAccounts();
			}
			catch{}
			// Has to run before the thread starts, because the loop waits on this handle.
			tbbkProxy.CreateNamedEventHandler(ref SendMailWaitHandle, 0);
			SendingmailListener = new Thread
			(
				() =>
				{
					while(SendingmailListener_keepRunning)
					{
						try
						{
							// Each step is wrapped on its own, so an exception in one is swallowed
							// and the loop and the other step still run.
							ThisAddIn.DoSendLocalMail();
						}
						catch{}

						try
						{
							ThisAddIn.DoSendMails();
						}
						catch{}

						// Woken, for example, by SaveToWorkItem after it queues a letter.
						SendMailWaitHandle.WaitOne();
					}
				}
			);
			SendingmailListener.Start();
			MailDebug.End();
		}
		
		/// <summary>
		/// Producers add letters under mut; DoSendLocalMail swaps in a fresh list under the same
		/// mutex.
		/// </summary>
		private static List<TBMLetter> localSendingList = new List<TBMLetter>();
		private static Mutex mut = new Mutex();

		/// <summary>
		/// Returns the last account whose SMTP address or user name equals email exactly, or null
		/// for a null email or no match; DoSendMail then leaves the item's sending account unset.
		/// </summary>
		private static Microsoft.Office.Interop.Outlook.Account GetMatchedAccount(string email)
		{
			MailDebug.Start();
			if (email == null)
			{
				return null;
			}
			Microsoft.Office.Interop.Outlook.NameSpace ns = app.GetNamespace("MAPI");
			Microsoft.Office.Interop.Outlook.Account retAccount = null;
			foreach (Microsoft.Office.Interop.Outlook.Account ac in ns.Accounts)
			{
				if(ac.SmtpAddress == email || ac.UserName == email)
				{
					retAccount = ac;
				}
			}
			MailDebug.End();
			return retAccount;
		}

		public static int DoSendLocalMail()
		{
			MailDebug.Start();
			int ret = 0;

			List<TBMLetter> tmpList = null;
			
			// Swapping the list under the lock lets sending happen outside it; letters added
			// meanwhile wait for the next pass.
			mut.WaitOne();
			tmpList = localSendingList;
			localSendingList = new List<TBMLetter>();
			mut.ReleaseMutex();

			SendWorkItem sendItem;
			// A letter whose parse fails is dropped; ret only reaches the log, and the method
			// returns 0 in every case.
			foreach(TBMLetter letter in tmpList)
			{
				ret = parseTBMLetterForSending(letter, out sendItem);
				if(Success(ret))
					DoSendMail(sendItem);
			}
			MailDebug.End(ret);
			return 0;
		}

		/// <summary>
		/// Parses a newline-delimited work item, creating localize first if needed, and sends only
		/// when parsing succeeds; returns the parse or send code.
		/// </summary>
		public static int DoSendMail(string exchangeCode)
		{
			MailDebug.Start();
			int ret = 0;
			if(null == localize)
			{
				 localize = new LocalizationService("LorneNo");
			}
			SendWorkItem sendItem;
			ret = parseWorkItemForSending(exchangeCode, out sendItem);

			if(Success(ret))
				ret = DoSendMail(sendItem);

			MailDebug.End(ret);
			return ret;
		}
		
		/// <summary>
		/// Builds an Outlook mail from sendItem, sends it if every recipient resolves, and then
		/// reports the send outcome to the backend for each positive invitation id.
		/// </summary>
		public static int DoSendMail(SendWorkItem sendItem)
		{
			MailDebug.Start(sendItem.ToString());
			int ret = 0;
			MailItem mailItem;
			{
				try
				{
					// If Outlook cannot create the item, the method returns the error at once and
					// no invitation is reported.
					mailItem = (MailItem)app.CreateItem(OlItemType.olMailItem);
				}
				catch
				{
					ret = TBGUI_OUTLOOKADDIN_SEND_EMAIL_FAILED;
					MailDebug.WriteLine("failed to create MailItem");
					MailDebug.End(ret);
					return ret;
				}

			}
			MailDebug.WriteLine("Succeed to Create mailItem");

			// Several ';'-separated addresses go to BCC, which hides them from each other; a
			// single address or null goes to To.
			if(sendItem.to != null && sendItem.to.Contains(';'))
				mailItem.BCC = sendItem.to;
			else
				mailItem.To = sendItem.to;
			mailItem.Subject = sendItem.subject;
			mailItem.HTMLBody = sendItem.body;
			

			Microsoft.Office.Interop.Outlook.Account senderAccount = GetMatchedAccount(sendItem.sendingAccount);
			if(senderAccount != null)
			{
				mailItem.SendUsingAccount = senderAccount;
			}

			// The attachment text is written as UTF-8 to a temp file, under attachmentName or a
			// sanitized name when that is not a valid file name, because Attachments.Add takes a
			// file path.
			if(sendItem.attachment != null && sendItem.attachmentName != null)
			{
				string path;
				if(RegexUtilities.IsValidFileName(sendItem.attachmentName))
				{
					path = tmpPath + sendItem.attachmentName;
				}
				else
				{
					path = tmpPath + RegexUtilities.NewValidFileName(sendItem.attachmentName);
				}
             
				FileStream fs = File.OpenWrite(path);
				System.Byte[] info = Encoding.UTF8.GetBytes(sendItem.attachment);
				fs.Write(info, 0, info.Length);
				fs.Close();
             
				// The content is copied into the item by value, which is why the temp file can be
				// deleted right after Add.
             
				mailItem.Attachments.Add(path, OlAttachmentType.olByValue, Type.Missing, sendItem.attachmentName);
				File.Delete(path);
			}
          
			_MailItem mail = (_MailItem)mailItem;
			MailDebug.WriteLine(mail.To);
			MailDebug.WriteLine(mail.Subject);
			MailDebug.WriteLine(mail.Attachments.ToString());
			try
			{
				// ResolveAll returns false when any recipient cannot be resolved; the mail is then
				// not sent and ret becomes the error code.
				if(!mail.Recipients.ResolveAll())
					ret = TBGUI_OUTLOOKADDIN_SEND_EMAIL_FAILED;
				else
				{
					mail.Send();
					MailDebug.WriteLine("Successed to send the mail");
				}
			}
			catch
			{
				ret = TBGUI_OUTLOOKADDIN_SEND_EMAIL_FAILED;
			}

			// The outcome is captured once, before the loop, so every invitation confirmation
			// reports the same send result.
			bool sendSuccess = false;
			if(Success(ret))
			{
				sendSuccess = true;
			}

			foreach(int invitationid in sendItem.invitationids)
			{
				try
				{
					// Ids of zero or less are skipped; a failing confirmation call is swallowed
					// and the next id is still tried.
					if(invitationid > 0)
					{
						ret = tbbkProxy.ConfirmInvitationWasSent(invitationid, sendSuccess);
					}
				}
				catch
				{
				}
			}
			MailDebug.End(ret);
			return ret;
		}
		
		/// <summary>
		/// Lists backend work items with argument 0 and sends each WI_TYPE_OSEMAIL item from its
		/// content; other types are left untouched.
		/// </summary>
		private static void DoSendMails()
		{
			MailDebug.Start();
			dBWorkItem[] workitems = null;
			int ret = 0;
			if((ret = tbbkProxy.ListWorkItems(0, ref workitems)) >= 0 && workitems != null)
			{
				EventWaitHandle WorkItemWaitHandle = null;
				foreach(var workitem in workitems)
				{

					if(workitem.type == enWorkItemType.WI_TYPE_OSEMAIL)
					{
						// is mail type
						ret = DoSendMail(workitem.content);
						// The item is removed whatever the send result, so a failed mail is not
						// retried from this list.
						ret = tbbkProxy.RemoveWorkItem(workitem.workItemId);
						// The sending-mail event is set only when opening it returns 0; otherwise
						// nothing is signalled.
						ret = tbbkProxy.OpenNamedEventHandler(ref WorkItemWaitHandle, (int)enMgrNamedEvent.MGR_NAMED_EVT_SENDING_MAIL);
						if(ret == 0)
						{
							WorkItemWaitHandle.Set();
							WorkItemWaitHandle.Close();
						}
					}
				}
			}
			MailDebug.End();
		}
		
		/// <summary>
		/// Expects lines of: email type number, space-separated invitation ids, sending account,
		/// sender as "Name &lt;addr&gt;" or a plain name, recipients, and a name; everything after
		/// the sixth newline is the attachment. Fewer than six lines make the indexing throw.
		/// </summary>
		private static int parseWorkItemForSending(string workItem, out SendWorkItem sendItem)
		{
			MailDebug.Start();
			int ret = 0;

			sendItem = new SendWorkItem();
			sendItem.from = null;

			string senderName = "";
			
			string[] pctArray = workItem.Split('\n');
			
			int emailType = Convert.ToInt32(pctArray[0]);
			// Blank tokens are skipped, and tokens that do not parse as integers are ignored.
			string[] invitationIdArray = pctArray[1].Split(' ');
			sendItem.invitationids = new List<int>();
			foreach (String invitationid in invitationIdArray)
			{
				if (!String.IsNullOrWhiteSpace(invitationid)) 
				{
					try
					{
						sendItem.invitationids.Add(Convert.ToInt32(invitationid));
					}
					catch
					{
					}
				}
			}

			string senderStr = pctArray[3];
			int senderPos1 = senderStr.LastIndexOf('<');
			int senderPos2 = senderStr.LastIndexOf('>');
			if(senderPos1 != -1 && senderPos2 != -1)
			{
				senderName = senderStr.Substring(0, senderPos1);
				sendItem.from = senderStr.Substring(senderPos1+1, senderPos2 - senderPos1 - 1);
			}
			else
			{
				senderName = senderStr;
			}
			
			if(pctArray[2].Length < 3 ||  pctArray[2].IndexOf('@') < 0)
			{
				sendItem.sendingAccount = (sendItem.from != null)?sendItem.from:senderName; 
			}
			else
			{
				sendItem.sendingAccount = pctArray[2];
			}
			sendItem.to = pctArray[4];
			
			string tbName = pctArray[5];
			string attachment = null;

			// With only five newlines the sixth search returns -1, leaving 0, so the attachment
			// stays null; otherwise the position lands just after the sixth newline.
			int attachmentPos = 0;
			for(int i = 0; i < 6; ++i)
			{
				attachmentPos = workItem.IndexOf('\n', attachmentPos) + 1;
			}
			if(attachmentPos > 0)
				attachment = workItem.Substring(attachmentPos, workItem.Length - attachmentPos);
			sendItem.attachment = attachment;

			ret = ThisAddIn.constructMailBodySubjectAttachment((enEmailType)emailType, tbName, senderName, ref sendItem);

			MailDebug.End(ret);
			return ret;
		}

		/// <summary>
		/// Picks HTML and text templates for the type, builds the subject as label, space, tbName,
		/// space and suffix label, fills the placeholders with senderName and tbName, and sets the
		/// attachment extension; an unmatched type leaves the subject unchanged and the body null.
		/// It returns 0.
		/// </summary>
		private static int constructMailBodySubjectAttachment(enEmailType mailType, string tbName, string senderName, ref SendWorkItem sendItem)
		{
			MailDebug.Start();
			int ret = 0;

			if(null == localize){localize = new LocalizationService("LorneNo");}
			
			string template = null;
			string TBString			  = "Trust Boundary";
			string InvitationToString = "Invitation to";
			string AcceptedToString	  = "Accepted";
			string ConfirmedToString  = "Confirmed";
			string DeletedString = "Deleted";
			
			// If any lookup throws, all five labels revert to their defaults, so localized and
			// default labels are never mixed.
			try
			{
				TBString			= localize.GetString("TBProxy_String_TB");
				InvitationToString  = localize.GetString("TBProxy_String_InvitationTo");
				AcceptedToString    = localize.GetString("Common_Text_Accepted");
				ConfirmedToString   = localize.GetString("TBProxy_String_Confirmed");
				DeletedString       = localize.GetString("TBProxy_String_Deleted");
			}
			catch
			{
				TBString = "Trust Boundary";
				InvitationToString  = "Invitation to";
				AcceptedToString    = "Accepted";
				ConfirmedToString   = "Confirmed";
				DeletedString       = "Deleted";
			}

			template = null;
			string template_txt = null;

			switch(mailType)
			{
				case enEmailType.MAIL_INVITE:
					template	 = localize.GetEmailTemplate(tbmgr.Service.EmailTemplateType.InviteHTML);
					template_txt = localize.GetEmailTemplate(tbmgr.Service.EmailTemplateType.InviteText);
					
					sendItem.subject = InvitationToString;
					sendItem.subject = sendItem.subject + ' ';
					sendItem.subject = sendItem.subject + tbName;
					sendItem.subject = sendItem.subject + ' ';
					sendItem.subject = sendItem.subject + TBString;
					
					template = template.Replace("{INVAEE025D68FA441DEADEB40D9C0BC04B0}", senderName);
					template = template.Replace("{TB4328901CCCEE45F8A96BE5DFA9300889}", tbName);
					
					template_txt = template_txt.Replace("{INVAEE025D68FA441DEADEB40D9C0BC04B0}", senderName);
					template_txt = template_txt.Replace("{TB4328901CCCEE45F8A96BE5DFA9300889}", tbName);
				
					// The extension matches what IsExchangeFile recognizes on the receiving side,
					// here RE_INVITER_INVITATION.
					sendItem.attachmentName = tbName + ".tmi";
					break;
				case enEmailType.MAIL_ACCEPT:
					template	 = localize.GetEmailTemplate(tbmgr.Service.EmailTemplateType.AcceptHTML);
					template_txt = localize.GetEmailTemplate(tbmgr.Service.EmailTemplateType.AcceptText);
					
					sendItem.subject = AcceptedToString;
					sendItem.subject = sendItem.subject + ' ';
					sendItem.subject = sendItem.subject + tbName;
					sendItem.subject = sendItem.subject + ' ';
					sendItem.subject = sendItem.subject + TBString;
					
					// Acceptance templates use a different sender placeholder from the other three
					// types, so those templates must contain this token.
					template = template.Replace("{INVITEEAD43B4A94E6D40F4800B56B6F8C20611}", senderName);
					template = template.Replace("{TB4328901CCCEE45F8A96BE5DFA9300889}", tbName);
					
					template_txt = template_txt.Replace("{INVITEEAD43B4A94E6D40F4800B56B6F8C20611}", senderName);
					template_txt = template_txt.Replace("{TB4328901CCCEE45F8A96BE5DFA9300889}", tbName);
				
					sendItem.attachmentName = tbName + ".tma";
					break;
				case enEmailType.MAIL_CONFIRM:
					template	 = localize.GetEmailTemplate(tbmgr.Service.EmailTemplateType.ConfirmHTML);
					template_txt = localize.GetEmailTemplate(tbmgr.Service.EmailTemplateType.ConfirmText);

					sendItem.subject = ConfirmedToString;
					sendItem.subject = sendItem.subject + ' ';
					sendItem.subject = sendItem.subject + tbName;
					sendItem.subject = sendItem.subject + ' ';
					sendItem.subject = sendItem.subject + TBString;
					
					template = template.Replace("{INVAEE025D68FA441DEADEB40D9C0BC04B0}", senderName);
					template = template.Replace("{TB4328901CCCEE45F8A96BE5DFA9300889}", tbName);
					
					template_txt = template_txt.Replace("{INVAEE025D68FA441DEADEB40D9C0BC04B0}", senderName);
					template_txt = template_txt.Replace("{TB4328901CCCEE45F8A96BE5DFA9300889}", tbName);
				
					sendItem.attachmentName = tbName + ".tmc";
					break;
				case enEmailType.MAIL_DELETE:
					// Deletion reads its templates from LocalizationService.Instance rather than
					// the localize field.
					template	 = LocalizationService.Instance.GetEmailTemplate(tbmgr.Service.EmailTemplateType.DeleteTBHTML);
					template_txt = LocalizationService.Instance.GetEmailTemplate(tbmgr.Service.EmailTemplateType.DeleteTBText);

					sendItem.subject = DeletedString;
					sendItem.subject = sendItem.subject + ' ';
					sendItem.subject = sendItem.subject + tbName;
					sendItem.subject = sendItem.subject + ' ';
					sendItem.subject = sendItem.subject + TBString;
					
					template = template.Replace("{INVAEE025D68FA441DEADEB40D9C0BC04B0}", senderName);
					template = template.Replace("{TB4328901CCCEE45F8A96BE5DFA9300889}", tbName);
					
					template_txt = template_txt.Replace("{INVAEE025D68FA441DEADEB40D9C0BC04B0}", senderName);
					template_txt = template_txt.Replace("{TB4328901CCCEE45F8A96BE5DFA9300889}", tbName);

					// With no attachment name, DoSendMail skips its attachment block.
					sendItem.attachmentName = null;
					break;
			}

			// Only the HTML template becomes the body.
			sendItem.body = template;
			MailDebug.End(ret);
			return ret;
		}

		/// <summary>
		/// Filled by the parse methods and constructMailBodySubjectAttachment through out and ref,
		/// then read by DoSendMail.
		/// </summary>
		public struct SendWorkItem
		{
			public List<int> invitationids;
			public string from;
			public string to;
			public string subject;
			public string body;
			public string attachment;
			public string attachmentName;
			public string sendingAccount;
			public List<OutlookContact> Recipients;
			public string RecipientsStr;
		}

		/// <summary>
		/// Uses the letter's sender as both from and sending account, adds its single invitation id
		/// cast to int, then builds subject, body and attachment name.
		/// </summary>
		private static int parseTBMLetterForSending(TBMLetter letter, out SendWorkItem sendItem)
		{
			MailDebug.Start();
			int ret = 0;

			if(null == localize){localize = new LocalizationService("LorneNo");}
			sendItem = new SendWorkItem();
			sendItem.from = letter.sender;
			sendItem.sendingAccount = letter.sender;
			sendItem.to = letter.to;
			sendItem.attachment = letter.attachment;
			
			sendItem.invitationids = new List<int>();
			sendItem.invitationids.Add((int)letter.invitationId);

			
			ret = ThisAddIn.constructMailBodySubjectAttachment(letter.type, letter.tbName, letter.sender, ref sendItem);
			MailDebug.End(ret);
			return ret;
		}

		public struct OutlookContact
		{
			public string Name;
			public string Email;
		}

		/// <summary>
		/// Held in a field for the same reason as objinspectors: a collected Items object stops
		/// raising ItemAdd.
		/// </summary>
		private Microsoft.Office.Interop.Outlook.Items receivingItems;

		/// <summary>
		/// Starts MailService and its sending thread (which creates the backend proxy and publishes the
		/// accounts), shares that proxy, and subscribes the Outlook events handled here.
		/// </summary>
		private void ThisAddIn_Startup(object sender, System.EventArgs e)
		{
			app = this.Application;
			randObj = new Random();
			tmpPath = Path.GetTempPath();
			MailService.tmpPath = tmpPath;
			MailService.initialize(this.Application, "LorneNo");
			MailService.StartSendingThread();
			// The proxy is copied from MailService only after this call returns.
			MailService.WaitForTbmgcpp();
			tbbkProxy = MailService.tbbkProxy;
			string uiLocation = null;
			// The executable path is set only when a location comes back, and it is built by
			// concatenation, so the location needs its trailing separator.
			if (tbbkProxy.GetOurUglyUILocation(ref uiLocation))
			{
				creoexepath = uiLocation + "tbmgr.exe";
			}

			// New mail reaches two paths: NewMailEx goes to MailService's handler and inbox
			// ItemAdd to the local one below.
			this.Application.NewMailEx += new ApplicationEvents_11_NewMailExEventHandler(ReceivingItems_ItemComing);
			objinspectors = this.Application.Inspectors;
			objinspectors.NewInspector += new InspectorsEvents_NewInspectorEventHandler(This_InspectorsEvents_NewInspectorEventHandler);
			this.Application.Session.Accounts.AutoDiscoverComplete += new AccountsEvents_AutoDiscoverCompleteEventHandler(AccountsEvents_AutoDiscoverCompleteEventHandler);
			receivingItems = this.Application.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox).Items;
			receivingItems.ItemAdd += new ItemsEvents_ItemAddEventHandler(ReceivingItems_ItemAdd);
		}

		/// <summary>
		/// Stops the sending thread that MailService started at startup.
		/// </summary>
		private void ThisAddIn_Shutdown(object sender, System.EventArgs e)
		{
			MailService.FinishSendingThread();
		}

		/// <summary>
		/// True when the distribution query fails or the method is DISTRO_FILE_EXPORT; false for a
		/// null distro or any other method.
		/// </summary>
		public static bool IsSettingAddin()
		{
			uiDistroSettings distro = null;
			if((tbbkProxy.GetTbDistributionMethod(ref distro) < 0))
			{
				return true;
			}
			return (distro != null && distro.method == enTBDistroMethod.DISTRO_FILE_EXPORT);
		}

		/// <summary>
		/// Does nothing unless MailService.IsSettingAddin is true; the comma-separated entry ids
		/// are looked up one by one and ids that are not mail items are skipped.
		/// </summary>
		private void ReceivingItems_ItemComing(string EntryIDCollection)
		{
			if(!MailService.IsSettingAddin())
			{
				return;
			}
			string[] EntryIDArray = EntryIDCollection.Split(',');
			foreach(string EntryID in EntryIDArray)
			{
				MailItem item = Application.Session.GetItemFromID(EntryID, Type.Missing) as MailItem;
				if(item == null)
					continue;
				MailService.ReceivingItems_ItemAdd(item, randObj, creoexepath);
			}
		}
		
		/// <summary>
		/// Handles only unread mail. Each exchange attachment is saved to temp, processed and
		/// deleted; the mail is then marked read so a later event skips it, and the received-mail
		/// event is signalled, or the executable is started with -tmi when that event cannot be
		/// opened.
		/// </summary>
		private void ReceivingItems_ItemAdd(object Item)
		{
			if(!(Item is MailItem))
			{
				return;
			}
			MailItem mailItem = ((MailItem)(Item));
			if(!mailItem.UnRead)
			{
				return;
			}
			bool workItemFlag = false;
			foreach(Microsoft.Office.Interop.Outlook.Attachment attachment in mailItem.Attachments)
			{
				string filename;
				int cmd = IsExchangeFile(attachment.FileName);
				if(cmd != 0)
				{
					// A random number prefix keeps names apart; temp "C:\T\", 12345 and "x.tmi"
					// give "C:\T\12345x.tmi", and GetFileName drops any directory part.
					filename = tmpPath + randObj.Next() + Path.GetFileName(attachment.FileName);
					attachment.SaveAsFile(filename);
					
					SaveToWorkItem(cmd, filename);
					workItemFlag = true;
					File.Delete(filename);
				}
			}
			if(workItemFlag)
			{
				(Item as MailItem).UnRead = false;
				
				EventWaitHandle WorkItemWaitHandle = null;
				int ret = tbbkProxy.OpenNamedEventHandler(ref WorkItemWaitHandle, (int)enMgrNamedEvent.MGR_NAMED_EVT_RECELVED_MAIL);
				if(ret == 0)
				{
					WorkItemWaitHandle.Set();
					WorkItemWaitHandle.Close();
				}
				else
				{
					Process process = new Process();
					process.StartInfo.UseShellExecute = false;
					process.StartInfo.RedirectStandardOutput = true;
					{
						process.StartInfo.FileName = creoexepath;
						process.StartInfo.WorkingDirectory = ThisAddIn.tmpPath;
						string text = "-tmi";
						{
							process.StartInfo.Arguments = text;
						}
					}
					process.Start();
				}
			}
		}
		
		/// <summary>
		/// A confirmation goes to TBCompleteConfirmation; an acceptance with automatic confirmation
		/// goes to TBConfirm, whose letter is queued for the listener. Any other case, or a
		/// TBConfirm that throws, runs TBSetupFromCode and on success appends an AEML work item.
		/// Exceptions are swallowed.
		/// </summary>
		private void SaveToWorkItem(int cmd, string filename)
		{
			MailDebug.Start();
			int ret = 0;
			bool needLaunchDramevel = true;

			/// read content from file
			StreamReader sr = new StreamReader(filename);
			string emlcontent = sr.ReadToEnd();
			sr.Close();

			{
				if(cmd == RE_INVITER_CONFIRMATION)
				{
					uiConfirmationInfo confirmationInfo = null;
					needLaunchDramevel = false;
					try
					{
						ret = tbbkProxy.TBCompleteConfirmation(emlcontent, ref confirmationInfo);
					}
					catch
					{
					}
				}
				else if(cmd == RE_INVITEE_ACCEPTANCE)
				{
					// Boxed because the proxy fills it by ref; if the call leaves it unchanged,
					// automatic confirmation applies.
					ValueType confirmType = ConfirmationEnum.ConfirmAutomatically;

					ret = tbbkProxy.GetIntSettings(tbmgcpp.enTBIntSetting.SETTINGS_TBMGR_CONFIRMATION, ref confirmType);
					ConfirmationEnum realconfirmType = (ConfirmationEnum)confirmType;
					if(realconfirmType == ConfirmationEnum.ConfirmAutomatically)
					{
						try
						{
							TBMLetter letter = null;
							ret = tbbkProxy.TBConfirm(emlcontent, null, ref letter);
							if(ret >= 0)
							{
								mut.WaitOne();
								localSendingList.Add(letter);
								mut.ReleaseMutex();
								// Wakes the listener thread so the queued letter is sent without
								// waiting for another signal.
								SendMailWaitHandle.Set();
							}
							// Cleared even when ret is negative, so only an exception from
							// TBConfirm falls through to the setup path.
							needLaunchDramevel = false;
						}
						catch
						{
						}
					}
				}
				if(needLaunchDramevel)
				{
					dBWorkItem newItem = null;
					try
					{
						uiTBExchangeInfo info = null;
						ret = tbbkProxy.TBSetupFromCode(emlcontent, ref info);
						if(Success(ret))
						{
							tbbkProxy.AppendWorkItem(enWorkItemType.WI_TYPE_TEXT_AEML, emlcontent, ref newItem);
						}
					}
					catch
					{
					}
				}
			}

			MailDebug.End(ret);
		}

		/// <summary>
		/// Starts the executable with -tbi, -tba or -tbc for the command, or no flag for other
		/// values; for cmd 2 and "a.tma" the arguments are -tba"-d"a.tma".
		/// </summary>
		private void ExeCmd(int cmd, string filename)
		{
			Process process = new Process();
			process.StartInfo.UseShellExecute = false;
			process.StartInfo.RedirectStandardOutput = true;
			{
				process.StartInfo.FileName = creoexepath;
				process.StartInfo.WorkingDirectory = ThisAddIn.tmpPath;
				string text = "";
				if(cmd == RE_INVITER_INVITATION)
				{
					text = "-tbi";
				}
				else if(cmd == RE_INVITEE_ACCEPTANCE)
				{
					text = "-tba";
				}
				else if(cmd == RE_INVITER_CONFIRMATION)
				{
					text = "-tbc";
				}
				// Removing quotes keeps the file name from closing the quoted argument early.
				string safeFilename = (filename == null) ? null : filename.Replace("\"", "");
				process.StartInfo.Arguments = text+"\"-d\"" + safeFilename +"\"";
			}
			process.Start();
		}
		
		/// <summary>
		/// Matching ignores case under the current culture, so "X.TMI" also returns
		/// RE_INVITER_INVITATION.
		/// </summary>
		private int IsExchangeFile(string filename)
		{
			if(filename.EndsWith(".tmi", true, null))
				return RE_INVITER_INVITATION;
			if(filename.EndsWith(".tma", true, null))
				return RE_INVITEE_ACCEPTANCE;
			if(filename.EndsWith(".tmc", true, null))
				return RE_INVITER_CONFIRMATION;
			return 0;
		}
		
		/// <summary>
		/// Called by FinishInitialization in the designer part; it hooks the startup and shutdown
		/// handlers before OnStartup runs.
		/// </summary>
		private void InternalStartup()
		{
			this.Startup += new System.EventHandler(ThisAddIn_Startup);
			this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
		}
	}
}
