/*
 * Connects a sync engine to a running Outlook through COM interop and a Redemption session. It
 * keeps one contact folder and one or more calendar folders in step with remote data. Folders are
 * found by user-defined properties (a marker name, and for calendars the remote calendar id), not
 * by their display name. GetStore chooses between the default store and a PST data file for each
 * lookup. Logon must run first, because it sets the session, the version and the contact item
 * factory. The fetch methods must run before the create methods, because they set _contactFolder
 * and _calendarFolder, which is where new items are placed.
 */
using NLog;
using Redemption;
using DalveDex.Sync.Converter;
using DalveDex.Sync.Datatypes.Calendars;
using DalveDex.Sync.Datatypes.Contacts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using OutlookInterop = Microsoft.Office.Interop.Outlook;

namespace DalveDex.Outlook
{
    public class OutlookConnector : IOutlookConnector
    {
        #region Constants

        /// <summary>
        /// Name given to a new contact folder and put back on a found one. DeleteAddressBook finds
        /// its folder by this name plus the contact item type, not by the marker property.
        /// </summary>
        private const string ContactFolderName = "Brirenix Kontakte";
        private const string CalendarGroupName = "Brirenix Kalender";
        private const string OutlookNamespace = "MAPI";
        private const string OutlookProcessName = "OUTLOOK";
        /// <summary>
        /// Put in front of a folder's or group's name just before that folder or group is deleted.
        /// </summary>
        private const string RemovePrefix = "remove_";
        /// <summary>
        /// Name of the yes/no user property that marks the contact folder; FetchOutlookContacts and
        /// GetStore search for it.
        /// </summary>
        private const string IsDalveDexAddressbookUserProperty = "DalveDexAddressbook";
        /// <summary>
        /// Name of the user property that marks every calendar folder this class creates;
        /// FindAndRemoveDeletedCalendars only considers folders that carry it.
        /// </summary>
        private const string IsDalveDexCalendarUserProperty = "DalveDexCalendar";
        private const string OldFolderName = "BrirenixCloud";
        /// <summary>
        /// Upper bound on passes in DeleteCalendarGroup; only a COMException starts another pass.
        /// </summary>
        private const int DeleteCalendarGroupTries = 5;

        #endregion

        #region Fields

        /// <summary>
        /// Set by FetchOutlookContacts; CreateContact moves new items into it, so it is null until
        /// a fetch has run.
        /// </summary>
        private OutlookInterop.MAPIFolder _contactFolder;
        /// <summary>
        /// Set by FetchOutlookCalendarItems to the folder of the calendar fetched most recently;
        /// CreateEvent and CreateDummyEvent write into it.
        /// </summary>
        private OutlookInterop.MAPIFolder _calendarFolder;
        /// <summary>
        /// Reset to null and looked up again on each FetchOutlookCalendarItems call; stays null
        /// when the lookup throws NullReferenceException.
        /// </summary>
        private OutlookInterop.NavigationGroup _calendarGroup;
        /// <summary>
        /// Serialises GetOutlookApplication so that only one thread at a time starts Outlook and
        /// waits for MAPI.
        /// </summary>
        private readonly object _logonLock;
        private RDOSession _session;
        private IOutlookContactSyncItemFactory _contactSyncItemFactory;
        private OutlookVersion _outlookVersion;
        private readonly string _storagePath;
        private readonly string _storeName;
        private readonly List<string> LegacyContactFolderNames = new List<string> { "BrirenixCloud Kontakte" };
        /// <summary>
        /// Older group names that GetCalendarGroup also accepts; FetchOutlookCalendarItems renames
        /// such a group to CalendarGroupName.
        /// </summary>
        private readonly List<string> LegacyCalendarGroupNames = new List<string> {"BrirenixCloud Kalender"};
        private readonly ContactValidator _contactValidator = new ContactValidator();
        #endregion

        #region Properties
        /// <summary>
        /// True after FetchOutlookContacts had to create the contact folder, false when it found
        /// one.
        /// </summary>
        public bool FirstContactSync { get; private set; }

        /// <summary>
        /// True after FetchOutlookCalendarItems had to create the calendar folder, false when it
        /// found one.
        /// </summary>
        public bool FirstCalendarSync { get; private set; }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region Constructor

