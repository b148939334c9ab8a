// Tests of tcshext, the helper that the Explorer verbs and the exchange files start: the jobs
// that run without WPF (exchange file, folder removal, SMTP sending), through the helper's own
// classes. Its windows, view models and App need WPF and are not loaded here.
extern alias tbmgrexe;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using tbmgcpp;
using tbmgr.Common;
using tcshext.Common;
using tcshext;
using tcshext.Exceptions;
using tcshext.Service;
using MimeKit;
using Xunit;

namespace Tests
{
    [Collection("TB_DATA_DIR")]
    public class TcshextTests : IDisposable
    {
        /// <summary>
        /// Each xUnit test gets a new instance of the class, so each test has its own root folder,
        /// and Dispose removes it.
        /// </summary>
        private readonly string _root;

        public TcshextTests()
        {
            // The "N" format gives 32 hex digits without hyphens, so the folder name cannot clash
            // with another run's.
            _root = Path.Combine(Path.GetTempPath(), "tcshext-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            // Clearing the variable keeps the last side's data folder from leaking into a later
            // test. The collection attribute keeps these process-wide changes from overlapping
            // with other tests in the same collection.
            Environment.SetEnvironmentVariable("TB_DATA_DIR", null);
            // A failed delete is ignored so that cleanup cannot turn a passed test into a failure.
            try { Directory.Delete(_root, true); } catch { }
        }

        /// <summary>
        /// Points the engine at one side's data folder and gives that side its owner.
        /// </summary>
        private TBBackendProxy Side(string name)
        {
            // The variable is set before the proxy is created and SetComponent is called, so each
            // name maps to its own folder under the test root.
            Environment.SetEnvironmentVariable("TB_DATA_DIR", Path.Combine(_root, name));
            TBBackendProxy proxy = new TBBackendProxy();
            // Throughout this file an engine result of zero or more counts as success and a
            // negative one as failure.
            Assert.True(proxy.SetComponent() >= 0);
            Assert.True(proxy.SetTbOwnerSettings(name, name + "@example.test") >= 0);
            return proxy;
        }

        private string WriteFile(string name, string text)
        {
            // File.WriteAllText overwrites an existing file, so writing the same name twice in one
            // test keeps only the second text.
            string file = Path.Combine(_root, name);
            File.WriteAllText(file, text);
            return file;
        }

        [Fact]
        public void TmcFileCompletesTheInviteesMembershipAndIsDeleted()
        {
            // The full exchange runs in order. The owner invites, the invitee sets up from the
            // .tmi file and accepts, the owner sets up from the .tma file and confirms, and the
            // helper then handles the .tmc file on the invitee's side.
            TBBackendProxy owner = Side("owner");
            dBTB tb = null;
            Assert.True(owner.CreateTrustBoundary("Projects", "", ref tb) >= 0);
            uiUserContact invitee = null;
            Assert.True(owner.CreateContact("invitee", "invitee@example.test", enContactChannelType.ECCH_EMAIL, ref invitee) >= 0);
            TBMLetter invitation = null;
            Assert.True(owner.TBInvite(tb, ref invitation, invitee) >= 0);

            TBBackendProxy inviteeSide = Side("invitee");
            // The invitation's attachment text is what goes into the exchange file that the other
            // side reads.
            string tmi = WriteFile("Projects.tmi", invitation.attachment);
            dBWorkItem workItem = null;
            uiTBExchangeInfo exchangeInfo = null;
            // TBSetupFromFile fills workItem and exchangeInfo, and TBAccept needs both.
            Assert.True(inviteeSide.TBSetupFromFile(tmi, ref workItem, ref exchangeInfo) >= 0);
            TBMLetter acceptance = null;
            Assert.True(inviteeSide.TBAccept(exchangeInfo, workItem.content, ref acceptance) >= 0);

            // Only TB_DATA_DIR is switched back to the owner's folder. The proxy returned here is
            // dropped, and the first owner proxy is used again.
            Side("owner");
            Assert.True(owner.TBSetupFromFile(WriteFile("Projects.tma", acceptance.attachment), ref workItem, ref exchangeInfo) >= 0);
            TBMLetter confirmation = null;
            Assert.True(owner.TBConfirm(workItem.content, null, ref confirmation) >= 0);

            Side("invitee");
            string tmc = WriteFile("Projects.tmc", confirmation.attachment);
            AppHelper appHelper = new AppHelper();
            // The switch is followed directly by the quoted path with no space, for example
            // -tmc"…/Projects.tmc".
            Assert.Equal(TBMgrError.TBGUI_SUCCESS, appHelper.CommandLineService.ExecuteCommand("-tmc\"" + tmc + "\""));

            // The helper deletes the exchange file once it has handled it.
            Assert.False(File.Exists(tmc));
            uiTBRepository[] repositories = null;
            Assert.True(inviteeSide.GetAllUITBRepository(ref repositories) >= 0);
            // Membership is checked through the repository list: a repository named Projects must
            // now show the invitee as a member.
            Assert.Contains(repositories, r => r.dbTb.name == "Projects" && r.memberStatus == enMemberShipOrInvitationStatus.TB_MEMBER);
        }

        [Fact]
        public void RemovingTwoFoldersOfATBDecryptsTheirFiles()
        {
            TBBackendProxy owner = Side("folders");
            // Both folders sit under the test root. The note text includes the folder path, so the
            // two files differ and each can be matched to its folder.
            string[] folders = { Path.Combine(_root, "a"), Path.Combine(_root, "b") };
            foreach (string folder in folders)
            {
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "note.txt"), "plain text of " + folder);
            }
            dBTB tb = null;
            Assert.True(owner.CreateTrustBoundary("Shared", "", ref tb) >= 0);
            Assert.True(owner.SetTBFolders(tb.tbId, folders) >= 0);
            // After SetTBFolders the file no longer reads as its plain text, which shows it was
            // encrypted in place.
            Assert.NotEqual("plain text of " + folders[0], File.ReadAllText(Path.Combine(folders[0], "note.txt")));

