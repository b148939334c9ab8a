using System;
using System.Windows;

namespace tcshext
{
    /// <summary>
    /// Start of the helper that the Explorer verbs and the exchange files launch. It runs the one
    /// command of its command line and exits; the SMTP auto-confirmation exits when its mail's
    /// completion event comes (CommandLineServices.TBAutoConfirmationDone).
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            App app = new App();
            // Message and password windows close during a command; only the code ends the helper.
            app.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            app.Run();
        }

        /// <summary>
        /// Runs inside the dispatcher, so an asynchronous mail completes on this thread.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            AppHelper appHelper = new AppHelper();
            // No mail is on its way yet; SendEmailSMTP clears the flag when it starts one.
            appHelper.mailSent = true;
            appHelper.CommandLineService.ExecuteCommand(CommandLineArguments(Environment.CommandLine));
            if (!(appHelper.IsAutoConfirming && !appHelper.mailSent))
            {
                Shutdown();
            }
        }

        /// <summary>
        /// The raw command line less the program path, which comes first, quoted or not:
        /// "C:\x\tcshext.exe" -tmi"C:\in\a.tmi" gives -tmi"C:\in\a.tmi". The parser splits the
        /// rest on '"', so the quotes stay as they were typed.
        /// </summary>
        public static string CommandLineArguments(string commandLine)
        {
            string line = commandLine.TrimStart();
            int end = line.StartsWith("\"") ? line.IndexOf('"', 1) : line.IndexOf(' ');
            return end < 0 ? "" : line.Substring(end + 1).Trim();
        }
    }
}
