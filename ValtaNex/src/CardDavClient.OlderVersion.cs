/*
 * Contact operations become WebDAV calls on the base client, each resolved against the address
 * book URL given at construction. FetchContacts lists the members of that collection whose href
 * ends in .vcf, and the entries it returns are what the fetch, update and delete methods take
 * back. New contacts are put under a fresh GUID name with a vCard content type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenleRo.Base;
using ZenleRo.Network.Http;
using NLog;
using ZenleRo.Functional;

namespace ValtaNex {
    public class CardDavClient : XDavClient, ICardDavClient {
        public CardDavClient(Uri url, string userName, string password, IHttpClient httpClient, Optional<string> userAgent)
            : base(userName, password, httpClient, userAgent) {
            if (url == null) throw new ArgumentNullException("url");
            _url = url;
        }

        public IEnumerable<DetailedDavEntry> FetchContacts() {
            Logger.Debug("Fetching CardDav contacts");
            // Every member at depth 1 passes the resource type filter, so only the ordinal,
            // case-sensitive .vcf suffix test picks the contacts.
            return FetchEntries(_url, e => true).Where(e => e.Href.EndsWith(".vcf", StringComparison.Ordinal));
        }

        public string FetchVCard(DavEntry contact) {
            if (contact == null) throw new ArgumentNullException("contact");
            Logger.Debug("Fetching contact: {0}", contact.Href);
            return FetchEntry(_url, contact).Content.ToUtf8String();
        }

        public void DeleteContact(DavEntry contact) {
            if (contact == null) throw new ArgumentNullException("contact");
            Logger.Debug("Deleting contact: {0}", contact.Href);
            DeleteEntry(_url, contact);
        }

        public DavEntry UpdateContact(DavEntry contact, string content) {
            if (contact == null) throw new ArgumentNullException("contact");
            if (content == null) throw new ArgumentNullException("content");
            Logger.Debug("Updating contact: {0}", contact.Href);
            return UpdateEntry(_url, contact, VCardContentType, content);
        }

        public DavEntry AddContact(string content) {
            if (content == null) throw new ArgumentNullException("content");

            string name = Guid.NewGuid().ToString();
            // The address book path is kept only if _url ends in a slash: "/book/" gives
            // "/book/<guid>.vcf", while "/book" would give "/<guid>.vcf".
            Uri entryUri = new Uri(_url, name + ".vcf");
            Logger.Debug("Adding contact to {0}", entryUri);

            return AddEntry(entryUri, VCardContentType, content);
        }

        private readonly Uri _url;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private const string VCardContentType = "text/vcard";
    }
}
