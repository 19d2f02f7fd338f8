/*
 * Runs an operation up to one more time than the retry count, calling a wait action between
 * attempts, and builds a doubling wait for that action. A 401 XDavException always ends the loop
 * at once.
 */
using System;
using System.Threading;
using NLog;
using ZenleRo.Base;

namespace ValtaNex {
    public static class RetryFunctions {
        public static T Retry<T>(int retries, Func<T> action, Action<int> beforeRetry) {
            if (retries < 0) throw new ArgumentException("retries must be >= 0", "retries");
            Precondition.NotNull(action, "action");
            Precondition.NotNull(beforeRetry, "beforeRetry");

            int retryNo = 0;
            while (true) {
                try {
                    return action();
                } catch (Exception exception) {
                    // A 401 from the server is rethrown even when attempts remain, and beforeRetry
                    // is not called for it.
                    if (exception is XDavException && ((XDavException) exception).StatusCode == 401) {
                        Logger.Debug("Caught authentication exception {0}, throwing exception", exception.GetType().Name);
                        throw;
                    }
                    if (retryNo < retries) {
                        Logger.Debug("Caught exception {0}, retrying", exception.GetType().Name);
                        // beforeRetry gets 0 before the second attempt and 1 before the third;
                        // with retries 2 there are at most three attempts, after which the last
                        // error is rethrown.
                        beforeRetry(retryNo++);
                    } else {
                        Logger.Debug("Retries exceeded, throwing exception");
                        throw;
                    }
                }
            }
        }

        public static void Retry(int retries, Action action, Action<int> beforeRetry) {
            Retry<object>(retries, delegate {
                action();
                return null;
            }, beforeRetry);
        }

        public static Action<int> ExponentialBackoff(int wait) {
            return delegate(int i) {
                // With wait 1000 the sleeps are 1000, 2000 and 4000 ms for retry numbers 0, 1 and
                // 2.
                int time = (int) (Math.Pow(2, i)*wait);
                Logger.Debug("Going to sleep for {0} ms", time);
                Thread.Sleep(time);
            };
        }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    }
}
