/*
 * COM declaration of a Redemption session, bound through its Guid and DispIds. Each Logon argument
 * is an optional VARIANT, so a caller passes only the ones it needs. Accounts and Profiles return
 * the session's mail accounts and profiles.
 */
namespace Redemption
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    /// <summary>
    /// Embedded Redemption session type; only Logon, Logoff, Accounts and Profiles are reachable.
    /// </summary>
    [TypeIdentifier, Guid("E54C5168-AA8C-405F-9C14-A4037302BD9D"), ComImport]
    public interface IRDOSession
    {
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall)]
        void Logon([Optional, In, MarshalAs(UnmanagedType.Struct)] object ProfileName, [MarshalAs(UnmanagedType.Struct), Optional, In] object Password, [Optional, MarshalAs(UnmanagedType.Struct), In] object ShowDialog, [Optional, In, MarshalAs(UnmanagedType.Struct)] object NewSession, [Optional, In, MarshalAs(UnmanagedType.Struct)] object ParentWindowHandle, [Optional, MarshalAs(UnmanagedType.Struct), In] object NoMail);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Logoff();
        [DispId(0x13)]
        RDOAccounts Accounts { [DispId(0x13), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(0x60020018)]
        RDOProfiles Profiles { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020018)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
