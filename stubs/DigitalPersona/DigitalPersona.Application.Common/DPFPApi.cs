// Stands in for the identity SDK's sign-in service (DigitalPersona.Application.Common.DPFPApi):
// creates authentication operations and keeps the users' secrets. Plain stand-in: the secrets are
// kept in memory for the life of the process, and no administrator policy is set.
using System;
using System.Collections.Generic;
using System.Threading;

namespace DigitalPersona.Application.Common
{
    /// <summary>
    /// Creates authentication operations and reads and writes the secrets of a user. A secret is
    /// read, written or deleted only through an operation that has been authenticated.
    /// </summary>
    public static class DPFPApi
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<IntPtr, AuthenticationOperation> _operations = new Dictionary<IntPtr, AuthenticationOperation>();
        private static readonly Dictionary<string, string> _secrets = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static long _lastHandle;

        /// <summary>
        /// Starts an authentication of the user; nothing is verified until
        /// <see cref="VerifyIdentity.Authenticate"/> runs with it.
        /// </summary>
        public static IAuthenticationOperation CreateAuthentication(string userName, int mode)
        {
            if (string.IsNullOrEmpty(userName)) throw new ArgumentNullException("userName");
            AuthenticationOperation operation = new AuthenticationOperation(new IntPtr(Interlocked.Increment(ref _lastHandle)), userName);
            lock (_lock)
            {
                _operations[operation.Handle] = operation;
            }
            return operation;
        }

        public static bool DoesSecretExist(string userName, int mode, string secretName)
        {
            lock (_lock)
            {
                return _secrets.ContainsKey(SecretKey(userName, secretName));
            }
        }

        public static void WriteSecretContent(IntPtr handle, string secretName, string secret)
        {
            lock (_lock)
            {
                _secrets[SecretKey(AuthenticatedUser(handle), secretName)] = secret;
            }
        }

        public static void DeleteSecret(IntPtr handle, string secretName)
        {
            lock (_lock)
            {
                _secrets.Remove(SecretKey(AuthenticatedUser(handle), secretName));
            }
        }

        /// <summary>
        /// Returns the secret's content; a secret that was never written gives an exception.
        /// </summary>
        public static string ReadSecretContent(IntPtr handle, string secretName)
        {
            lock (_lock)
            {
                string secret;
                if (!_secrets.TryGetValue(SecretKey(AuthenticatedUser(handle), secretName), out secret))
                    throw new KeyNotFoundException("The secret \"" + secretName + "\" does not exist.");
                return secret;
            }
        }

        /// <summary>
        /// Looks up an operation by its handle; null when the handle is unknown.
        /// </summary>
        internal static AuthenticationOperation Find(IntPtr handle)
        {
            lock (_lock)
            {
                AuthenticationOperation operation;
                return _operations.TryGetValue(handle, out operation) ? operation : null;
            }
        }

        private static string AuthenticatedUser(IntPtr handle)
        {
            AuthenticationOperation operation = Find(handle);
            if (operation == null) throw new ArgumentException("Unknown authentication handle.", "handle");
            if (!operation.IsAuthenticated) throw new UnauthorizedAccessException("The user \"" + operation.UserName + "\" is not authenticated.");
            return operation.UserName;
        }

        private static string SecretKey(string userName, string secretName)
        {
            if (secretName == null) throw new ArgumentNullException("secretName");
            return userName + "\n" + secretName;
        }
    }

    /// <summary>
    /// The operation that <see cref="DPFPApi.CreateAuthentication"/> hands out.
    /// </summary>
    internal sealed class AuthenticationOperation : IAuthenticationOperation
    {
        public AuthenticationOperation(IntPtr handle, string userName)
        {
            Handle = handle;
            UserName = userName;
        }

        public IntPtr Handle { get; private set; }
        public string UserName { get; private set; }
        public bool IsAuthenticated { get; internal set; }
        public ulong VerifiedCredentials { get; internal set; }
        public IEnumerable<ulong> AuthenticationPolicy { get { return null; } }
    }
}