        /// <summary>
        /// Only stores the arguments, which GetStore later passes to DataFileProvider; nothing
        /// talks to Outlook until Logon.
        /// </summary>
        public OutlookConnector(string storagePath, string storeName)
        {
            _logonLock = new object();
            _storagePath = storagePath;
            _storeName = storeName;
        }

        #endregion

        /// <summary>
        /// Retries only for the one COM error code checked below, waiting 5 seconds between
        /// attempts. Any other COMException is rethrown at once. Trace: attempts 1 to 4 fail with
        /// that code and each waits 5 s; attempt 5 fails and the exception is rethrown, after about
        /// 20 s of waiting in total.
        /// </summary>
        private OutlookInterop.Application CreateApplication()
        {
            var tries = 0;
            while (true)
                try
                {
                    tries++;
                    return new OutlookInterop.Application();
                }
                catch (COMException e)
                {
                    if (e.ErrorCode == -2146959355)
                    {
                        Logger.Debug("Failed to start Outlook, try #{0}", tries);
                        if (tries >= 5)
                        {
                            Logger.Error("Giving up starting Outlook");
                            throw;
                        }
                        Thread.Sleep(TimeSpan.FromSeconds(5));
                        Logger.Debug("Retrying starting Outlook");
                    }
                    else
                    {
                        throw;
                    }
                }
        }

        /// <summary>
        /// Nearly every method calls this, so each call builds a fresh Application object. It then
        /// loops until the MAPI namespace answers a request for the default contacts folder. One
        /// COM error code repeats the loop with no delay and no limit; any other error code is
        /// rethrown.
        /// </summary>
        private OutlookInterop.Application GetOutlookApplication()
        {
            lock (_logonLock)
            {
                var app = CreateApplication();
                var nameSpace = app.GetNamespace(OutlookNamespace);

                var connected = false;
                do
                {
                    try
                    {
                        // The returned folder is discarded; the call only serves to test that the
                        // namespace responds.
                        nameSpace.GetDefaultFolder(OutlookInterop.OlDefaultFolders.olFolderContacts);

                        connected = true;
                    }
                    catch (COMException e)
                    {
                        if (e.ErrorCode != -2147352567)
                        {
                            throw;
                        }
                    }
                } while (!connected);

                return app;
            }
        }

        public void Logon()
        {
            Logger.Trace("Enter Logon()");

                // Start Outlook (if not already running)
            var outlookApplication = GetOutlookApplication();

            // The version is read before the factory is built, because the factory is given the
            // version.
            _outlookVersion = GetOutlookVersionInternal();
            _contactSyncItemFactory = new OutlookContactSyncItemFactory(_outlookVersion);

            Logger.Debug("Outlook version: {0}", _outlookVersion);

                // Logon to Outlook
            _session = RedemptionLoader.new_RDOSession();
            // Throws NoMapiProfilesException when no profiles exist, before Logon is tried.
            if (_session.Profiles.Count == 0) throw new NoMapiProfilesException();
            _session.Logon();

            Logger.Trace("Leave Logon()");
        }

        /// <summary>
        /// Needs _session from Logon. Only IMAP accounts are kept and each one is reduced to its
        /// IMAP user name; with no IMAP accounts the list is empty.
        /// </summary>
        public List<EmailAccount> ListEmailAccounts()
        {
            Logger.Debug("Listing installed email accounts");

            return (from account in _session.Accounts.Cast<RDOAccount>()
                    where account.AccountType == rdoAccountType.atIMAP
                    select (RDOIMAPAccount) account
                    into imapAccount
                    select new EmailAccount(imapAccount.IMAP_UserName)).ToList();
        }

        public void DeleteCalendarAndContactsFromOldSoftware()
        {
            // GetStore() with no argument always resolves to the PST data file. Only direct
            // children of its root folder are searched, and only the first folder with the
            // matching name is deleted.
            var folder = GetStore().GetRootFolder().Folders.Cast<OutlookInterop.MAPIFolder>().FirstOrDefault(f => f.Name == OldFolderName);
            if (folder != null)
            {
                Logger.Debug("Deleting folder of old software");
                folder.Delete();
            }
        }

        private OutlookInterop.MAPIFolder CreateContactFolder()
        {
            Logger.Debug("Creating contact folder");

            // The returned application is discarded; the call only makes sure Outlook is up and
            // MAPI answers before the folder is added.
            GetOutlookApplication();

            var contactFolder =
                GetStore().GetRootFolder().Folders.Add(ContactFolderName, OutlookInterop.OlDefaultFolders.olFolderContacts);
            // The marker property is what lets FetchOutlookContacts find this folder again on
            // later runs, even after a rename.
            contactFolder.UserDefinedProperties.Add(IsDalveDexAddressbookUserProperty, OutlookInterop.OlUserPropertyType.olYesNo);

            return contactFolder;
        }

