/*
 * Holds the one lazily created publisher for individualMsgBoxEvent; IndividualMsgBoxEventListener
 * stores a reference to it. When that listener window closes it sets isResumeExecution false,
 * after which ResumeIndividualMsgBoxExecution does nothing; until then that method passes two
 * names to WinIdle.SetRestoreWin if a main window exists and raises the event asking subscribers
 * to check the work-items queue.
 */
using System;
using System.Windows;

namespace tbmgr.Service
{
    public class IndividualMsgBoxEventArgs : EventArgs
    {
        public bool isNeedToCheckWorkItems = false;
        /// <summary>
        /// workItemId stays 0 in events raised by ResumeIndividualMsgBoxExecution.
        /// </summary>
        public long workItemId = 0;
    }

    public class IndividualMsgBoxEventPublisher
    {
        private static IndividualMsgBoxEventPublisher _instance;

        // The event
        public delegate void IndividualMsgBoxEventDelegate(object from, IndividualMsgBoxEventArgs args);
        public event IndividualMsgBoxEventDelegate individualMsgBoxEvent;

        /// <summary>
        /// Cleared by IndividualMsgBoxEventListener.OnClosed; this class never sets it back to
        /// true.
        /// </summary>
        public bool isResumeExecution;

        // Raise the event
        public  void SendEvent(IndividualMsgBoxEventArgs args)
        {
            if (individualMsgBoxEvent != null)
                individualMsgBoxEvent(this, args);
        }

        private IndividualMsgBoxEventPublisher() 
        {
            isResumeExecution = true;
        }

        public void RemoveAllEvents()
        {
            if (individualMsgBoxEvent != null)
            {
                // Unsubscribing from a snapshot of the invocation list removes every handler, one
                // at a time.
                var delegateInvocationList = individualMsgBoxEvent.GetInvocationList();
                if (delegateInvocationList != null)
                {
                    foreach (var d in delegateInvocationList)
                    {
                        if (d != null)
                        {
                            individualMsgBoxEvent -= (IndividualMsgBoxEventDelegate)d;
                        }
                    }
                }
            }
        }

        public void ResumeIndividualMsgBoxExecution()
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
            IndividualMsgBoxEventArgs individualMsgBoxArgs = new IndividualMsgBoxEventArgs();
            individualMsgBoxArgs.isNeedToCheckWorkItems = true;
            SendEvent(individualMsgBoxArgs);
        }

        public static IndividualMsgBoxEventPublisher Instance
        {
            get
            {
                // Creates the instance on first access; because it is shared, a flag cleared by
                // one caller affects all others.
                if (_instance == null) _instance = new IndividualMsgBoxEventPublisher();
                return _instance;
            }
        }       
    }
}
