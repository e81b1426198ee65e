/*
 * Calls action up to tries times, waiting delayMs and then running beforeRetry, if given, between
 * attempts. The first result is returned; a failure on the last attempt, or one whose
 * WebException, direct or as InnerException, carries an HttpWebResponse, propagates unchanged.
 */
namespace DrabeRia.Utils
{
    using System;
    using System.Net;
    using System.Threading.Tasks;

    /// <summary>
    ///     Tries a request again after a delay when it failed without an HTTP answer.
    /// </summary>
    public class RetryHelper<T>
    {
        public Task<T> TryWithDelayAsync(Func<Task<T>> action, int tries, int delayMs)
        {
            return this.TryWithDelayAsync(action, null, tries, delayMs);
        }

        public async Task<T> TryWithDelayAsync(Func<Task<T>> action, Action beforeRetry, int tries, int delayMs)
        {
            // With tries 3, failures of attempts 1 and 2 are retried and attempt 3's escapes;
            // tries of 1 or less gives a single attempt.
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    return await action().ConfigureAwait(false);
                }
                catch (Exception exn) when (attempt < tries && !HasHttpAnswer(exn))
                {
                    await Task.Delay(delayMs).ConfigureAwait(false);
                    beforeRetry?.Invoke();
                }
            }
        }

        private static bool HasHttpAnswer(Exception exn)
        {
            WebException webExn = (exn as WebException) ?? (exn.InnerException as WebException);
            return webExn != null && webExn.Response is HttpWebResponse;
        }
    }
}
