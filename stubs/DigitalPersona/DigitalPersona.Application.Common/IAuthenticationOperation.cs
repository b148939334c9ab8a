// Stands in for the identity SDK's authentication operation (DigitalPersona.Application.Common):
// one sign-in attempt for one user, as DPVerifyIdentity.ProSDK reads it.
using System;
using System.Collections.Generic;

namespace DigitalPersona.Application.Common
{
    /// <summary>
    /// One authentication of one user. The handle names the operation in the secret calls of
    /// <see cref="DPFPApi"/>.
    /// </summary>
    public interface IAuthenticationOperation
    {
        IntPtr Handle { get; }
        string UserName { get; }
        bool IsAuthenticated { get; }
        /// <summary>The credential type flags used by a successful authentication; 0 otherwise.</summary>
        ulong VerifiedCredentials { get; }
        /// <summary>The administrator's policy: the credential combinations allowed; null if none is set.</summary>
        IEnumerable<ulong> AuthenticationPolicy { get; }
    }
}
