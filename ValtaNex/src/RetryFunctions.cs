/*
 * Runs a call again after failures, with a hook that runs before each new attempt, and supplies an
 * exponential delay to use as that hook. Retry catches any exception, retries up to the given
 * count and rethrows the last failure once attempts run out. The Action overload wraps the call,
 * so both overloads share one loop.
 */
namespace ValtaNex
{
    using System;
    using System.Threading;

    using NLog;

    using ZenleRo.Base;

    public static class RetryFunctions
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static T Retry<T>(int retries, Func<T> action, Action<int> beforeRetry)
        {
            if (retries < 0)
            {
                throw new ArgumentException("retries must be >= 0", "retries");
            }

            Precondition.NotNull(action, "action");
            Precondition.NotNull(beforeRetry, "beforeRetry");

            // With retries = 2 the action runs at most three times, and beforeRetry sees 0 and
            // then 1.
            var retryCount = 0;
            while (true)
            {
                try
                {
                    return action();
                }
                catch (Exception e)
                {
                    // Any other exception type, or an XDavException with another status, counts as
                    // a failure that may be retried.
                    if (e is XDavException && ((XDavException)e).StatusCode == 401)
                    {
                        // Authentication issues, abort and fail hard
                        Logger.Debug("Caught authentication exception {0}, throwing exception", e.GetType().Name);
                        throw;
                    }

                    if (retryCount < retries)
                    {
                        Logger.Debug("Caught exception {0}, retrying", e.GetType().Name);
                        // The hook runs before the count grows, so it gets the zero-based number
                        // of the retry about to happen.
                        beforeRetry(retryCount);
                        retryCount++;
                    }
                    else
                    {
                        Logger.Debug("Retries exceeded, throwing exception");
                        throw;
                    }
                }
            }
        }

        public static void Retry(int retries, Action action, Action<int> beforeRetry)
        {
            Retry<object>(
                retries,
                () =>
                    {
                        action();
                        return null;
                    },
                beforeRetry);
        }

        public static Action<int> ExponentialBackoff(int wait)
        {
            return (i) =>
                       {
                           // Delay is 2^i times wait. With wait 1000, retries 0, 1 and 2 sleep
                           // 1000, 2000 and 4000 ms, blocking the calling thread.
                           var sleep = (int)(Math.Pow(2, i) * wait);
                           Logger.Debug("Going to sleep for {0} ms", sleep);
                           Thread.Sleep(sleep);
                       };
        }
    }
}
