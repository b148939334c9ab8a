/*
 * Runs a background thread, started by StartIndividualMsgBoxListener, that waits on a system-wide
 * named auto-reset event and, each time it is signalled, queues the supplied resumeExecute action
 * on this window's dispatcher. When the window closes, OnClosed clears the loop flag, disables the
 * stored publisher's resume path, then signals and closes the handle so the waiting thread wakes
 * and exits. OnClosed uses the publisher saved by StartIndividualMsgBoxListener, so that call must
 * come first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;


namespace tbmgr.Service
{
    public class IndividualMsgBoxEventListener : Window
    {
        private IndividualMsgBoxEventPublisher _individualMsgBoxEventPublisher;
        private Thread _individualMsgBoxListener;
        public bool keepListeningForIndividualMsgBoxToClose = false;
        public static readonly string TBMgrIndividualMsgBoxAutoResetNamedEvent = @"TBMgr_v1_IndividualMsgBoxWaitHandler_D0C0ED25-7B18-43FB-8C92-B68F05439A07";    // TBMgr v1 event for notifying UI of individual MsgBox invocation

        /// <summary>
        /// Opened or created at window construction with initial state false, so the first wait
        /// blocks; AutoReset releases one waiter per Set.
        /// </summary>
        private EventWaitHandle _individualMsgBoxWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, TBMgrIndividualMsgBoxAutoResetNamedEvent);

        public void StartIndividualMsgBoxListener(Action resumeExecute, ref  IndividualMsgBoxEventPublisher evtPublisher)
        {
            if (Application.Current.MainWindow.IsVisible && (this.Owner != Application.Current.MainWindow))
            {
                this.Owner = Application.Current.MainWindow;
            }

            keepListeningForIndividualMsgBoxToClose = true;
            _individualMsgBoxEventPublisher = evtPublisher;
            _individualMsgBoxListener = new Thread(() =>
            {
                while (keepListeningForIndividualMsgBoxToClose)
                {
                    try
                    {
                        // The Set from OnClosed wakes this wait, and resumeExecute is queued once
                        // more before the loop sees the cleared flag.
                        _individualMsgBoxWaitHandle.WaitOne();
                    }
                    catch (ObjectDisposedException)
                    {
                        // The window closed the handle before this wait began
                        break;
                    }

                    // BeginInvoke queues the action for the UI thread and returns at once, so the
                    // listener goes straight back to waiting.
                    this.Dispatcher.BeginInvoke(resumeExecute);
                }
            });
            _individualMsgBoxListener.Start();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Trigger the thread to quit the loop, signal blocking, and close the wait handle
            keepListeningForIndividualMsgBoxToClose = false;
            // Cleared before the final Set, so a resume that goes through this publisher after the
            // wakeup returns without raising an event.
            _individualMsgBoxEventPublisher.isResumeExecution = false;
            _individualMsgBoxWaitHandle.Set();
            _individualMsgBoxWaitHandle.Close();
        }
        
        public Thread IndividualMsgBoxListener
        {
            get { return _individualMsgBoxListener; }
        }
    }
}
