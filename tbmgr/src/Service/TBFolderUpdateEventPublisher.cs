/*
 * Broadcasts FolderUpdateEventArgs, which carry a tbFolderId, to every subscriber of
 * tbFolderUpdateEvent on the single shared instance; handlers run synchronously in SendEvent, and
 * RemoveAllEvents detaches them.
 */
using System;
using System.Windows;

namespace tbmgr.Service
{
    public class TBFolderUpdateEventPublisher
    {
        private static TBFolderUpdateEventPublisher _instance;

        /// <summary>
        /// Nested in the publisher, so outside code names it
        /// TBFolderUpdateEventPublisher.FolderUpdateEventArgs; tbFolderId defaults to 0 if the
        /// sender does not set it.
        /// </summary>
        public class FolderUpdateEventArgs : EventArgs
        {
            public long tbFolderId = 0;
        }

        // The event
        public delegate void TBFolderUpdateEventDelegate(object from, FolderUpdateEventArgs args);
        public event TBFolderUpdateEventDelegate tbFolderUpdateEvent;

        // Raise the event
        public  void SendEvent(FolderUpdateEventArgs args)
        {
            if (tbFolderUpdateEvent != null)
                tbFolderUpdateEvent(this, args);
        }

        private TBFolderUpdateEventPublisher() 
        {
        }

        public void RemoveAllEvents()
        {
            if (tbFolderUpdateEvent != null)
            {
                // Looping over the copied invocation list removes every handler from the live
                // event.
                var delegateInvocationList = tbFolderUpdateEvent.GetInvocationList();
                if (delegateInvocationList != null)
                {
                    foreach (var d in delegateInvocationList)
                    {
                        if (d != null)
                        {
                            tbFolderUpdateEvent -= (TBFolderUpdateEventDelegate)d;
                        }
                    }
                }
            }
        }
        public static TBFolderUpdateEventPublisher Instance
        {
            get
            {
                // Built on first access and reused afterwards.
                if (_instance == null) _instance = new TBFolderUpdateEventPublisher();
                return _instance;
            }
        }       
    }
}