            // -detachtb{…} splits its paths like this, then asks for the Windows password (a WPF
            // window) before RemoveTBFolders, so the removal is run from here.
            AppHelper appHelper = new AppHelper();
            // A trace of the split: "-detachtb{G}a{G}b" split on the GUID gives ["-detachtb", a,
            // b], and Skip(1) drops the switch, leaving the two folder paths in their original
            // order.
            string commandLine = "-detachtb{5710B31F-DE92-4F8F-861B-B8739DCB0577}" + string.Join("{5710B31F-DE92-4F8F-861B-B8739DCB0577}", folders);
            string[] paths = commandLine.Split(new string[] { "{5710B31F-DE92-4F8F-861B-B8739DCB0577}" }, StringSplitOptions.None).Skip(1).ToArray();
            Assert.Equal(TBMgrError.TBGUI_SUCCESS, appHelper.TCProxy.RemoveTBFolders(paths));

            foreach (string folder in folders)
            {
                // Each file must read back exactly as it was written before encryption.
                Assert.Equal("plain text of " + folder, File.ReadAllText(Path.Combine(folder, "note.txt")));
            }
            uiFolder[] left = null;
            owner.GetTBFolders(tb.tbId, ref left);
            // Either null or an empty array counts as the trust boundary having no folders left.
            Assert.True(left == null || left.Length == 0);
        }

        [Fact]
        public void DecryptingFilesOfATBRestoresThem()
        {
            TBBackendProxy owner = Side("files");
            string file = Path.Combine(_root, "report.txt");
            File.WriteAllText(file, "the report");
            dBTB tb = null;
            Assert.True(owner.CreateTrustBoundary("Reports", "", ref tb) >= 0);
            // SpotEncrypt encrypts the single listed file in place for this trust boundary. The
            // next assert confirms that its text changed.
            Assert.True(owner.SpotEncrypt(tb.tbId, new[] { file }) >= 0);
            Assert.NotEqual("the report", File.ReadAllText(file));

            // -spotdecfile{…} asks for the Windows password (a WPF window) before this call.
            AppHelper appHelper = new AppHelper();
            Assert.Equal(TBMgrError.TBGUI_SUCCESS, appHelper.TCProxy.DecryptTBFiles(new[] { file }));

            // Decryption restores the file in place under its original name.
            Assert.Equal("the report", File.ReadAllText(file));
        }

