namespace DPVerifyIdentity.ProSDK
{
    using System;
    using System.Linq;
    using DigitalPersona.Application.Common;

    /// <summary>
    /// This class provides "legacy" access to VerifyIdentity 4.x.
    /// Uses VerifyIdentity.Authenticate() to perform authentication;
    /// </summary>
    public sealed class AuthenticationDialog : VerifyIdentityDialog
    {
        /// <summary>
        /// Gets or sets the name of the user whose credentials are to be verified.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Ctor; initializes a new instance of the class;
        /// will set <see cref="UserName"/> to the current user's.
        /// </summary>
        public AuthenticationDialog()
        {
            UserName = System.Environment.UserDomainName + "\\" + System.Environment.UserName;
        }

        /// <summary>
        /// Ctor; initializes a new instance of the class
        /// with the explicitly specificed user name.
        /// </summary>
        public AuthenticationDialog(string userName)
        {
            // Nothing is checked here. A null or empty name is rejected only when ShowDialog,
            // SecretExists or ReadAdminAuthPolicy runs.
            UserName = userName;
        }

        /// <summary>
        /// Shows authentication dialog.
        /// </summary>
        /// <returns>
        /// True if authentication is successful, false otherwise.
        /// </returns>
        public override bool ShowDialog()
        {
            using (DPTraceTools.DPTraceSource traceSource = DPTraceTools.DPTraceSource.TraceHdr())
            {
                // This check sits outside the try, so the exception reaches the caller without
                // going through TraceError.
                if (String.IsNullOrEmpty(UserName)) throw new InvalidOperationException("The value of property \"UserName\" is not set.");
                try
                {
                    DPTraceTools.DPTraceSource.TraceMessage("UserName: {0}", UserName);
                    DPTraceTools.DPTraceSource.TraceMessage("AuthenticationPolicy: {0}", AuthenticationPolicy == null ? "null" : String.Join(", ", AuthenticationPolicy));

                    // The operation is kept in the protected property because
                    // ShowDialogWriteSecret and ShowDialogReadSecret use its Handle after this
                    // method returns true.
                    Operation = DPFPApi.CreateAuthentication(UserName, 3);
                    // A null policy is passed on as null. Otherwise a copy of the array is passed,
                    // so the callee cannot change the property's array.
                    bool result = VerifyIdentity.Authenticate(Operation,
                        ParentWindow,
                        Title,
                        Description,
                        AuthenticationPolicy == null ? null : AuthenticationPolicy.ToArray());
                    DPTraceTools.DPTraceSource.TraceMessage("VerifyIdentity.Authenticate(): {0}", result);
                    // On failure this is reset to zero, so a value from an earlier successful call
                    // does not remain.
                    AuthenticatedCredentials = result ? (ulong)Operation.VerifiedCredentials : 0;
                    DPTraceTools.DPTraceSource.TraceMessage("AuthenticatedCredentials: {0}", AuthenticatedCredentials);
                    return result;
                }
                catch (Exception e)
                {
                    DPTraceTools.DPTraceSource.TraceError(e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Determines whether a secret with the specified name exists.
        /// </summary>
        /// <param name="secretName">
        /// The secret name. 
        /// </param>
        /// <returns>
        /// True if the secret with the specified name exists; false otherwise.
        /// </returns>
        public bool SecretExists(String secretName)
        {
            using (DPTraceTools.DPTraceSource traceSource = DPTraceTools.DPTraceSource.TraceHdr())
            {
                // Argument and user name checks come before the try, so they throw instead of
                // being turned into false.
                if (secretName == null) throw new System.ArgumentNullException("secretName");
                if (String.IsNullOrEmpty(UserName)) throw new InvalidOperationException("The value of property \"UserName\" is not set.");
                try
                {
                    DPTraceTools.DPTraceSource.TraceMessage("UserName: {0}; SecretName: {1}", UserName, secretName);
                    bool result = DPFPApi.DoesSecretExist(UserName, 3, secretName);
                    DPTraceTools.DPTraceSource.TraceMessage("Result: {0}", result);
                    return result;
                }
                catch (Exception e)
                {
                    DPTraceTools.DPTraceSource.TraceError(e);
                    // Unlike the other methods, any failure in the lookup is logged and reported
                    // as false. A caller cannot tell "no such secret" from an error.
                    return false;
                }
            }
        }

        /// <summary>
        /// Gets the administrator-defined authentication policy.
        /// </summary>
        /// <returns>
        /// The administrator-defined authentication policy for the specified user.
        /// </returns>
        public override ulong[] ReadAdminAuthPolicy()
        {
            using (DPTraceTools.DPTraceSource traceSource = DPTraceTools.DPTraceSource.TraceHdr())
            {
                if (String.IsNullOrEmpty(UserName)) throw new InvalidOperationException("The value of property \"UserName\" is not set.");
                try
                {
                    DPTraceTools.DPTraceSource.TraceMessage("UserName: {0}", UserName);
                    // A separate operation is created only to read the policy. The Operation
                    // property is left as it is, so a later secret read or write is not affected.
                    IAuthenticationOperation operation = DPFPApi.CreateAuthentication(UserName, 3);
                    var result = operation.AuthenticationPolicy != null ? operation.AuthenticationPolicy.ToArray() : null;
                    DPTraceTools.DPTraceSource.TraceMessage("Result: {0}", result == null ? "null" : String.Join(", ", result));
                    return result;
                }
                catch (Exception e)
                {
                    DPTraceTools.DPTraceSource.TraceError(e);
                    throw;
                }
            }
        }
    }
}
