/*
 * Contact operations implemented by CardDavClient and RetryingCardDavClient: list, read, add,
 * replace and delete vCards.
 */
namespace ValtaNex
{
    using System.Collections.Generic;

    public interface ICardDavClient
    {
        IEnumerable<DetailedDavEntry> FetchContacts();
        string FetchVCard(DavEntry contact);
        void DeleteContact(DavEntry contact);
        DavEntry UpdateContact(DavEntry contact, string content);
        DavEntry AddContact(string content);
    }
}
