/*
 * Adds AddTimeout, which returns a token cancelled when either the given token is cancelled or the
 * given number of seconds passes, so 30 fires after at most 30 seconds.
 */
using System;
using System.Threading;

namespace FENRAVO.Common.Apps
{
    public static class CancellationTokenExtensions
    {
        public static CancellationToken AddTimeout(this CancellationToken cancellationToken, int timeoutInSeconds)
        {
            var timeoutSource = new CancellationTokenSource();
            timeoutSource.CancelAfter(TimeSpan.FromSeconds(timeoutInSeconds));
            return CancellationTokenSource.CreateLinkedTokenSource(timeoutSource.Token, cancellationToken).Token;
        }
    }
}
