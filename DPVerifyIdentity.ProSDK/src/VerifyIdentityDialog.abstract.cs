namespace DPVerifyIdentity.ProSDK
{
    using System;
    using System.Reflection;
    using System.Linq;
    using Microsoft.Win32;
    using DigitalPersona.Application.Common;

    /// <summary>
    /// This class provides "legacy" access to VerifyIdentity 4.x.
    /// Uses VerifyIdentity.Authenticate() to perform authentication;
    /// </summary>
    public abstract class VerifyIdentityDialog
    {
        /// <summary>
        /// This is set once by the static constructor. Null means the resolver was never
        /// registered.
        /// </summary>
        static string appPath;

        /// <summary>
        /// Any failure here, such as denied registry access, is swallowed and leaves appPath null.
        /// If a static constructor throws, the type becomes unusable through
        /// TypeInitializationException.
        /// </summary>
        static VerifyIdentityDialog()
        {
            try
            {
                // Initialize static field and subscribe to AppDomain's AssemblyResolve.
                // It is needed to find requested assemblies in the application's binary directory.
                using (RegistryKey localMachine = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\DigitalPersona\Applications", false))
                {
                    // OpenSubKey returns null when the key is missing. The "as string" cast yields
                    // null for a missing value or a value that is not a string.
                    if (localMachine != null)
                        appPath = localMachine.GetValue("BinDir", null) as string;
                }
                // The resolver is registered only when a directory is known, so every later lookup
                // has a base path.
                if (appPath != null)
                    AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(VerifyIdentityDialogAssemblyResolve);
            }
            catch
            {
            }
        }

        static Assembly VerifyIdentityDialogAssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (appPath == null) return null;
            try
            {
                AssemblyName requestedAssemblyName = new AssemblyName(args.Name);
                string fileName = requestedAssemblyName.Name + ".dll";
                string filePath = System.IO.Path.Combine(appPath, fileName);
                if (System.IO.File.Exists(filePath))
                {
                    Assembly[] appAssemblies = AppDomain.CurrentDomain.GetAssemblies();
                    // If a file at that exact path is already loaded, it is not loaded again. The
                    // already loaded assembly is returned instead.
                    Assembly loadedAssembly = appAssemblies.FirstOrDefault(p => p.Location == filePath);
                    return loadedAssembly ?? Assembly.LoadFrom(filePath);
                }
            }
            catch
            {
            }
            // Null lets other handlers or the runtime handle the failure. Exceptions are swallowed
            // because one thrown from AssemblyResolve would surface inside an unrelated load.
            return null;
        }

        /// <summary>
        /// Gets or sets the title message to appear in the authentication 
        /// or enrollment dialog box. 
        /// </summary>
        /// <remarks>
        /// If no title is specified, the current application name will be used.
        /// The value, if set, is used for card memo when providing "Write Secret" funcionality.
        /// </remarks>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the instruction message to appear in the authentication 
        /// or enrollment dialog box. 
        /// </summary>
        /// <remarks>
        /// If no description is provided, the system-defined description will be used.
        /// </remarks>
        public string Description { get; set; }

        /// <summary>
        /// Gets the credentials used to authenticate the user.
        /// </summary>
        /// <returns>
        /// The credential type flags or zero if no credencials were used to authenticate the user.
        /// </returns>
        /// <remarks>
        /// Call this method after invoking the ShowDialog method to determine the credentials 
        /// used for authentication.
        /// </remarks>
        public ulong AuthenticatedCredentials { get; protected set; }

        /// <summary>
        /// Gets or sets the owner window handle.
        /// </summary>
        public IntPtr ParentWindow { get; set; }

        /// <summary>
        /// Gets or sets authentication policy to be used for silent verification. 
        /// </summary>
        /// <remarks>
        /// This array is a copy of selected elements of the administration authentication policy.
        /// Elements of the policy specify combinations of credential types that may be used 
        /// interchangeably to authenticate a user.
        /// For example, suppose the administrator-defined policy contains the following groups: 
        /// {Fingerprint}, {Smart Card and Password}, and {Smart Card and Fingerprint}. You could 
        /// set the value of the AuthenticationPolicy property to {{Fingerprint}} to force the user 
        /// to authenticate with a fingerprint; to {{Smart Card and Password}} to force the user 
        /// to insert a smart card (and to specify a smart card password in cases where the card is 
        /// password-protected); and to {{Smart Card and Fingerprint}} to force the user 
        /// to insert a smart card and to scan a fingerprint. 
        /// </remarks>
        public ulong[] AuthenticationPolicy { get; set; }

        /// <summary>
        /// Gets the authentication operation.
        /// </summary>
        protected IAuthenticationOperation Operation { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="VerifyIdentityDialog" /> class.
        /// </summary>
        internal VerifyIdentityDialog()
        {
        }

        /// <summary>
        /// Shows the authentication dialog box and writes a secret to smart card upon successful authentication.
        /// </summary>
        /// <param name="secretName">Secret name.</param>
        /// <param name="secret">Secret contents; may be null, in this case existing secret (if any) will be deleted.</param>
        /// <returns>True if authentication has been successful and the secret written or deleted; false otherwise.</returns>
        public bool ShowDialogWriteSecret(string secretName, string secret)
        {
            using (DPTraceTools.DPTraceSource traceSource = DPTraceTools.DPTraceSource.TraceHdr())
            {
                // A null name is rejected before the user is prompted.
                if (secretName == null) throw new System.ArgumentNullException("secretName");
                try
                {
                    // ShowDialog must run first so that Operation belongs to this run. If
                    // authentication fails, Operation is not examined. The null check covers
                    // derived classes that do not set Operation.
                    if (ShowDialog() && Operation != null)
                    {
                        DPTraceTools.DPTraceSource.TraceMessage("ShowDialog(): True");
                        DPTraceTools.DPTraceSource.TraceMessage("Operation.Handle: {0}", Operation.Handle);
                        DPTraceTools.DPTraceSource.TraceMessage("Operation.UserName: {0}", Operation.UserName);
                        DPTraceTools.DPTraceSource.TraceMessage("Operation.IsAuthenticated: {0}", Operation.IsAuthenticated);
                        DPTraceTools.DPTraceSource.TraceMessage("Operation.VerifiedCredentials: {0}", Operation.VerifiedCredentials);

                        // A null secret means delete. Both calls use the handle of the operation
                        // that was just authenticated.
                        if (secret != null)
                            DPFPApi.WriteSecretContent(Operation.Handle, secretName, secret);
                        else
                            DPFPApi.DeleteSecret(Operation.Handle, secretName);

                        // True is returned once the write or delete call returns. Errors from
                        // those calls reach the caller as exceptions, not as false.
                        return true;

                    }
                    DPTraceTools.DPTraceSource.TraceMessage("Operation: {0}", Operation == null ? "null" : "not null");
                    // False covers both failed authentication and a missing Operation.
                    return false;
                }
                catch (Exception e)
                {
                    DPTraceTools.DPTraceSource.TraceError(e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Shows the authentication dialog box and reads a secret from smart card upon successful authentication.
        /// </summary>
        /// <param name="secretName">Secret name.</param>
        /// <param name="secret">Receives the secret contents; null if authentication has not been successful.</param>
        /// <returns>True if authentication has been successful and the secret successfully read; false otherwise.</returns>
        public bool ShowDialogReadSecret(string secretName, out string secret)
        {
            using (DPTraceTools.DPTraceSource traceSource = DPTraceTools.DPTraceSource.TraceHdr())
            {
                // A null name is rejected before the user is prompted.
                if (secretName == null) throw new System.ArgumentNullException("secretName");
                try
                {
                    if (ShowDialog() && Operation != null)
                    {
                        DPTraceTools.DPTraceSource.TraceMessage("ShowDialog(): True");
                        DPTraceTools.DPTraceSource.TraceMessage("Operation.Handle: {0}", Operation.Handle);
                        DPTraceTools.DPTraceSource.TraceMessage("Operation.UserName: {0}", Operation.UserName);
                        DPTraceTools.DPTraceSource.TraceMessage("Operation.IsAuthenticated: {0}", Operation.IsAuthenticated);
                        DPTraceTools.DPTraceSource.TraceMessage("Operation.VerifiedCredentials: {0}", Operation.VerifiedCredentials);
                        // True is returned once this call returns, whatever content it yields.
                        secret = DPFPApi.ReadSecretContent(Operation.Handle, secretName);
                        return true;
                    }
                    DPTraceTools.DPTraceSource.TraceMessage("ShowDialog(): False");
                    DPTraceTools.DPTraceSource.TraceMessage("Operation: {0}", Operation == null ? "null" : "not null");
                    // The out parameter must be assigned on every normal return. Null here marks
                    // an authentication that did not succeed.
                    secret = null;
                    return false;
                }
                catch (Exception e)
                {
                    DPTraceTools.DPTraceSource.TraceError(e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Shows authentication dialog and returns true if authentication was successful.
        /// </summary>
        public abstract bool ShowDialog();

        /// <summary>
        /// Reads administrator-defined authentication policy.
        /// </summary>
        /// <returns>The administrator-defined authentication policy for the specified user.</returns>
        public abstract ulong[] ReadAdminAuthPolicy();
    }
}
