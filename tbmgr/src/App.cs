using System;
using System.Threading;
using System.Windows;
using tbmgr.Service;

namespace tbmgr
{
    /// <summary>
    /// The program's start. A second copy hands its request to the running one through the named
    /// events and ends; the first copy builds the main window, the services and the first page.
    /// </summary>
    public class App : Application
    {
        private AppHelper _appHelper;

        [STAThread]
        public static void Main()
        {
            App app = new App();
            // The event-listener windows are never shown, so only the main window decides when
            // the program ends.
            app.ShutdownMode = ShutdownMode.OnMainWindowClose;
            app.Run();
        }

        /// <summary>
        /// The command line without the program path, quotes kept: the parser splits on '"', so
        /// it needs the line as typed, not the split arguments.
        /// </summary>
        public static string RawArguments(string commandLine)
        {
            string line = commandLine.TrimStart();
            int end = line.StartsWith("\"") ? line.IndexOf('"', 1) + 1 : line.IndexOf(' ');
            return end <= 0 ? "" : line.Substring(end).Trim();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            string commandLine = RawArguments(Environment.CommandLine);
            string option = commandLine.Split('"')[0];

            _appHelper = new AppHelper();

            if (_appHelper.IsTbMgrSecondInstance())
            {
                // The running copy re-reads the work-item queue (where tcshext put the shell item
                // before "-sh") on the CommandLine event and opens the TB list on the Handshake
                // event.
                string eventName = (option == "-ex" || option.StartsWith("-tm"))
                    ? HandshakeEventListener.TBMgrHandshakeAutoResetNamedEvent
                    : CommandLineEventListener.TBMgrCommandLineAutoResetNamedEvent;
                EventWaitHandle handle;
                if (EventWaitHandle.TryOpenExisting(eventName, out handle))
                {
                    handle.Set();
                    handle.Close();
                }
                // The copy the user just started may take the foreground; the running one may not.
                WinIdle.SetRestoreWin(_appHelper.LocalizationService.GetString("Common_Window_Title"));
                Shutdown();
                return;
            }

            _appHelper.CreateApplicationMainWindow();
            _appHelper.Init();
            _appHelper.PostInit();
            _appHelper.TBProxy.EnableBackendNotifier();

            if (option == "-sh")
            {
                _appHelper.PrepareFirstShellWorkItem();
            }
            else if (option == "-ex")
            {
                _appHelper.PrepareFirstExchangeWorkItem();
            }
            else if (commandLine.Length > 0)
            {
                _appHelper.CommandLineService.Parse(commandLine);
            }

            // No saved profile (name and e-mail) means the first-run wizard.
            string name, email;
            _appHelper.TBProxy.GetUserProfileSettings(out name, out email);
            _appHelper.FirstTimeRun = name.Length == 0 || email.Length == 0;
            if (_appHelper.FirstTimeRun)
            {
                _appHelper.DoFirstTimeStartup();
            }
            else
            {
                _appHelper.UserFullNameEmail = name + "\r" + email;
                _appHelper.StartUpWindowsAuthentication();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // A second copy ends before the usage service exists.
            if (_appHelper != null)
            {
                if (_appHelper.HPUsageTrackingService != null)
                {
                    _appHelper.HPUsageTrackingService.SendUsageReport();
                }
                _appHelper.TBProxy.Dispose();
            }
            base.OnExit(e);
        }
    }
}
