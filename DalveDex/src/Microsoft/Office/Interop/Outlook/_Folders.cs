/*
 * Minimal COM declaration of an Outlook folder collection. Add creates a subfolder with the given
 * name and returns it as MAPIFolder. The optional Type VARIANT selects the kind of items the
 * folder holds.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    [ComImport, Guid("00063040-0000-0000-C000-000000000046"), DefaultMember("Item"), TypeIdentifier]
    public interface _Folders : IEnumerable
    {
        [DispId(0x5f)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        MAPIFolder Add([In, MarshalAs(UnmanagedType.BStr)] string Name, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Type);
    }
}
