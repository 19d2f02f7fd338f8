/*
 * Decorates another ICalDavClient so that each call is retried with exponential backoff when it
 * throws, except AddEvent, which gets a single attempt. Every method hands a lambda over the
 * wrapped call to RetryFunctions.Retry. A 401 XDavException therefore still fails at once, and
 * other failures are retried up to the configured count.
 */
namespace ValtaNex
{
    using System.Collections.Generic;

    using NLog;

    using ZenleRo.Base;

    public class RetryingCalDavClient : ICalDavClient
    {
        /// <summary>
        /// Extra attempts after the first. It is not checked here; a negative value makes Retry
        /// throw ArgumentException on every call.
        /// </summary>
        private readonly int _retries;
        private readonly ICalDavClient _wrapped;
        /// <summary>
        /// Base delay in milliseconds: the first retry waits 1 s, the next 2 s, then 4 s.
        /// </summary>
        private const int WaitTime = 1000;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public RetryingCalDavClient(ICalDavClient wrapped, int retries)
        {
            _retries = retries;
            _wrapped = Precondition.NotNull(wrapped, "wrapped");
        }

        public IEnumerable<DetailedDavEntry> FetchCalendars()
        {
            // FetchEntries builds its whole list before returning, so the PROPFIND and its parsing
            // happen inside the retried call.
            return RetryFunctions.Retry(_retries, () => _wrapped.FetchCalendars(),
                RetryFunctions.ExponentialBackoff(WaitTime));
        }

        public IEnumerable<DetailedDavEntry> FetchEvents(DavEntry calendar)
        {
            // Only the .ics filter in the wrapped FetchEvents is deferred; the request itself
            // runs, and is retried, here.
            return RetryFunctions.Retry(_retries, () => _wrapped.FetchEvents(calendar),
                RetryFunctions.ExponentialBackoff(WaitTime));
        }

        public string FetchEvent(DavEntry @event)
        {
            return RetryFunctions.Retry(_retries, () => _wrapped.FetchEvent(@event),
                RetryFunctions.ExponentialBackoff(WaitTime));
        }

        public void DeleteEvent(DavEntry @event)
        {
            RetryFunctions.Retry(_retries, () => _wrapped.DeleteEvent(@event),
                RetryFunctions.ExponentialBackoff(WaitTime));
        }

        public DavEntry UpdateEvent(DavEntry @event, string content)
        {
            return RetryFunctions.Retry(_retries, () => _wrapped.UpdateEvent(@event, content),
                RetryFunctions.ExponentialBackoff(WaitTime));
        }

        public DavEntry AddEvent(DavEntry calendar, string content)
        {
            // Each attempt runs the wrapped AddEvent again, which makes a new GUID name, so an add
            // is tried once: a retry after an attempt the server had stored would leave a duplicate.
            return RetryFunctions.Retry(0, () => _wrapped.AddEvent(calendar, content),
                RetryFunctions.ExponentialBackoff(WaitTime));
        }

        public void UpdateCalendarName(DavEntry calendar, string calendarName)
        {
            RetryFunctions.Retry(_retries, () => _wrapped.UpdateCalendarName(calendar, calendarName), 
                RetryFunctions.ExponentialBackoff(WaitTime));
        }
    }
}
