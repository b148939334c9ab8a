/*
 * Enumerations for the UI: a process outcome, which user control to show, and a password-strength
 * scale; no values are assigned, so members count from zero in source order.
 */
namespace tbmgr.Common
{
    public enum ProcessStatusEnum
    {
        Pending,
        Success,
        Fail
    }
    public enum UCNameEnum
    {
        None,
        
        Home,
        TBList,
        TBDetails,
        InvitedTBDetails,
        MemberList,
        MemberDetails,
        NewTB,
        NewTBCreated,
        WelcomeOutlook,
        Welcome,
        Gmail,
        SMTP,
        Settings,
        WelcomeSelection,
        Authentication

    }
    public enum PasswordStrengthEnum
    {
        Invalid,
        VeryWeak,
        Weak,
        Good,
        Strong,
        VeryStrong
    }
}
