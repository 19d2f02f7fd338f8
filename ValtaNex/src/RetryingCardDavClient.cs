/*
 * Wraps another ICardDavClient so that fetches, updates and deletes are retried with exponential
 * backoff, while AddContact is attempted once. The retry loop and the immediate failure on a 401
 * XDavException both come from RetryFunctions.Retry.
 */
namespace ValtaNex
{
    using System.Collections.Generic;

    using NLog;

    using ZenleRo.Base;

    public class RetryingCardDavClient : ICardDavClient
    {
        /// <summary>
        /// Number of retries after the first attempt; a negative value is passed on and makes Retry
        /// throw ArgumentException.
        /// </summary>
        private readonly int _retries;
        private readonly ICardDavClient _wrapped;
        /// <summary>
        /// Backoff base in milliseconds, doubled for each further retry.
        /// </summary>
        private const int WaitTime = 1000;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public RetryingCardDavClient(ICardDavClient wrapped, int retries)
        {
            _retries = retries;
            _wrapped = Precondition.NotNull(wrapped, "wrapped");
        }

        public IEnumerable<DetailedDavEntry> FetchContacts()
        {
            // The wrapped listing has already run its PROPFIND when it returns, so failures there
            // are retried; only the .vcf filter is deferred to enumeration.
            return RetryFunctions.Retry(_retries, () => _wrapped.FetchContacts(),
                RetryFunctions.ExponentialBackoff(WaitTime));
        }

        public string FetchVCard(DavEntry contact)
        {
            return RetryFunctions.Retry(_retries, () => _wrapped.FetchVCard(contact),
                RetryFunctions.ExponentialBackoff(WaitTime));
        }

        public void DeleteContact(DavEntry contact)
        {
            RetryFunctions.Retry(_retries, () => _wrapped.DeleteContact(contact),
                RetryFunctions.ExponentialBackoff(WaitTime));
        }

        public DavEntry UpdateContact(DavEntry contact, string content)
        {
            return RetryFunctions.Retry(_retries, () => _wrapped.UpdateContact(contact, content),
                RetryFunctions.ExponentialBackoff(WaitTime));
        }

        public DavEntry AddContact(string content)
        {
            // Each attempt gets a new GUID-named resource from the wrapped AddContact, so an add is
            // tried once: a retry after an attempt the server had stored would leave a duplicate.
            return RetryFunctions.Retry(0, () => _wrapped.AddContact(content),
                RetryFunctions.ExponentialBackoff(WaitTime));
        }
    }
}
