/*
 * Talks CalDAV to one server root URL through the shared XDavClient requests. It lists calendar
 * collections and the .ics resources in a calendar, and it reads, creates, replaces, deletes and
 * renames them. Every href is resolved against the root URL given to the constructor, so hrefs
 * from a listing can be passed straight back in. Methods reject a null entry or a null content
 * argument and then make one request through a base-class method, which throws XDavException on
 * any status outside 200-299.
 */
namespace ValtaNex
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    using NLog;

    using ZenleRo.Base;
    using ZenleRo.Functional;
    using ZenleRo.Network.Http;

    public class CalDavClient : XDavClient, ICalDavClient
    {
        /// <summary>
        /// Root URL that every href is resolved against; FetchCalendars also lists it directly.
        /// </summary>
        private readonly Uri _url;
        private const string CalendarContentType = "text/calendar; charset=utf-8";
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public CalDavClient(
            Uri url,
            string userName,
            string password,
            IHttpClient httpClient,
            Optional<string> userAgent) : base(userName, password, httpClient, userAgent)
        {
            if (url == null)
            {
                throw new ArgumentNullException("url");
            }

            _url = url;
        }

        public IEnumerable<DetailedDavEntry> FetchCalendars()
        {
            Logger.Debug("Fetching CalDav entries");
            // PROPFIND at depth 1 returns the root and its direct children. Only those whose
            // resourcetype holds a calendar element in the CalDAV namespace are kept.
            return this.FetchEntries(_url, (e) => e.Elements().Any(x => x.Name == CalDav("calendar")));
        }

        public IEnumerable<DetailedDavEntry> FetchEvents(DavEntry calendar)
        {
            if (calendar == null)
            {
                throw new ArgumentNullException("calendar");
            }

            Logger.Debug("Fetching CalDav events");
            // Every child of the calendar is read, then only hrefs ending in .ics (compared
            // case-sensitively) are kept, which also drops the collection itself that a depth-1
            // listing includes. The request runs before this returns; only the filter is deferred.
            return this.FetchEntries(new Uri(_url, calendar.Href), (e) => true)
                .Where(e => e.Href.EndsWith(".ics", StringComparison.Ordinal));
        }

        public string FetchEvent(DavEntry @event)
        {
            if (@event == null)
            {
                throw new ArgumentNullException("event");
            }

            Logger.Debug("Fetching event: {0}", @event.Href);
            return FetchEntry(_url, @event).Content.ToUtf8String();
        }

        public void DeleteEvent(DavEntry @event)
        {
            if (@event == null)
            {
                throw new ArgumentNullException("event");
            }

            Logger.Debug("Deleting event: {0}", @event.Href);
            DeleteEntry(_url, @event);
        }

        public DavEntry UpdateEvent(DavEntry @event, string content)
        {
            if (@event == null)
            {
                throw new ArgumentNullException("event");
            }

            if (content == null)
            {
                throw new ArgumentNullException("content");
            }

            Logger.Debug("Updating event: {0}", @event.Href);
            return UpdateEntry(_url, @event, CalendarContentType, content);
        }

        public DavEntry AddEvent(DavEntry calendar, string content)
        {
            if (calendar == null)
            {
                throw new ArgumentNullException("calendar");
            }

            if (content == null)
            {
                throw new ArgumentNullException("content");
            }

            // The resource name is a fresh GUID, so a second call with the same content makes a
            // second event.
            var name = Guid.NewGuid().ToString();
            // Standard relative resolution. A calendar href of /cal/home/ puts the event at
            // /cal/home/<guid>.ics, but without the trailing slash (/cal/home) the last segment is
            // replaced, giving /cal/<guid>.ics.
            var url = new Uri(new Uri(_url, calendar.Href), name + ".ics");
            Logger.Debug("Adding event to {0}", url);
            return AddEntry(url, CalendarContentType, content);
        }

        public void UpdateCalendarName(DavEntry calendar, string calendarName)
        {
            if (calendar == null)
            {
                throw new ArgumentNullException("calendar");
            }

            var url = new Uri(_url, calendar.Href);
            // Sets the DAV displayname property; UpdateProperty XML-escapes the name.
            UpdateProperty(url, calendar, "displayname", calendarName);
        }

        private XName CalDav(string name)
        {
            // CalDAV XML namespace, used to recognise calendar collections inside resourcetype.
            return XName.Get(name, "urn:ietf:params:xml:ns:caldav");
        }
    }
}
