using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;


namespace tbmgr.Service
{
    /// <summary>
    /// This window's thread waits on a named, system-wide event. Each signal queues resumeExecute
    /// on the window's UI thread.
    /// </summary>
    public class WinAuthEventListener : Window
    {
        public static readonly string TBMgrWinAuthAutoResetNamedEvent = @"TBMgr_v1_WinAuthWaitHandler_5A6F9FE6-5DE8-44B3-88C4-14C998E3BD1C";    // TBMgr v1 event for notifying UI of WinAuth MsgBox invocation
        /// <summary>
        /// AutoReset means one Set releases one waiter and then resets. Because the event is named,
        /// any process opening that name can signal it.
        /// </summary>
        private EventWaitHandle _WinAuthWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, TBMgrWinAuthAutoResetNamedEvent);
        private WinAuthEventPublisher _WinAuthEventPublisher;
        private Thread _WinAuthListener;
        public bool keepListeningForWinAuthToClose = false;

        public void StartWinAuthListener(Action resumeExecute, ref WinAuthEventPublisher evtPublisher)
        {
            // MainWindow must be non-null. WPF refuses an Owner window that has never been shown,
            // hence the IsVisible check.
            if (Application.Current.MainWindow.IsVisible && (this.Owner != Application.Current.MainWindow))
            {
                // Make this child form that will be shown as well, always show on top of MainWindow
                this.Owner = Application.Current.MainWindow;
            }

            keepListeningForWinAuthToClose = true;
            _WinAuthEventPublisher = evtPublisher;
            // This is a foreground thread, so the process stays alive until OnClosed releases the
            // wait.
            _WinAuthListener = new Thread(() =>
            {
                while (keepListeningForWinAuthToClose)
                {
                    try
                    {
                        _WinAuthWaitHandle.WaitOne();
                    }
                    catch (ObjectDisposedException)
                    {
                        // The window closed the handle before this wait began
                        break;
                    }

                    // The callback is queued without blocking, and the loop goes straight back to
                    // waiting.
                    this.Dispatcher.BeginInvoke(resumeExecute);
                }
            });
            _WinAuthListener.Start();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Trigger the thread to quit the loop, signal blocking, and close the wait handle
            keepListeningForWinAuthToClose = false;
            // This is cleared before Set, and the wake-up that Set causes still queues
            // resumeExecute once.
            _WinAuthEventPublisher.isResumeExecution = false;
            _WinAuthWaitHandle.Set();
            _WinAuthWaitHandle.Close();
        }
        
        public Thread WinAuthListener
        {
            get { return _WinAuthListener; }
        }
    }

}
