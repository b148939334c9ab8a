using System;

namespace tcshext.Service
{
    /// <summary>
    /// Result of an invitation-mail send, raised by SendEmailSMTP's completion callback. Fields,
    /// because the callback fills explanation and param1 as out arguments.
    /// </summary>
    public class EmailBySMTPEventArgs : EventArgs
    {
        public bool isSuccess;
        public Exception Error;
        public string explanation;
        public string param1;
    }

    /// <summary>
    /// Result of a test-mail send; param1 holds a link found in the server's answer, if any.
    /// </summary>
    public class TestSMTPEventArgs : EventArgs
    {
        public bool isSuccess;
        public Exception Error;
        public string explanation;
        public string param1;
    }

    public class SentEmailEventArgs : EventArgs
    {
        public bool isSuccess;
    }

    public class SMTPCancelEventArgs : EventArgs
    {
        public int result;
    }
}