        /// <summary>
        /// The new folder goes into the PST data file. It gets two properties: the calendar id,
        /// used as a property name so FetchOutlookCalendarItems can find the folder, and the
        /// calendar marker, used by FindAndRemoveDeletedCalendars.
        /// </summary>
        private OutlookInterop.MAPIFolder CreateCalendarFolder(OutlookInterop.NavigationGroup calendarGroup, string folderName, string calendarId)
        {
            Logger.Debug("Creating calendar folder {0}", folderName);

            GetOutlookApplication();

            var calendarFolder =
                GetStore().GetRootFolder().Folders.Add(folderName, OutlookInterop.OlDefaultFolders.olFolderCalendar);
            calendarFolder.UserDefinedProperties.Add(calendarId, OutlookInterop.OlUserPropertyType.olYesNo);
            calendarFolder.UserDefinedProperties.Add(IsDalveDexCalendarUserProperty, OutlookInterop.OlUserPropertyType.olYesNo);
            // Without a calendar group the folder stays ungrouped.
            calendarGroup?.NavigationFolders.Add(calendarFolder);

            return calendarFolder;
        }

        /// <summary>
        /// Deletes every marked calendar folder whose properties contain none of the given remote
        /// ids. Example: with remote ids {A, B}, a marked folder carrying C is deleted and a marked
        /// folder carrying A is kept. An empty collection deletes all marked folders.
        /// </summary>
        public void FindAndRemoveDeletedCalendars(ICollection<string> remoteCalendarIds)
        {
            Logger.Trace("Enter FindAndRemoveDeletedCalendars()");

            Logger.Trace("Listing all folders from Outlook");
            // The store is the default store if any root folder carries the calendar marker,
            // otherwise the PST data file, so deletion only looks at the store where calendars
            // were created.
            // The folders are listed before any is deleted, so a deletion shifts no folder past the
            // loop.
            foreach (OutlookInterop.MAPIFolder folder in GetStore(IsDalveDexCalendarUserProperty).GetRootFolder().Folders.Cast<OutlookInterop.MAPIFolder>().ToList())
            {
                Logger.Trace("Inspecting folder {0}", string.Copy(folder.Name ?? ""));

                if (folder.UserDefinedProperties.Find(IsDalveDexCalendarUserProperty) != null &&
                    !remoteCalendarIds.Any(remoteCalendarId => folder.UserDefinedProperties.Find(remoteCalendarId) != null))
                {
                    Logger.Trace("Deleting folder {0}", string.Copy(folder.Name ?? ""));
                    folder.Name = RemovePrefix + folder.Name; //https://sourceforge.net/p/redemption/bugs/1680/
                    folder.Delete();
                }
            }
            Logger.Trace("Leave FindAndRemoveDeletedCalendars()");
        }

        /// <summary>
        /// The calendar module comes from the active explorer through an `as` cast. A null explorer
        /// or a non-calendar module ends in a NullReferenceException, which
        /// CheckAndMakeCalendarGroup swallows.
        /// </summary>
        private OutlookInterop.NavigationGroup CreateCalendarGroup()
        {
            Logger.Debug("Creating calendar group");

            return
                (GetOutlookApplication().ActiveExplorer().NavigationPane.Modules.GetNavigationModule(
                     OutlookInterop.OlNavigationModuleType.olModuleCalendar) as OutlookInterop.CalendarModule).NavigationGroups.Create(CalendarGroupName);
        }

        /// <summary>
        /// Opens a normal explorer on the default inbox so that ActiveExplorer has something to
        /// return. It repeats only on one COM error code and rethrows any other.
        /// </summary>
        private void CreateExplorerView()
        {
            Logger.Debug("Creating explorer view");

            var explorersObject = GetOutlookApplication().Explorers;
            var folder = GetOutlookApplication().GetNamespace(OutlookNamespace).GetDefaultFolder(OutlookInterop.OlDefaultFolders.olFolderInbox);

            bool retry;
            do
            {
                retry = false;
                try
                {
                    explorersObject.Add(folder, OutlookInterop.OlFolderDisplayMode.olFolderDisplayNormal);
                }
                catch (COMException e)
                {
                    if (e.ErrorCode != -2147467259)
                    {
                        throw;
                    }

                    retry = true;
                }
                // The 500 ms pause runs after a success as well as after each failed attempt.
                Thread.Sleep(500);
            } while (retry);
        }

