using System.Threading;
using System.Threading.Tasks;

namespace RetroInstantMessenger
{
    public static class WaitHandleExtensions
    {
        /// <summary>
        /// Completes when the handle is signalled, consuming the signal as WaitOne does. Ends in
        /// OperationCanceledException when the token is cancelled first.
        /// </summary>
        public static Task WaitOneAsync(this WaitHandle handle, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<bool>();
            var registration = ThreadPool.RegisterWaitForSingleObject(handle,
                (state, timedOut) => tcs.TrySetResult(true), null, Timeout.Infinite, true);
            var cancellation = cancellationToken.Register(() => tcs.TrySetCanceled(cancellationToken));
            tcs.Task.ContinueWith(_ =>
            {
                registration.Unregister(null);
                cancellation.Dispose();
            }, TaskScheduler.Default);
            return tcs.Task;
        }
    }
}
