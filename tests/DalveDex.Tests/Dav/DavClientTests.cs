/*
 * Exercises the plain HTTP client, the CalDAV and CardDAV clients and their retrying wrappers
 * against a TestServer. xUnit makes a new instance for each test, so each test gets its own
 * server, and Dispose shuts it down. Most assertions check the server's own files under Data and
 * UserFolder, as well as the client's answers. Calendar clients come from CalDav and send every
 * request through CountingHttpClient, which adds to _requests; the retry test reads that count.
 * OtherServerHttpClient sits between a CardDAV client and the server and rewrites the replies, so
 * the client's parsing and its handling of a lost PUT can be checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using ValtaNex;
using Xunit;
using ZenleRo.Functional;
using ZenleRo.Network.Http;

namespace DalveDex.Tests.Dav
{
    public class DavClientTests : IDisposable
    {
        /// <summary>
        /// The iCalendar body is filled in with string.Format, and {0} becomes SUMMARY. The UID
        /// stays 1 in every event built from it, so an update only changes the summary.
        /// </summary>
        private const string Event = "BEGIN:VCALENDAR\r\nBEGIN:VEVENT\r\nUID:1\r\nSUMMARY:{0}\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n";

        private readonly TestServer _server = new TestServer();

        public void Dispose() => _server.Dispose();

        /// <summary>
        /// Counts each request sent by a client built through CalDav. CardDAV clients and direct
        /// DefaultHttpClient calls are not counted.
        /// </summary>
        private int _requests;

        /// <summary>
        /// Puts user in place of TestServer.User in the calendars URI, so the client addresses that
        /// user's calendars; for example "ben" in the retry test. The retrying wrapper is built
        /// with 4, the count of retries after the first try.
        /// </summary>
        private ICalDavClient CalDav(string password = TestServer.Password, string user = TestServer.User) =>
            new RetryingCalDavClient(new CalDavClient(new Uri(_server.CalendarsUri.ToString().Replace(TestServer.User, user)), user, password, new CountingHttpClient(this), Optional.Some("DalveDex Outlook (1.0)")), 4);

        private class CountingHttpClient : IHttpClient
        {
            private readonly DavClientTests _test;

            public CountingHttpClient(DavClientTests test) => _test = test;

            public Response Execute(Request request)
            {
                // The count goes up before the request runs, so requests that fail or return an
                // error status are counted too.
                _test._requests++;
                return new DefaultHttpClient().Execute(request);
            }
        }

        [Fact]
        public void HttpClientSendsMethodHeadersAndBodyAndReturnsErrorStatuses()
        {
            var client = new DefaultHttpClient();
            var body = "<d:propertyupdate xmlns:d=\"DAV:\"><d:set><d:prop><d:displayname>Büro</d:displayname></d:prop></d:set></d:propertyupdate>";
            var uri = new Uri(_server.CalendarsUri, "home/");

            // The display name holds a non-ASCII character. The check at the end reads it back
            // from the server's .displayname file, which shows the body went over as UTF-8 text.
            var response = client.Execute(new Request(uri, "PROPPATCH", new List<Header> { new BasicAuthenticationHeader(TestServer.User, TestServer.Password) }, Content.FromUtf8String(body)));
            // A wrong password gives a response with status 401, and no exception is thrown, as
            // the assertion below expects.
            var refused = client.Execute(new Request(uri, "PROPFIND", new List<Header> { new BasicAuthenticationHeader(TestServer.User, "wrong") }, Content.None()));
            // Adds a user with a non-ASCII name and password to the server's user list, so the
            // Basic authentication header is checked with characters outside ASCII.
            File.AppendAllText(Path.Combine(_server.Data, "users"), "\njörg:Kennwört");
            var accented = client.Execute(new Request(uri, "PROPFIND", new List<Header> { new BasicAuthenticationHeader("jörg", "Kennwört") }, Content.None()));

            Assert.Equal(207, response.StatusCode);
            Assert.Equal("Büro", File.ReadAllText(Path.Combine(_server.UserFolder, "calendars", "home", ".displayname")));
            Assert.Equal(401, refused.StatusCode);
            Assert.Equal(207, accented.StatusCode);
        }

        [Fact]
        public void CalDavListsCalendarsAndAddsFetchesUpdatesAndDeletesEvents()
        {
            var client = CalDav();

            var calendars = client.FetchCalendars().ToList();
            var home = calendars.Single(c => c.DisplayName == "home");
            // The server serves the holidays calendar as read-only, and the client reports this
            // through ReadOnly.
            Assert.True(calendars.Single(c => c.DisplayName == "holidays").ReadOnly);
            Assert.False(home.ReadOnly);

            var added = client.AddEvent(home, string.Format(Event, "Zahnarzt"));
            // Single requires that the calendar holds exactly the one event just added.
            Assert.Contains("Zahnarzt", client.FetchEvent(client.FetchEvents(home).Single()));

            var updated = client.UpdateEvent(added, string.Format(Event, "Friseur"));
            // An update must give a new ETag, and the listing must report that same ETag.
            Assert.NotEqual(added.Etag, updated.Etag);
            Assert.Equal(updated.Etag, client.FetchEvents(home).Single().Etag);
            Assert.Contains("Friseur", client.FetchEvent(updated));

            client.DeleteEvent(updated);
            Assert.Empty(client.FetchEvents(home));

            client.UpdateCalendarName(home, "Privat");
            Assert.Contains(client.FetchCalendars(), c => c.DisplayName == "Privat" && c.Href == home.Href);
            // Makes an entry for a calendar that does not exist by changing home to gone in the
            // href. Its ETag is empty because renaming does not use it.
            var gone = new DavEntry(home.Href.Replace("home", "gone"), "");
            // The server's 404 reaches the caller as an XDavException that carries the status
            // code.
            Assert.Equal(404, Assert.Throws<XDavException>(() => client.UpdateCalendarName(gone, "Alt")).StatusCode);
        }

        [Fact]
        public void CardDavListsAndAddsFetchesUpdatesAndDeletesContacts()
        {
            // Uses DefaultHttpClient directly and no user agent, so these requests are not counted
            // in _requests.
            var client = new RetryingCardDavClient(new CardDavClient(_server.AddressBookUri, TestServer.User, TestServer.Password, new DefaultHttpClient(), Optional.None<string>()), 4);

            var added = client.AddContact("BEGIN:VCARD\r\nVERSION:3.0\r\nFN:Max\r\nEND:VCARD\r\n");
            var listed = client.FetchContacts().Single();
            // The entry AddContact returns must match the href and ETag that a later listing
            // reports.
            Assert.Equal(added, new DavEntry(listed.Href, listed.Etag));
            Assert.Contains("FN:Max", client.FetchVCard(listed));

            var updated = client.UpdateContact(added, "BEGIN:VCARD\r\nVERSION:3.0\r\nFN:Moritz\r\nEND:VCARD\r\n");
            Assert.Contains("FN:Moritz", client.FetchVCard(updated));

            client.DeleteContact(updated);
            Assert.Empty(client.FetchContacts());
        }

        /// <summary>
        /// Answers as servers unlike the stand-in do: header names in lower case, as over HTTP/2,
        /// and getlastmodified in a propstat of its own with status 404. With loseReply, a PUT is
        /// stored but its reply is lost.
        /// </summary>
        private class OtherServerHttpClient : IHttpClient
        {
            private readonly bool _loseReply;

            public OtherServerHttpClient(bool loseReply) => _loseReply = loseReply;

            public Response Execute(Request request)
            {
                // The real request runs first. So with loseReply a PUT is already stored on the
                // server when the timeout below is thrown.
                var response = new DefaultHttpClient().Execute(request);
                if (_loseReply && request.Method == "PUT")
                {
                    throw new WebException("The operation has timed out", WebExceptionStatus.Timeout);
                }

                var content = response.Content;
                if (request.Method == "PROPFIND")
                {
                    // Only PROPFIND replies are rewritten. Each one is parsed as XML, and a new
                    // body with the changed tree takes its place.
                    var root = XElement.Load(content.Stream);
                    // ToList takes a snapshot first, so adding sibling propstat elements inside
                    // the loop does not change the sequence being walked.
                    foreach (var propstat in root.Descendants(Dav("propstat")).ToList())
                    {
                        // Expects every propstat from the server to carry prop/getlastmodified. It
                        // moves that property into a new propstat after it, with an empty value
                        // and status 404.
                        propstat.Element(Dav("prop")).Element(Dav("getlastmodified")).Remove();
                        propstat.AddAfterSelf(new XElement(Dav("propstat"),
                            new XElement(Dav("prop"), new XElement(Dav("getlastmodified"))),
                            new XElement(Dav("status"), "HTTP/1.1 404 Not Found")));
                    }

                    content = Content.FromUtf8String(root.ToString());
                }

                // Lower-cases every header name and keeps status, reason and values, so the client
                // has to look up headers without regard to case.
                return new Response(response.StatusCode, response.ReasonPhrase, content,
                    response.Headers.Select(h => new Header(h.Name.ToLowerInvariant(), h.Value)).ToList());
            }

            private static XName Dav(string name) => XName.Get(name, "DAV:");
        }

        [Fact]
        public void CardDavReadsRepliesOfOtherServersAndAddsOnceWhenTheReplyIsLost()
        {
            // Builds the client without a retry wrapper. Only the adding steps below wrap it.
            CardDavClient Client(bool loseReply) => new CardDavClient(_server.AddressBookUri, TestServer.User, TestServer.Password, new OtherServerHttpClient(loseReply), Optional.None<string>());

            var added = new RetryingCardDavClient(Client(false), 4).AddContact("BEGIN:VCARD\r\nVERSION:3.0\r\nFN:Max\r\nEND:VCARD\r\n");
            var listed = Client(false).FetchContacts().Single();
            Assert.Equal(added, new DavEntry(listed.Href, listed.Etag));
            // When getlastmodified appears only under a 404 propstat, LastModified stays
            // DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, listed.LastModified);

            // Every PUT reply is lost, so after its retries the retrying client ends with the
            // WebException.
            Assert.Throws<WebException>(() => new RetryingCardDavClient(Client(true), 4).AddContact("BEGIN:VCARD\r\nVERSION:3.0\r\nFN:Moritz\r\nEND:VCARD\r\n"));
            // Two vCard files means Max plus a single Moritz. The lost replies and the retries did
            // not store the new contact more than once.
            Assert.Equal(2, Directory.GetFiles(Path.Combine(_server.UserFolder, "addressBooks", "default"), "*.vcf").Length);
        }

        [Fact]
        public void RetryStopsAtOnceOnRejectedPasswordAndGivesUpAfterServerErrors()
        {
            // A rejected password ends at once. Exactly one request goes out and no retry follows.
            var rejected = Assert.Throws<XDavException>(() => CalDav("wrong").FetchCalendars());
            Assert.Equal(401, rejected.StatusCode);
            Assert.Equal(1, _requests);

            // A user of the server's list without a data folder makes the server fail with 500;
            // the four retries wait 1 + 2 + 4 + 8 seconds before giving up.
            File.AppendAllText(Path.Combine(_server.Data, "users"), "\nben:pw");
            var failed = Assert.Throws<XDavException>(() => CalDav("pw", "ben").FetchCalendars());
            Assert.Equal(500, failed.StatusCode);
            // 1 is the earlier rejected request; 5 is the first try plus the four retries.
            Assert.Equal(1 + 5, _requests);
        }
    }
}