        private void CheckAndMakeCalendarGroup()
        {
            try
            {
                // An existing group (current or legacy name) is reused; only when none is found is
                // a new one created.
                _calendarGroup = GetCalendarGroup() ?? CreateCalendarGroup();
            }
            catch (NullReferenceException)
            {
                // ignore
            }
        }

        /// <summary>
        /// Creates an explorer first when none is active, then returns the first calendar group
        /// whose name is the current or a legacy group name, or null.
        /// </summary>
        private OutlookInterop.NavigationGroup GetCalendarGroup()
        {
            if (GetOutlookApplication().ActiveExplorer() == null)
            {
                CreateExplorerView();
            }
            return
                (GetOutlookApplication().ActiveExplorer().NavigationPane.Modules.GetNavigationModule(
                     OutlookInterop.OlNavigationModuleType.olModuleCalendar) as OutlookInterop.CalendarModule).NavigationGroups.Cast<OutlookInterop.NavigationGroup>
                    ().
                    FirstOrDefault(group => group.Name == CalendarGroupName || LegacyCalendarGroupNames.Contains(group.Name));
        }

        public void DeleteCalendarGroup()
        {
            Logger.Debug("Deleting calendar group");

            // A pass ends the loop unless it throws a COMException. A pass that finds no group
            // also ends it, and exceptions other than COMException propagate.
            for (var i = 0; i < DeleteCalendarGroupTries; i++)
            {
                try
                {
                    OutlookInterop.NavigationGroup group = null;
                    try
                    {
                        group = GetCalendarGroup();
                    }
                    catch (NullReferenceException)
                    {
                    }
                    // On Outlook 2007 the inbox is displayed and the lookup is tried once more;
                    // this second lookup sits outside the inner try.
                    if (group == null && IsOutlook2007())
                    {
                        ShowOutlook();
                        group = GetCalendarGroup();
                    }
                    if (group != null)
                    {
                        var module =
                            GetOutlookApplication().ActiveExplorer().NavigationPane.Modules.GetNavigationModule(
                                 OutlookInterop.OlNavigationModuleType.olModuleCalendar) as OutlookInterop.CalendarModule;

                        // deleting the contained calenders in the calender group can sometimes fai on Outlook 2007
                        // this happens especially when the calender group contain multiple navigation folders
                        // so we only handle each folder in that case gracefully by just retrying later
                        while (group.NavigationFolders.Count > 0)
                        {
                            // Outlook collections are 1-based, so index 1 is the first entry. The
                            // loop depends on each deletion taking the entry out of the group so
                            // that Count falls.
                            var folder = group.NavigationFolders[1].Folder;
                            folder.Name = RemovePrefix + folder.Name; //https://sourceforge.net/p/redemption/bugs/1680/
                            Thread.Sleep(200);
                            
                            folder.Delete();
                        }
    
                        // The group gets the same prefix rename as its folders before the calendar
                        // module removes it.
                        group.Name = RemovePrefix + group.Name;
                        Thread.Sleep(200);
                        module.NavigationGroups.Delete(group);
                    }
                }
                catch (COMException e)
                {
                    Logger.DebugException("Got COMException while deleting calendar group", e);
                    continue;
                }
                break;
            }
        }

        public void DeleteAddressBook()
        {
            Logger.Debug("Deleting address book");

            foreach (
                OutlookInterop.MAPIFolder folder in GetStore().GetRootFolder().Folders)
            {
                // Matched by name and item type, not by the marker property; the first match in
                // the PST data file is deleted and the method returns.
                if (folder.Name == ContactFolderName && folder.DefaultItemType == OutlookInterop.OlItemType.olContactItem)
                {
                    folder.Name = RemovePrefix + folder.Name; //https://sourceforge.net/p/redemption/bugs/1680/
                    Thread.Sleep(200);
                    folder.Delete();
                    return;
                }
            }
        }

