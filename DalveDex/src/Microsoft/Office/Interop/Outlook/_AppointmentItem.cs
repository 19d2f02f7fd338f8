/*
 * COM declaration of an Outlook appointment that covers only a subset of its members: creation and
 * modification times, subject, start, the reminder flag and user properties, plus save, save-as,
 * move and delete. Calls bind through the DispId values, so each one must match Outlook's type
 * library. The Guid and TypeIdentifier let the runtime treat this interface as equivalent to the
 * full interface that has the same Guid.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    [ComImport, Guid("00063033-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface _AppointmentItem
    {
        [DispId(0x3007)]
        DateTime CreationTime { [DispId(0x3007), MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(0x3008)]
        DateTime LastModificationTime { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3008)] get; }
        [DispId(0x37)]
        string Subject { [DispId(0x37), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x37)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(0xf816)]
        UserProperties UserProperties { [DispId(0xf816), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [MethodImpl(MethodImplOptions.InternalCall), DispId(0xf04a)]
        void Delete();
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [DispId(0xf034), MethodImpl(MethodImplOptions.InternalCall)]
        dynamic Move([In, MarshalAs(UnmanagedType.Interface)] MAPIFolder DestFldr);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0xf048)]
        void Save();
        /// <summary>
        /// Type is an optional VARIANT; if it is left out, Outlook chooses the format.
        /// </summary>
        [DispId(0xf051), MethodImpl(MethodImplOptions.InternalCall)]
        void SaveAs([In, MarshalAs(UnmanagedType.BStr)] string Path, [Optional, MarshalAs(UnmanagedType.Struct), In] object Type);
        [DispId(0x8503)]
        bool ReminderSet { [DispId(0x8503), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(0x8503), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        [DispId(0x820d)]
        DateTime Start { [DispId(0x820d), MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x820d)] [param: In] set; }
    }
}
