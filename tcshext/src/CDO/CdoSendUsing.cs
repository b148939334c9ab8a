/*
 * CDO send methods are numbered from 1, so zero, the default value, names no member.
 */
namespace CDO
{
    using System.Runtime.InteropServices;
    using System.Security;

    [TypeIdentifier("cd000000-8b95-11d1-82db-00c04fb1625d", "CDO.CdoSendUsing")]
    public enum CdoSendUsing
    {
        cdoSendUsingPickup = 1,
        cdoSendUsingPort = 2
    }
}