        [Fact]
        public void AttachtbQueuesTheRawCommandLineForTbmgrAsAnAddFolderItem()
        {
            TBBackendProxy proxy = Side("queue");
            // The path contains a space and is not quoted. It follows the GUID separator directly,
            // just as the NewTB page will split it.
            string commandLine = "-attachtb{EE0D6366-B7DC-41E5-8C36-C1F858FBF857}" + Path.Combine(_root, "new folder");
            AppHelper appHelper = new AppHelper();

            // The return value is not checked. Only the queued work item is.
            appHelper.CommandLineService.ExecuteCommand(commandLine);

            dBWorkItem[] items = null;
            Assert.True(proxy.ListWorkItems(0, ref items) >= 0);
            // Assert.Single fails on zero items or on more than one, so the command must queue
            // exactly one item.
            dBWorkItem item = Assert.Single(items);
            // tbmgr's NewTB page reads type 2 (TBCMDLINE_ADDFOLDER) and splits the content on the GUID.
            Assert.Equal(2, (int)item.type);
            // The content is the whole command line, unchanged, including the switch and the
            // separator.
            Assert.Equal(commandLine, item.content);
        }

        private static int FreePort()
        {
            // Binding to port 0 lets the system pick a free port. The listener is stopped so that
            // the server or client started next can use that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Builds plain SMTP settings for a server on the loopback address with an empty password.
        /// fileContent becomes an attachment named fileName. invitationId ties the send's outcome
        /// to that invitation's mail status, and the closed-port test passes 0.
        /// </summary>
        private static tbdistchannelinfo Mail(int port, long invitationId)
        {
            tbdistchannelinfo info = new tbdistchannelinfo();
            info.hostName = "127.0.0.1";
            info.port = port;
            info.useSSL = false;
            info.userName = "owner@example.test";
            info.password = "";
            info.from = "owner@example.test";
            info.to = "invitee@example.test";
            info.subject = "Confirmed Projects group";
            info.htmlemailbody = "<p>You are a member of Projects.</p>";
            info.textemailbody = "You are a member of Projects.";
            info.fileContent = "CONFIRMATION-CODE-0123456789";
            info.fileName = "Projects.tmc";
            info.invitationId = invitationId;
            return info;
        }

        /// <summary>
        /// An invitation on the "mail" side, whose mail status the SMTP sends report.
        /// </summary>
        private long Invitation(out TBBackendProxy proxy)
        {
            // The invitation is created on its own "mail" side, and the first id from the letter
            // is the one whose mail status the send updates.
            proxy = Side("mail");
            dBTB tb = null;
            Assert.True(proxy.CreateTrustBoundary("Projects", "", ref tb) >= 0);
            uiUserContact invitee = null;
            Assert.True(proxy.CreateContact("invitee", "invitee@example.test", enContactChannelType.ECCH_EMAIL, ref invitee) >= 0);
            TBMLetter letter = null;
            Assert.True(proxy.TBInvite(tb, ref letter, invitee) >= 0);
            return letter.invitationIds[0];
        }

        /// <summary>
        /// Sends asynchronously, as the helper does, and waits for the completion event.
        /// </summary>
        private static EmailBySMTPEventArgs SendAndWait(AppHelper appHelper, tbdistchannelinfo info)
        {
            EmailBySMTPEventArgs result = null;
            ManualResetEvent done = new ManualResetEvent(false);
            // The handler stores the arguments before setting the event, so result is already
            // filled when WaitOne returns.
            EmailBySMTPEventPublisher.EmailBySMTPEventDelegate onSent = (from, args) => { result = args; done.Set(); };
            appHelper.TBEventService.emailBySMTPEventPublisher.emailBySMTPEvent += onSent;
            // The current context is saved so the finally block can restore it for the test
            // runner.
            SynchronizationContext context = SynchronizationContext.Current;
            // The completion comes on a pool thread, not on the test runner's context.
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                // SendEmail reports only that the send started. The outcome comes later through
                // the event, and in the rejected-mail test that outcome is a failure even though
                // this call returned success.
                Assert.Equal(TBMgrError.TBGUI_SUCCESS, new tcshext.Common.SendEmailSMTP(info, appHelper).SendEmail());
                // Waits at most 30000 ms (30 s). A timeout makes WaitOne return false and fails
                // the test.
                Assert.True(done.WaitOne(30000));
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
                // The handler is removed so that a later send on the same AppHelper does not write
                // into this call's result.
                appHelper.TBEventService.emailBySMTPEventPublisher.emailBySMTPEvent -= onSent;
            }
            return result;
        }

