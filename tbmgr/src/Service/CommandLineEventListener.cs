using System;
using System.Windows;
using System.Threading;

namespace tbmgr.Service
{
    /// <summary>
    /// This window's thread waits on a named, system-wide event that tcshext sets (a shell work item was queued). Each
    /// signal queues resumeExecute on the window's UI thread. The window itself is never shown.
    /// </summary>
    public class CommandLineEventListener : Window
    {
        public static readonly string TBMgrCommandLineAutoResetNamedEvent = @"TBMgr_v1_CommandLineWaitHandler_9C7E57E7-6DEF-43FC-892B-775F914C50FB";
        /// <summary>
        /// AutoReset: one Set releases one waiter. The name is the one tcshext opens, so its Set
        /// reaches this wait.
        /// </summary>
        private EventWaitHandle _CommandLineWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, TBMgrCommandLineAutoResetNamedEvent);
        private CommandLineEventPublisher _CommandLineEventPublisher;
        private Thread _CommandLineListener;
        public bool keepListeningForCommandLine = false;

        public void StartCommandLineListener(Action resumeExecute, ref CommandLineEventPublisher evtPublisher)
        {
            keepListeningForCommandLine = true;
            _CommandLineEventPublisher = evtPublisher;
            // A background thread, so a window that is never closed does not keep the process
            // alive after shutdown.
            _CommandLineListener = new Thread(() =>
            {
                while (keepListeningForCommandLine)
                {
                    try
                    {
                        _CommandLineWaitHandle.WaitOne();
                    }
                    catch (ObjectDisposedException)
                    {
                        // The window closed the handle before this wait began
                        break;
                    }

                    if (keepListeningForCommandLine)
                    {
                        this.Dispatcher.BeginInvoke(resumeExecute);
                    }
                }
            });
            _CommandLineListener.IsBackground = true;
            _CommandLineListener.Start();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Ends the loop: the flag is cleared, then the wait released.
            keepListeningForCommandLine = false;
            _CommandLineWaitHandle.Set();
            _CommandLineWaitHandle.Close();
        }

        public EventWaitHandle CommandLineWaitHandle
        {
            get { return _CommandLineWaitHandle; }
        }

        public Thread CommandLineListener
        {
            get { return _CommandLineListener; }
        }
    }
}
