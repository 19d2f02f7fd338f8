/*
 * Contact operations, carried out over HTTP by CardDavClient and with retries by
 * RetryingCardDavClient.
 */
using System.Collections.Generic;

namespace ValtaNex {
    public interface ICardDavClient {
        IEnumerable<DetailedDavEntry> FetchContacts();
        string FetchVCard(DavEntry contact);
        void DeleteContact(DavEntry contact);
        DavEntry UpdateContact(DavEntry contact, string content);
        DavEntry AddContact(string content);
    }
}