        public List<IOutlookCalendarSyncItem> FetchOutlookCalendarItems(string calendarName, string calendarId)
        {
            // Cleared first so the 2007 check below sees whether this call managed to find or
            // create a group.
            _calendarGroup = null;
            CheckAndMakeCalendarGroup();

            if (_calendarGroup == null && IsOutlook2007())
            {
                ShowOutlook();
                CheckAndMakeCalendarGroup();
            }

            Logger.Debug("Fetching calendar items from Outlook folder {0}", calendarName);

            // GetStore(calendarId) returns the default store when any of its root folders carries
            // this calendar id, otherwise the PST data file.
            foreach (OutlookInterop.MAPIFolder folder in GetStore(calendarId).GetRootFolder().Folders)
            {
                if (folder.UserDefinedProperties.Find(calendarId) != null &&
                    folder.DefaultItemType == OutlookInterop.OlItemType.olAppointmentItem)
                {
                    try
                    {
                        if (_calendarGroup != null)
                        {
                            // Resetting the name turns a group found under a legacy name into
                            // CalendarGroupName.
                            _calendarGroup.Name = CalendarGroupName;
                            _calendarGroup.NavigationFolders.Add(folder);
                        }
                    }
                    catch (Exception)
                    {
                        //ignore: folder already exists
                    }
                    // The folder is renamed on every fetch, so the Outlook folder follows the
                    // remote calendar's current name.
                    folder.Name = calendarName;
                    _calendarFolder = folder;

                    FirstCalendarSync = false;
                    return GetAppointmentItemsFromFolder(folder)
                        .Select(appointmentItem => new OutlookCalendarSyncItem(appointmentItem))
                        .Cast<IOutlookCalendarSyncItem>()
                        .ToList<IOutlookCalendarSyncItem>();
                }
            }

            // On Outlook 2007 a missing group stops the method with an exception instead of
            // creating an ungrouped folder; on other versions the folder is created without a
            // group.
            if (_calendarGroup == null && IsOutlook2007())
            {
                throw new Outlook2007FolderNotFoundException("Missing Folders");
            }

            // The folder is created in the PST data file and stored in _calendarFolder, so later
            // CreateEvent calls write into it.
            _calendarFolder = CreateCalendarFolder(_calendarGroup, calendarName, calendarId);

            FirstCalendarSync = true;
            return GetAppointmentItemsFromFolder(_calendarFolder)
                .Select(appointmentItem => new OutlookCalendarSyncItem(appointmentItem))
                .Cast<IOutlookCalendarSyncItem>()
                .ToList<IOutlookCalendarSyncItem>();
        }

        private void ShowOutlook()
        {
            // Displays the default inbox; both callers then repeat their calendar group lookup,
            // and they do so only on Outlook 2007.
            GetOutlookApplication().GetNamespace(OutlookNamespace).Session.GetDefaultFolder(OutlookInterop.OlDefaultFolders.olFolderInbox).Display();
        }

        private IList<OutlookInterop.AppointmentItem> GetAppointmentItemsFromFolder(OutlookInterop.MAPIFolder folder)
        {
            // Anything in the folder that is not an AppointmentItem is left out of the result.
            return
                (from object o in folder.Items
                 where o is OutlookInterop.AppointmentItem
                 select (OutlookInterop.AppointmentItem)o).ToList<OutlookInterop.AppointmentItem>();
        }

        private bool IsOutlook2007()
        {
            // Same prefix test that GetOutlookVersionInternal maps to Outlook2007; it starts or
            // reaches Outlook again on each call.
            return GetOutlookApplication().Version.StartsWith("12");
        }

        public List<OutlookContactSyncItem> FetchOutlookContacts()
        {
            Logger.Debug("Fetching Outlook contacts");

            Logger.Trace("Iterating Outlook folders");
            // Uses the default store if any of its root folders carries the address book marker,
            // otherwise the PST data file.
            foreach (OutlookInterop.MAPIFolder folder in GetStore(IsDalveDexAddressbookUserProperty).GetRootFolder().Folders)
            {
                Logger.Trace("Checking folder {0}", string.Copy(folder.Name ?? ""));

                if (folder.UserDefinedProperties.Find(IsDalveDexAddressbookUserProperty) != null &&
                    folder.DefaultItemType == OutlookInterop.OlItemType.olContactItem)
                {
                    Logger.Trace("Found contact folder");

                    // A found folder gets the standard name back, whatever it was renamed to.
                    folder.Name = ContactFolderName;
                    _contactFolder = folder;

                    FirstContactSync = false;

                    Logger.Trace("Retrieving contacts from folder");
                    // Needs _contactSyncItemFactory from Logon; items that are not ContactItems,
                    // such as distribution lists, are skipped.
                    return _contactFolder.Items.Cast<object>().Where(contactItem => contactItem is OutlookInterop.ContactItem).Select(
                            contactItem => _contactSyncItemFactory.Create((OutlookInterop.ContactItem) contactItem)).ToList();
                }
            }

            // No marked contact folder was found, so a new one is created in the PST data file.
            _contactFolder = CreateContactFolder();

            FirstContactSync = true;

            Logger.Trace("Retrieving contacts from newly created folder");
            return _contactFolder.Items.Cast<object>().Where(contactItem => contactItem is OutlookInterop.ContactItem).
                    Select(contactItem => _contactSyncItemFactory.Create((OutlookInterop.ContactItem) contactItem)).ToList();
        }

