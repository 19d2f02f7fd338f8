/*
 * Minimal COM declaration of Outlook's explorer collection. Its only member is Add, which creates
 * an Explorer for the given folder and display mode. DefaultMember and IEnumerable allow indexing
 * and enumeration.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    [ComImport, Guid("0006300A-0000-0000-C000-000000000046"), DefaultMember("Item"), TypeIdentifier]
    public interface _Explorers : IEnumerable
    {
        [DispId(0x5f)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        Explorer Add([In, MarshalAs(UnmanagedType.Struct)] object Folder, [In, Optional] OlFolderDisplayMode DisplayMode);
    }
}
