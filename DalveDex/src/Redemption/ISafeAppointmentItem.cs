/*
 * Redemption wrapper around an appointment. The Outlook item to wrap is assigned through Item, and
 * SaveAs writes it to a path, with an optional format given in Type. It extends _ISafeItem.
 */
namespace Redemption
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    [Guid("35EFAD55-134A-47BF-912A-44A9D9FD556F"), TypeIdentifier, ComImport]
    public interface ISafeAppointmentItem : _ISafeItem
    {
        [DispId(0xbadbae)]
        object Item { [DispId(0xbadbae), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.IDispatch)] get; [param: In, MarshalAs(UnmanagedType.IDispatch)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0xbadbae)] set; }

        [DispId(0xf051), MethodImpl(MethodImplOptions.InternalCall)]
        void SaveAs([In, MarshalAs(UnmanagedType.BStr)] string Path, [MarshalAs(UnmanagedType.Struct), Optional, In] object Type);
    }
}
