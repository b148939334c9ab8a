/*
 * COM type declaration for an ADO field whose default member, Value, is read and written as a
 * VARIANT through dispatch ID 0.
 */
namespace ADODB
{
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security;

    [ComImport, DefaultMember("Value"), TypeIdentifier, Guid("00000569-0000-0010-8000-00AA006D2EA4")]
    public interface Field : Field20, _ADO
    {
        object Value { [DispId(0)] [return: MarshalAs(UnmanagedType.Struct)] get; [DispId(0)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
    }
}
