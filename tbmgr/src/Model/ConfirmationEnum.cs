/*
 * How a new member is confirmed: automatically, manually, or after verification.
 */
namespace tbmgr.Model
{
    public enum ConfirmationEnum
    {
        ConfirmAutomatically,
        ConfirmManually,
        RequireVerification,
    }
}
