using System.Threading;
using System.Threading.Tasks;

namespace RetroInstantMessenger
{
    public static class WaitHandleExtensions
    {
        /// <summary>
        /// Completes when the event is signalled, consuming the signal as WaitOne does on an
        /// AutoResetEvent. Ends in OperationCanceledException when the token is cancelled first; a
        /// signal taken as the wait is cancelled is handed back, so no later waiter misses it.
        /// </summary>
        public static Task WaitOneAsync(this EventWaitHandle handle, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<bool>();
            var registration = ThreadPool.RegisterWaitForSingleObject(handle, (state, timedOut) =>
            {
                if (!tcs.TrySetResult(true))
                {
                    handle.Set();
                }
            }, null, Timeout.Infinite, true);
            var cancellation = cancellationToken.Register(() =>
            {
                registration.Unregister(null);
                tcs.TrySetCanceled(cancellationToken);
            });
            tcs.Task.ContinueWith(_ =>
            {
                registration.Unregister(null);
                cancellation.Dispose();
            }, TaskScheduler.Default);
            return tcs.Task;
        }
    }
}
