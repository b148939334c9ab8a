/*
 * Gives the process one shared publisher for an event with plain EventArgs: callers subscribe to
 * autoConfirmEvent on Instance, and SendEvent invokes every subscriber synchronously, in the order
 * they subscribed.
 */
using System;
using System.Windows;

namespace tbmgr.Service
{
    public class AutoConfirmEventPublisher
    {
        private static AutoConfirmEventPublisher _instance;

        // The event
        public delegate void AutoConfirmEventDelegate(object from, EventArgs args);
        public event AutoConfirmEventDelegate autoConfirmEvent;

        // Raise the event
        public  void SendEvent(EventArgs args)
        {
            // A field-like event is null when nobody has subscribed, so sending then does nothing.
            if (autoConfirmEvent != null)
                autoConfirmEvent(this, args);
        }

        private AutoConfirmEventPublisher() 
        {
        }

        public static AutoConfirmEventPublisher Instance
        {
            get
            {
                if (_instance == null) _instance = new AutoConfirmEventPublisher();
                return _instance;
            }
        }       
    }
}
