/*
 * One outgoing mail request: host, port, SSL/TLS flags, login, addresses, subject, bodies,
 * attachment and invitation ids; as a struct it is copied on assignment.
 */
namespace tbmgr.Common
{
    public struct tbdistchannelinfo
    {
        public bool useSSL;
        public bool useTLS;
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
