using System;
using System.Linq;
using DigitalPersona.Application.Common;

namespace DPVerifyIdentity.ProSDK
{
    /// <summary>
    /// Displays the DigitalPersona authentication dialog box that allows tokenless identification from among
    /// multiple candidate users in all targeted user domains and sets the <see cref="AuthenticatedUserName"/>,
    /// <see cref="AuthenticatedCredentials"/>, and <see cref="IVerifyIdentityDialog.AuthenticationPolicy"/>
    /// properties on success. Sets <see cref="AuthenticatedUserName"/> and <see cref="AuthenticatedCredentials"/>
    /// to empty values on failure.
    /// </summary>
    public sealed class IdentificationDialog : VerifyIdentityDialog
    {
        private string _authenticatedUserName;
        private string _defaultUserName;

        /// <summary>Gets the name of the authenticated user or <see langword="null"/> if failed.</summary>
        public string AuthenticatedUserName
        {
            get { return _authenticatedUserName; }
            private set { _authenticatedUserName = value; }
        }

        /// <summary>
        /// Gets or sets the pre-selected user account to be displayed to the user in the
        /// <see cref="IdentificationDialog"/>. If the value is <see langword="null"/>, the current Windows logon
        /// account is used. If the value is not <see langword="null"/> but still invalid, that is, the account
        /// of the user is not found, the dialog will display a form providing an option to select a different user.
        /// If the user is selected from another domain, its value will be overwritten. Set this property prior
        /// to calling the <see cref="ShowDialog"/> method because it is read at this time.
        /// </summary>
        public string DefaultUserName
        {
            get { return _defaultUserName; }
            set { _defaultUserName = value; }
        }

        /// <summary>Initializes a new instance of <see cref="IdentificationDialog"/>.</summary>
        public IdentificationDialog()
        {
        }

        /// <summary>
        /// Displays the DigitalPersona identification dialog box in which the user can browse for or select a user
        /// account to tokenlessly identify. Sets the <see cref="AuthenticatedUserName"/>,
        /// <see cref="AuthenticatedCredentials"/>, and <see cref="IVerifyIdentityDialog.AuthenticationPolicy"/>
        /// properties on success. Sets the <see cref="AuthenticatedUserName"/> and
        /// <see cref="AuthenticatedCredentials"/> properties to <see langword="null"/> and 0 on failure,
        /// respectively.
        /// </summary>
        /// <returns>
        /// <see langword="true"/> if the user has been successfully identified among the candidate user accounts
        /// within the applicable user domains; otherwise, <see langword="false"/> in a case of failure or user
        /// cancellation.
        /// </returns>
        public override bool ShowDialog()
        {
            using var traceHdr = DPTraceTools.DPTraceSource.TraceHdr("ShowDialog");
            try
            {
                DPTraceTools.DPTraceSource.TraceMessage("DefaultUserName: {0}",
                    DefaultUserName ?? "null");
                // The format string has no placeholder, so the policy list passed after it may not
                // appear in the trace output.
                DPTraceTools.DPTraceSource.TraceMessage("AuthenticationPolicy:",
                    AuthenticationPolicy == null ? "null" : string.Join(", ", AuthenticationPolicy));

                string userName = DefaultUserName ?? Environment.UserDomainName + "\\" + Environment.UserName;

                Operation = VerifyIdentity.Identify(ParentWindow,
                    Title, Description, AuthenticationPolicy == null ? null : AuthenticationPolicy.ToArray(),
                    userName);

                // A null operation is the only failure signal here; cancellation and failed
                // identification both land in the else branch and return false.
                if (Operation != null)
                {
                    DPTraceTools.DPTraceSource.TraceMessage("Operation.Handle: {0}",
                        Operation.Handle);
                    DPTraceTools.DPTraceSource.TraceMessage("Operation.UserName: {0}",
                        Operation.UserName);
                    DPTraceTools.DPTraceSource.TraceMessage("Operation.IsAuthenticated: {0}",
                        Operation.IsAuthenticated);
                    DPTraceTools.DPTraceSource.TraceMessage("Operation.VerifiedCredentials: {0}",
                        Operation.VerifiedCredentials);

                    AuthenticatedUserName = Operation.UserName;
                    // Overwriting DefaultUserName with the identified account lets a later
                    // SecretExists or ReadAdminAuthPolicy call target the user who actually signed
                    // in, even when that user came from another domain.
                    DefaultUserName = Operation.UserName;
                    AuthenticatedCredentials = Operation.VerifiedCredentials;

                    return true;
                }
                else
                {
                    DPTraceTools.DPTraceSource.TraceMessage("Operation: null");
                    AuthenticatedUserName = null;
                    // Failure leaves the name null and the credentials 0, so callers can test
                    // either property without reading the return value.
                    AuthenticatedCredentials = 0;

                    return false;
                }
            }
            catch (Exception ex)
            {
                DPTraceTools.DPTraceSource.TraceError(ex);
                // Exceptions from the identification call are traced and rethrown, so a thrown
                // failure leaves the properties unchanged.
                throw;
            }
        }

