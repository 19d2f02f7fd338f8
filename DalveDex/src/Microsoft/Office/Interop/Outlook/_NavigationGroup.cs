/*
 * Minimal COM declaration of a navigation pane group in Outlook. Its Name can be read and written,
 * and NavigationFolders returns the folders listed in the group. Binding goes through the DispIds,
 * so they must match Outlook's.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    [Guid("000630F0-0000-0000-C000-000000000046"), TypeIdentifier, ComImport]
    public interface _NavigationGroup
    {
        [DispId(0xfbc1)]
        NavigationFolders NavigationFolders { [DispId(0xfbc1), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(0x2102)]
        string Name { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x2102)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x2102)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
    }
}
