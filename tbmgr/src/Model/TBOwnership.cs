/*
 * Who owns a TB: unknown (the zero default), me, or others.
 */
namespace tbmgr.Model 
{
    public enum TBOwnership
    {
        TBOWNER_UNKNOWN,
        TBOWNER_ME,
        TBOWNER_OTHERS
    };
}
