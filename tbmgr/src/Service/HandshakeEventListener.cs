using System;
using System.Windows;
using System.Threading;

namespace tbmgr.Service
{
    /// <summary>
    /// This window's thread waits on a named, system-wide event that tcshext sets (an exchange was stored). Each
    /// signal queues resumeExecute on the window's UI thread. The window itself is never shown.
    /// </summary>
    public class HandshakeEventListener : Window
    {
        public static readonly string TBMgrHandshakeAutoResetNamedEvent = @"TBMgr_v1_HandshakeWaitHandler_77056F47-B91D-474E-8362-B4B22B73277C";
        /// <summary>
        /// AutoReset: one Set releases one waiter. The name is the one tcshext opens, so its Set
        /// reaches this wait.
        /// </summary>
        private EventWaitHandle _HandshakeWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, TBMgrHandshakeAutoResetNamedEvent);
        private HandshakeEventPublisher _HandshakeEventPublisher;
        private Thread _HandshakeListener;
        public bool keepListeningForHandshake = false;

        public void StartHandshakeListener(Action resumeExecute, ref HandshakeEventPublisher evtPublisher)
        {
            keepListeningForHandshake = true;
            _HandshakeEventPublisher = evtPublisher;
            // A background thread, so a window that is never closed does not keep the process
            // alive after shutdown.
            _HandshakeListener = new Thread(() =>
            {
                while (keepListeningForHandshake)
                {
                    try
                    {
                        _HandshakeWaitHandle.WaitOne();
                    }
                    catch (ObjectDisposedException)
                    {
                        // The window closed the handle before this wait began
                        break;
                    }

                    if (keepListeningForHandshake)
                    {
                        this.Dispatcher.BeginInvoke(resumeExecute);
                    }
                }
            });
            _HandshakeListener.IsBackground = true;
            _HandshakeListener.Start();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Ends the loop: the flag is cleared, then the wait released.
            keepListeningForHandshake = false;
            _HandshakeWaitHandle.Set();
            _HandshakeWaitHandle.Close();
        }

        public EventWaitHandle HandshakeWaitHandle
        {
            get { return _HandshakeWaitHandle; }
        }

        public Thread HandshakeListener
        {
            get { return _HandshakeListener; }
        }
    }
}
