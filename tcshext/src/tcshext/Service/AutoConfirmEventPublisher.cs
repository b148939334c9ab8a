/*
 * Provides one process-wide publisher for an auto-confirm notification that carries plain
 * EventArgs. Handlers attach through the event. SendEvent calls them on the caller's thread, with
 * the publisher as the sender.
 */
using System;
using System.Linq;

namespace tcshext.Service
{
    public class AutoConfirmEventPublisher
    {
        private static AutoConfirmEventPublisher _instance;
        public delegate void AutoConfirmEventDelegate(object from, EventArgs args);

        private AutoConfirmEventDelegate autoConfirmEvents;

        public event AutoConfirmEventDelegate autoConfirmEvent
        {
            add { lock (this) { autoConfirmEvents += value; } }
            remove { lock (this) { autoConfirmEvents -= value; } }
        }

        public void SendEvent(EventArgs args)
        {
            // The field is null while nothing is subscribed, and calling a null delegate would
            // throw, so a send with no subscribers does nothing.
            if (autoConfirmEvents != null)
            {
                autoConfirmEvents(this, args);
            }
        }

        private AutoConfirmEventPublisher()
        {

        }
        //Singleton
        public static AutoConfirmEventPublisher Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AutoConfirmEventPublisher();
                }
                return _instance;
            }
        }
    }
}
