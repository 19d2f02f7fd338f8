/*
 * Calendar operations become WebDAV calls on the base client, each resolved against the account
 * URL given at construction. FetchCalendars lists the collections whose resource type carries a
 * CalDAV calendar element, and FetchEvents lists the .ics members of one of them. The hrefs in
 * those entries are what the fetch, update and delete methods later resolve against the same URL.
 * New events are stored with a PUT under a fresh GUID name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenleRo.Base;
using ZenleRo.Network.Http;
using NLog;
using ZenleRo.Functional;

namespace ValtaNex {
    public class CalDavClient : XDavClient, ICalDavClient {
        public CalDavClient(Uri url, string userName, string password, IHttpClient httpClient, Optional<string> userAgent)
            : base(userName, password, httpClient, userAgent) {

            if (url == null) throw new ArgumentNullException("url");
            _url = url;
        }

        public IEnumerable<DetailedDavEntry> FetchCalendars() {
            Logger.Debug("Fetching CalDav entries");
            // The filter sees the merged resourcetype element, so a plain collection with no
            // calendar element in the CalDAV namespace is left out.
            return FetchEntries(_url, e => e.Elements().Any(x => x.Name == CalDav("calendar")));
        }

        public IEnumerable<DetailedDavEntry> FetchEvents(DavEntry calendar) {
            if (calendar == null) throw new ArgumentNullException("calendar");
            Logger.Debug("Fetching CalDav events");
            // The suffix test is ordinal and case-sensitive, so an href ending in ".ICS" is
            // dropped, as is the calendar's own entry unless its href ends in .ics.
            return FetchEntries(new Uri(_url, calendar.Href), e => true).Where(e => e.Href.EndsWith(".ics", StringComparison.Ordinal));
        }

        public string FetchEvent(DavEntry @event) {
            if (@event == null) throw new ArgumentNullException("event");
            Logger.Debug("Fetching event: {0}", @event.Href);
            return FetchEntry(_url, @event).Content.ToUtf8String();
        }

        public void DeleteEvent(DavEntry @event) {
            if (@event == null) throw new ArgumentNullException("event");
            Logger.Debug("Deleting event: {0}", @event.Href);
            DeleteEntry(_url, @event);
        }

        public DavEntry UpdateEvent(DavEntry @event, string content) {
            if (@event == null) throw new ArgumentNullException("event");
            if (content == null) throw new ArgumentNullException("content");
            Logger.Debug("Updating event: {0}", @event.Href);
            return UpdateEntry(_url, @event, CalendarContentType, content);
        }

        public DavEntry AddEvent(DavEntry calendar, string content) {
            if (calendar == null) throw new ArgumentNullException("calendar");
            if (content == null) throw new ArgumentNullException("content");

            string name = Guid.NewGuid().ToString();
            // The name is resolved relative to the calendar's URL, so a calendar href of
            // "/cal/work/" gives "/cal/work/<guid>.ics"; without the trailing slash the segment
            // "work" would be replaced.
            Uri entryUri = new Uri(new Uri(_url, calendar.Href), name + ".ics");
            Logger.Debug("Adding event to {0}", entryUri);

            return AddEntry(entryUri, CalendarContentType, content);
        }


        private System.Xml.Linq.XName CalDav(string name) {
            return System.Xml.Linq.XName.Get(name, "urn:ietf:params:xml:ns:caldav");
        }

        private readonly Uri _url;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private const string CalendarContentType = "text/calendar; charset=utf-8";
    }
}
