/*
 * COM type declaration for a CDO message body part that exposes its transfer encoding, media type
 * and character set as BSTR strings, read and written through dispatch IDs 0xc9, 0xca and 0xcc.
 */
namespace CDO
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;

    [ComImport, TypeIdentifier, Guid("CD000021-8B95-11D1-82DB-00C04FB1625D")]
    public interface IBodyPart
    {
        string ContentTransferEncoding { [DispId(0xc9)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0xc9)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        string ContentMediaType { [DispId(0xca)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0xca)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        string Charset { [DispId(0xcc)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0xcc)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

    }
}
