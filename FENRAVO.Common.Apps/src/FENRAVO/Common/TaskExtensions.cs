/*
 * Adds WithCancellation, which awaits a task until it finishes or the token fires, whichever comes
 * first. On cancellation it throws OperationCanceledException, while nothing here stops the
 * underlying task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace FENRAVO.Common
{
    public static class TaskExtensions
    {
        public static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<bool>();
            // The registration completes tcs when the token fires, letting WhenAny return early.
            using (cancellationToken.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), tcs))
                if (task != await Task.WhenAny(task, tcs.Task))
                    throw new OperationCanceledException(cancellationToken);

            return await task;
        }
    }
}
