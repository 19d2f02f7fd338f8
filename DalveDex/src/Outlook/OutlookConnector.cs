/*
 * Connects the sync code to a local Outlook instance through COM interop and a Redemption MAPI
 * session. It finds or creates a marked contact folder and one folder per calendar in a PST data
 * file, or in the default store when that store already holds a matching marked folder, and it
 * reads, creates, updates and deletes items there. Logon must run first: it fixes the Outlook
 * version that the contact item factory needs and opens the RDO session that ListEmailAccounts and
 * Logoff use. The fetch methods set _contactFolder, _calendarFolder and the
 * FirstContactSync/FirstCalendarSync flags, and the create methods write into those cached
 * folders, so a fetch has to come before any create. Folders are recognised by user-defined marker
 * properties, not by their names, and each folder delete renames the folder with a prefix first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Windows;
using NLog;
using Redemption;
using DalveDex.Outlook;
using DalveDex.Properties;
using DalveDex.Sync.Converter;
using DalveDex.Sync.Datatypes.Calendars;
using DalveDex.Sync.Datatypes.Contacts;

namespace DalveDex.Outlook
{
    using Outlook = Microsoft.Office.Interop.Outlook;

    public class OutlookConnector : IOutlookConnector
    {
        /// <summary>
        /// Name given to a newly created contact folder. FetchOutlookContacts renames any found
        /// marked folder back to it, and DeleteAddressBook finds the folder by this name.
        /// </summary>
        private const string ContactFolderName = "Brirenix Kontakte";
        /// <summary>
        /// Name for the calendar navigation group. GetCalendarGroup also accepts the legacy names,
        /// and FetchOutlookCalendarItems renames a found group to this one.
        /// </summary>
        private const string CalendarGroupName = "Brirenix Kalender";
        private const string OutlookNamespace = "MAPI";
        private const string OutlookProcessName = "OUTLOOK";
        /// <summary>
        /// Prepended to a folder or group name just before it is deleted, in every delete path of
        /// this class.
        /// </summary>
        private const string RemovePrefix = "remove_";
        /// <summary>
        /// The presence of this property in a folder's UserDefinedProperties marks it as this
        /// program's address book. Its value is never read, only Find results are checked against
        /// null.
        /// </summary>
        private const string IsDalveDexAddressbookUserProperty = "DalveDexAddressbook";
        /// <summary>
        /// Presence-only marker for calendar folders, like the address book marker. Each calendar
        /// folder also carries a property named after its calendar id.
        /// </summary>
        private const string IsDalveDexCalendarUserProperty = "DalveDexCalendar";
        /// <summary>
        /// Root-level folder name that DeleteCalendarAndContactsFromOldSoftware removes.
        /// </summary>
        private const string OldFolderName = "BrirenixCloud";

        /// <summary>
        /// Number of attempts in DeleteCalendarGroup. Each COMException uses up one attempt.
        /// </summary>
        private const int DeleteCalendarGroupTries = 5;

        private readonly List<string> LegacyContactFolderNames = new List<string>() { "BrirenixCloud Kontakte" };

        /// <summary>
        /// Extra group names that GetCalendarGroup treats as the calendar group, so older groups
        /// are found and then renamed by FetchOutlookCalendarItems.
        /// </summary>
        private readonly List<string> LegacyCalendarGroupNames = new List<string>() { "BrirenixCloud Kalender" };
        private readonly ContactValidator _contactValidator = new ContactValidator();
        /// <summary>
        /// Set by FetchOutlookContacts. CreateContact moves new items into it, so it stays null
        /// until a contact fetch has run.
        /// </summary>
        private Outlook.MAPIFolder _contactFolder;
        /// <summary>
        /// Set by FetchOutlookCalendarItems. CreateEvent and CreateDummyEvent write into it, so a
        /// calendar fetch must come first.
        /// </summary>
        private Outlook.MAPIFolder _calendarFolder;
        /// <summary>
        /// Reset to null and looked up again at the start of each calendar fetch. It stays null
        /// when no explorer or module could be reached.
        /// </summary>
        private Outlook.NavigationGroup _calendarGroup;
        /// <summary>
        /// Serialises GetOutlookApplication, so only one thread at a time creates the application
        /// and probes its session.
        /// </summary>
        private readonly object _logonLock;
        /// <summary>
        /// Opened in Logon and used by ListEmailAccounts and Logoff. It is null before Logon.
        /// </summary>
        private RDOSession _session;
        private IOutlookContactSyncItemFactory _contactSyncItemFactory;
        private OutlookVersion _outlookVersion;
        /// <summary>
        /// Passed with _storeName to DataFileProvider.GetPSTDataFile whenever GetStore falls back
        /// to the PST data file.
        /// </summary>
        private readonly string _storagePath;
        private readonly string _storeName;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// True when the last FetchOutlookContacts had to create the contact folder, false when it
        /// found an existing one.
        /// </summary>
        public bool FirstContactSync { get; private set; }
        /// <summary>
        /// Set to true only when a calendar fetch created a new folder, and to false when it found
        /// one. It is left unchanged when prepareFirstSync is false.
        /// </summary>
        public bool FirstCalendarSync { get; private set; }

        /// <summary>
        /// Only stores settings. Outlook is not contacted until Logon or another call that reaches
        /// GetOutlookApplication.
        /// </summary>
        public OutlookConnector(string storagePath, string storeName)
        {
            _logonLock = new object();
            _storagePath = storagePath;
            _storeName = storeName;
        }

        /// <summary>
        /// Retries creating the application only for the error code the inline comment treats as
        /// server busy. It waits 5 seconds after each of the first four failures and rethrows on
        /// the fifth, so the worst case is 20 seconds of waiting.
        /// </summary>
        private Outlook.Application CreateApplication()
        {
            var tries = 0;
            while (true)
            {
                try
                {
                    tries++;
                    return new Outlook.Application();
                }
                catch (COMException e)
                {
                    // Any other COM error code propagates on the first attempt without any wait.
                    if (e.ErrorCode == -2146959355) //We'll just assume that's the "server is busy" error
                    {
                        Logger.Debug($"Failed to start Outlook, try #{tries}");
                        if (tries >= 5)
                        {
                            Logger.Error("Giving up starting Outlook");
                            throw;
                        }
                        Thread.Sleep(TimeSpan.FromSeconds(5));
                        Logger.Debug("Retrying starting Outlook");
                    }
                    else
                        throw; //don't retry if it wasn't the "server is busy" error.
                }
            }
        }

        /// <summary>
        /// Creates the application under the lock and then probes the MAPI namespace until it
        /// answers. Every public operation that touches Outlook goes through here, so a pending
        /// dialog in Outlook blocks the caller until it is closed.
        /// </summary>
        private Outlook.Application GetOutlookApplication()
        {
            lock (_logonLock)
            {
                var app = CreateApplication();
                var session = app.GetNamespace(OutlookNamespace);
                var connected = false;
                do
                {
                    try
                    {
                        // The returned folder is discarded. The call only tests whether the
                        // session accepts requests.
                        session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);
                        connected = true;
                    }
                    catch (COMException e)
                    {
                        // The probe repeats with no delay and no limit while this code comes back.
                        // Any other COM error ends the loop by throwing.
                        if (e.ErrorCode != -2147352567) //retry as long as we are in "Operation cancelled by user." caused by open Dialogbox in outlook.
                            throw;
                    }
                } while(connected!=true);
                return app;
            }
        }
       

        /// <summary>
        /// Order matters here: the version is read from a running application before the contact
        /// factory is built with it, and the RDO session is opened last.
        /// </summary>
        public void Logon()
        {
            Logger.Trace("Enter Logon()");
         
            GetOutlookApplication();
            _outlookVersion = GetOutlookVersionInternal();
            _contactSyncItemFactory = new OutlookContactSyncItemFactory(_outlookVersion);
            Logger.Debug("Outlook version: {0}",_outlookVersion);
            _session = RedemptionLoader.new_RDOSession();
            // A machine with no mail profiles throws NoMapiProfilesException before any logon
            // attempt is made.
            if (_session.Profiles.Count == 0)
            {
                throw new NoMapiProfilesException();
            }

            _session.Logon("", "", Missing.Value, Missing.Value, Type.Missing, Type.Missing);
            Logger.Trace("Leave Logon()");
        }

        public void Logoff()
        {
            Logger.Trace("Enter Logoff()");
            // Every exception is logged and swallowed. This includes the NullReferenceException
            // raised when Logon never opened a session.
            try
            {
                _session.Logoff();
            }
            catch (Exception e)
            {
                Logger.Error("Failed Logoff() " + e.Message);
            }

            Logger.Trace("Leave Logoff()");
        }

        /// <summary>
        /// Returns only IMAP accounts, each mapped to its IMAP user name. Any failure, including a
        /// missing session, yields an empty list, the same result as having no IMAP accounts.
        /// </summary>
        public List<EmailAccount> ListEmailAccounts()
        {
            try
            {
                Logger.Debug("Listing installed email accounts");
                return _session.Accounts
                    .Cast<RDOAccount>()
                    .Where(a => a.AccountType == rdoAccountType.atIMAP)
                    .Cast<RDOIMAPAccount>()
                    .Select(a => new EmailAccount(a.IMAP_UserName))
                    .ToList();
            }
            catch (Exception e)
            {
                Logger.Error("Failing ListEmailAccounts() " + e.Message);
                return new List<EmailAccount>();
            }
        }

        public void DeleteCalendarAndContactsFromOldSoftware()
        {
            // With no property argument, GetStore always returns the PST data file, so only that
            // file's root folders are searched. Only the first folder with this name is deleted.
            var folder = GetStore()
                .GetRootFolder()
                .Folders
                .Cast<Outlook.MAPIFolder>()
                .FirstOrDefault(f => f.Name == OldFolderName);

            if (folder != null)
            {
                Logger.Debug("Deleting folder of old software");
                folder.Delete();
            }
        }

        /// <summary>
        /// Creates the folder under the PST root and adds the presence marker that
        /// FetchOutlookContacts looks for. No value is assigned to the property.
        /// </summary>
        private Outlook.MAPIFolder CreateContactFolder()
        {
            Logger.Debug("Creating contact folder");
            //Make sure Outlook is started
            GetOutlookApplication();
            var folder = GetStore().GetRootFolder().Folders.Add(
                    ContactFolderName,
                    Outlook.OlDefaultFolders.olFolderContacts);

            folder.UserDefinedProperties.Add(IsDalveDexAddressbookUserProperty, Outlook.OlUserPropertyType.olYesNo);
            return folder;
        }

        private Outlook.MAPIFolder CreateCalendarFolder(Outlook._NavigationGroup calendarGroup, string folderName, string calendarId)
        {
            Logger.Debug("Creating calendar folder {0}", folderName);
            //Make sure Outlook is started
            GetOutlookApplication();
            // With no property argument this is always the PST data file. Later fetches still find
            // the folder there unless the default store holds a folder with the same calendar id.
            var folder = GetStore().GetRootFolder().Folders.Add(
                    folderName,
                    Outlook.OlDefaultFolders.olFolderCalendar);
            //add meta data
            folder.UserDefinedProperties.Add(calendarId, Outlook.OlUserPropertyType.olYesNo);
            // Along with the calendar id property added above, which lets fetches find the folder
            // through Find(calendarId), this marker lets FindAndRemoveDeletedCalendars treat the
            // folder as one of its own.
            folder.UserDefinedProperties.Add(IsDalveDexCalendarUserProperty, Outlook.OlUserPropertyType.olYesNo);
            folder.UserDefinedProperties.AddCalendarName(folderName);

            // Without a calendar group the folder stays ungrouped; a later fetch adds it once the
            // group exists.
            calendarGroup?.NavigationFolders.Add(folder);

            return folder;
        }

        /// <summary>
        /// Deletes every marked calendar folder whose properties contain none of the remote ids.
        /// For example, with remote ids {a, b}, a marked folder that has property c is deleted and
        /// one that has property a is kept. An empty collection deletes every marked folder in the
        /// store.
        /// </summary>
        public void FindAndRemoveDeletedCalendars(ICollection<string> remoteCalendarIds)
        {
            Logger.Trace("Enter FindAndRemoveDeletedCalendars()");
            Logger.Trace("Listing all folders from Outlook");
            // Passing the marker lets GetStore prefer the default store when it already holds a
            // marked folder.
            // The folders are listed before any is deleted, so a deletion shifts no folder past the
            // loop.
            foreach (Outlook.MAPIFolder folder in GetStore(IsDalveDexCalendarUserProperty).GetRootFolder().Folders.Cast<Outlook.MAPIFolder>().ToList())
            {
                Logger.Trace("Inspecting folder {0}", (String) (folder.Name ?? "").Clone());
                // Check if its one of ours..
                if (folder.UserDefinedProperties.Find(IsDalveDexCalendarUserProperty) != null &&
                    // Check that its really one to remove..
                    !remoteCalendarIds.Any(remoteCalendarId => folder.UserDefinedProperties.Find(remoteCalendarId) != null))
                {
                    Logger.Trace("Deleting folder {0}", (String) (folder.Name ?? "").Clone());
                    // Renamed with the removal prefix before deletion, the same order used by the
                    // other delete paths.
                    folder.Name = RemovePrefix + folder.Name;
                    folder.Delete();
                }
            }
            Logger.Trace("Leave FindAndRemoveDeletedCalendars()");
        }

        /// <summary>
        /// Needs an active explorer. Without one, the call chain throws a NullReferenceException,
        /// which CheckAndMakeCalendarGroup catches.
        /// </summary>
        private Outlook.NavigationGroup CreateCalendarGroup()
        {
            Logger.Debug("Creating calendar group");
            var activeExplorer = GetOutlookApplication().ActiveExplorer();
            var module = activeExplorer.NavigationPane.Modules.GetNavigationModule(Outlook.OlNavigationModuleType.olModuleCalendar) as Outlook.CalendarModule;
            return module.NavigationGroups.Create(CalendarGroupName);
        }

        /// <summary>
        /// Opens the inbox in a new explorer so that a navigation pane exists. It sleeps 500 ms
        /// after every attempt, including the one that succeeds, and retries only while the inline
        /// comment's "already displayed" code is returned.
        /// </summary>
        private void CreateExplorerView()
        {
            Logger.Debug("Creating explorer view");
            var explorers = GetOutlookApplication().Explorers;
            var inbox = GetOutlookApplication().GetNamespace(OutlookNamespace).GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox);
            bool notComplete;

            do
            {
                notComplete = false;
            
                try
                {
                    explorers.Add(inbox, Outlook.OlFolderDisplayMode.olFolderDisplayNormal);
                }
                catch (COMException e)
                {
                    if (e.ErrorCode != -2147467259) //This folder is already displayed in an explorer.
                        throw;
                    notComplete = true;
                }
                Thread.Sleep(500);
            } while (notComplete);
        }

        /// <summary>
        /// Finds the group, or creates it when GetCalendarGroup returns null. A
        /// NullReferenceException from either call leaves the field unchanged, which is why callers
        /// set it to null first.
        /// </summary>
        private void CheckAndMakeCalendarGroup()
        {
            try
            {
                _calendarGroup = GetCalendarGroup() ?? CreateCalendarGroup();
            }
            catch (NullReferenceException)
            {
                // Do nothing, _calendarGroup is still null
                // A dialog is rendered..
            }
        }

        /// <summary>
        /// First makes sure an explorer exists, then takes the calendar module from the active
        /// explorer, or from the first explorer that yields one. If no explorer is available,
        /// module stays null and the lookup below throws a NullReferenceException, which callers
        /// catch.
        /// </summary>
        private Outlook.NavigationGroup GetCalendarGroup()
        {
            if (GetOutlookApplication().ActiveExplorer() == null)
            {
                CreateExplorerView();
            }

            Outlook.CalendarModule module = null;

            // Get a Explorer so that the navigation pane are available.
            if (GetOutlookApplication().ActiveExplorer() == null)
            {
                foreach (Outlook.Explorer explorer in GetOutlookApplication().Explorers)
                {
                    // Hack to make sure the modules variable are available on the app
                    if (module == null)
                    {
                        module = explorer.NavigationPane.Modules.GetNavigationModule(Outlook.OlNavigationModuleType.olModuleCalendar) as Outlook.CalendarModule;
                    }
                }
            }
            else
            {
                module = GetOutlookApplication().ActiveExplorer().NavigationPane.Modules.GetNavigationModule(Outlook.OlNavigationModuleType.olModuleCalendar) as Outlook.CalendarModule;
            }

            // Returns the first group with the current or a legacy name, or null when there is
            // none.
            return module.NavigationGroups.Cast<Outlook.NavigationGroup>().FirstOrDefault(group => group.Name == CalendarGroupName || LegacyCalendarGroupNames.Contains(group.Name));
        }

        // This method needs to handle the Outlook2007 annoyance of calendargroup not being instansiated if outlook isn't displayed..
        public void DeleteCalendarGroup()
        {
            Logger.Debug("Deleting calendar group");
            // A COMException skips to the next attempt, and any other completed pass breaks the
            // loop, including a pass that found no group. After five COMExceptions the method
            // returns without throwing.
            for (int deleteTry = 0; deleteTry < DeleteCalendarGroupTries; deleteTry++)
            {
                try
                {
                    Outlook.NavigationGroup calendarGroup = null;
                    try
                    {
                        calendarGroup = GetCalendarGroup();
                    }
                    catch (NullReferenceException)
                    {
                        // Do nothing, calendarGroup is still null
                        // A dialog is rendered..
                    }

                    // Only on Outlook 2007 is the inbox displayed and the lookup tried again,
                    // because the group can be missing while Outlook isn't shown.
                    if (calendarGroup == null && IsOutlook2007())
                    {
                        ShowOutlook();
                        calendarGroup = GetCalendarGroup();
                    }

                    if (calendarGroup != null)
                    {
                        var module = GetOutlookApplication().ActiveExplorer().NavigationPane.Modules.GetNavigationModule(Outlook.OlNavigationModuleType.olModuleCalendar) as Outlook.CalendarModule;
                        // Always takes index 1, the first entry in the one-based COM collection.
                        // The loop depends on each folder deletion removing that folder from the
                        // group, so the count eventually reaches zero.
                        while (calendarGroup.NavigationFolders.Count > 0)
                        {
                            var folder = calendarGroup.NavigationFolders[1].Folder;
                            folder.Name = RemovePrefix + folder.Name;
                            Thread.Sleep(200);
                            folder.Delete();
                        }
                        calendarGroup.Name = RemovePrefix + calendarGroup.Name;
                        Thread.Sleep(200);
                        // The group is deleted only after it has been emptied and renamed.
                        module.NavigationGroups.Delete(calendarGroup);
                    }
                }
                catch (COMException e)
                {
                    Logger.DebugException("Got COMException while deleting calendar group", e);
                    // make sure this is really the first call to delete a calendar group, may throw an exception by some reasons...
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Matches by name and contact item type, not by the marker property. Only the first match
        /// is deleted, and the method returns right after.
        /// </summary>
        public void DeleteAddressBook()
        {
            Logger.Debug("Deleting address book");
            foreach (Outlook.MAPIFolder folder in GetStore().GetRootFolder().Folders)
            {
                if (folder.Name == ContactFolderName && folder.DefaultItemType == Outlook.OlItemType.olContactItem)
                {
                    folder.Name = RemovePrefix + folder.Name;
                    Thread.Sleep(200);
                    folder.Delete();
                    return;
                }
            }
        }

        /// <summary>
        /// Returns true, with newName set to the local folder name, when the local name differs
        /// from serverCalendarName and UpdateCalendarNameChanged returns false. If it returns true,
        /// the local folder is renamed to the server name and false is returned. The result is also
        /// false with a null newName when the names already match or no folder holds
        /// serverCalendarId.
        /// </summary>
        public bool CalendarNameChanged(string serverCalendarName, string serverCalendarId, out string newName)
        {
            // Recomputes _calendarGroup the same way FetchOutlookCalendarItems does, creating the
            // group when it is missing.
            _calendarGroup = null;
            CheckAndMakeCalendarGroup();

            if (_calendarGroup == null && IsOutlook2007())
            {
                ShowOutlook();
                CheckAndMakeCalendarGroup();
            }

            Logger.Debug("Fetching calendar items from Outlook folder {0}", serverCalendarName);
            // Uses the default store if any of its root folders holds serverCalendarId, otherwise
            // the PST file. The first matching appointment folder decides the result.
            foreach (Outlook.MAPIFolder folder in GetStore(serverCalendarId).GetRootFolder().Folders)
            {
                if (folder.UserDefinedProperties.Find(serverCalendarId) != null && folder.DefaultItemType == Outlook.OlItemType.olAppointmentItem)
                {
                    try
                    {
                        // If the calendar name isn't equal to the server name, change it!
                        if (folder.Name != serverCalendarName)
                        {
                            // Example: a local name "Work" and a server name "Home". If the
                            // extension returns true, the folder becomes "Home" and the method
                            // returns false. Otherwise it returns true with newName set to "Work".
                            if (UserDefinedPropertiesExtension.UpdateCalendarNameChanged(folder.UserDefinedProperties, serverCalendarName) == true)
                            {
                                folder.Name = serverCalendarName;
                                newName = null;
                                return false;
                            }
                            else
                            {
                                newName = folder.Name;
                                return true;
                            } 
                        }
                    }
                    catch (Exception)
                    {
                        // An exception on one folder moves on to the next candidate instead of
                        // failing the whole call.
                        continue;
                    }
                }
            }
            newName = null;
            return false;
        }

        /// <summary>
        /// Returns the items of the first appointment folder that carries calendarId, after making
        /// sure the calendar group contains it. If no folder is found and prepareFirstSync is true,
        /// a new folder is created. If it is false, an empty list is returned and _calendarFolder
        /// keeps its previous value.
        /// </summary>
        public List<IOutlookCalendarSyncItem> FetchOutlookCalendarItems(string calendarName, string calendarId,  bool prepareFirstSync = true)
        {
            _calendarGroup = null;
            CheckAndMakeCalendarGroup();

            if (_calendarGroup == null && IsOutlook2007())
            {
                ShowOutlook();
                CheckAndMakeCalendarGroup();
            }

            Logger.Debug("Fetching calendar items from Outlook folder {0}", calendarName);
            foreach (Outlook.MAPIFolder folder in GetStore(calendarId).GetRootFolder().Folders)
            {
                if (folder.UserDefinedProperties.Find(calendarId) != null && folder.DefaultItemType == Outlook.OlItemType.olAppointmentItem)
                {
                    try
                    {
                        // Update Calendar group if necessary...
                        if (_calendarGroup != null)
                        {
                            // If group is not named as it should be, fix this..,
                            _calendarGroup.Name = CalendarGroupName;

                            // If no folders are added to the group -> make sure all are
                            var folderExistsInGroup = false;
                            foreach (Outlook.NavigationFolder navigationFolder in _calendarGroup.NavigationFolders)
                            {
                                // Membership is tested by comparing EntryID values.
                                if (navigationFolder.Folder.EntryID == folder.EntryID)
                                {
                                    folderExistsInGroup = true;
                                }
                            }

                            if (!folderExistsInGroup)
                            {
                                _calendarGroup.NavigationFolders.Add(folder);
                            }
                        }
                     }
                    catch (Exception)
                    {
                    }

                    // Reached even when the group update above threw, because those errors are
                    // ignored so that items are still returned.
                    _calendarFolder = folder;
                    if (prepareFirstSync)
                    {
                        FirstCalendarSync = false;
                    }
                    return new List<IOutlookCalendarSyncItem>(GetAppointmentItemsFromFolder(folder).Select(appointmentItem => new OutlookCalendarSyncItem(appointmentItem)));
                }
            }

            // Outlook 2007 without a reachable group throws instead of creating a folder that
            // could not be added to a group.
            if (_calendarGroup == null && IsOutlook2007())
            {
                throw new Outlook2007FolderNotFoundException("Missing Folders");
            }

            if (prepareFirstSync)
            {
                // The new folder is added to _calendarGroup when one exists. FirstCalendarSync
                // then tells the caller that this folder was newly created.
                _calendarFolder = CreateCalendarFolder(_calendarGroup, calendarName, calendarId);
                FirstCalendarSync = true;
                return new List<IOutlookCalendarSyncItem>(GetAppointmentItemsFromFolder(_calendarFolder).Select(appointmentItem => new OutlookCalendarSyncItem(appointmentItem)));
            }
            return new List<IOutlookCalendarSyncItem>();
        }

        private void ShowOutlook()
        {
            // Displaying the inbox opens an explorer, which makes the navigation pane and calendar
            // groups available.
            GetOutlookApplication().GetNamespace(OutlookNamespace).Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox).Display();
        }

       
        private IList<Outlook.AppointmentItem> GetAppointmentItemsFromFolder(Outlook.MAPIFolder folder)
        {
            // OfType drops any items in the folder that are not appointments.
            return folder.Items.OfType<Outlook.AppointmentItem>().ToList();
        }

        private bool IsOutlook2007()
        {
            // Compares by the major-version prefix, the same test GetOutlookVersionInternal uses
            // to map "12" to Outlook2007.
            return GetOutlookApplication().Version.StartsWith("12");
        }

        public List<OutlookContactSyncItem> FetchOutlookContacts()
        {
            Logger.Debug("Fetching Outlook contacts");
            Logger.Trace("Iterating Outlook folders");
            // Searches the default store if it already holds a marked folder, otherwise the PST
            // file. The first marked folder that holds contacts wins.
            foreach (Outlook.MAPIFolder folder in GetStore(IsDalveDexAddressbookUserProperty).GetRootFolder().Folders)
            {
                Logger.Trace("Checking folder {0}", (String)(folder.Name ?? "").Clone());
                if (folder.UserDefinedProperties.Find(IsDalveDexAddressbookUserProperty) != null && folder.DefaultItemType == Outlook.OlItemType.olContactItem)
                {   
                    Logger.Trace("Found contact folder");
                    // Restoring the fixed name keeps the folder findable by DeleteAddressBook,
                    // which matches on this name.
                    folder.Name = ContactFolderName;
                    _contactFolder = folder;
                    FirstContactSync = false;
                    Logger.Trace("Retrieving contacts from folder");
                    // Items that are not ContactItem are skipped, and each remaining item is
                    // wrapped by the version-specific factory.
                    return _contactFolder.Items.Cast<object>()
                        .Where(contactItem => contactItem is Outlook.ContactItem)
                        .Select(contactItem => _contactSyncItemFactory.Create((Outlook.ContactItem)contactItem)).ToList();
                }
            }
            // A new folder is always created in the PST store, because GetStore() without a
            // property skips the default store.
            _contactFolder = CreateContactFolder();
            FirstContactSync = true;
            Logger.Trace("Retrieving contacts from newly created folder");
            return _contactFolder.Items.Cast<object>()
                .Where(contactItem => contactItem is Outlook.ContactItem)
                .Select(contactItem => _contactSyncItemFactory.Create((Outlook.ContactItem)contactItem)).ToList();
        }

        public void CreateEvent(IXDavCalendarSyncItem davCalEvent)
        {
            Logger.Debug("Creating Outlook event from DAV event with href {0}", davCalEvent.Href);
            // Writes into _calendarFolder, so this requires a prior FetchOutlookCalendarItems.
            new OutlookCalendarSyncItem(davCalEvent, GetOutlookApplication(), _calendarFolder).SaveChangesToOutlook();
        }

        public void DeleteEvent(IOutlookCalendarSyncItem calEvent)
        {
            var originalHref = (String) (calEvent.Href ?? "").Clone();
            Logger.Debug("Deleting Outlook event with href {0}", originalHref);
            calEvent.DeleteFromOutlook();
        }

        /// <summary>
        /// The Outlook item is replaced rather than edited: the old item is deleted first, then a
        /// new one is built from the DAV event in _calendarFolder.
        /// </summary>
        public void UpdateEvent(IOutlookCalendarSyncItem toCalEvent, IXDavCalendarSyncItem fromDavCalEvent)
        {
            var originalHref = (String) (toCalEvent.Href ?? "").Clone();
            var originalHrefForDav = (String) (fromDavCalEvent.Href ?? "").Clone();
            Logger.Debug("Updating Outlook event with href {0} from DAV event with href {1}", originalHref, originalHrefForDav);
            toCalEvent.DeleteFromOutlook();
            CreateEvent(fromDavCalEvent);
        }

        public void UpdateEvent(IOutlookCalendarSyncItem calEvent)
        {
            Logger.Debug("Saving changes from event with href {0}", calEvent.Href);
            calEvent.SaveChangesToOutlook();
        }

        /// <summary>
        /// Validation errors throw before Outlook is touched. The item is created in the default
        /// location and moved into _contactFolder, and the moved item returned by Move is the one
        /// that gets filled in and saved.
        /// </summary>
        public void CreateContact(ContactSyncItem contact)
        {
            Logger.Debug("Creating contact with href {0}", contact.Href);
            var contactValidationErrors = _contactValidator.ValidateContact(contact);
            if (contactValidationErrors.Any())
            {
                throw new UpdateContactException(contactValidationErrors);
            }
            try
            {
                Outlook.ContactItem contactItem = GetOutlookApplication().CreateItem(Outlook.OlItemType.olContactItem);
                // The factory result is held as dynamic, so SaveChangesToOutlook is resolved at
                // runtime on whatever type the factory returns.
                dynamic outlookContact = _contactSyncItemFactory.Create(contactItem.Move(_contactFolder), contact);
                outlookContact.SaveChangesToOutlook();
            }
            catch (COMException e)
            {
                // A COM error with the recognised message becomes an UpdateContactException with
                // reason Unknown. Any other COM error is logged with the contact's names and
                // rethrown unchanged.
                if (ExceptionCauseIsInvalidData(e))
                {
                    throw new UpdateContactException(ContactValidator.FailureReason.Unknown);
                }
                Logger.Warn("COMException while saving contact {0}, {1} ({2})", contact.Surname, contact.Firstname, contact.FormattedName);
                Logger.WarnException("Details", e);
                throw;
            }
            
        }

        public void DeleteContact(OutlookContactSyncItem contact)
        {
            var originalHref = (String) (contact.Href ?? "").Clone();
            Logger.Debug("Deleting contact with href {0}", originalHref);
            contact.DeleteFromOutlook();
        }

        /// <summary>
        /// Saves a placeholder event carrying only the given href into _calendarFolder.
        /// </summary>
        public void CreateDummyEvent(String href)
        {
            new DummyOutlookCalendarSyncItem(GetOutlookApplication(), _calendarFolder, href).SaveChangesToOutlook();
        }

        /// <summary>
        /// Returns the value cached by Logon without querying Outlook again.
        /// </summary>
        public OutlookVersion GetOutlookVersion()
        {
            return _outlookVersion;
        }

        /// <summary>
        /// Maps the major version prefix of the application's Version string. For example, "16.0.x"
        /// gives Outlook2016, while any prefix not listed, such as "13", is logged and returned as
        /// Unknown.
        /// </summary>
        private OutlookVersion GetOutlookVersionInternal()
        {
            string appVersion = GetOutlookApplication().Version;
            // https://social.msdn.microsoft.com/Forums/vstudio/en-US/95fd119e-bafb-4fa8-87cd-ad002f4f2047/microsoft-outlook-version-numbers?forum=outlookdev
            if (appVersion.StartsWith("12"))
            {
                return OutlookVersion.Outlook2007;
            }
            if (appVersion.StartsWith("14"))
            {
                return OutlookVersion.Outlook2010;
            }
            if (appVersion.StartsWith("15"))
            {
                return OutlookVersion.Outlook2013;
            }
            if (appVersion.StartsWith("16"))
            {
                return OutlookVersion.Outlook2016;
            }
            Logger.Error($"Unknown Outlook version: {appVersion}");

            return OutlookVersion.Unknown;
        }

        public void UpdateOutlookContact(OutlookContactSyncItem contact)
        {
            Logger.Debug("Saving changes to contact with href {0}", contact.Href);
            contact.SaveChangesToOutlook();
        }

        /// <summary>
        /// Validates the source first, then copies it into the existing Outlook item and saves it.
        /// COM errors are handled the same way as in CreateContact.
        /// </summary>
        public void UpdateOutlookContact(OutlookContactSyncItem toContact, ContactSyncItem fromContact)
        {
            var contactValidationErrors = _contactValidator.ValidateContact(fromContact);
            if (contactValidationErrors.Any())
            {
                throw new UpdateContactException(contactValidationErrors);
            }
            try
            {
                var originalHref = (String)(toContact.Href ?? "").Clone();
                var originalHrefForDav = (String)(fromContact.Href ?? "").Clone();
                Logger.Debug("Updating contact with href {0} from DAV event with href {1}", originalHref, originalHrefForDav);
                toContact.CopyContact(fromContact);
                UpdateOutlookContact(toContact);
            }
            catch (COMException e)
            {
                if (ExceptionCauseIsInvalidData(e))
                {
                    throw new UpdateContactException(ContactValidator.FailureReason.Unknown);
                }
                Logger.Warn("COMException while saving contact {0}, {1} ({2})", fromContact.Surname, fromContact.Firstname, fromContact.FormattedName);
                Logger.WarnException("Details", e);
                throw;
            }
        }

        /// <summary>
        /// An exact comparison of the message with one fixed text. Any other message returns false
        /// and leads to the log-and-rethrow path.
        /// </summary>
        private bool ExceptionCauseIsInvalidData(COMException ex)
        {
            return ex.Message == "Das Objekt unterstützt diese Methode nicht.";
        }

        /// <summary>
        /// With a property name, it returns the default store when any of its root folders carries
        /// that property. Otherwise, and whenever no property is given, it returns the PST data
        /// file for _storeName and _storagePath.
        /// </summary>
        private Outlook.Store GetStore(string userDefinedProperty = null)
        {
            if (userDefinedProperty != null)
            {
                var defaultStore = GetOutlookApplication().GetNamespace(OutlookNamespace).DefaultStore;
                if (defaultStore.GetRootFolder().Folders.Cast<Outlook.MAPIFolder>().Any(folder => folder.UserDefinedProperties.Find(userDefinedProperty) != null))
                {
                    return defaultStore;
                }
            }
            return DataFileProvider.GetPSTDataFile(GetOutlookApplication(), _storeName, _storagePath);
        }
    }
}
