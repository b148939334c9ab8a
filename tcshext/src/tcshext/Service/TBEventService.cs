/*
 * Gathers the shared instances of five event publishers into one object, so callers can reach them
 * from one place and detach every handler at once. The constructor copies each publisher's
 * Instance into a public field. ClearOutAllEventsOnAllPublishers then calls RemoveAllEvents on
 * each field in turn.
 */
using static tcshext.Service.AutoConfirmEventPublisher;
using static tcshext.Service.SMTPCancelEventPublisher;
using static tcshext.Service.TBFolderUpdateEventPublisher;

namespace tcshext.Service
{
    public class TBEventService
    {
        private static TBEventService instance;
        public TestSMTPEventPublisher testSMTPEventPublisher;
        public EmailBySMTPEventPublisher emailBySMTPEventPublisher;
        public SMTPCancelEventPublisher smtpCancelEmailPublisher;
        public SentEmailEventPublisher sentEmailEventPublisher;
        public TBFolderUpdateEventPublisher tbFolderUpdateEventPublisher;

        private TBEventService()
        {
            testSMTPEventPublisher = TestSMTPEventPublisher.Instance;
            emailBySMTPEventPublisher = EmailBySMTPEventPublisher.Instance;
            smtpCancelEmailPublisher = SMTPCancelEventPublisher.Instance;
            sentEmailEventPublisher = SentEmailEventPublisher.Instance;
            tbFolderUpdateEventPublisher = TBFolderUpdateEventPublisher.Instance;
        
        }

        public static TBEventService Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TBEventService();
                }
                return instance;
            }
        }

        /// <summary>
        /// The auto-confirm publisher is not cleared here, because it has no RemoveAllEvents and
        /// this service does not hold it. If one call throws, the publishers after it keep their
        /// handlers.
        /// </summary>
        public void ClearOutAllEventsOnAllPublishers()
        {
            testSMTPEventPublisher.RemoveAllEvents();
            emailBySMTPEventPublisher.RemoveAllEvents();
            smtpCancelEmailPublisher.RemoveAllEvents();
            sentEmailEventPublisher.RemoveAllEvents();
            tbFolderUpdateEventPublisher.RemoveAllEvents();
        }
    }
}
