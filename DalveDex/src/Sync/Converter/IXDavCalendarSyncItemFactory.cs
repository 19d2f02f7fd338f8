/*
 * Builds server-side calendar sync items, either from iCalendar text with its href or from an
 * Outlook event.
 */
using DalveDex.Sync.Datatypes.Calendars;

namespace DalveDex.Sync.Converter
{
    public interface IXDavCalendarSyncItemFactory
    {
        IXDavCalendarSyncItem CreateFromCalDav(string iCalendar, string href);
        IXDavCalendarSyncItem CreateFromOutlook(IOutlookCalendarSyncItem outlookEvent);
    }
}
