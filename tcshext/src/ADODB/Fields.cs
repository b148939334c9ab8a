/*
 * COM type declaration for an ADO field collection whose indexer takes a VARIANT key and returns a
 * Field; it also exposes Update at dispatch ID 5.
 */
namespace ADODB
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security;

    [ComImport, Guid("00000564-0000-0010-8000-00AA006D2EA4"), TypeIdentifier]
    public interface Fields : Fields20, Fields15, _Collection, IEnumerable
    {
        Field this[[In, MarshalAs(UnmanagedType.Struct)] object Index] { [DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(5)]
        void Update();
    }
}
