using System;
using System.Windows;
using System.Threading;

namespace tbmgr.Service
{
    /// <summary>
    /// This window's thread waits on a named, system-wide event that tcshext sets (folders were removed). Each
    /// signal queues resumeExecute on the window's UI thread. The window itself is never shown.
    /// </summary>
    public class FolderRefreshEventListener : Window
    {
        public static readonly string TBMgrFolderRefreshAutoResetNamedEvent = @"TBMgr_v1_FolderRefreshWaitHandler_AFD12C6F-0F49-46EF-8E34-DEA2182307F0";
        /// <summary>
        /// AutoReset: one Set releases one waiter. The name is the one tcshext opens, so its Set
        /// reaches this wait.
        /// </summary>
        private EventWaitHandle _FolderRefreshWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, TBMgrFolderRefreshAutoResetNamedEvent);
        private FolderRefreshEventPublisher _FolderRefreshEventPublisher;
        private Thread _FolderRefreshListener;
        public bool keepListeningForFolderRefresh = false;

        public void StartFolderRefreshListener(Action resumeExecute, ref FolderRefreshEventPublisher evtPublisher)
        {
            keepListeningForFolderRefresh = true;
            _FolderRefreshEventPublisher = evtPublisher;
            // A background thread, so a window that is never closed does not keep the process
            // alive after shutdown.
            _FolderRefreshListener = new Thread(() =>
            {
                while (keepListeningForFolderRefresh)
                {
                    try
                    {
                        _FolderRefreshWaitHandle.WaitOne();
                    }
                    catch (ObjectDisposedException)
                    {
                        // The window closed the handle before this wait began
                        break;
                    }

                    if (keepListeningForFolderRefresh)
                    {
                        this.Dispatcher.BeginInvoke(resumeExecute);
                    }
                }
            });
            _FolderRefreshListener.IsBackground = true;
            _FolderRefreshListener.Start();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Ends the loop: the flag is cleared, then the wait released.
            keepListeningForFolderRefresh = false;
            _FolderRefreshWaitHandle.Set();
            _FolderRefreshWaitHandle.Close();
        }

        public EventWaitHandle FolderRefreshWaitHandle
        {
            get { return _FolderRefreshWaitHandle; }
        }

        public Thread FolderRefreshListener
        {
            get { return _FolderRefreshListener; }
        }
    }
}
