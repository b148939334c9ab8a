/*
 * CDO authentication modes with implicit values 0 (anonymous), 1 (basic) and 2 (NTLM).
 */
namespace CDO
{
    using System.Runtime.InteropServices;
    using System.Security;

    [TypeIdentifier("cd000000-8b95-11d1-82db-00c04fb1625d", "CDO.CdoProtocolsAuthentication")]
    public enum CdoProtocolsAuthentication
    {
        cdoAnonymous,
        cdoBasic,
        cdoNTLM
    }
}