        /// <summary>
        /// A local SMTP server that keeps each message as a file under mailbox/new.
        /// </summary>
        private static Process StartMailServer(int port, string mailbox, string options = "")
        {
            // Runs aiosmtpd with -n (no setuid) and -l for the listen address, plus the Mailbox
            // handler, which writes each message into a maildir. The options are pasted straight
            // after the port, so they must begin with a space, as the SSL test's " --smtpscert …"
            // does.
            Process server = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                "-m aiosmtpd -n -l 127.0.0.1:" + port + options + " -c aiosmtpd.handlers.Mailbox " + mailbox)
            { UseShellExecute = false });
            // Polls up to 100 times at 100 ms each, so about 10 seconds. If the server never
            // listens, the process is returned anyway and the test's later assertions fail.
            for (int i = 0; i < 100 && !Listening(port); i++)
            {
                Thread.Sleep(100);
            }
            return server;
        }

        /// <summary>
        /// Keeps what is posted to it until the test runs it, as the helper's dispatcher would.
        /// </summary>
        private class QueueContext : SynchronizationContext
        {
            /// <summary>
            /// A blocking collection lets the test wait with TryTake and a timeout, and then run
            /// each posted callback on its own thread in the order it was posted.
            /// </summary>
            public readonly System.Collections.Concurrent.BlockingCollection<Action> Posted = new System.Collections.Concurrent.BlockingCollection<Action>();

            public override void Post(SendOrPostCallback d, object state)
            {
                // Only Post is overridden. The callback and its state are wrapped together, so
                // running the action later calls d(state) exactly as it was posted.
                Posted.Add(() => d(state));
            }
        }

        [Fact]
        public void AnAcceptanceUnderSMTPAndAutomaticConfirmationIsConfirmedAndMailed()
        {
            int port = FreePort();
            string mailbox = Path.Combine(_root, "mailbox");
            Process server = StartMailServer(port, mailbox);
            SynchronizationContext context = SynchronizationContext.Current;
            try
            {
                TBBackendProxy owner = Side("owner");
                uiDistroSettings distribution = new uiDistroSettings();
                distribution.method = enTBDistroMethod.TBDIST_SMTP;
                distribution.smtp = new uiSmtp();
                distribution.smtp.servername = "127.0.0.1";
                distribution.smtp.port = port;
                distribution.smtp.email = "owner@example.test";
                distribution.smtp.password = "";
                Assert.True(owner.SetTbDistributionMethod(distribution) >= 0);
                // This setting is changed before the trust boundary and invitation are created.
                // The test relies on it for confirmation that needs no prompt, as the test's name
                // says.
                Assert.True(owner.SetIntSettings(enTBIntSetting.SETTINGS_TBMGR_CONFIRMATION, 0) >= 0);
                dBTB tb = null;
                Assert.True(owner.CreateTrustBoundary("Projects", "", ref tb) >= 0);
                uiUserContact invitee = null;
                Assert.True(owner.CreateContact("invitee", "invitee@example.test", enContactChannelType.ECCH_EMAIL, ref invitee) >= 0);
                TBMLetter invitation = null;
                Assert.True(owner.TBInvite(tb, ref invitation, invitee) >= 0);
                TBBackendProxy inviteeSide = Side("invitee");
                dBWorkItem workItem = null;
                uiTBExchangeInfo exchangeInfo = null;
                Assert.True(inviteeSide.TBSetupFromFile(WriteFile("Projects.tmi", invitation.attachment), ref workItem, ref exchangeInfo) >= 0);
                TBMLetter acceptance = null;
                Assert.True(inviteeSide.TBAccept(exchangeInfo, workItem.content, ref acceptance) >= 0);

                Side("owner");
                string tma = WriteFile("Projects.tma", acceptance.attachment);
                QueueContext dispatcher = new QueueContext();
                // The queueing context is installed before AppHelper is created and the command
                // runs, so the mail completion the helper posts lands in this queue instead of
                // running elsewhere.
                SynchronizationContext.SetSynchronizationContext(dispatcher);
                AppHelper appHelper = new AppHelper();
                // mailSent is set to true first, so the check below proves that handling the
                // command set it to false.
                appHelper.mailSent = true;
                appHelper.CommandLineService.ExecuteCommand("-tma\"" + tma + "\"");

                // As tcshext.App: the helper stays up until the mail's completion event.
                Assert.True(appHelper.IsAutoConfirming && !appHelper.mailSent);
                // Its own handler of that event shuts the WPF application down; it is taken off here.
                appHelper.TBEventService.emailBySMTPEventPublisher.RemoveAllEvents();
                EmailBySMTPEventArgs result = null;
                // The test's own handler records the completion arguments, and the loop below
                // watches for them.
                appHelper.TBEventService.emailBySMTPEventPublisher.emailBySMTPEvent += (from, args) => result = args;
                Action posted;
                // Runs each posted action on this thread until the result arrives. If nothing is
                // posted for 30 s, TryTake returns false, result stays null, and the next line
                // fails.
                while (result == null && dispatcher.Posted.TryTake(out posted, 30000))
                {
                    posted();
                }

                Assert.True(result.isSuccess);
                // After confirming, the helper deletes the .tma file.
                Assert.False(File.Exists(tma));
                uiTBMember[] members = null;
                Assert.True(owner.ListMembers(tb.tbId, ref members) >= 0);
                // There must be exactly one member, and the last of its channels must carry the
                // invitee's address.
                Assert.Equal("invitee@example.test", Assert.Single(members).channels.Last().address);
                // The server's maildir must hold exactly one message, which is the mailed
                // confirmation.
                string message = File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(mailbox, "new"))));
                Assert.Contains("filename=Projects.tmc", message);
                Assert.Contains("To: invitee@example.test", message);
            }
            finally
            {
                // Restoring the context and stopping the server happen even when an assert fails,
                // so later tests run on the runner's context with the port freed.
                SynchronizationContext.SetSynchronizationContext(context);
                server.Kill();
                server.WaitForExit();
            }
        }

        [Fact]
        public void SendEmailSMTPDeliversTheMailWithItsAttachment()
        {
            int port = FreePort();
            string mailbox = Path.Combine(_root, "mailbox");
            Process server = StartMailServer(port, mailbox);
            try
            {
                TBBackendProxy proxy;
                long invitationId = Invitation(out proxy);
                AppHelper appHelper = new AppHelper();

                Assert.True(SendAndWait(appHelper, Mail(port, invitationId)).isSuccess);

                // After a successful send the invitation's mail status is expected to be 1. The
                // rejected-mail test checks that it is not 1.
                Assert.Equal(1, proxy.GetInvitationMailStatus(invitationId));
                string[] messages = Directory.GetFiles(Path.Combine(mailbox, "new"));
                Assert.Single(messages);
                string message = File.ReadAllText(messages[0]);
                Assert.Contains("Projects.tmc", message);
                // The attachment is sent as base64 of the UTF-8 bytes of fileContent, so that
                // encoded form appears in the raw message text.
                Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("CONFIRMATION-CODE-0123456789")), message);
                Assert.Contains("invitee@example.test", message);
            }
            finally
            {
                server.Kill();
                server.WaitForExit();
            }
        }

        [Fact]
        public void SendEmailSMTPDeliversOverImplicitSSL()
        {
            // A server that speaks TLS from its first byte (as on port 465), with a certificate
            // that only this test trusts.
            string key = Path.Combine(_root, "key.pem");
            string certificateFile = Path.Combine(_root, "cert.pem");
            // openssl makes a self-signed RSA certificate, valid for one day, whose subject is the
            // loopback address. -nodes leaves the key unencrypted so the server can load it
            // without a passphrase.
            Process openssl = Process.Start(new ProcessStartInfo("openssl", "req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN=127.0.0.1 -keyout "
                + key + " -out " + certificateFile) { UseShellExecute = false, RedirectStandardError = true });
            // Standard error is read to its end before WaitForExit, so the child cannot block on a
            // full pipe while the test waits for it.
            openssl.StandardError.ReadToEnd();
            openssl.WaitForExit();
            // GetCertHashString gives the certificate's hash as hex, and this is the only value
            // the callback below accepts.
            string trusted = new X509Certificate2(certificateFile).GetCertHashString();
            // The callback is process-wide and ignores the chain errors a self-signed certificate
            // causes. It is reset to null in the finally block so later tests keep normal
            // validation.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => certificate.GetCertHashString() == trusted;
            int port = FreePort();
            string mailbox = Path.Combine(_root, "mailbox");
            // With --smtpscert and --smtpskey, aiosmtpd speaks TLS from the start of each
            // connection.
            Process server = StartMailServer(port, mailbox, " --smtpscert " + certificateFile + " --smtpskey " + key);
            try
            {
                TBBackendProxy proxy;
                tbdistchannelinfo info = Mail(port, Invitation(out proxy));
                // useSSL is the only difference from the plain test, so the send takes the
                // implicit SSL path.
                info.useSSL = true;

                Assert.True(SendAndWait(new AppHelper(), info).isSuccess);

                string message = File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(mailbox, "new"))));
                Assert.Contains("filename=Projects.tmc", message);
                Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("CONFIRMATION-CODE-0123456789")), message);
            }
            finally
            {
                ServicePointManager.ServerCertificateValidationCallback = null;
                server.Kill();
                server.WaitForExit();
            }
        }

        [Fact]
        public void ARejectedMailIsNotReportedSent()
        {
            // A server that greets and then refuses every command.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The thread handles one connection at a time. It sends a 220 greeting, then answers
            // every line with 554 until the client sends QUIT or closes the connection, and then
            // waits for the next client.
            Thread refuser = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (TcpClient client = listener.AcceptTcpClient())
                        using (StreamReader reader = new StreamReader(client.GetStream()))
                        using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
                        {
                            writer.WriteLine("220 test ready");
                            string line;
                            // ReadLine returns null once the client closes its side, which ends
                            // that connection.
                            while ((line = reader.ReadLine()) != null && !line.StartsWith("QUIT"))
                            {
                                writer.WriteLine("554 5.7.1 refused");
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // the listener was stopped
                }
            });
            // As a background thread it cannot keep the test process alive if it is still blocked
            // in AcceptTcpClient.
            refuser.IsBackground = true;
            refuser.Start();
            try
            {
                TBBackendProxy proxy;
                long invitationId = Invitation(out proxy);
                AppHelper appHelper = new AppHelper();

                // The port is read from the listener's own endpoint, so no separate free port is
                // needed.
                EmailBySMTPEventArgs result = SendAndWait(appHelper, Mail(((IPEndPoint)listener.LocalEndpoint).Port, invitationId));

                // The failure arrives through the completion event, while SendEmail itself still
                // returned success inside SendAndWait.
                Assert.False(result.isSuccess);
                Assert.NotEqual(1, proxy.GetInvitationMailStatus(invitationId));
            }
            finally
            {
                // Stopping the listener makes the blocked AcceptTcpClient throw, and the catch
                // block ends the thread.
                listener.Stop();
            }
        }

        /// <summary>
        /// A connection that succeeds means something is listening on the port. A refused
        /// connection raises SocketException, which gives false. The client is disposed either way.
        /// </summary>
        private static bool Listening(int port)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    client.Connect("127.0.0.1", port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// The CDO sender of tcshext and its copy in tbmgr, as SendEmailSMTP uses them for implicit SSL.
        /// </summary>
        [Theory]
        [InlineData("tcshext")]
        [InlineData("tbmgr")]
        public void SmtpClientCDOSendsTextHtmlAndAttachmentAsGiven_AndReportsAFailedSend(string program)
        {
            int port = FreePort();
            string mailbox = Path.Combine(_root, "mailbox");
            Process server = StartMailServer(port, mailbox);
            SynchronizationContext context = SynchronizationContext.Current;
            try
            {
                // dynamic lets one body drive two distinct types with the same members. The cast
                // to object gives the conditional expression a common type.
                dynamic client = program == "tbmgr" ? (object)new tbmgrexe::tbmgr.Common.SmtpClientCDO() : new tcshext.Common.SmtpClientCDO();
                // Nothing is being sent, so there is nothing to cancel.
                client.SendAsyncCancel();
                client.Host = "127.0.0.1";
                client.Port = port;
                // The attachment bytes include 0x00 and values above 0x7F, and they must come back
                // unchanged after encoding.
                byte[] picture = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0x00, 0xFF, 0xFE, 0x80 };
                // The text body has non-ASCII letters, so its character encoding has to survive
                // the trip through the server.
                MailMessage text = new MailMessage("owner@example.test", "invitee@example.test", "Projects", "Grüße aus Köln");
                text.Attachments.Add(new System.Net.Mail.Attachment(new MemoryStream(picture), "plan.png"));
                client.Send(text);
                client.Send(new MailMessage("owner@example.test", "invitee@example.test", "Projects", "<p>Welcome</p>") { IsBodyHtml = true });

                // Ordering by attachment count puts the HTML message (no attachments) first and
                // the text message (one attachment) second, whatever order the maildir files come
                // in.
                MimeMessage[] received = Directory.GetFiles(Path.Combine(mailbox, "new")).Select(f => MimeMessage.Load(f)).OrderBy(m => m.Attachments.Count()).ToArray();
                Assert.Equal("<p>Welcome</p>", received[0].HtmlBody.Trim());
                Assert.Equal("Grüße aus Köln", received[1].TextBody.Trim());
                MemoryStream attached = new MemoryStream();
                ((MimePart)Assert.Single(received[1].Attachments)).Content.DecodeTo(attached);
                Assert.Equal(picture, attached.ToArray());

                // No server: Send throws, and SendAsync completes without a SendCompleted subscriber.
                client.Port = FreePort();
                // The dynamic call sits inside a statement lambda, so ThrowsAny receives an Action
                // and catches whatever exception type the client throws.
                Assert.ThrowsAny<Exception>(() => { client.Send(text); });
                QueueContext dispatcher = new QueueContext();
                SynchronizationContext.SetSynchronizationContext(dispatcher);
                client.SendAsync(text, "SMTP_EMAIL");
                Action completed;
                // The test expects the completion to be posted to the queueing context installed
                // above. Taking it within 30 s and running it here is the part that must not
                // throw.
                Assert.True(dispatcher.Posted.TryTake(out completed, 30000));
                completed();
            }
            finally
            {
                // The runner's context is restored before the server is stopped, even if an assert
                // failed.
                SynchronizationContext.SetSynchronizationContext(context);
                server.Kill();
                server.WaitForExit();
            }
        }

        [Fact]
        public void SendEmailSMTPToAClosedPortGivesTheSMTPTestError()
        {
            // A data folder is still set up, even though invitation id 0 refers to no invitation
            // created here.
            Side("closed");
            AppHelper appHelper = new AppHelper();
            // When nothing is listening, SendEmail throws at once instead of reporting through the
            // event, and the exception carries the SMTP test error code.
            TBMException e = Assert.Throws<TBMException>(() => new tcshext.Common.SendEmailSMTP(Mail(FreePort(), 0), appHelper).SendEmail());
            Assert.Equal(TBMgrError.TBGUI_SMTP_TEST_EMAIL_FAILED, e.ErrorCode);
        }

        [Fact]
        public void PasswordPromptsForSeveralPathsHoldNoPlaceholder()
        {
            // AppHelper shows these as they are; the paths go to the prompt's tooltip.
            Assert.DoesNotContain("%1", LocalizationService.Instance.GetString("Tcshext_Msg_RemoveFolders"));
            // Both messages are checked, one for folders and one for files, because each is shown
            // as it stands with nothing put in place of %1.
            Assert.DoesNotContain("%1", LocalizationService.Instance.GetString("Tcshext_Msg_RemoveFiles"));
        }
    }
}
