using System;
using System.Linq;

#if TBMGR
namespace tbmgr.Service
#else
namespace tcshext.Service
#endif
{
    public class SentEmailEventPublisher
    {

        private static SentEmailEventPublisher _instance;
        public delegate void SentEmailEventDelegate(object from, SentEmailEventArgs args);

        private SentEmailEventDelegate sentEmailEvents;

        /// <summary>
        /// Starts true on construction; nothing in this class changes it.
        /// </summary>
        public Boolean isKeepCheckingWorkItems;

        public event SentEmailEventDelegate sentEmailEvent
        {
            // Add and remove lock this instance so concurrent subscribers don't overwrite each
            // other's changes.
            add { lock (this) { sentEmailEvents += value; } }
            remove { lock (this) { sentEmailEvents -= value; } }
        }

        public void SendEvent(SentEmailEventArgs args)
        {
            // The field is null while nobody is subscribed, and invoking it then would throw.
            if (sentEmailEvents != null)
            {
                // Handlers run one after another on the caller's thread; an exception from one
                // stops the rest.
                sentEmailEvents(this, args);
            }
        }

        private SentEmailEventPublisher()
        {
            isKeepCheckingWorkItems = true;
        }

        public void RemoveAllEvents()
        {
            if (sentEmailEvents != null)
            {
                // Loops over a copy of the list, so removing entries meanwhile is allowed; a
                // handler added twice is listed twice.
                Delegate[] eventDelegates = sentEmailEvents.GetInvocationList();

                if (eventDelegates != null)
                {
                    foreach (var del in eventDelegates)
                    {
                        if (del != null)
                        {
                            sentEmailEvent -= (SentEmailEventDelegate)del;
                        }
                    }
                }
            }
        }

        //Singleton
        public static SentEmailEventPublisher Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SentEmailEventPublisher();
                }
                return _instance;
            }
        }
    }
}