        public void CreateEvent(IXDavCalendarSyncItem davCalEvent)
        {
            Logger.Debug("Creating Outlook event from DAV event with href {0}", davCalEvent.Href);

            // Uses the folder from the latest FetchOutlookCalendarItems call; before any fetch,
            // _calendarFolder is null.
            var calEvent = new OutlookCalendarSyncItem(davCalEvent, GetOutlookApplication(), _calendarFolder);
            calEvent.SaveChangesToOutlook();
        }

        public void DeleteEvent(IOutlookCalendarSyncItem calEvent)
        {
            var href = string.Copy(calEvent.Href ?? "");
            Logger.Debug("Deleting Outlook event with href {0}", href);

            calEvent.DeleteFromOutlook();
        }

        /// <summary>
        /// The Outlook item is replaced rather than edited: the old item is deleted first, then a
        /// new one is built from the DAV event in _calendarFolder.
        /// </summary>
        public void UpdateEvent(IOutlookCalendarSyncItem toCalEvent, IXDavCalendarSyncItem fromDavCalEvent)
        {
            var toHref = string.Copy(toCalEvent.Href ?? "");
            var fromHref = string.Copy(fromDavCalEvent.Href ?? "");
            Logger.Debug("Updating Outlook event with href {0} from DAV event with href {1}", toHref, fromHref);

            toCalEvent.DeleteFromOutlook();
            CreateEvent(fromDavCalEvent);
        }

        /// <summary>
        /// Update an Outlook event
        /// </summary>
        /// <param name="calEvent">the <see cref="IOutlookCalendarSyncItem"/> to update</param>
        public void UpdateEvent(IOutlookCalendarSyncItem calEvent)
        {
            Logger.Debug("Saving changes from event with href {0}", calEvent.Href);

            calEvent.SaveChangesToOutlook();
        }

        /// <summary>
        /// Problems found by validation are thrown as UpdateContactException before Outlook is
        /// touched. A COMException whose message marks invalid data becomes UpdateContactException
        /// with reason Unknown; other COMExceptions are logged with the contact's names and
        /// rethrown.
        /// </summary>
        public void CreateContact(ContactSyncItem contact)
        {
            Logger.Debug("Creating contact with href {0}", contact.Href);

            var problems = _contactValidator.ValidateContact(contact);
            if (problems.Any())
            {
                throw new UpdateContactException(problems);
            }

            try
            {
                OutlookInterop.ContactItem outlookItem =
                    GetOutlookApplication().CreateItem(OutlookInterop.OlItemType.olContactItem);

                // Move returns the item in _contactFolder, and that item, not the original
                // outlookItem, is wrapped and saved.
                dynamic newContact = _contactSyncItemFactory.Create(outlookItem.Move(_contactFolder), contact);
                newContact.SaveChangesToOutlook();
            }
            catch (COMException ex)
            {
                if (ExceptionCauseIsInvalidData(ex))
                {
                    throw new UpdateContactException(ContactValidator.FailureReason.Unknown);
                }
                Logger.Warn("COMException while saving contact {0}, {1} ({2})", contact.Surname, contact.Firstname, contact.FormattedName);
                Logger.WarnException("Details", ex);
                throw;
            }
        }

        public void DeleteContact(OutlookContactSyncItem contact)
        {
            var href = string.Copy(contact.Href ?? "");
            Logger.Debug("Deleting contact with href {0}", href);

            contact.DeleteFromOutlook();
        }

