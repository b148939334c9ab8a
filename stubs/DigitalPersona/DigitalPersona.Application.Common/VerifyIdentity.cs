// Stands in for the identity SDK's verification dialog and fingerprint device
// (DigitalPersona.Application.Common.VerifyIdentity). Plain stand-in: no dialog is shown and no
// device is read; the user signed in to this machine counts as the one whose fingerprint was read.
// So that user (by name or DOMAIN\name) is authenticated and identified, and any other user is
// refused.
using System;

namespace DigitalPersona.Application.Common
{
    /// <summary>
    /// Asks the user for credentials and verifies them.
    /// </summary>
    public static class VerifyIdentity
    {
        /// <summary>The fingerprint credential flag, the one the signed-in user is verified with.</summary>
        private const ulong Fingerprint = 2;

        /// <summary>
        /// Verifies the operation's user: true for the user signed in to this machine, false for
        /// any other.
        /// </summary>
        public static bool Authenticate(IAuthenticationOperation operation, IntPtr parentWindow, string title, string description, ulong[] policy)
        {
            if (operation == null) throw new ArgumentNullException("operation");
            AuthenticationOperation known = DPFPApi.Find(operation.Handle);
            if (known == null) throw new ArgumentException("Unknown authentication operation.", "operation");
            known.IsAuthenticated = String.Equals(known.UserName, Environment.UserName, StringComparison.OrdinalIgnoreCase)
                || String.Equals(known.UserName, Environment.UserDomainName + "\\" + Environment.UserName, StringComparison.OrdinalIgnoreCase);
            known.VerifiedCredentials = known.IsAuthenticated ? Fingerprint : 0;
            return known.IsAuthenticated;
        }

        /// <summary>
        /// Identifies the user at the device among the candidate users: the user signed in to this
        /// machine, as DOMAIN\name, with an authenticated operation.
        /// </summary>
        public static IAuthenticationOperation Identify(IntPtr parentWindow, string title, string description, ulong[] policy, string userName)
        {
            IAuthenticationOperation operation = DPFPApi.CreateAuthentication(Environment.UserDomainName + "\\" + Environment.UserName, 3);
            Authenticate(operation, parentWindow, title, description, policy);
            return operation;
        }
    }
}
