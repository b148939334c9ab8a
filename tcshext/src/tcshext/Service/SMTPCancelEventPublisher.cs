/*
 * Holds one shared publisher that broadcasts an SMTP-cancel notification, with
 * SMTPCancelEventArgs, to subscribed handlers. Handlers join and leave through the event, whose
 * accessors lock the instance. SendEvent runs the handlers in subscription order on the caller's
 * thread. RemoveAllEvents detaches every current handler, which TBEventService relies on when it
 * clears all publishers.
 */
using System;
using System.Linq;

namespace tcshext.Service
{
    public class SMTPCancelEventPublisher
    {
        private static SMTPCancelEventPublisher _instance;
        public delegate void CancelSMTPEmailEventDelegate(object from, SMTPCancelEventArgs args);
        private CancelSMTPEmailEventDelegate cancelSMTPEmailEvents;

        public event CancelSMTPEmailEventDelegate cancelSMTPEmailEvent
        {
            add { lock (this) { cancelSMTPEmailEvents += value; } }
            remove { lock (this) { cancelSMTPEmailEvents -= value; } }
        }

        public void SendEvent(SMTPCancelEventArgs args)
        {
            if (cancelSMTPEmailEvents != null)
            {
                cancelSMTPEmailEvents(this, args);
            }
        }

        private SMTPCancelEventPublisher()
        {
        }

        public void RemoveAllEvents()
        {
            if (cancelSMTPEmailEvents != null)
            {
                // GetInvocationList returns a copy, so unsubscribing inside the loop leaves the
                // array unchanged. A handler subscribed twice appears twice and is removed once
                // per pass.
                Delegate[] eventDelegates = cancelSMTPEmailEvents.GetInvocationList();

                if (eventDelegates != null)
                {
                    foreach (var del in eventDelegates)
                    {
                        if (del != null)
                        {
                            cancelSMTPEmailEvent -= (CancelSMTPEmailEventDelegate)del;
                        }
                    }
                }
            }
        }

        //Singleton
        public static SMTPCancelEventPublisher Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SMTPCancelEventPublisher();
                }
                return _instance;
            }
        }
    }
}
