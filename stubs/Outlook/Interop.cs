// Stand-in for the Outlook interop types (Microsoft.Office.Interop.Outlook) that DalveDex calls
// and does not declare itself in DalveDex/src/Microsoft/Office/Interop/Outlook. Neither
// Outlook nor its interop assembly can be had here, so only the members the code calls are
// declared; OutlookStandIn.cs implements them in memory. Compiled into DalveDex as source, so
// these and the project's own declarations are one set of types.
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Creatable like Outlook's coclass: <c>new Application()</c> creates an
    /// <see cref="OutlookStandIn"/>, all of which share one in-memory Outlook.
    /// </summary>
    [ComImport, Guid("00063001-0000-0000-C000-000000000046"), CoClass(typeof(OutlookStandIn))]
    public interface Application : _Application
    {
    }

    public interface NameSpace
    {
        NameSpace Session { get; }
        Store DefaultStore { get; }
        Stores Stores { get; }
        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
        void AddStoreEx(object Store, OlStoreType Type);
        /// <summary>
        /// Opens an iCalendar file as an appointment that is in no folder yet.
        /// </summary>
        dynamic OpenSharedItem(string Path);
    }

    public enum OlDefaultFolders
    {
        olFolderInbox = 6,
        olFolderCalendar = 9,
        olFolderContacts = 10
    }

    public interface Store
    {
        string FilePath { get; }
        MAPIFolder GetRootFolder();
    }

    public interface Stores : IEnumerable
    {
    }

    public interface Folders : _Folders
    {
    }

    public interface Items : IEnumerable
    {
    }

    public interface AppointmentItem : _AppointmentItem
    {
    }

    public interface ContactItem
    {
        string FullName { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        string Title { get; set; }
        string CompanyName { get; set; }
        string JobTitle { get; set; }
        string Email1Address { get; set; }
        string Email2Address { get; set; }
        string Email3Address { get; set; }
        string HomeTelephoneNumber { get; set; }
        string Home2TelephoneNumber { get; set; }
        string BusinessTelephoneNumber { get; set; }
        string RadioTelephoneNumber { get; set; }
        string MobileTelephoneNumber { get; set; }
        string Business2TelephoneNumber { get; set; }
        string PagerNumber { get; set; }
        string HomeFaxNumber { get; set; }
        string BusinessFaxNumber { get; set; }
        string WebPage { get; set; }
        string BusinessAddressStreet { get; set; }
        string BusinessAddressCity { get; set; }
        string BusinessAddressState { get; set; }
        string BusinessAddressPostalCode { get; set; }
        string BusinessAddressCountry { get; set; }
        string HomeAddressStreet { get; set; }
        string HomeAddressCity { get; set; }
        string HomeAddressState { get; set; }
        string HomeAddressPostalCode { get; set; }
        string HomeAddressCountry { get; set; }
        string Body { get; set; }
        System.DateTime Birthday { get; set; }
        System.DateTime Anniversary { get; set; }
        System.DateTime LastModificationTime { get; }
        bool HasPicture { get; }
        Attachments Attachments { get; }
        UserProperties UserProperties { get; }
        void AddPicture(string Path);
        void RemovePicture();
        void Save();
        void Delete();
        dynamic Move(MAPIFolder DestFldr);
    }

    public interface Attachments : IEnumerable
    {
    }

    public interface Explorer
    {
        NavigationPane NavigationPane { get; }
    }

    public interface Explorers : _Explorers
    {
    }

    public interface NavigationPane
    {
        NavigationModules Modules { get; }
    }

    public interface NavigationModules
    {
        NavigationModule GetNavigationModule(OlNavigationModuleType ModuleType);
    }

    public interface NavigationModule
    {
    }

    public interface CalendarModule : NavigationModule
    {
        NavigationGroups NavigationGroups { get; }
    }

    public interface NavigationGroups : IEnumerable
    {
        NavigationGroup Create(string GroupDisplayName);
        void Delete(NavigationGroup Group);
    }

    public interface NavigationGroup : _NavigationGroup
    {
    }

    /// <summary>
    /// Indexed from 1, as Outlook's collections are.
    /// </summary>
    public interface NavigationFolders : IEnumerable
    {
        int Count { get; }
        NavigationFolder this[int Index] { get; }
        NavigationFolder Add(MAPIFolder Folder);
    }

    public interface NavigationFolder
    {
        MAPIFolder Folder { get; }
    }

    public interface UserDefinedProperties : _UserDefinedProperties
    {
    }

    public interface UserDefinedProperty
    {
        string Name { get; }
        void Delete();
    }
}
