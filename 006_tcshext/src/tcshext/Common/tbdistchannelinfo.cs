namespace tcshext.Common
{
    /// <summary>
    /// What one SMTP send needs: server, account, addresses, both bodies, the attachment and the
    /// invitation ids to report as sent. A struct, so assigning or passing it copies every field.
    /// </summary>
    public struct tbdistchannelinfo
    {
        public bool useSSL;
        public int port;
        public string hostName;
        public string userName;
        public string password;
        public string from;
        public string to;
        public string subject;
        public string htmlemailbody;
        public string textemailbody;
        public string fileContent;
        public string fileName;
        public bool isTestMail;
        public long invitationId;
        public long[] invitationIds;
    }
}
