/*
 * Why the license view opened: an upgrade click or a limited action.
 */
namespace tbmgr.ViewModel
{
    public enum LicenseViewReason
    {
        UserClickedUpgrade,
        AddTB,
        AddTBMember,
        AcceptInvitation,
    }
}
