using System;
using System.Linq;

#if TBMGR
namespace tbmgr.Service
#else
namespace tcshext.Service
#endif
{
    /// <summary>
    /// One shared channel for outgoing mail server test results.
    /// </summary>
    public class TestSMTPEventPublisher
    {
        private static TestSMTPEventPublisher _instance;
        public delegate void TestSMTPEventDelegate(object from, TestSMTPEventArgs args);

        private TestSMTPEventDelegate testSMTPEvents;

        public event TestSMTPEventDelegate testSMTPEvent
        {
            // Both accessors take the instance lock so changes from several threads don't
            // overwrite each other.
            add { lock (this) { testSMTPEvents += value; } }
            remove { lock (this) { testSMTPEvents -= value; } }
        }

        public void SendEvent(TestSMTPEventArgs args)
        {
            // No subscribers means a null field, so sending then does nothing.
            if (testSMTPEvents != null)
            {
                testSMTPEvents(this, args);
            }
        }

        private TestSMTPEventPublisher()
        {
        }

        public void RemoveAllEvents()
        {
            if (testSMTPEvents != null)
            {
                Delegate[] eventDelegates = testSMTPEvents.GetInvocationList();

                if (eventDelegates != null)
                {
                    foreach (var del in eventDelegates)
                    {
                        if (del != null)
                        {
                            // Removing through the event reuses its lock; each pass drops one
                            // occurrence of the handler.
                            testSMTPEvent -= (TestSMTPEventDelegate)del;
                        }
                    }
                }
            }
        }

        //Singleton
        public static TestSMTPEventPublisher Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TestSMTPEventPublisher();
                }
                return _instance;
            }
        }
    }
}
