/*
 * Minimal COM declaration of Outlook's user-defined property collection. Add defines a property by
 * name and OlUserPropertyType, with an optional display format and formula. Find looks a property
 * up by name, and IEnumerable allows the properties to be enumerated.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System;
    using System.Collections;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    [ComImport, Guid("00063047-0000-0000-C000-000000000046"), TypeIdentifier, DefaultMember("Item")]
    public interface _UserDefinedProperties : IEnumerable
    {
        [DispId(0x66)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        UserDefinedProperty Add([In, MarshalAs(UnmanagedType.BStr)] string Name, [In] OlUserPropertyType Type, [In, Optional, MarshalAs(UnmanagedType.Struct)] object DisplayFormat, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Formula);
        /// <summary>
        /// In Outlook, Find returns nothing when the name is undefined, so callers can check for a
        /// property before calling Add.
        /// </summary>
        [DispId(0x67), System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        UserDefinedProperty Find([In, MarshalAs(UnmanagedType.BStr)] string Name);
    }
}
