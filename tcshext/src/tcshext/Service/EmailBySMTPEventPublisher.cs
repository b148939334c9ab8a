using System;
using System.Linq;

#if TBMGR
namespace tbmgr.Service
#else
namespace tcshext.Service
#endif
{
    /// <summary>
    /// One shared channel for mail sent through the outgoing server.
    /// </summary>
    public class EmailBySMTPEventPublisher
    {
        private static EmailBySMTPEventPublisher _instance;
        public delegate void EmailBySMTPEventDelegate(object from, EmailBySMTPEventArgs args);

        private EmailBySMTPEventDelegate emailBySMTPEvents;

        public event EmailBySMTPEventDelegate emailBySMTPEvent
        {
            // Subscription changes are serialized on this instance's lock.
            add { lock (this) { emailBySMTPEvents += value; } }
            remove { lock (this) { emailBySMTPEvents -= value; } }
        }

        public void SendEvent(EmailBySMTPEventArgs args)
        {
            // Skipped when empty, since calling a null delegate throws.
            if (emailBySMTPEvents != null)
            {
                // Runs synchronously in subscription order; an exception from one handler reaches
                // the caller and the rest never run.
                emailBySMTPEvents(this, args);
            }
        }

        private EmailBySMTPEventPublisher()
        {
        }

        public void RemoveAllEvents()
        {
            if (emailBySMTPEvents != null)
            {
                // The invocation list is a snapshot, so unsubscribing during the loop leaves it
                // unchanged.
                Delegate[] eventDelegates = emailBySMTPEvents.GetInvocationList();

                if (eventDelegates != null)
                {
                    foreach (var del in eventDelegates)
                    {
                        if (del != null)
                        {
                            emailBySMTPEvent -= (EmailBySMTPEventDelegate)del;
                        }
                    }
                }
            }
        }

        //Singleton
        public static EmailBySMTPEventPublisher Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new EmailBySMTPEventPublisher();
                }
                return _instance;
            }
        }
    }
}
