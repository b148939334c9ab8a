/*
 * An off/on switch and ordered member stages; Pending and None share zero.
 */
namespace tbmgr.Model
{
    public enum AuthenticationEnum
    {
        Off,
        On
    }
    public enum MemberStatus
    {
        Pending = 0,
        None = 0,
        Invited = 1,
        Accepted = 2,
        Verified = 3,
        Confirmed = 4
    }
}
