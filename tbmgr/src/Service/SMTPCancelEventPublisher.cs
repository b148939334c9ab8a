/*
 * Provides one shared publisher for cancelSMTPEmailEvent, whose handlers receive
 * SMTPCancelEventArgs and are invoked synchronously by SendEvent in subscription order;
 * RemoveAllEvents clears them.
 */
namespace tbmgr.Service
{
    public class SMTPCancelEventPublisher
    {
        private static SMTPCancelEventPublisher _instance;

        // The event
        public delegate void CancelSMTPEmailEventDelegate(object from, SMTPCancelEventArgs args);
        public event CancelSMTPEmailEventDelegate cancelSMTPEmailEvent;

        // Raise the event
        public  void SendEvent(SMTPCancelEventArgs args)
        {
            // Skipped when no handler is attached, since the event field is then null.
            if (cancelSMTPEmailEvent != null)
                cancelSMTPEmailEvent(this, args);
        }

        private SMTPCancelEventPublisher() {}

        public void RemoveAllEvents()
        {
            if (cancelSMTPEmailEvent != null)
            {
                // Each handler is removed using a snapshot of the invocation list, so the loop is
                // not affected as the event shrinks to null.
                var delegateInvocationList = cancelSMTPEmailEvent.GetInvocationList();
                if (delegateInvocationList != null)
                {
                    foreach (var d in delegateInvocationList)
                    {
                        if (d != null)
                        {
                            cancelSMTPEmailEvent -= (CancelSMTPEmailEventDelegate)d;
                        }
                    }
                }
            }
        }

        public static SMTPCancelEventPublisher Instance
        {
            get
            {
                // Lazily created; the private constructor blocks other instances.
                if (_instance == null) _instance = new SMTPCancelEventPublisher();
                return _instance;
            }
        }
    }
}
