// Stand-in for Outlook itself, the host program DalveDex syncs into, which can't be had here (and
// COM activation aborts Mono). One shared in-memory Outlook, as Outlook is single-instance:
// version 16, a default .pst store whose root holds Inbox, Calendar and Contacts, folders, items,
// user properties, one explorer with the calendar navigation module, and iCalendar import/export
// of appointments. It also holds the MAPI profiles and mail accounts that the Redemption
// stand-in reports. Tests call Reset(), set ProfileCount and call AddAccount(...).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Redemption;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// What <c>new Application()</c> creates. Every instance works on the same static state.
    /// </summary>
    public class OutlookStandIn : Application
    {
        private static StandInNameSpace _session;
        private static StandInExplorers _explorers;
        internal static StandInCalendarModule CalendarModule;

        /// <summary>
        /// The number of MAPI profiles Redemption reports; 1 after Reset().
        /// </summary>
        public static int ProfileCount;

        internal static readonly List<RDOAccount> Accounts = new List<RDOAccount>();

        static OutlookStandIn()
        {
            Reset();
        }

        /// <summary>
        /// Starts over with a fresh Outlook whose default store is the given file (".ost" makes it
        /// an offline store), one profile and no accounts.
        /// </summary>
        public static void Reset(string defaultStoreFile = "Outlook.pst")
        {
            _session = new StandInNameSpace(defaultStoreFile);
            var calendar = _session.GetDefaultFolder(OlDefaultFolders.olFolderCalendar);
            CalendarModule = new StandInCalendarModule();
            CalendarModule.NavigationGroups.Create("Meine Kalender").NavigationFolders.Add(calendar);
            _explorers = new StandInExplorers();
            _explorers.Add(_session.GetDefaultFolder(OlDefaultFolders.olFolderInbox));
            ProfileCount = 1;
            Accounts.Clear();
        }

        /// <summary>
        /// Adds a mail account to the profile: an IMAP account with the user name, else a POP3 one.
        /// (Tests can't name rdoAccountType: other assemblies don't see TypeIdentifier types.)
        /// </summary>
        public static void AddAccount(string userName, bool imap = true)
        {
            Accounts.Add(imap
                ? new RDOIMAPAccount { AccountType = rdoAccountType.atIMAP, IMAP_UserName = userName }
                : new RDOAccount { AccountType = rdoAccountType.atPOP3 });
        }

        internal static NameSpace CurrentSession => _session;

        public NameSpace Session => _session;

        public string Version => "16.0.0.0";

        public Explorers Explorers => _explorers;

        public Explorer ActiveExplorer() => _explorers.List.FirstOrDefault();

        public dynamic CreateItem(OlItemType ItemType)
        {
            return ItemType == OlItemType.olContactItem ? (object)new StandInContact() : new StandInAppointment();
        }

        public NameSpace GetNamespace(string Type) => _session;
    }

    /// <summary>
    /// A collection that can be changed while it is enumerated, as Outlook's can.
    /// </summary>
    internal class StandInCollection<T> : IEnumerable
    {
        internal readonly List<T> List = new List<T>();

        public int Count => List.Count;

        public IEnumerator GetEnumerator() => List.ToArray().GetEnumerator();
    }

    internal class StandInNameSpace : NameSpace
    {
        private readonly StandInStores _stores = new StandInStores();
        private readonly Dictionary<OlDefaultFolders, MAPIFolder> _defaultFolders = new Dictionary<OlDefaultFolders, MAPIFolder>();

        public StandInNameSpace(string defaultStoreFile)
        {
            AddStoreEx(defaultStoreFile, OlStoreType.olStoreDefault);
            var folders = DefaultStore.GetRootFolder().Folders;
            _defaultFolders[OlDefaultFolders.olFolderInbox] = folders.Add("Inbox");
            _defaultFolders[OlDefaultFolders.olFolderCalendar] = folders.Add("Calendar", OlDefaultFolders.olFolderCalendar);
            _defaultFolders[OlDefaultFolders.olFolderContacts] = folders.Add("Contacts", OlDefaultFolders.olFolderContacts);
        }

        public NameSpace Session => this;

        public Store DefaultStore => _stores.List[0];

        public Stores Stores => _stores;

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType) => _defaultFolders[FolderType];

        public void AddStoreEx(object Store, OlStoreType Type)
        {
            _stores.List.Add(new StandInStore((string)Store));
        }

        /// <summary>
        /// Reads SUMMARY and DTSTART of the first VEVENT and keeps the text for SaveAs. A file that
        /// is no iCalendar fails as Outlook fails: COMException with E_FAIL (-2147467259).
        /// </summary>
        public dynamic OpenSharedItem(string Path)
        {
            var text = File.ReadAllText(Path);
            var item = new StandInAppointment { ICalText = text };
            DateTime? start = null;
            var inEvent = false;
            foreach (var line in text.Replace("\r\n ", "").Replace("\n ", "").Split('\n').Select(l => l.TrimEnd('\r')))
            {
                var colon = line.IndexOf(':');
                var name = colon < 0 ? line : line.Substring(0, colon).Split(';')[0].ToUpperInvariant();
                var value = line.Substring(colon + 1);
                inEvent = inEvent ? line != "END:VEVENT" : line == "BEGIN:VEVENT";
                if (inEvent && name == "SUMMARY" && item.Subject == null)
                    item.Subject = value.Replace("\\n", "\n").Replace("\\,", ",").Replace("\\;", ";").Replace("\\\\", "\\");
                DateTime date;
                if (inEvent && name == "DTSTART" && start == null && DateTime.TryParseExact(value.TrimEnd('Z'),
                        new[] { "yyyyMMdd'T'HHmmss", "yyyyMMdd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                    start = value.EndsWith("Z") ? DateTime.SpecifyKind(date, DateTimeKind.Utc).ToLocalTime() : date;
            }
            if (!text.StartsWith("BEGIN:VCALENDAR") || start == null)
                throw new COMException("Die Datei kann nicht geöffnet werden.", -2147467259);
            item.Start = start.Value;
            return item;
        }
    }

    internal class StandInStores : StandInCollection<Store>, Stores
    {
    }

    internal class StandInStore : Store
    {
        private readonly StandInFolder _root;

        public StandInStore(string filePath)
        {
            FilePath = filePath;
            _root = new StandInFolder(System.IO.Path.GetFileNameWithoutExtension(filePath), OlItemType.olMailItem, null);
        }

        public string FilePath { get; }

        public MAPIFolder GetRootFolder() => _root;
    }

    internal class StandInFolder : MAPIFolder
    {
        private static int _lastEntryId;
        private readonly StandInFolders _parent;
        private readonly StandInFolders _folders = new StandInFolders();
        internal readonly StandInItems ItemList = new StandInItems();
        private readonly StandInUserDefinedProperties _userDefinedProperties = new StandInUserDefinedProperties();

        public StandInFolder(string name, OlItemType defaultItemType, StandInFolders parent)
        {
            Name = name;
            DefaultItemType = defaultItemType;
            _parent = parent;
            EntryID = (++_lastEntryId).ToString("X8");
        }

        public OlItemType DefaultItemType { get; }

        public Folders Folders => _folders;

        public Items Items => ItemList;

        public string Name { get; set; }

        public string EntryID { get; }

        public UserDefinedProperties UserDefinedProperties => _userDefinedProperties;

        /// <summary>
        /// Removes the folder from its parent and from every calendar group.
        /// </summary>
        public void Delete()
        {
            _parent.List.Remove(this);
            foreach (StandInNavigationGroup group in OutlookStandIn.CalendarModule.NavigationGroups)
                group.Folders.List.RemoveAll(navigationFolder => navigationFolder.Folder == this);
        }

        public void Display()
        {
        }
    }

    internal class StandInFolders : StandInCollection<MAPIFolder>, Folders
    {
        /// <summary>
        /// Type is an OlDefaultFolders value; it sets what the folder holds.
        /// </summary>
        public MAPIFolder Add(string Name, object Type = null)
        {
            var itemType = OlDefaultFolders.olFolderContacts.Equals(Type) ? OlItemType.olContactItem
                : OlDefaultFolders.olFolderCalendar.Equals(Type) ? OlItemType.olAppointmentItem : OlItemType.olMailItem;
            var folder = new StandInFolder(Name, itemType, this);
            List.Add(folder);
            return folder;
        }
    }

    internal class StandInItems : StandInCollection<object>, Items
    {
    }

    internal class StandInUserDefinedProperties : StandInCollection<UserDefinedProperty>, UserDefinedProperties
    {
        public UserDefinedProperty Add(string Name, OlUserPropertyType Type, object DisplayFormat, object Formula)
        {
            var property = new StandInUserDefinedProperty { Name = Name, Owner = List };
            List.Add(property);
            return property;
        }

        public UserDefinedProperty Find(string Name) => List.FirstOrDefault(property => property.Name == Name);
    }

    internal class StandInUserDefinedProperty : UserDefinedProperty
    {
        internal List<UserDefinedProperty> Owner;

        public string Name { get; set; }

        public void Delete() => Owner.Remove(this);
    }

    /// <summary>
    /// What contacts and appointments share: folder, times, user properties, Save, Move, Delete.
    /// </summary>
    internal abstract class StandInItem
    {
        private readonly StandInUserProperties _userProperties = new StandInUserProperties();
        private StandInFolder _folder;

        public DateTime CreationTime { get; } = DateTime.Now;

        public DateTime LastModificationTime { get; private set; } = DateTime.Now;

        public UserProperties UserProperties => _userProperties;

        /// <summary>
        /// An item in no folder yet goes into the default folder of its kind.
        /// </summary>
        public void Save()
        {
            if (_folder == null)
                Move(OutlookStandIn.CurrentSession.GetDefaultFolder(this is ContactItem ? OlDefaultFolders.olFolderContacts : OlDefaultFolders.olFolderCalendar));
            LastModificationTime = DateTime.Now;
        }

        public dynamic Move(MAPIFolder DestFldr)
        {
            Delete();
            _folder = (StandInFolder)DestFldr;
            _folder.ItemList.List.Add(this);
            return this;
        }

        public void Delete()
        {
            _folder?.ItemList.List.Remove(this);
            _folder = null;
        }
    }

    internal class StandInUserProperties : StandInCollection<UserProperty>, UserProperties
    {
        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields, object DisplayFormat)
        {
            var property = new StandInUserProperty { Name = Name, Owner = List };
            List.Add(property);
            return property;
        }

        public UserProperty Find(string Name, object Custom) => List.FirstOrDefault(property => ((StandInUserProperty)property).Name == Name);
    }

    internal class StandInUserProperty : UserProperty
    {
        internal List<UserProperty> Owner;

        public string Name { get; set; }

        public dynamic Value { get; set; }

        public void Delete() => Owner.Remove(this);
    }

    internal class StandInAppointment : StandInItem, AppointmentItem
    {
        private readonly string _uid = Guid.NewGuid().ToString();

        /// <summary>
        /// The iCalendar text the item was opened from, if any.
        /// </summary>
        internal string ICalText;

        public string Subject { get; set; }

        public bool ReminderSet { get; set; }

        public DateTime Start { get; set; }

        /// <summary>
        /// Writes the item as iCalendar with its current Subject and Start: the text it was opened
        /// from, or a bare event, with the first VEVENT's SUMMARY and DTSTART lines replaced. DTSTART
        /// keeps its name, parameters and form: a date, a UTC time with Z, or else a local time.
        /// </summary>
        public void SaveAs(string Path, object Type)
        {
            var replacements = new Dictionary<string, Func<string, string>>
            {
                ["SUMMARY"] = line => "SUMMARY:" + (Subject ?? "").Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\n", "\\n"),
                ["DTSTART"] = line =>
                {
                    var head = line.Substring(0, line.IndexOf(':') + 1);
                    var value = line.Substring(head.Length);
                    return head + (value.Length == 8 ? Start.ToString("yyyyMMdd", CultureInfo.InvariantCulture)
                        : value.EndsWith("Z") ? Start.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture)
                        : Start.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture));
                }
            };
            var text = ICalText ?? "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//DalveDex//Outlook stand-in//EN\r\n"
                + "BEGIN:VEVENT\r\nUID:" + _uid + "\r\nSUMMARY:\r\nDTSTART:\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n";
            var lines = new List<string>();
            var inEvent = false;
            var eventDone = false;
            // Each line with its folded rest; a replaced line is written unfolded.
            foreach (var folded in Regex.Split(text.Replace("\r\n", "\n"), "\n(?! )"))
            {
                var line = folded.Replace("\n ", "");
                var name = line.Split(':', ';')[0].ToUpperInvariant();
                inEvent = inEvent ? line != "END:VEVENT" : !eventDone && line == "BEGIN:VEVENT";
                eventDone |= inEvent;
                Func<string, string> replace;
                lines.Add(inEvent && replacements.TryGetValue(name, out replace) && replacements.Remove(name) ? replace(line) : folded);
            }
            File.WriteAllText(Path, string.Join("\n", lines).Replace("\n", "\r\n"));
        }
    }

    internal class StandInContact : StandInItem, ContactItem
    {
        private readonly Dictionary<string, string> _fields = new Dictionary<string, string>();
        private readonly StandInAttachments _attachments = new StandInAttachments();
        private const string PictureName = "ContactPicture.jpg";

        /// <summary>
        /// A field that is unset or set to "" reads as null, as an empty BSTR reaches .NET.
        /// </summary>
        private string Get([CallerMemberName] string name = null)
        {
            string value;
            return _fields.TryGetValue(name, out value) ? value : null;
        }

        private void Set(string value, [CallerMemberName] string name = null)
        {
            _fields[name] = value == "" ? null : value;
        }

        /// <summary>
        /// As in Outlook, setting a name part sets the full name from the parts.
        /// </summary>
        private void SetFullName() => Set(string.Join(" ", new[] { FirstName, LastName }.Where(n => n != null)), nameof(FullName));

        public string FullName { get { return Get(); } set { Set(value); } }
        public string FirstName { get { return Get(); } set { Set(value); SetFullName(); } }
        public string LastName { get { return Get(); } set { Set(value); SetFullName(); } }
        public string Title { get { return Get(); } set { Set(value); } }
        public string CompanyName { get { return Get(); } set { Set(value); } }
        public string JobTitle { get { return Get(); } set { Set(value); } }
        public string Email1Address { get { return Get(); } set { Set(value); } }
        public string Email2Address { get { return Get(); } set { Set(value); } }
        public string Email3Address { get { return Get(); } set { Set(value); } }
        public string HomeTelephoneNumber { get { return Get(); } set { Set(value); } }
        public string Home2TelephoneNumber { get { return Get(); } set { Set(value); } }
        public string BusinessTelephoneNumber { get { return Get(); } set { Set(value); } }
        public string RadioTelephoneNumber { get { return Get(); } set { Set(value); } }
        public string MobileTelephoneNumber { get { return Get(); } set { Set(value); } }
        public string Business2TelephoneNumber { get { return Get(); } set { Set(value); } }
        public string PagerNumber { get { return Get(); } set { Set(value); } }
        public string HomeFaxNumber { get { return Get(); } set { Set(value); } }
        public string BusinessFaxNumber { get { return Get(); } set { Set(value); } }
        public string WebPage { get { return Get(); } set { Set(value); } }
        public string BusinessAddressStreet { get { return Get(); } set { Set(value); } }
        public string BusinessAddressCity { get { return Get(); } set { Set(value); } }
        public string BusinessAddressState { get { return Get(); } set { Set(value); } }
        public string BusinessAddressPostalCode { get { return Get(); } set { Set(value); } }
        public string BusinessAddressCountry { get { return Get(); } set { Set(value); } }
        public string HomeAddressStreet { get { return Get(); } set { Set(value); } }
        public string HomeAddressCity { get { return Get(); } set { Set(value); } }
        public string HomeAddressState { get { return Get(); } set { Set(value); } }
        public string HomeAddressPostalCode { get { return Get(); } set { Set(value); } }
        public string HomeAddressCountry { get { return Get(); } set { Set(value); } }
        public string Body { get { return Get(); } set { Set(value); } }

        /// <summary>
        /// 4501-01-01 is Outlook's "no date".
        /// </summary>
        public DateTime Birthday { get; set; } = new DateTime(4501, 1, 1);

        public DateTime Anniversary { get; set; } = new DateTime(4501, 1, 1);

        public bool HasPicture => _attachments.List.Any(attachment => attachment.DisplayName == PictureName);

        public Attachments Attachments => _attachments;

        public void AddPicture(string Path)
        {
            RemovePicture();
            _attachments.List.Add(new StandInAttachment { DisplayName = PictureName, Content = File.ReadAllBytes(Path) });
        }

        public void RemovePicture()
        {
            _attachments.List.RemoveAll(attachment => attachment.DisplayName == PictureName);
        }
    }

    internal class StandInAttachments : StandInCollection<Attachment>, Attachments
    {
    }

    internal class StandInAttachment : Attachment
    {
        internal byte[] Content;

        public string DisplayName { get; set; }

        public void SaveAsFile(string Path) => File.WriteAllBytes(Path, Content);
    }

    /// <summary>
    /// An explorer window; it is its own navigation pane and module list, as only the calendar
    /// module is asked for.
    /// </summary>
    internal class StandInExplorer : Explorer, NavigationPane, NavigationModules
    {
        public NavigationPane NavigationPane => this;

        public NavigationModules Modules => this;

        public NavigationModule GetNavigationModule(OlNavigationModuleType ModuleType)
        {
            return ModuleType == OlNavigationModuleType.olModuleCalendar ? OutlookStandIn.CalendarModule : null;
        }
    }

    /// <summary>
    /// The first explorer is the active one.
    /// </summary>
    internal class StandInExplorers : StandInCollection<Explorer>, Explorers
    {
        public Explorer Add(object Folder, OlFolderDisplayMode DisplayMode = OlFolderDisplayMode.olFolderDisplayNormal)
        {
            var explorer = new StandInExplorer();
            List.Add(explorer);
            return explorer;
        }
    }

    internal class StandInCalendarModule : CalendarModule
    {
        private readonly StandInNavigationGroups _groups = new StandInNavigationGroups();

        public NavigationGroups NavigationGroups => _groups;
    }

    internal class StandInNavigationGroups : StandInCollection<NavigationGroup>, NavigationGroups
    {
        public NavigationGroup Create(string GroupDisplayName)
        {
            var group = new StandInNavigationGroup { Name = GroupDisplayName };
            List.Add(group);
            return group;
        }

        public void Delete(NavigationGroup Group) => List.Remove(Group);
    }

    internal class StandInNavigationGroup : NavigationGroup
    {
        internal readonly StandInNavigationFolders Folders = new StandInNavigationFolders();

        public string Name { get; set; }

        public NavigationFolders NavigationFolders => Folders;
    }

    internal class StandInNavigationFolders : StandInCollection<NavigationFolder>, NavigationFolders
    {
        public NavigationFolder this[int Index] => List[Index - 1];

        public NavigationFolder Add(MAPIFolder Folder)
        {
            var navigationFolder = new StandInNavigationFolder { Folder = Folder };
            List.Add(navigationFolder);
            return navigationFolder;
        }
    }

    internal class StandInNavigationFolder : NavigationFolder
    {
        public MAPIFolder Folder { get; set; }
    }
}
