/*
 * Keeps a single, lazily created publisher for FolderRefreshEvent, whose arguments carry a
 * work-item flag and id. ResumeFolderRefreshExecution returns early if isResumeExecution is false;
 * otherwise it hands two names to WinIdle.SetRestoreWin when the application has a main window and
 * raises the event with isNeedToCheckWorkItems true. Subscribers run on the raising thread during
 * SendEvent.
 */
using System;
using System.Windows;

namespace tbmgr.Service
{
    public class FolderRefreshEventArgs : EventArgs
    {
        public bool isNeedToCheckWorkItems = false;
        /// <summary>
        /// Never set by ResumeFolderRefreshExecution, so the events it raises carry workItemId 0.
        /// </summary>
        public long workItemId = 0;
    }

    public class FolderRefreshEventPublisher
    {
        private static FolderRefreshEventPublisher _instance;

        // The event
        public delegate void FolderRefreshEventDelegate(object from, FolderRefreshEventArgs args);
        public event FolderRefreshEventDelegate FolderRefreshEvent;

        /// <summary>
        /// Set true by the private constructor; clearing it turns ResumeFolderRefreshExecution into
        /// a no-op.
        /// </summary>
        public bool isResumeExecution;

        // Raise the event
        public  void SendEvent(FolderRefreshEventArgs args)
        {
            if (FolderRefreshEvent != null)
                FolderRefreshEvent(this, args);
        }

        private FolderRefreshEventPublisher() 
        {
            isResumeExecution = true;
        }

        public void RemoveAllEvents()
        {
            if (FolderRefreshEvent != null)
            {
                // Iterating a copy of the invocation list lets each handler be unsubscribed in
                // turn without disturbing the loop.
                var delegateInvocationList = FolderRefreshEvent.GetInvocationList();
                if (delegateInvocationList != null)
                {
                    foreach (var d in delegateInvocationList)
                    {
                        if (d != null)
                        {
                            FolderRefreshEvent -= (FolderRefreshEventDelegate)d;
                        }
                    }
                }
            }
        }

        public void ResumeFolderRefreshExecution()
        {
            if (isResumeExecution == false)
            {
                //Do nothing...
                return;
            }

            //Restore DP UI
            if (Application.Current.MainWindow != null)
            {
                // When there is no main window these restore calls are skipped, but the event
                // below is still raised.
                WinIdle.SetRestoreWin("Northwind Trust Circles");
                WinIdle.SetRestoreWin("Northwind Client Security");
            }

            // Signal TBMgr to check the WorkItems queue
            FolderRefreshEventArgs FolderRefreshArgs = new FolderRefreshEventArgs();
            FolderRefreshArgs.isNeedToCheckWorkItems = true;
            SendEvent(FolderRefreshArgs);
        }

        public static FolderRefreshEventPublisher Instance
        {
            get
            {
                if (_instance == null) _instance = new FolderRefreshEventPublisher();
                return _instance;
            }
        }       
    }
}
