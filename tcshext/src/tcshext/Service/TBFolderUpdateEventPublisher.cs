/*
 * Broadcasts folder-update notifications from one shared publisher to subscribed handlers, passing
 * the nested FolderUpdateEventArgs that carries a folder id. Handlers subscribe through the event
 * under the instance lock. SendEvent calls them synchronously, with the publisher as the sender.
 * RemoveAllEvents detaches each handler that is in the list at that moment.
 */
using System;
using System.Linq;

namespace tcshext.Service
{
    public class TBFolderUpdateEventPublisher
    {
        private static TBFolderUpdateEventPublisher _instance;
        public delegate void TBFolderUpdateEventDelegate(object from, FolderUpdateEventArgs args);

        private TBFolderUpdateEventDelegate tbFolderUpdateEvents;

        public event TBFolderUpdateEventDelegate tbFolderUpdateEvent
        {
            add { lock (this) { tbFolderUpdateEvents += value; } }
            remove { lock (this) { tbFolderUpdateEvents -= value; } }
        }

        public void SendEvent(TBFolderUpdateEventPublisher.FolderUpdateEventArgs args)
        {
            if (tbFolderUpdateEvents != null)
            {
                tbFolderUpdateEvents(this, args);
            }
        }

        private TBFolderUpdateEventPublisher()
        {
        }

        public void RemoveAllEvents()
        {
            if (tbFolderUpdateEvents != null)
            {
                // The invocation list is a snapshot, so unsubscribing inside the loop does not
                // disturb it. A handler added twice is listed twice and removed twice.
                Delegate[] eventDelegates = tbFolderUpdateEvents.GetInvocationList();

                if (eventDelegates != null)
                {
                    foreach (var del in eventDelegates)
                    {
                        if (del != null)
                        {
                            tbFolderUpdateEvent -= (TBFolderUpdateEventDelegate)del;
                        }
                    }
                }
            }
        }

        //Singleton
        public static TBFolderUpdateEventPublisher Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TBFolderUpdateEventPublisher();
                }
                return _instance;
            }
        }

        public class FolderUpdateEventArgs : EventArgs
        {
            /// <summary>
            /// Left at 0 unless the sender assigns it, because the constructor does not set it.
            /// </summary>
            public Int64 tbFolderId;

            public FolderUpdateEventArgs()
            {
            }
        }
    }
}
