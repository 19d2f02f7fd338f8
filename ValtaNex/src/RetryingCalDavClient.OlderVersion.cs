/*
 * Decorates another ICalDavClient so each call goes through RetryFunctions.Retry with the
 * configured retry count and a doubling wait starting at one second. Adds are the exception and
 * run with no retry. The retry count is not checked here; Retry rejects a negative one with an
 * ArgumentException on each call.
 */
using System.Collections.Generic;
using NLog;
using ZenleRo.Base;

namespace ValtaNex {
    public class RetryingCalDavClient : ICalDavClient {

        public RetryingCalDavClient(ICalDavClient wrapped, int retries) {
            _retries = retries;
            _wrapped = Precondition.NotNull(wrapped, "wrapped");
        }

        public IEnumerable<DetailedDavEntry> FetchCalendars() {
            return RetryFunctions.Retry(_retries, () => _wrapped.FetchCalendars(), RetryFunctions.ExponentialBackoff(WaitTime));
        }

        public IEnumerable<DetailedDavEntry> FetchEvents(DavEntry calendar) {
            // When the wrapped client is a CalDavClient, FetchEntries builds its list before
            // returning, so the HTTP request and any failure fall inside the retried call, not in
            // the caller's later enumeration.
            return RetryFunctions.Retry(_retries, () => _wrapped.FetchEvents(calendar), RetryFunctions.ExponentialBackoff(WaitTime));
        }

        public string FetchEvent(DavEntry @event) {
            return RetryFunctions.Retry(_retries, () => _wrapped.FetchEvent(@event), RetryFunctions.ExponentialBackoff(WaitTime));
        }

        public void DeleteEvent(DavEntry @event) {
            RetryFunctions.Retry(_retries, () => _wrapped.DeleteEvent(@event), RetryFunctions.ExponentialBackoff(WaitTime));
        }

        public DavEntry UpdateEvent(DavEntry @event, string content) {
            return RetryFunctions.Retry(_retries, () => _wrapped.UpdateEvent(@event, content), RetryFunctions.ExponentialBackoff(WaitTime));
        }

        public DavEntry AddEvent(DavEntry calendar, string content) {
            // Every retry of an add would make a new GUID name in the wrapped client, and a failed
            // attempt that had in fact been stored would leave a duplicate; an add is tried once.
            return RetryFunctions.Retry(0, () => _wrapped.AddEvent(calendar, content), RetryFunctions.ExponentialBackoff(WaitTime));
        }

        private readonly int _retries;
        private readonly ICalDavClient _wrapped;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Base wait in milliseconds, doubled on each further retry by ExponentialBackoff.
        /// </summary>
        private const int WaitTime = 1000;
    }
}
