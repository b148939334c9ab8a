/*
 * Listing filter: every entry, owned entries only, or invited ones only.
 */
namespace tbmgr.Model
{
    
    public enum DisplayType
    {
        All,
        Owned,
        Invited
    }
}
