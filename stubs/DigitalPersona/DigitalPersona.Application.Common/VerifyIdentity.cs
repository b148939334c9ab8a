// Stands in for the identity SDK's verification dialog and fingerprint device
// (DigitalPersona.Application.Common.VerifyIdentity). Plain stand-in: no device and no dialog are
// present here, so no credential can be verified; authentication fails and identification finds
// nobody.
using System;

namespace DigitalPersona.Application.Common
{
    /// <summary>
    /// Asks the user for credentials and verifies them.
    /// </summary>
    public static class VerifyIdentity
    {
        /// <summary>
        /// Verifies the operation's user. With no device to read a credential from, the user
        /// stays unauthenticated and false is returned.
        /// </summary>
        public static bool Authenticate(IAuthenticationOperation operation, IntPtr parentWindow, string title, string description, ulong[] policy)
        {
            if (operation == null) throw new ArgumentNullException("operation");
            AuthenticationOperation known = DPFPApi.Find(operation.Handle);
            if (known == null) throw new ArgumentException("Unknown authentication operation.", "operation");
            known.IsAuthenticated = false;
            known.VerifiedCredentials = 0;
            return false;
        }

        /// <summary>
        /// Identifies the user at the device among the candidate users. With no device, nobody
        /// is identified and null is returned.
        /// </summary>
        public static IAuthenticationOperation Identify(IntPtr parentWindow, string title, string description, ulong[] policy, string userName)
        {
            return null;
        }
    }
}
