/*
 * Outlook side of the sync. A session is opened with Logon and closed with Logoff. Contacts and
 * calendar items are fetched as sync items, then created, updated or deleted to match their server
 * counterparts. Calendars, the calendar group, the address book and data left by older software
 * can also be removed. FirstContactSync and FirstCalendarSync report whether a run is the first
 * one.
 */
using System.Collections.Generic;
using DalveDex.Sync.Datatypes.Calendars;
using DalveDex.Sync.Datatypes.Contacts;

namespace DalveDex.Outlook
{
    public interface IOutlookConnector
    {        
        void Logon();
        void Logoff();
        bool FirstContactSync { get; }
        bool FirstCalendarSync { get; }
        List<EmailAccount> ListEmailAccounts();
        void DeleteCalendarAndContactsFromOldSoftware();
        void DeleteCalendarGroup();
        void DeleteAddressBook();
        List<OutlookContactSyncItem> FetchOutlookContacts();
        void FindAndRemoveDeletedCalendars(ICollection<string> remoteCalendarIds);
        /// <summary>
        /// prepareFirstSync defaults to true, so a caller that omits it gets the first-sync
        /// preparation.
        /// </summary>
        List<IOutlookCalendarSyncItem> FetchOutlookCalendarItems(string calendarName, string calendarId, bool prepareFirstSync = true);
        bool CalendarNameChanged(string serverCalendarName, string serverCalendarId, out string newName);
        void UpdateOutlookContact(OutlookContactSyncItem toContact, ContactSyncItem fromContact);
        void UpdateOutlookContact(OutlookContactSyncItem contact);
        void UpdateEvent(IOutlookCalendarSyncItem toCalEvent, IXDavCalendarSyncItem fromDavCalEvent);
        void UpdateEvent(IOutlookCalendarSyncItem calEvent);
        void CreateContact(ContactSyncItem contact); 
        void CreateEvent(IXDavCalendarSyncItem davCalEvent);
        void DeleteEvent(IOutlookCalendarSyncItem calEvent);
        void DeleteContact(OutlookContactSyncItem contact);
        void CreateDummyEvent(string href);
        OutlookVersion GetOutlookVersion();
    }
}
