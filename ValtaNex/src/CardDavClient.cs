/*
 * Talks CardDAV to a single address book URL through the shared XDavClient requests. It lists the
 * .vcf resources there, reads one as a UTF-8 string, and creates, replaces and deletes vCards.
 * Contact hrefs are resolved against the address book URL. Every request that gets a status
 * outside 200-299 throws XDavException from the base class.
 */
namespace ValtaNex
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Mime;

    using NLog;

    using ZenleRo.Base;
    using ZenleRo.Functional;
    using ZenleRo.Network.Http;

    public class CardDavClient : XDavClient, ICardDavClient
    {
        /// <summary>
        /// Address book URL; it is listed directly, and new contacts are named relative to it.
        /// </summary>
        private readonly Uri _url;
        private const string VCardContentType = "text/vcard";
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public CardDavClient(Uri url,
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

        public IEnumerable<DetailedDavEntry> FetchContacts()
        {
            Logger.Debug("Fetching CardDav contacts");
            // Depth-1 PROPFIND on the address book. Only hrefs ending in .vcf (case-sensitive) are
            // kept, which also leaves out the address book itself; the request has already run
            // when this returns.
            return this.FetchEntries(_url, (e) => true)
                .Where(e => e.Href.EndsWith(".vcf", StringComparison.Ordinal));
        }

        public string FetchVCard(DavEntry contact)
        {
            if (contact == null)
            {
                throw new ArgumentNullException("contact");
            }

            Logger.Debug("Fetching contact: {0}", contact.Href);
            // GET of the contact's href resolved against _url, with the body decoded as UTF-8.
            return this.FetchEntry(_url, contact).Content.ToUtf8String();
        }

        public void DeleteContact(DavEntry contact)
        {
            if (contact == null)
            {
                throw new ArgumentNullException("contact");
            }

            Logger.Debug("Deleting contact: {0}", contact.Href);
            this.DeleteEntry(_url, contact);
        }

        public DavEntry UpdateContact(DavEntry contact, string content)
        {
            if (contact == null)
            {
                throw new ArgumentNullException("contact");
            }

            if (content == null)
            {
                throw new ArgumentNullException("content");
            }

            Logger.Debug("Updating contact: {0}", contact.Href);

            return this.UpdateEntry(_url, contact, VCardContentType, content);
        }

        public DavEntry AddContact(string content)
        {
            if (content == null)
            {
                throw new ArgumentNullException("content");
            }

            var name = Guid.NewGuid().ToString();
            // The GUID name resolves relative to _url. It lands inside the address book only when
            // the URL path ends in a slash; for a path /book without one it becomes /<guid>.vcf.
            var url = new Uri(_url, name + ".vcf");
            Logger.Debug("Adding contact to {0}", url);
            return AddEntry(url, VCardContentType, content);
        }
    }
}
