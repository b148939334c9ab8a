/*
 * Supplies one lazily created publisher for WinAuthEvent, and WinAuthEventListener keeps a
 * reference to it. ResumeWinAuthExecution, while isResumeExecution is true, passes two names to
 * WinIdle.SetRestoreWin when a main window exists and raises WinAuthEvent with
 * isNeedToCheckWorkItems set; closing the listener window clears the flag, making later resume
 * calls do nothing.
 */
using System;
using System.Windows;

namespace tbmgr.Service
{
    public class WinAuthEventArgs : EventArgs
    {
        public bool isNeedToCheckWorkItems = false;
        /// <summary>
        /// ResumeWinAuthExecution leaves this at 0.
        /// </summary>
        public long workItemId = 0;
    }

    public class WinAuthEventPublisher
    {
        private static WinAuthEventPublisher _instance;

        // The event
        public delegate void WinAuthEventDelegate(object from, WinAuthEventArgs args);
        public event WinAuthEventDelegate WinAuthEvent;

        /// <summary>
        /// Starts true; WinAuthEventListener.OnClosed sets it false, and nothing in this class
        /// restores it.
        /// </summary>
        public bool isResumeExecution;

        // Raise the event
        public  void SendEvent(WinAuthEventArgs args)
        {
            if (WinAuthEvent != null)
                WinAuthEvent(this, args);
        }

        private WinAuthEventPublisher() 
        {
            isResumeExecution = true;
        }

        public void RemoveAllEvents()
        {
            if (WinAuthEvent != null)
            {
                // Handlers are removed one at a time from a snapshot of the invocation list.
                var delegateInvocationList = WinAuthEvent.GetInvocationList();
                if (delegateInvocationList != null)
                {
                    foreach (var d in delegateInvocationList)
                    {
                        if (d != null)
                        {
                            WinAuthEvent -= (WinAuthEventDelegate)d;
                        }
                    }
                }
            }
        }

        public void ResumeWinAuthExecution()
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
            WinAuthEventArgs WinAuthArgs = new WinAuthEventArgs();
            WinAuthArgs.isNeedToCheckWorkItems = true;
            // Handlers run synchronously here, so this call returns only after every subscriber
            // has finished.
            SendEvent(WinAuthArgs);
        }

        public static WinAuthEventPublisher Instance
        {
            get
            {
                // Lazily created on the first read of Instance.
                if (_instance == null) _instance = new WinAuthEventPublisher();
                return _instance;
            }
        }       
    }
}
