/*
 * Shared WebDAV plumbing for the CalDAV and CardDAV clients. It builds requests with Basic
 * authentication and an optional User-Agent and sends them through the injected IHttpClient.
 * PROPFIND listings become DetailedDavEntry lists, and PUTs for adds and updates yield a DavEntry
 * built from the response ETag and Location headers; GET, DELETE and PROPPATCH only check the
 * status. Every request method throws XDavException carrying the status when it is outside
 * 200-299, so callers and the retry wrapper can react to codes such as 401.
 */
namespace ValtaNex
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Security;
    using System.Xml.Linq;

    using NLog;

    using ZenleRo.Base;
    using ZenleRo.Functional;
    using ZenleRo.Network.Http;

    public abstract class XDavClient
    {
        /// <summary>
        /// Credentials sent with every request as a Basic authentication header built by
        /// GetDefaultHeaders.
        /// </summary>
        private readonly string _userName;
        private readonly string _password;
        private readonly IHttpClient _httpClient;
        /// <summary>
        /// When set, its value goes out as the User-Agent header on every request.
        /// </summary>
        private readonly Optional<string> _userAgent;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        protected const string XmlContentType = "application/xml; charset=utf-8";
        protected static readonly Dictionary<string, string> NoHeaders = new Dictionary<string, string>();

        protected XDavClient(string userName, string password, IHttpClient httpClient, Optional<string> userAgent)
        {
            // The Optional itself must be non-null; an empty Optional means no User-Agent header
            // is sent.
            _userAgent = Precondition.NotNull(userAgent, "userAgent");
            _userName = Precondition.NotNull(userName, "username");
            _password = Precondition.NotNull(password, "password");
            _httpClient = Precondition.NotNull(httpClient, "httpClient");
        }

        /// <summary>
        /// Sends an XML-bodied request for PROPFIND and PROPPATCH and returns the response
        /// unchecked; callers test the status.
        /// </summary>
        private Response Request(Uri uri, string method, int depth, string body)
        {
            var headers = GetDefaultHeaders();

            // A depth of 0 or more adds a Depth header, and a negative depth leaves it out; the
            // body is always labelled as UTF-8 XML.
            if (depth >= 0)
            {
                headers.Add(new Header("Depth", depth.ToString(CultureInfo.InvariantCulture)));
            }

            headers.Add(new Header("Content-Type", XmlContentType));

            var request = new Request(uri, method, headers, Content.FromUtf8String(body));
            return _httpClient.Execute(request);
        }

        private List<Header> GetDefaultHeaders()
        {
            // A new list on each call, so headers that Request or CreatePutRequest append belong
            // to one request only.
            var headers = new List<Header> {new BasicAuthenticationHeader(_userName, _password)};
            if (_userAgent.IsSome)
            {
                headers.Add(new Header("User-Agent", _userAgent.Value));
            }

            return headers;
        }

        /// <summary>
        /// Lists url and, at depth 1, its direct children. resourceTypeFilter receives each
        /// response's resourcetype element and decides which responses become entries.
        /// </summary>
        protected ReadOnlyCollection<DetailedDavEntry> FetchEntries(Uri url, Func<XElement, bool> resourceTypeFilter)
        {
            if (url == null)
            {
                throw new ArgumentNullException("url");
            }

            Logger.Debug("Fetching entries from {0}", url);
            // Asks for exactly the properties read below: privileges, ETag, resource type, display
            // name and last-modified time.
            var response = Request(url, "PROPFIND", 1, @"<d:propfind xmlns:d=""DAV:"" xmlns:cs=""http://calendarserver.org/ns/"">                                              
                    <d:prop>
                        <d:current-user-privilege-set />
                        <d:getetag />
                        <d:resourcetype />
                        <d:displayname />    
                        <d:getlastmodified />                           
                    </d:prop>
                  </d:propfind>");

            Logger.Debug("Got response: {0} {1}", response.StatusCode, response.ReasonPhrase);
            // Integer division keeps only 200 to 299: 207 gives 2 and passes, while 301 gives 3
            // and 404 gives 4, and both throw.
            if (response.StatusCode / 100 != 2)
            {
                Logger.Warn("Fetching entries from {0} returned HTTP status code {1}", url, response.StatusCode);
                throw new XDavException(
                    "Expected HTTP status code 2xx, got " + response.StatusCode,
                    response.StatusCode);
            }

            var ret = new List<DetailedDavEntry>();
            // The multistatus body is parsed from the response stream; each DAV response child
            // describes one resource.
            var root = XElement.Load(response.Content.Stream);

            foreach (var xElement in root.Elements(Dav("response")))
            {
                // The props of all propstats are read together, so a property that the server
                // reports in a separate 404 propstat is found, empty.
                var propstats = xElement.Elements(Dav("propstat"));
                var props = new XElement(Dav("prop"), propstats.Elements(Dav("prop")).Elements());
                var resourceType = props.Element(Dav("resourcetype"));
                // The filter gets null when no propstat held a resourcetype element.
                if (resourceTypeFilter(resourceType))
                {
                    // These lookups need each property to appear in some propstat; an empty
                    // property gives an empty string.
                    var displayName = props.Element(Dav("displayname")).Value;
                    // The href comes from the response element itself, not from a prop, and is
                    // kept exactly as the server wrote it.
                    var href = xElement.Element(Dav("href")).Value;
                    var etag = props.Element(Dav("getetag")).Value;
                    var privileges = GetPrivileges(props);

                    var lastmodified = props.Element(Dav("getlastmodified")).Value;
                    // An empty value gives DateTime.MinValue. Otherwise the value must match the
                    // RFC 1123 pattern (day name, day, month name, year, time, then GMT), or
                    // ParseExact throws FormatException.
                    var lastModifiedDate = string.IsNullOrEmpty(lastmodified)
                                               ? DateTime.MinValue
                                               : DateTime.ParseExact(
                                                   lastmodified,
                                                   CultureInfo.CurrentCulture.DateTimeFormat.RFC1123Pattern,
                                                   CultureInfo.InvariantCulture);

                    var entry = new DetailedDavEntry(href, etag, displayName, lastModifiedDate, privileges);
                    ret.Add(entry);
                }
            }

            // A read-only wrapper over the filled list; the whole response has been parsed by this
            // point.
            return ret.AsReadOnly();
        }

        protected void UpdateProperty(Uri url, DavEntry entry, string propertyName, string propertyValue)
        {
            if (url == null)
            {
                throw new ArgumentNullException("url");
            }

            Logger.Debug("Updating property for {0}", url);
            // propertyName is lowercased into an element name in the DAV namespace, so displayname
            // becomes d:displayname. propertyValue is XML-escaped, so characters such as < and &
            // stay text.
            var response = Request(url, "PROPPATCH", 1, @"<d:propertyupdate xmlns:d=""DAV:"" xmlns:cs=""http://calendarserver.org/ns/"">
                    <d:set>
                        <d:prop>
                            <d:" + propertyName.ToLower() + ">" + SecurityElement.Escape(propertyValue) + @"</d:" +
                                         propertyName.ToLower() + @">
                        </d:prop>
                    </d:set>
                    <d:prop>
                        <d:current-user-privilege-set />
                        <d:getetag />
                        <d:resourcetype />
                        <d:displayname />    
                        <d:getlastmodified />                           
                    </d:prop>
                  </d:propertyupdate>");

            Logger.Debug("Got {0} {1}", response.StatusCode, response.ReasonPhrase);
            // Only the status line is checked; the per-property results in the body are not read.
            if (response.StatusCode / 100 != 2)
            {
                Logger.Warn("Updating property for {0} returned HTTP status code {1}", url, response.StatusCode);
                throw new XDavException("Expected HTTP 2xx, got: " + response.StatusCode, response.StatusCode);
            }
        }

        private List<string> GetPrivileges(XElement props)
        {
            // Each child of current-user-privilege-set wraps one privilege, and the local name of
            // its first child is taken, so <d:privilege><d:write/></d:privilege> yields write.
            // Wrappers with no child are skipped, and the namespace of the name is dropped.
            return
                props.Element(Dav("current-user-privilege-set"))
                    .Elements()
                    .Where(p => p.Elements().FirstOrDefault() != null)
                    .Select(p => p.Elements().FirstOrDefault()?.Name.LocalName)
                    .Where(p => p != null).ToList();
        }

        private XName Dav(string name)
        {
            // DAV: is the WebDAV XML namespace used for every standard element here.
            return XName.Get(name, "DAV:");
        }

        protected Response FetchEntry(Uri baseUrl, DavEntry entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry");
            }

            // An absolute-path href replaces baseUrl's path but keeps its scheme and host; a full
            // URL replaces baseUrl entirely.
            var url = new Uri(baseUrl, entry.Href);
            Logger.Debug("Fetching entry from {0}", url);

            var headers = GetDefaultHeaders();
            // Only the authentication and User-Agent headers are sent, with no Depth or
            // Content-Type.
            var request = new Request(url, "GET", headers, Content.None());
            var response = _httpClient.Execute(request);

            Logger.Debug("Got {0} {1}", response.StatusCode, response.ReasonPhrase);
            if (response.StatusCode / 100 != 2)
            {
                Logger.Warn("Fetching entry from {0} returned HTTP status code {1}", url, response.StatusCode);
                throw new XDavException("Expected HTTP 2xx, got: " + response.StatusCode, response.StatusCode);
            }

            // Returned as received; the calendar and card clients decode its content as UTF-8.
            return response;
        }

        protected Response DeleteEntry(Uri baseUrl, DavEntry entry)
        {
            if (baseUrl == null)
            {
                throw new ArgumentNullException("baseUrl");
            }

            if (entry == null)
            {
                throw new ArgumentNullException("entry");
            }

            var url = new Uri(baseUrl, entry.Href);
            Logger.Debug("Deleting entry {0}", url);

            var headers = GetDefaultHeaders();
            // Only the entry's href is used; its ETag is not sent with the DELETE.
            var request = new Request(url, "DELETE", headers, Content.None());
            var response = _httpClient.Execute(request);

            Logger.Debug("Got {0} {1}", response.StatusCode, response.ReasonPhrase);
            if (response.StatusCode / 100 != 2)
            {
                Logger.Warn("Deleting entry from {0} returned HTTP status code {1}", url, response.StatusCode);
                throw new XDavException("Expected HTTP 2xx, got: " + response.StatusCode, response.StatusCode);
            }

            return response;
        }

        protected DavEntry UpdateEntry(Uri baseUrl, DavEntry entry, string contentType, string content)
        {
            if (baseUrl == null)
            {
                throw new ArgumentNullException("baseUrl");
            }

            if (entry == null)
            {
                throw new ArgumentNullException("entry");
            }

            if (contentType == null)
            {
                throw new ArgumentNullException("contentType");
            }

            if (content == null)
            {
                throw new ArgumentNullException("content");
            }

            var url = new Uri(baseUrl, entry.Href);
            Logger.Debug("Updating entry {0}", url);

            // The PUT carries no If-Match header; entry contributes only its href.
            var request = CreatePutRequest(url, contentType, content);
            var response = _httpClient.Execute(request);

            Logger.Debug("Got {0} {1}", response.StatusCode, response.ReasonPhrase);
            if (response.StatusCode / 100 != 2)
            {
                Logger.Warn("Updating entry {0} returned HTTP status code {1}", url, response.StatusCode);
                // The content that was sent goes into the exception's Payload.
                throw new XDavException(
                    "Expected HTTP status code 2xx, got: " + response.StatusCode,
                    response.StatusCode,
                    content);
            }

            // Header names match in any letter case. With no ETag the entry gets an empty one.
            var etag = response.Headers.FirstOrDefault(h => IsHeader(h, "ETag"))?.Value ?? string.Empty;
            var locationHeader = response.Headers.FirstOrDefault(h => IsHeader(h, "Location"));
            // The new href comes from Location when the server sent one, otherwise from the
            // request URL.
            var href = locationHeader == null ? url.ToString() : locationHeader.Value;
            // An absolute URL is cut to its path and query, so a resource whose path is /cal/a.ics
            // returns /cal/a.ics. A relative Location is kept as given.
            if (Uri.IsWellFormedUriString(href, UriKind.Absolute))
            {
                href = new Uri(href).PathAndQuery;
            }

            Logger.Debug("New etag: {0}", etag);
            Logger.Debug("New location: {0}", href);
            return new DavEntry(href, etag);
        }

        private static bool IsHeader(Header header, string name)
        {
            return string.Equals(header.Name, name, StringComparison.OrdinalIgnoreCase);
        }

        private Request CreatePutRequest(Uri url, string contentType, string content)
        {
            var headers = GetDefaultHeaders();
            // The Content-Type is the caller's media type, such as text/calendar, rather than the
            // XML type that Request sets.
            headers.Add(new Header("Content-Type", contentType));
            return new Request(url, "PUT", headers, Content.FromUtf8String(content));
        }

        protected DavEntry AddEntry(Uri url, string contentType, string content)
        {
            if (url == null)
            {
                throw new ArgumentNullException("url");
            }

            if (contentType == null)
            {
                throw new ArgumentNullException("contentType");
            }

            if (content == null)
            {
                throw new ArgumentNullException("content");
            }

            Logger.Debug("Adding entry {0}", url);

            // A PUT to the exact url given, with no conditional header; the response is handled as
            // in UpdateEntry.
            var request = CreatePutRequest(url, contentType, content);
            var response = _httpClient.Execute(request);

            Logger.Debug("Got {0} {1}", response.StatusCode, response.ReasonPhrase);
            if (response.StatusCode / 100 != 2)
            {
                Logger.Warn("Adding entry to {0} returned HTTP status code {1}", url, response.StatusCode);
                throw new XDavException(
                    "Expected HTTP status code 2xx, got: " + response.StatusCode,
                    response.StatusCode,
                    content);
            }

            // A missing ETag header gives an empty one, as in UpdateEntry.
            var etag = response.Headers.FirstOrDefault(h => IsHeader(h, "ETag"))?.Value ?? string.Empty;

            var locationHeader = response.Headers.FirstOrDefault(h => IsHeader(h, "Location"));
            // Same href rule as UpdateEntry: Location if sent, else the request URL, cut to path
            // and query when absolute.
            var href = locationHeader == null ? url.ToString() : locationHeader.Value;
            if (Uri.IsWellFormedUriString(href, UriKind.Absolute))
            {
                href = new Uri(href).PathAndQuery;
            }

            Logger.Debug("New etag: {0}", etag);
            Logger.Debug("New location: {0}", href);

            return new DavEntry(href, etag);
        }
    }
}
