/*
 * COM type declaration for a CDO message. The sender, recipient, subject and text or HTML body are
 * plain BSTR string properties, and a Configuration object is attached as an interface pointer.
 * Attachments come back as IBodyPart objects, and Send takes no arguments, so it works only from
 * the state already set on the message.
 */
namespace CDO
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security;

    [ComImport, TypeIdentifier, Guid("CD000020-8B95-11D1-82DB-00C04FB1625D")]
    public interface IMessage
    {
        string From { [DispId(0x6a)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0x6a)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        string Subject { [DispId(120)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(120)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        string To { [DispId(0x79)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0x79)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        string TextBody { [DispId(0x7b)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0x7b)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        string HTMLBody { [DispId(0x7c)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0x7c)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// Settings object carried with the message; it is passed in both directions as a COM
        /// interface pointer rather than a VARIANT.
        /// </summary>
        Configuration Configuration { [DispId(0x7f)] [return: MarshalAs(UnmanagedType.Interface)] get; [DispId(0x7f)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }
        /// <summary>
        /// TextBodyPart, HTMLBodyPart and BodyPart are get-only, so callers change the returned
        /// IBodyPart objects instead of replacing them.
        /// </summary>
        IBodyPart TextBodyPart { [DispId(130)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        IBodyPart HTMLBodyPart { [DispId(0x83)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        IBodyPart BodyPart { [DispId(0x84)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        /// <summary>
        /// Returns the IBodyPart created for the attachment; UserName and Password are marked
        /// optional, so callers may leave them out.
        /// </summary>
        [DispId(0x97)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IBodyPart AddAttachment([In, MarshalAs(UnmanagedType.BStr)] string URL, [In, Optional, MarshalAs(UnmanagedType.BStr)] string UserName, [In, Optional, MarshalAs(UnmanagedType.BStr)] string Password);
        /// <summary>
        /// Takes no arguments; everything sent comes from the properties set on the message before
        /// the call.
        /// </summary>
        [DispId(0x9e)]
        void Send();
    }
}
