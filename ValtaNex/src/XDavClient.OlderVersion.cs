/*
 * Shared WebDAV transport for the calendar and contact clients: it builds authenticated HTTP
 * requests, sends them through the injected IHttpClient and turns responses into entries or an
 * XDavException. FetchEntries sends a depth-1 PROPFIND and maps each response element to a
 * DetailedDavEntry; FetchEntry, DeleteEntry, UpdateEntry and AddEntry send GET, DELETE and PUT to
 * an entry URL. Every request gets a fresh header list with Basic authentication and, when set, a
 * User-Agent. Any status outside 200 to 299 raises XDavException with the status code, which the
 * retry code reads to stop on 401.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using NLog;
using ZenleRo.Base;
using ZenleRo.Network.Http;
using ZenleRo.Functional;

namespace ValtaNex {
    public abstract class XDavClient {
        protected const string XmlContentType = "application/xml; charset=utf-8";
        protected static readonly Dictionary<string, string> NoHeaders = new Dictionary<string, string>();

        /// <summary>
        /// Each argument goes through Precondition.NotNull; an empty userAgent just means no
        /// User-Agent header is sent.
        /// </summary>
        protected XDavClient(string userName, string password, IHttpClient httpClient, Optional<string> userAgent) {
            _userAgent = Precondition.NotNull(userAgent, "userAgent");
            _userName = Precondition.NotNull(userName, "username");
            _password = Precondition.NotNull(password, "password");
            _httpClient = Precondition.NotNull(httpClient, "httpClient");
        }

        /// <summary>
        /// A negative depth sends no Depth header; the body always goes out as UTF-8 XML.
        /// </summary>
        private Response Request(Uri uri, string method, int depth, string body) {
            var headers = GetDefaultHeaders();
            if (depth >= 0) headers.Add(new Header("Depth", depth.ToString(CultureInfo.InvariantCulture)));
            headers.Add(new Header("Content-Type", XmlContentType));
            var request = new Request(uri, method, headers, Content.FromUtf8String(body));
            return _httpClient.Execute(request);
        }

        /// <summary>
        /// A new list is built on each call, so callers can add their own headers without touching
        /// other requests.
        /// </summary>
        private List<Header> GetDefaultHeaders() {
            var headers = new List<Header> {
                new BasicAuthenticationHeader(_userName, _password)
            };
            if (_userAgent.IsSome) {
                headers.Add(new Header("User-Agent", _userAgent.Value));
            }
            return headers;
        }

        protected ReadOnlyCollection<DetailedDavEntry> FetchEntries(Uri url, Func<XElement, bool> resourceTypeFilter) {
            if (url == null) throw new ArgumentNullException("url");
            Logger.Debug("Fetching entries from {0}", url);

            // Depth 1 asks for the collection and its direct members, each with privileges, etag,
            // resource type, display name and last-modified date.
            Response response = Request(url, "PROPFIND", 1, @"<d:propfind xmlns:d=""DAV:"" xmlns:cs=""http://calendarserver.org/ns/"">                                              
                    <d:prop>
                        <d:current-user-privilege-set />
                        <d:getetag />
                        <d:resourcetype />
                        <d:displayname />    
                        <d:getlastmodified />                           
                    </d:prop>
                  </d:propfind>");

            Logger.Debug("Got response: {0} {1}", response.StatusCode, response.ReasonPhrase);
            // Integer division limits the check to the 2xx range: 207 Multi-Status gives 2 and
            // passes, 404 gives 4 and throws.
            if (response.StatusCode/100 != 2) {
                Logger.Warn("Fetching entries from {0} returned HTTP status code {1}", url, response.StatusCode);
                throw new XDavException("Expected HTTP status code 2xx, got " + response.StatusCode,
                                        response.StatusCode);
            }
            var entries = new List<DetailedDavEntry>();
            // Only the top-level DAV:response elements of the body are read, one per resource.
            foreach (var res in XElement.Load(response.Content.Stream).Elements(Dav("response"))) {
                // The props of all propstats are read together, so a property that the server
                // puts in a separate 404 propstat is found, empty.
                XElement props =
                    new XElement(Dav("prop"), res.Elements(Dav("propstat"))
                        .Elements(Dav("prop")).Elements());
                XElement resourceType = props.Element(Dav("resourcetype"));
                // Resources the filter rejects are skipped before any other property is read.
                if (resourceTypeFilter(resourceType)) {
                    string displayName = props.Element(Dav("displayname")).Value;
                    // The href comes from the response element, not from the props, and is kept as
                    // the server wrote it.
                    string href = res.Element(Dav("href")).Value;
                    string etag = props.Element(Dav("getetag")).Value;
                    var privileges = GetPrivileges(props);
                    string lastModify = props.Element(Dav("getlastmodified")).Value;
                    // An empty date becomes DateTime.MinValue; any other value must match the RFC
                    // 1123 pattern exactly, parsed with the invariant culture, or ParseExact
                    // throws FormatException.
                    var lastModified = string.IsNullOrEmpty(lastModify)
                                           ? DateTime.MinValue
                                           : DateTime.ParseExact(lastModify, CultureInfo.CurrentCulture.DateTimeFormat.RFC1123Pattern, CultureInfo.InvariantCulture);
                    var entry = new DetailedDavEntry(href, etag, displayName, lastModified, privileges);
                    entries.Add(entry);
                }
            }
            return entries.AsReadOnly();
        }

        private List<string> GetPrivileges(XElement props) {
            // Each privilege element wraps one named privilege, as
            // <d:privilege><d:write/></d:privilege>, and the local name of its first child, here
            // "write", is kept; privilege elements with no child are skipped and namespaces are
            // dropped.
            var privileges =
                props.Element(Dav("current-user-privilege-set"))
                    .Elements()
                    .Where(p => p.Elements().FirstOrDefault() != null).Select(p => p.Elements().FirstOrDefault()?.Name.LocalName).Where(p => p != null)
                    .ToList();
            return privileges;
        }

        private XName Dav(string name) {
            return XName.Get(name, "DAV:");
        }

        protected Response FetchEntry(Uri baseUrl, DavEntry entry) {
            if (entry == null) throw new ArgumentNullException("entry");
            // The href is resolved against baseUrl, so a rooted href such as "/cal/a.ics" replaces
            // the base path and keeps only its scheme and host.
            var url = new Uri(baseUrl, entry.Href);
            Logger.Debug("Fetching entry from {0}", url);
            var headers = GetDefaultHeaders();
            var request = new Request(url, "GET", headers, Content.None());
            Response response = _httpClient.Execute(request);
            Logger.Debug("Got {0} {1}", response.StatusCode, response.ReasonPhrase);
            if (response.StatusCode/100 != 2) {
                Logger.Warn("Fetching entry from {0} returned HTTP status code {1}", url, response.StatusCode);
                throw new XDavException("Expected HTTP 2xx, got: " + response.StatusCode, response.StatusCode);
            }
            // The response is returned unread, and callers take its content.
            return response;
        }

        protected Response DeleteEntry(Uri baseUrl, DavEntry entry) {
            if (baseUrl == null) throw new ArgumentNullException("baseUrl");
            if (entry == null) throw new ArgumentNullException("entry");
            var url = new Uri(baseUrl, entry.Href);
            Logger.Debug("Deleting entry {0}", url);
            var headers = GetDefaultHeaders();
            // No etag is sent with the DELETE, so the server removes the resource whatever its
            // current state.
            var request = new Request(url, "DELETE", headers, Content.None());
            Response response = _httpClient.Execute(request);
            Logger.Debug("Got {0} {1}", response.StatusCode, response.ReasonPhrase);
            if (response.StatusCode/100 != 2) {
                Logger.Warn("Deleting entry from {0} returned HTTP status code {1}", url, response.StatusCode);
                throw new XDavException("Expected HTTP 2xx, got: " + response.StatusCode, response.StatusCode);
            }
            return response;
        }

        protected DavEntry UpdateEntry(Uri baseUrl, DavEntry entry, string contentType, string content) {
            if (baseUrl == null) throw new ArgumentNullException("baseUrl");
            if (entry == null) throw new ArgumentNullException("entry");
            if (contentType == null) throw new ArgumentNullException("contentType");
            if (content == null) throw new ArgumentNullException("content");
            var url = new Uri(baseUrl, entry.Href);
            Logger.Debug("Updating entry {0}", url);
            // The PUT carries no If-Match header, so the entry's etag is not sent and the server
            // replaces whatever it holds at that href.
            var request = CreatePutRequest(url, contentType, content);
            Response response = _httpClient.Execute(request);
            Logger.Debug("Got {0} {1}", response.StatusCode, response.ReasonPhrase);

            if (response.StatusCode / 100 != 2) {
                Logger.Warn("Updating entry {0} returned HTTP status code {1}", url, response.StatusCode);
                // The sent content goes into the exception's Payload so a caller can see which
                // body the server refused.
                throw new XDavException("Expected HTTP status code 2xx, got: " + response.StatusCode, response.StatusCode, content);
            }
            // Header names match in any letter case; without an ETag header the etag is empty.
            var etag = response.Headers.FirstOrDefault(h => IsHeader(h, "ETag"))?.Value ?? string.Empty;
            var locationHeader = response.Headers.FirstOrDefault(h => IsHeader(h, "Location"));
            // Without a Location header the request URL is used, so the returned href normally
            // stays the one that was updated.
            var location = locationHeader == null ? url.ToString() : locationHeader.Value;
            if(Uri.IsWellFormedUriString(location, UriKind.Absolute)) {
                location = new Uri(location).PathAndQuery;
            }
            Logger.Debug("New etag: {0}", etag);
            Logger.Debug("New location: {0}", location);
            return new DavEntry(location, etag);
        }

        private static bool IsHeader(Header header, string name) {
            // Names are compared ordinally ignoring case, so "etag" matches "ETag".
            return string.Equals(header.Name, name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Unlike Request, this sets the caller's content type and sends no Depth header.
        /// </summary>
        private Request CreatePutRequest(Uri url, string contentType, string content) {
            var headers = GetDefaultHeaders();
            headers.Add(new Header("Content-Type", contentType));
            return new Request(url, "PUT", headers, Content.FromUtf8String(content));
        }

        /// <summary>
        /// The target URL arrives complete here; unlike UpdateEntry, no base URL is combined with
        /// an href.
        /// </summary>
        protected DavEntry AddEntry(Uri url, string contentType, string content) {
            if (url == null) throw new ArgumentNullException("url");
            if (contentType == null) throw new ArgumentNullException("contentType");
            if (content == null) throw new ArgumentNullException("content");
            Logger.Debug("Adding entry {0}", url);
            var request = CreatePutRequest(url, contentType, content);
            Response response = _httpClient.Execute(request);
            Logger.Debug("Got {0} {1}", response.StatusCode, response.ReasonPhrase);

            if (response.StatusCode / 100 != 2) {
                Logger.Warn("Adding entry to {0} returned HTTP status code {1}", url, response.StatusCode);
                throw new XDavException("Expected HTTP status code 2xx, got: " + response.StatusCode, response.StatusCode, content);
            }
            // Some servers send no ETag on create when they alter the body; the etag is then empty.
            var etag = response.Headers.FirstOrDefault(h => IsHeader(h, "ETag"))?.Value ?? string.Empty;
            var locationHeader = response.Headers.FirstOrDefault(h => IsHeader(h, "Location"));
            // Without a Location header the chosen GUID URL becomes the new entry's href, reduced
            // to its path by the next step.
            var location = locationHeader == null ? url.ToString() : locationHeader.Value;
            if(Uri.IsWellFormedUriString(location, UriKind.Absolute)) {
                location = new Uri(location).PathAndQuery;
            }
            Logger.Debug("New etag: {0}", etag);
            Logger.Debug("New location: {0}", location);
            return new DavEntry(location, etag);
        }

        private readonly string _userName;
        private readonly string _password;
        private readonly IHttpClient _httpClient;
        private readonly Optional<string> _userAgent;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    }

    public class XDavException : Exception {
        /// <summary>
        /// HTTP status of the failed response; RetryFunctions stops retrying when it is 401.
        /// </summary>
        public readonly int StatusCode;
        /// <summary>
        /// Body that was sent with a failed PUT; empty for the other requests.
        /// </summary>
        public readonly string Payload;

        public XDavException(string message, int statusCode, string payload) : base(message) {
            StatusCode = statusCode;
            Payload = payload;
        }

        public XDavException(string message, int statusCode)
            : this(message, statusCode, string.Empty) {
        }
    }
}
