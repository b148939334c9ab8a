/*
 * Starts a thread that waits on a named auto-reset wait handle and posts the callback to this
 * window's dispatcher after each signal. On close, the loop flag and the publisher's resume flag
 * are cleared, then the handle is set and closed so the thread exits. OnClosed uses the publisher
 * saved when listening started.
 */
using System;
using System.Threading;
using System.Windows;
using HP.SupportFramework.Aspects.Logging;

namespace tbmgr.Service
{
    #region WinAuthEventListener Class
    public class WinAuthEventListener : Window
    {
        #region private members
        private WinAuthEventPublisher _WinAuthEventPublisher;
        private Thread _WinAuthListener;
        #endregion

        #region public methods
        public void StartWinAuthListener(Action resumeExecute, ref WinAuthEventPublisher evtPublisher)
        {
            // Sets the owner only when the main window is visible and is not already the owner.
            if (Application.Current.MainWindow.IsVisible && Owner != Application.Current.MainWindow) Owner = Application.Current.MainWindow;
            keepListeningForWinAuthToClose = true;
            _WinAuthEventPublisher = evtPublisher;
            // This is a foreground thread, so it holds the process open until the window closes.
            _WinAuthListener = new Thread(
                () =>
                {
                    while (keepListeningForWinAuthToClose)
                    {
                        try
                        {
                            // After Close, a pending or later wait throws ObjectDisposedException,
                            // which breaks the loop.
                            _WinAuthWaitHandle.WaitOne();
                        }
                        catch (ObjectDisposedException)
                        {
                            break;
                        }
                        // Queues the callback on the UI thread without waiting for it.
                        this.Dispatcher.BeginInvoke(resumeExecute);
                    }
                }
            );
            _WinAuthListener.Start();
        }
        #endregion

        #region public Constructors and Overridden methods
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            keepListeningForWinAuthToClose = false;
            _WinAuthEventPublisher.isResumeExecution = false;
            // The flags are cleared before Set, so the woken thread leaves the loop after at most
            // one more queued callback.
            _WinAuthWaitHandle.Set();
            _WinAuthWaitHandle.Close();
        }

        #endregion

        #region public properties
        public Thread WinAuthListener
        {
            get
            {
                return _WinAuthListener;
            }
        }
        #endregion

        #region private members
        public static readonly string TBMgrWinAuthAutoResetNamedEvent = "TBMgr_v1_WinAuthWaitHandler_5A6F9FE6-5DE8-44B3-88C4-14C998E3BD1C";
        /// <summary>
        /// Every signal on this session-wide name wakes one waiter.
        /// </summary>
        EventWaitHandle _WinAuthWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, TBMgrWinAuthAutoResetNamedEvent);
        
        public bool keepListeningForWinAuthToClose;


        #endregion

    }
    #endregion
}
