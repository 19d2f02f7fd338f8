/*
 * Calendar operations that CalDavClient performs over HTTP and RetryingCalDavClient wraps with
 * retries, so callers can use either one.
 */
using System.Collections.Generic;

namespace ValtaNex {
    public interface ICalDavClient {
        IEnumerable<DetailedDavEntry> FetchCalendars();
        IEnumerable<DetailedDavEntry> FetchEvents(DavEntry calendar);
        string FetchEvent(DavEntry @event);
        void DeleteEvent(DavEntry @event);
        DavEntry UpdateEvent(DavEntry @event, string content);
        DavEntry AddEvent(DavEntry calendar, string content);
    }
}
