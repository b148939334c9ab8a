namespace DPVerifyIdentity.ProSDK
{
    /// <summary>
    /// The values of this enumeration are used as bit masks to supply the value of the tokens to which the
    /// identification operation is limited. The masks are passed to the operation via the
    /// <see cref="VerifyIdentityDialog.AuthenticationPolicy"/> property. The values are a subset of
    /// the DigitalPersona authentication framework. You can combine multiple enumerated constants by using
    /// a bitwise OR operation.
    /// </summary>
    public enum TokenTypes : int
    {
        /// <summary>Forbids the use of the password token.</summary>
        PASSWORD = 1,

        /// <summary>Forbids the use of the fingerprint token.</summary>
        FINGERPRINT = 2,

        /// <summary>Deprecated. Smart cards cannot be used in this forbidden mode.</summary>
        SMARTCARD = 4,

        /// <summary>Forbids the use of the facial recognition token.</summary>
        FACE = 8,

        /// <summary>Forbids the use of contactless tokens.</summary>
        CONTACTLESS = 32,

        /// <summary>Forbids the use of the PIN token.</summary>
        PIN = 128,

        /// <summary>Forbids the use of the bracelet token.</summary>
        PROXIMITY = 256,

        /// <summary>Forbids the use of the cellular phone token (a Bluetooth device).</summary>
        BLUETOOTH = 512,

        /// <summary>Forbids the use of the palm token.</summary>
        PALM = 1024,

        /// <summary>Forbids the use of the RSA token.</summary>
        RSA = 2048,
    }
}
