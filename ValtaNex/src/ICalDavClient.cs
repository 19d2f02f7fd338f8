/*
 * Calendar operations implemented by CalDavClient and RetryingCalDavClient: listing calendars and
 * events, reading, adding, replacing and deleting events, and renaming a calendar.
 */
namespace ValtaNex
{
    using System.Collections.Generic;

    public interface ICalDavClient
    {
        IEnumerable<DetailedDavEntry> FetchCalendars();
        IEnumerable<DetailedDavEntry> FetchEvents(DavEntry calendar);
        string FetchEvent(DavEntry @event);
        void DeleteEvent(DavEntry @event);
        DavEntry UpdateEvent(DavEntry @event, string content);
        DavEntry AddEvent(DavEntry calendar, string content);
        void UpdateCalendarName(DavEntry calendar, string calendarName);
    }
}
