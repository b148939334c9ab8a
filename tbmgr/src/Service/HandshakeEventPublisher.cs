/*
 * Provides one shared publisher for HandshakeEvent. Calling ResumeHandshakeExecution while
 * isResumeExecution is still true passes two names to WinIdle.SetRestoreWin if a main window
 * exists and then raises HandshakeEvent with isNeedToCheckWorkItems true; subscribers run
 * synchronously within SendEvent. RemoveAllEvents detaches every current subscriber.
 */
using System;
using System.Windows;

namespace tbmgr.Service
{
    public class HandshakeEventArgs : EventArgs
    {
        public bool isNeedToCheckWorkItems = false;
        /// <summary>
        /// Left at 0 by ResumeHandshakeExecution, which sets only isNeedToCheckWorkItems.
        /// </summary>
        public long workItemId = 0;
    }

    public class HandshakeEventPublisher
    {
        private static HandshakeEventPublisher _instance;

        // The event
        public delegate void HandshakeEventDelegate(object from, HandshakeEventArgs args);
        public event HandshakeEventDelegate HandshakeEvent;

        /// <summary>
        /// Public and starts true; setting it false makes every later ResumeHandshakeExecution call
        /// return before restoring windows or raising the event.
        /// </summary>
        public bool isResumeExecution;

        // Raise the event
        public  void SendEvent(HandshakeEventArgs args)
        {
            if (HandshakeEvent != null)
                HandshakeEvent(this, args);
        }

        private HandshakeEventPublisher() 
        {
            isResumeExecution = true;
        }

        public void RemoveAllEvents()
        {
            if (HandshakeEvent != null)
            {
                // The loop walks a snapshot array, so unsubscribing each entry does not change
                // what is being iterated; the event ends up null.
                var delegateInvocationList = HandshakeEvent.GetInvocationList();
                if (delegateInvocationList != null)
                {
                    foreach (var d in delegateInvocationList)
                    {
                        if (d != null)
                        {
                            HandshakeEvent -= (HandshakeEventDelegate)d;
                        }
                    }
                }
            }
        }

        public void ResumeHandshakeExecution()
        {
            if (isResumeExecution == false)
            {
                //Do nothing...
                return;
            }

            //Restore DP UI
            if (Application.Current.MainWindow != null)
            {
                WinIdle.SetRestoreWin("Northwind Trust Circles");
                WinIdle.SetRestoreWin("Northwind Client Security");
            }

            // Signal TBMgr to check the WorkItems queue
            HandshakeEventArgs handshakeArgs = new HandshakeEventArgs();
            handshakeArgs.isNeedToCheckWorkItems = true;
            SendEvent(handshakeArgs);
        }

        public static HandshakeEventPublisher Instance
        {
            get
            {
                // Lazy creation on the first read of Instance; later reads return the same object.
                if (_instance == null) _instance = new HandshakeEventPublisher();
                return _instance;
            }
        }       
    }
}
