/*
 * Holds one lazily created publisher whose event carries CommandLineEventArgs.
 * ResumeCommandLineExecution is the usual path: unless isResumeExecution has been cleared, it
 * passes two names to WinIdle.SetRestoreWin while a main window exists, then raises the event with
 * isNeedToCheckWorkItems set. Handlers run synchronously inside SendEvent, and RemoveAllEvents
 * detaches all of them.
 */
using System;
using System.Windows;

namespace tbmgr.Service
{
    public class CommandLineEventArgs : EventArgs
    {
        public bool isNeedToCheckWorkItems = false;
        /// <summary>
        /// ResumeCommandLineExecution sets only the flag, so events it raises carry workItemId 0.
        /// </summary>
        public long workItemId = 0;
    }

    public class CommandLineEventPublisher
    {
        private static CommandLineEventPublisher _instance;

        // The event
        public delegate void CommandLineEventDelegate(object from, CommandLineEventArgs args);
        public event CommandLineEventDelegate commandLineEvent;

        /// <summary>
        /// True from construction; once something sets it false, ResumeCommandLineExecution returns
        /// immediately and raises nothing.
        /// </summary>
        public bool isResumeExecution;

        // Raise the event
        public  void SendEvent(CommandLineEventArgs args)
        {
            if (commandLineEvent != null)
                commandLineEvent(this, args);
        }

        private CommandLineEventPublisher() 
        {
            isResumeExecution = true;
        }

        public void RemoveAllEvents()
        {
            if (commandLineEvent != null)
            {
                // GetInvocationList returns a separate array, so removing each handler while
                // looping over it is allowed; after the last removal the event is null again.
                var delegateInvocationList = commandLineEvent.GetInvocationList();
                if (delegateInvocationList != null)
                {
                    foreach (var d in delegateInvocationList)
                    {
                        if (d != null)
                        {
                            commandLineEvent -= (CommandLineEventDelegate)d;
                        }
                    }
                }
            }
        }

        public void ResumeCommandLineExecution()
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
            CommandLineEventArgs commandLineArgs = new CommandLineEventArgs();
            commandLineArgs.isNeedToCheckWorkItems = true;
            SendEvent(commandLineArgs);
        }

        public static CommandLineEventPublisher Instance
        {
            get
            {
                // Created on first read; the private constructor makes this the only source of an
                // instance.
                if (_instance == null) _instance = new CommandLineEventPublisher();
                return _instance;
            }
        }       
    }
}
