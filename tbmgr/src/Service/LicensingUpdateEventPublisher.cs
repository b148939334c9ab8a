/*
 * Offers one process-wide publisher for licensingUpdateEvent, which carries plain EventArgs:
 * SendEvent runs every subscriber synchronously and RemoveAllEvents unsubscribes them all. Unlike
 * the resume-style publishers, it has no isResumeExecution flag or resume method.
 */
using System;
using System.Windows;

namespace tbmgr.Service
{
    public class LicensingUpdateEventPublisher
    {
        private static LicensingUpdateEventPublisher _instance;

        // The event
        public delegate void LicensingUpdateEventDelegate(object from, EventArgs args);
        public event LicensingUpdateEventDelegate licensingUpdateEvent;

        // Raise the event
        public  void SendEvent(EventArgs args)
        {
            if (licensingUpdateEvent != null)
                licensingUpdateEvent(this, args);
        }

        private LicensingUpdateEventPublisher() 
        {
        }

        public void RemoveAllEvents()
        {
            if (licensingUpdateEvent != null)
            {
                // The copied invocation list lets the loop remove each handler from the live event
                // without affecting the iteration.
                var delegateInvocationList = licensingUpdateEvent.GetInvocationList();
                if (delegateInvocationList != null)
                {
                    foreach (var d in delegateInvocationList)
                    {
                        if (d != null)
                        {
                            licensingUpdateEvent -= (LicensingUpdateEventDelegate)d;
                        }
                    }
                }
            }
        }

        public static LicensingUpdateEventPublisher Instance
        {
            get
            {
                // First access constructs the instance; later ones reuse it.
                if (_instance == null) _instance = new LicensingUpdateEventPublisher();
                return _instance;
            }
        }       
    }
}