        public void CreateDummyEvent(string href)
        {
            // Placed in _calendarFolder under the given href, like CreateEvent, so a calendar
            // fetch must have run first.
            var dummyItem = new DummyOutlookCalendarSyncItem(GetOutlookApplication(), _calendarFolder, href);
            dummyItem.SaveChangesToOutlook();
        }

        public OutlookVersion GetOutlookVersion()
        {
            // Returns the value cached by Logon rather than asking Outlook again.
            return _outlookVersion;
        }

        /// <summary>
        /// Maps the leading major version of Outlook's version string to an enum value. Example:
        /// "15.0.4569" starts with "15" and gives Outlook2013. A string starting with "13" or "11"
        /// matches nothing, is logged as an error and gives Unknown.
        /// </summary>
        private OutlookVersion GetOutlookVersionInternal()
        {
            var version = GetOutlookApplication().Version;

            if (version.StartsWith("12"))
            {
                return OutlookVersion.Outlook2007;
            }
            if (version.StartsWith("14"))
            {
                return OutlookVersion.Outlook2010;
            }
            if (version.StartsWith("15"))
            {
                return OutlookVersion.Outlook2013;
            }
            if (version.StartsWith("16"))
            {
                return OutlookVersion.Outlook2016;
            }

            Logger.Error("Unknown Outlook version: {0}", version);
            return OutlookVersion.Unknown;
        }

        /// <summary>
        /// Saves the wrapped contact as it is, with no validation, unlike the two-argument
        /// overload.
        /// </summary>
        public void UpdateOutlookContact(OutlookContactSyncItem contact)
        {
            Logger.Debug("Saving changes to contact with href {0}", contact.Href);
            contact.SaveChangesToOutlook();
        }

        /// <summary>
        /// Validates the source contact first and throws on any problem. It then copies it into the
        /// Outlook contact and saves through the one-argument overload, with the same COMException
        /// handling as CreateContact.
        /// </summary>
        public void UpdateOutlookContact(OutlookContactSyncItem toContact, ContactSyncItem fromContact)
        {
            var problems = _contactValidator.ValidateContact(fromContact);
            if (problems.Any())
            {
                throw new UpdateContactException(problems);
            }

            try
            {
                var toHref = string.Copy(toContact.Href ?? "");
                var fromHref = string.Copy(fromContact.Href ?? "");
                Logger.Debug("Updating contact with href {0} from DAV event with href {1}", toHref, fromHref);

                toContact.CopyContact(fromContact);
                UpdateOutlookContact(toContact);
            }
            catch (COMException ex)
            {
                if (ExceptionCauseIsInvalidData(ex))
                {
                    throw new UpdateContactException(ContactValidator.FailureReason.Unknown);
                }
                Logger.Warn("COMException while saving contact {0}, {1} ({2})", fromContact.Surname, fromContact.Firstname, fromContact.FormattedName);
                Logger.WarnException("Details", ex);
                throw;
            }
            
        }

        private bool ExceptionCauseIsInvalidData(COMException ex)
        {
            // Compares the exception message with one fixed text, so only a message with exactly
            // that wording counts as invalid data.
            return ex.Message == "Das Objekt unterstützt diese Methode nicht.";
        }

        /// <summary>
        /// Returns the store to be used. If userDefinedProperty is given the default store is searched for 
        /// a folder containing an userproperty with the supplied value and returned if such a folder exists.
        /// If userDefinedProperty is not given or no folder has been found, the PST data file
        /// given by the storage path and store name is used.
        /// </summary>
        /// <param name="userDefinedProperty">the userproperty to search for, default is null</param>
        /// <returns>the Store to be used</returns>
        private OutlookInterop.Store GetStore(string userDefinedProperty = null)
        {
            if (userDefinedProperty != null)
            {
                OutlookInterop.Store store = GetOutlookApplication().GetNamespace(OutlookNamespace).DefaultStore;
                // Only direct children of the default store's root folder are checked, and the
                // first folder carrying the property decides the result.
                foreach (OutlookInterop.MAPIFolder folder in store.GetRootFolder().Folders)
                {
                    if (folder.UserDefinedProperties.Find(userDefinedProperty) != null)
                    {
                        return store;
                    }
                }
            }

            // Reached with no argument, or when no root folder of the default store carries the
            // property; the PST file is resolved from the store name and storage path given to the
            // constructor.
            return DataFileProvider.GetPSTDataFile(GetOutlookApplication(), _storeName, _storagePath);
        }
    }
}
