/*
 * Wraps an ICardDavClient so that reads, updates and deletes are retried with a wait that doubles
 * from one second, while adds are made once. Failures with status 401 pass straight through
 * without a wait.
 */
using System.Collections.Generic;
using NLog;
using ZenleRo.Base;

namespace ValtaNex {
    public class RetryingCardDavClient : ICardDavClient {

        public RetryingCardDavClient(ICardDavClient wrapped, int retries) {
            _retries = retries;
            _wrapped = Precondition.NotNull(wrapped, "wrapped");
        }

        public IEnumerable<DetailedDavEntry> FetchContacts() {
            // Retry rejects a negative _retries with an ArgumentException, since the constructor
            // stores the value as given.
            return RetryFunctions.Retry(_retries, () => _wrapped.FetchContacts(), RetryFunctions.ExponentialBackoff(WaitTime));
        }

        public string FetchVCard(DavEntry contact) {
            return RetryFunctions.Retry(_retries, () => _wrapped.FetchVCard(contact), RetryFunctions.ExponentialBackoff(WaitTime));
        }

        public void DeleteContact(DavEntry contact) {
            RetryFunctions.Retry(_retries, () => _wrapped.DeleteContact(contact), RetryFunctions.ExponentialBackoff(WaitTime));
        }

        public DavEntry UpdateContact(DavEntry contact, string content) {
            return RetryFunctions.Retry(_retries, () => _wrapped.UpdateContact(contact, content), RetryFunctions.ExponentialBackoff(WaitTime));
        }

        public DavEntry AddContact(string content) {
            // A retried add would pick a new GUID, so an add that reached the server but failed on
            // the reply would leave a duplicate contact; an add is tried once.
            return RetryFunctions.Retry(0, () => _wrapped.AddContact(content), RetryFunctions.ExponentialBackoff(WaitTime));
        }

        private readonly int _retries;
        private readonly ICardDavClient _wrapped;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Wait before the first retry in milliseconds; with _retries 3 the waits are 1, 2 and 4
        /// seconds.
        /// </summary>
        private const int WaitTime = 1000;
    }
}
