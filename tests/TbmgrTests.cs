// Tests of tbmgr, the main program, for the classes that load without WPF: the shell verb's path
// lists, the error messages, the resources and the identity dialogs of its start. AppHelper holds WPF-typed fields and App is a WPF Application, so
// neither loads under Mono; SendEmailSMTP and the start's command-line hand-over need them and are
// followed through the code instead.
extern alias tbmgrexe;
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using tbmgrexe::tbmgr.Exceptions;
using tbmgrexe::tbmgr.Service;
using DPVerifyIdentity.ProSDK;
using Xunit;

namespace Tests
{
    public class TbmgrTests
    {
        /// <summary>
        /// A token the tests place before each quoted path, and right after the -attachtb switch,
        /// when building a shell-verb command line.
        /// </summary>
        private const string AddFolderVerb = "{EE0D6366-B7DC-41E5-8C36-C1F858FBF857}";

        public TbmgrTests()
        {
            // xUnit creates a new instance for each test, so every test runs with en-US UI culture
            // and can compare messages with English text.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
        }

        [Fact]
        public void FileFolderCmdParamSortsTheTwoFoldersOfAnAddFolderVerb()
        {
            FileFolderCmdParam param = new FileFolderCmdParam();
            // Two folders, each preceded by the verb token and quoted; the parser must put both
            // into NonEncryptedFolders in the order given and leave the file lists empty.
            param.CommandLine = "-attachtb" + AddFolderVerb + "\"" + AddFolderVerb + "\"C:\\My Documents\\Plans\""
                              + AddFolderVerb + "\"D:\\Shared\"";

            param.ParsePathsToLists();

            Assert.Equal(new[] { @"C:\My Documents\Plans", @"D:\Shared" }, param.NonEncryptedFolders);
            Assert.Empty(param.NonEncryptedFiles);
            Assert.Empty(param.UnknownFiles);
        }

        [Fact]
        public void TBMExceptionPutsTheProductNameBeforeTheSendFailureMessage()
        {
            // The second argument is the product name, which this error's message must begin with.
            TBMException e = new TBMException(TBMgrError.TBGUI_SMTP_SEND_EMAIL_FAILED, "Trust Boundary Manager");

            Assert.Equal("Trust Boundary Manager could not send the e-mail. Check the mail settings.", e.ErrorMesg);
            Assert.Equal(TBMgrError.TBGUI_SMTP_SEND_EMAIL_FAILED, e.ErrorCode);
        }

        [Fact]
        public void TBMExceptionShowsAnInvalidAddressWithoutTheProductName()
        {
            // The same product name is passed, yet this error's message must not contain it.
            TBMException e = new TBMException(TBMgrError.TBGUI_SMTP_INVALID_EMAIL_ADDRESS, "Trust Boundary Manager");

            Assert.Equal("The e-mail address is not valid.", e.ErrorMesg);
        }

        [Fact]
        public void LocalizationServiceGivesTheInvitationTemplateAndFillsTheProductTokens()
        {
            LocalizationService service = LocalizationService.Instance;

            string template = service.GetEmailTemplate(EmailTemplateType.InviteHTML);
            string prompt = service.GetString("TBListVM_ErrMsg_SelectTBforAFile");

            Assert.Contains("{INVAEE025D68FA441DEADEB40D9C0BC04B0}", template);
            Assert.Contains("{TB4328901CCCEE45F8A96BE5DFA9300889}", template);
            // The %1 placeholder comes back unfilled from GetString.
            Assert.Equal("Choose the Trust Boundary in which to encrypt %1.", prompt);
        }

        [Fact]
        public void AuthenticationDialogKeepsTheSignedInUsersSecretAndRefusesAnotherUser()
        {
            // As DPWinAuth: the dialog for the signed-in user, DOMAIN\name.
            AuthenticationDialog dialog = new AuthenticationDialog();
            string secret;

            // Writing, then reading, returns the same secret. Writing null afterwards must remove
            // it, so SecretExists turns false.
            Assert.True(dialog.ShowDialogWriteSecret("tbmgr-test", "s3cret"));
            Assert.True(dialog.ShowDialogReadSecret("tbmgr-test", out secret));
            Assert.Equal("s3cret", secret);
            Assert.True(dialog.ShowDialogWriteSecret("tbmgr-test", null));
            Assert.False(dialog.SecretExists("tbmgr-test"));

            // The dialog is built for a made-up user: the signed-in user's name with "not-" before
            // it in the same domain. Writing a secret for that user must be refused.
            AuthenticationDialog other = new AuthenticationDialog(Environment.UserDomainName + "\\not-" + Environment.UserName);
            Assert.False(other.ShowDialogWriteSecret("tbmgr-test", "other"));
        }

        [Fact]
        public void IdentificationDialogNamesTheSignedInUser()
        {
            IdentificationDialog dialog = new IdentificationDialog();

            Assert.True(dialog.ShowDialog());
            Assert.Equal(Environment.UserDomainName + "\\" + Environment.UserName, dialog.AuthenticatedUserName);
        }

        [Fact]
        public void TheHelpFileThatHelpServiceOpensShipsNextToTbmgr()
        {
            // Turns the assembly's CodeBase URI into a local path to find the directory that tbmgr
            // loads from.
            string exeDir = Path.GetDirectoryName(new System.Uri(typeof(LocalizationService).Assembly.CodeBase).LocalPath);
            byte[] chm = File.ReadAllBytes(Path.Combine(exeDir, "Help", "en", "HPTCHelp.chm"));

            // "ITSF" is the signature that compiled HTML Help files start with, so this checks
            // that the file is a real help file and not only a file with that name.
            Assert.Equal("ITSF", Encoding.ASCII.GetString(chm, 0, 4));
        }
    }
}
