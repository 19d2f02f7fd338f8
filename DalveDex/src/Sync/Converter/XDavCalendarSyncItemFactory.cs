/*
 * Creates XDavCalendarSyncItem objects, either from CalDAV iCalendar text with its href or by
 * exporting an Outlook event to iCalendar. The constructor stores whether the version is
 * Outlook2016.
 */
using DalveDex.Outlook;
using DalveDex.Sync.Datatypes.Calendars;

namespace DalveDex.Sync.Converter
{
    internal class XDavCalendarSyncItemFactory : IXDavCalendarSyncItemFactory
    {
        private readonly bool _outlook2016;

        public XDavCalendarSyncItemFactory(OutlookVersion outlookVersion)
        {
            _outlook2016 = outlookVersion == OutlookVersion.Outlook2016;
        }

        public IXDavCalendarSyncItem CreateFromCalDav(string iCalendar, string href)
        {
            return new XDavCalendarSyncItem(iCalendar, href);
        }

        public IXDavCalendarSyncItem CreateFromOutlook(IOutlookCalendarSyncItem outlookEvent)
        {
            return new XDavCalendarSyncItem(outlookEvent);
        }
    }
}
