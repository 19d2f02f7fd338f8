/*
 * Declares part of Outlook's COM object model as embedded interop types. Each interface carries
 * ComImport, a Guid and TypeIdentifier, so the runtime matches it to Outlook's type by identity.
 * Each enum carries TypeIdentifier naming the Outlook enum it stands for. Members are bound by
 * DispId and have no managed bodies, so every call goes through COM. Strings are marshalled as
 * BSTR, objects as VARIANT, and returned objects as interface or IDispatch pointers.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	/// <summary>
	/// An attachment's display name, which can be read and set, and SaveAsFile, which has Outlook
	/// write the attachment to the given path.
	/// </summary>
	[ComImport, Guid("00063007-0000-0000-C000-000000000046"), TypeIdentifier]
	public interface Attachment
	{
		[DispId(12289)]
		string DisplayName
		{
			// InternalCall with MethodCodeType.Runtime marks the accessor as carried out by the
			// runtime's COM layer, so there is no managed body to edit.
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(12289)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(12289)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(104)]
		void SaveAsFile([In][MarshalAs(UnmanagedType.BStr)] string Path);
	}
	/// <summary>
	/// Enum values reach Outlook as plain integers, so a member's position fixes its value. Here
	/// olFolderDisplayNormal is 0, olFolderDisplayFolderOnly 1 and olFolderDisplayNoNavigation 2.
	/// Inserting or reordering members changes what Outlook receives.
	/// </summary>
	[TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlFolderDisplayMode")]
	public enum OlFolderDisplayMode
	{
		olFolderDisplayNormal,
		olFolderDisplayFolderOnly,
		olFolderDisplayNoNavigation
	}

	/// <summary>
	/// olMailItem is 0, olAppointmentItem 1 and olContactItem 2. CreateItem takes this type, so the
	/// number decides what kind of item Outlook creates.
	/// </summary>
	[TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlItemType")]
	public enum OlItemType
	{
		olMailItem,
		olAppointmentItem,
		olContactItem,
		olTaskItem,
		olJournalItem,
		olNoteItem,
		olPostItem,
		olDistributionListItem
	}
	[TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlNavigationModuleType")]
	public enum OlNavigationModuleType
	{
		olModuleMail,
		olModuleCalendar,
		olModuleContacts,
		olModuleTasks,
		olModuleJournal,
		olModuleNotes,
		olModuleFolderList,
		olModuleShortcuts
	}

	[TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlSaveAsType")]
	public enum OlSaveAsType
	{
		olTXT,
		olRTF,
		olTemplate,
		olMSG,
		olDoc,
		olHTML,
		olVCard,
		olVCal,
		olICal,
		olMSGUnicode,
		olMHTML
	}

	[TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlStoreType")]
	public enum OlStoreType
	{
		/// <summary>
		/// Counting starts at 1 here, so olStoreUnicode is 2 and olStoreANSI 3.
		/// </summary>
		olStoreDefault = 1,
		olStoreUnicode,
		olStoreANSI
	}

	/// <summary>
	/// Explicit and implicit values are mixed. Each unassigned member is one more than the member
	/// before it. So olOutlookInternal is 0, olYesNo 6 and olDuration 7 after olDateTime = 5,
	/// olPercent 12 after olKeywords = 11, and olCombination through olSmartFrom run from 19 to 22
	/// after olFormula = 18.
	/// </summary>
	[TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlUserPropertyType")]
	public enum OlUserPropertyType
	{
		olOutlookInternal,
		olText = 1,
		olNumber = 3,
		olDateTime = 5,
		olYesNo,
		olDuration,
		olKeywords = 11,
		olPercent,
		olCurrency = 14,
		olFormula = 18,
		olCombination,
		olInteger,
		olEnumeration,
		olSmartFrom
	}
	/// <summary>
	/// An enumerable collection of an item's custom fields. Add creates a field of the given
	/// OlUserPropertyType, and Find looks one up by name. Both return a UserProperty.
	/// </summary>
	[ComImport, DefaultMember("Item"), TypeIdentifier, Guid("0006303D-0000-0000-C000-000000000046")]
	public interface UserProperties : IEnumerable
	{
		/// <summary>
		/// The two trailing object parameters are marshalled as VARIANTs and marked Optional, so C#
		/// callers may leave them out.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(102)][return: MarshalAs(UnmanagedType.Interface)]
		UserProperty Add([In][MarshalAs(UnmanagedType.BStr)] string Name, [In] OlUserPropertyType Type, [In][Optional][MarshalAs(UnmanagedType.Struct)] object AddToFolderFields, [In][Optional][MarshalAs(UnmanagedType.Struct)] object DisplayFormat);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(103)][return: MarshalAs(UnmanagedType.Interface)]
		UserProperty Find([In][MarshalAs(UnmanagedType.BStr)] string Name, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Custom);
	}
	[ComImport, Guid("00063042-0000-0000-C000-000000000046"), TypeIdentifier, DefaultMember("Value")]
	public interface UserProperty
	{
		/// <summary>
		/// DispId 0 is the COM default-value member, which matches DefaultMember("Value"). It is
		/// typed dynamic because the VARIANT's runtime type follows the property's type.
		/// </summary>
		[DispId(0)]
		dynamic Value
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0)][return: MarshalAs(UnmanagedType.Struct)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0)]
			[param: In]
			[param: MarshalAs(UnmanagedType.Struct)]
			set;
		}

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(108)]
		void Delete();
	}
	/// <summary>
	/// A folder with its default item type, subfolders, items, a settable name, a read-only EntryID
	/// and its user-defined properties. Delete and Display act on the folder in Outlook.
	/// </summary>
	[ComImport, Guid("00063006-0000-0000-C000-000000000046"), TypeIdentifier]
	public interface MAPIFolder
	{
		[DispId(12550)]
		OlItemType DefaultItemType
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(12550)]
			get;
		}

		[DispId(8451)]
		Folders Folders
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(8451)][return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(12544)]
		Items Items
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(12544)][return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(12289)]
		string Name
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(12289)][return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(12289)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(61509)]
		void Delete();

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(12548)]
		void Display();

		[DispId(61470)]
		string EntryID
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(61470)][return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(63510)]
		UserDefinedProperties UserDefinedProperties
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(63510)][return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
	/// <summary>
	/// The root of the object model. Session and GetNamespace return a NameSpace, ActiveExplorer
	/// and Explorers reach the explorer windows, and CreateItem makes new items.
	/// </summary>
	[ComImport, TypeIdentifier, Guid("00063001-0000-0000-C000-000000000046")]
	public interface _Application
	{
		[DispId(61451)]
		NameSpace Session
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(61451)][return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(278)]
		string Version
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(278)][return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(273)][return: MarshalAs(UnmanagedType.Interface)]
		Explorer ActiveExplorer();

		/// <summary>
		/// Returned as IDispatch into dynamic, so member calls on the result are late-bound, and
		/// which members exist depends on the OlItemType passed.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(266)][return: MarshalAs(UnmanagedType.IDispatch)]
		dynamic CreateItem([In] OlItemType ItemType);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(272)][return: MarshalAs(UnmanagedType.Interface)]
		NameSpace GetNamespace([In][MarshalAs(UnmanagedType.BStr)] string Type);

		[DispId(281)]
		Explorers Explorers
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(281)][return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
}
