/*
 * Confirmation modes; the default value 0 is ConfirmAutomatically.
 */
namespace tcshext.Model
{
    public enum ConfirmationEnum : int
    {
        ConfirmAutomatically,
        ConfirmManually,
        RequireVerification
    }
}