        /// <summary>
        /// Checks whether a secret (such as a template or password) exists in the application data store for the
        /// user specified by the <see cref="DefaultUserName"/> property. Before calling this method, assign the
        /// user's value to the <see cref="DefaultUserName"/> property.
        /// </summary>
        /// <param name="secretName">The name of the secret to check.</param>
        /// <returns>
        /// <see langword="true"/> if the secret exists; otherwise, <see langword="false"/> when the secret does not
        /// exist in the store, the user is not found, the domain cannot be queried, or the logged-on user (service)
        /// has inadequate privileges to access the store.
        /// </returns>
        public bool SecretExists(string secretName)
        {
            using var traceHdr = DPTraceTools.DPTraceSource.TraceHdr("SecretExists");
            // Both preconditions are checked before the try block, so these exceptions reach the
            // caller instead of being turned into false.
            if (secretName == null)
                throw new ArgumentNullException(nameof(secretName));
            if (DefaultUserName == null)
                throw new InvalidOperationException($"The value of property " +
                    $"\"{nameof(DefaultUserName)}\" is not set.");

            try
            {
                DPTraceTools.DPTraceSource.TraceMessage("UserName: {0}; SecretName: {1}",
                    DefaultUserName, secretName);
                bool result = DigitalPersona.Application.Common.DPFPApi.DoesSecretExist(DefaultUserName,
                    3, secretName);
                DPTraceTools.DPTraceSource.TraceMessage("Result: {0}", result);

                return result;
            }
            catch (Exception ex)
            {
                // Any failure inside the store query is reported as false, which callers cannot
                // tell apart from an absent secret.
                DPTraceTools.DPTraceSource.TraceError(ex);

                return false;
            }
        }

        /// <summary>
        /// During the operation or after its completion, queries the local system and returns the authentication
        /// policy of the user specified by the <see cref="DefaultUserName"/> property. The call raises an
        /// exception in case of failure.
        /// </summary>
        /// <returns>The array of access policy values in the user's profile or <see langword="null"/> when the
        /// user is not found, group policies are not found, or the logged-on user (service) has inadequate
        /// privileges to access the store.</returns>
        public override ulong[] ReadAdminAuthPolicy()
        {
            using var traceHdr = DPTraceTools.DPTraceSource.TraceHdr("ReadAdminAuthPolicy");
            // Unlike SecretExists, an empty name is rejected here as well as null.
            if (string.IsNullOrEmpty(DefaultUserName))
                throw new InvalidOperationException($"The value of property " +
                    $"\"{nameof(DefaultUserName)}\" is not set.");

            try
            {
                DPTraceTools.DPTraceSource.TraceMessage("DefaultUserName: {0}", DefaultUserName ?? "null");
                var identOp = DigitalPersona.Application.Common.DPFPApi.CreateAuthentication(DefaultUserName,
                    3);
                // The policy is copied into a new array so the caller gets its own copy; a null
                // policy stays null.
                ulong[] result = identOp.AuthenticationPolicy == null ? null : identOp.AuthenticationPolicy.ToArray();
                // As above, the result list is passed without a placeholder in the format string.
                DPTraceTools.DPTraceSource.TraceMessage("Result:", result == null ? "null" :
                    string.Join(", ", result));

                return result;
            }
            catch (Exception ex)
            {
                DPTraceTools.DPTraceSource.TraceError(ex);
                // Unlike SecretExists, failures here are rethrown rather than mapped to a default
                // result.
                throw;
            }
        }
    }
}
