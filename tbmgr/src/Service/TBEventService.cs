namespace tbmgr.Service
{
    /// <summary>
    /// Gathers the shared publishers so all their subscribers can be reached and dropped from one
    /// place. Each field holds that publisher's own singleton.
    /// </summary>
    public class TBEventService
    {
        private static TBEventService instance;
        public CommandLineEventPublisher commandLineEventPublisher;
        public HandshakeEventPublisher handShakeEventPublisher;
        public FolderRefreshEventPublisher folderRefreshEventPublisher;
        public WinAuthEventPublisher winAuthenticationEventPublisher;
        public IndividualMsgBoxEventPublisher individualMsgBoxEventPublisher;
        public LicensingUpdateEventPublisher licensingUpdateEventPublisher;
        public SentEmailEventPublisher sentEmailEventPublisher;
        public EmailBySMTPEventPublisher emailBySMTPEventPublisher;
        public TestSMTPEventPublisher testSMTPEventPublisher;
        public SMTPCancelEventPublisher smtpCancelEmailPublisher;
        public TBFolderUpdateEventPublisher tbFolderUpdateEventPublisher;

        private TBEventService()
        {
            commandLineEventPublisher = CommandLineEventPublisher.Instance;
            handShakeEventPublisher = HandshakeEventPublisher.Instance;
            folderRefreshEventPublisher = FolderRefreshEventPublisher.Instance;
            winAuthenticationEventPublisher = WinAuthEventPublisher.Instance;
            individualMsgBoxEventPublisher = IndividualMsgBoxEventPublisher.Instance;
            licensingUpdateEventPublisher = LicensingUpdateEventPublisher.Instance;
            sentEmailEventPublisher = SentEmailEventPublisher.Instance;
            emailBySMTPEventPublisher = EmailBySMTPEventPublisher.Instance;
            testSMTPEventPublisher = TestSMTPEventPublisher.Instance;
            smtpCancelEmailPublisher = SMTPCancelEventPublisher.Instance;
            tbFolderUpdateEventPublisher = TBFolderUpdateEventPublisher.Instance;
        }

        public static TBEventService Instance
        {
            get
            {
                // Built on first access; later calls return the same object.
                if (instance == null)
                {
                    instance = new TBEventService();
                }
                return instance;
            }
        }
    }
}
