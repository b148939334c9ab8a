using System;

namespace tbmgr.Service
{
    /// <summary>
    /// Result of a mail handed to the Outlook add-in: isSuccess tells whether the add-in reported
    /// the invitation sent.
    /// </summary>
    public class SentEmailEventArgs : EventArgs
    {
        public bool isSuccess = false;
    }

    /// <summary>
    /// Result of a mail sent through the outgoing server. explanation is the localized reason of a
    /// failure, param1 a link the server named (empty otherwise).
    /// </summary>
    public class EmailBySMTPEventArgs : EventArgs
    {
        public bool isSuccess = false;
        public Exception Error = null;
        public string explanation;
        public string param1;
    }

    /// <summary>
    /// Result of a test mail through the outgoing server; the fields mean what they mean in
    /// EmailBySMTPEventArgs.
    /// </summary>
    public class TestSMTPEventArgs : EventArgs
    {
        public bool isSuccess = false;
        public Exception Error = null;
        public string explanation;
        public string param1;
    }

    /// <summary>
    /// Asks the running send to stop; result is 0 for a cancel by the user.
    /// </summary>
    public class SMTPCancelEventArgs : EventArgs
    {
        public int result;
    }
}
