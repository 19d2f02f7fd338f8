using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ValtaNex;
using Xunit;
using ZenleRo.Functional;
using ZenleRo.Network.Http;

namespace DalveDex.Tests.Dav
{
    public class DavClientTests : IDisposable
    {
        private const string Event = "BEGIN:VCALENDAR\r\nBEGIN:VEVENT\r\nUID:1\r\nSUMMARY:{0}\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n";

        private readonly TestServer _server = new TestServer();

        public void Dispose() => _server.Dispose();

        private int _requests;

        private ICalDavClient CalDav(string password = TestServer.Password, string user = TestServer.User) =>
            new RetryingCalDavClient(new CalDavClient(new Uri(_server.CalendarsUri.ToString().Replace(TestServer.User, user)), user, password, new CountingHttpClient(this), Optional.Some("DalveDex Outlook (1.0)")), 4);

        private class CountingHttpClient : IHttpClient
        {
            private readonly DavClientTests _test;

            public CountingHttpClient(DavClientTests test) => _test = test;

            public Response Execute(Request request)
            {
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

            var response = client.Execute(new Request(uri, "PROPPATCH", new List<Header> { new BasicAuthenticationHeader(TestServer.User, TestServer.Password) }, Content.FromUtf8String(body)));
            var refused = client.Execute(new Request(uri, "PROPFIND", new List<Header> { new BasicAuthenticationHeader(TestServer.User, "wrong") }, Content.None()));

            Assert.Equal(207, response.StatusCode);
            Assert.Equal("Büro", File.ReadAllText(Path.Combine(_server.UserFolder, "calendars", "home", ".displayname")));
            Assert.Equal(401, refused.StatusCode);
        }

        [Fact]
        public void CalDavListsCalendarsAndAddsFetchesUpdatesAndDeletesEvents()
        {
            var client = CalDav();

            var calendars = client.FetchCalendars().ToList();
            var home = calendars.Single(c => c.DisplayName == "home");
            Assert.True(calendars.Single(c => c.DisplayName == "holidays").ReadOnly);
            Assert.False(home.ReadOnly);

            var added = client.AddEvent(home, string.Format(Event, "Zahnarzt"));
            Assert.Contains("Zahnarzt", client.FetchEvent(client.FetchEvents(home).Single()));

            var updated = client.UpdateEvent(added, string.Format(Event, "Friseur"));
            Assert.NotEqual(added.Etag, updated.Etag);
            Assert.Equal(updated.Etag, client.FetchEvents(home).Single().Etag);
            Assert.Contains("Friseur", client.FetchEvent(updated));

            client.DeleteEvent(updated);
            Assert.Empty(client.FetchEvents(home));

            client.UpdateCalendarName(home, "Privat");
            Assert.Contains(client.FetchCalendars(), c => c.DisplayName == "Privat" && c.Href == home.Href);
        }

        [Fact]
        public void CardDavListsAndAddsFetchesUpdatesAndDeletesContacts()
        {
            var client = new RetryingCardDavClient(new CardDavClient(_server.AddressBookUri, TestServer.User, TestServer.Password, new DefaultHttpClient(), Optional.None<string>()), 4);

            var added = client.AddContact("BEGIN:VCARD\r\nVERSION:3.0\r\nFN:Max\r\nEND:VCARD\r\n");
            var listed = client.FetchContacts().Single();
            Assert.Equal(added, new DavEntry(listed.Href, listed.Etag));
            Assert.Contains("FN:Max", client.FetchVCard(listed));

            var updated = client.UpdateContact(added, "BEGIN:VCARD\r\nVERSION:3.0\r\nFN:Moritz\r\nEND:VCARD\r\n");
            Assert.Contains("FN:Moritz", client.FetchVCard(updated));

            client.DeleteContact(updated);
            Assert.Empty(client.FetchContacts());
        }

        [Fact]
        public void RetryStopsAtOnceOnRejectedPasswordAndGivesUpAfterServerErrors()
        {
            var rejected = Assert.Throws<XDavException>(() => CalDav("wrong").FetchCalendars());
            Assert.Equal(401, rejected.StatusCode);
            Assert.Equal(1, _requests);

            // A user of the server's list without a data folder makes the server fail with 500;
            // the four retries wait 1 + 2 + 4 + 8 seconds before giving up.
            File.AppendAllText(Path.Combine(_server.Data, "users"), "\nben:pw");
            var failed = Assert.Throws<XDavException>(() => CalDav("pw", "ben").FetchCalendars());
            Assert.Equal(500, failed.StatusCode);
            Assert.Equal(1 + 5, _requests);
        }
    }
}
