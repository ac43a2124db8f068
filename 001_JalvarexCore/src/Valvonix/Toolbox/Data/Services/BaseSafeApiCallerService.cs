using System;
using System.Threading;
using System.Threading.Tasks;
using Valvonix.Services;
using Valvonix.Toolbox.Services;

namespace Valvonix.Toolbox.Data.Services
{
    /// <summary>
    /// Sends the objects kept in the safe storage from a background loop, woken by <see cref="Send{T}"/>, when the
    /// network comes back, and every few seconds for the objects put back until a later date.
    /// </summary>
    public abstract class BaseSafeApiCallerService : IDisposable
    {
        /// <summary>
        /// Deferred items are retried at this interval even when nothing wakes the loop.
        /// </summary>
        private static readonly TimeSpan RetryPeriod = TimeSpan.FromSeconds(5);

        private readonly INetworkInfo networkInfo;
        private TaskCompletionSource<bool> wakeUp = new TaskCompletionSource<bool>();
        private IDisposable networkSubscription;
        private bool flush;
        private volatile bool stopping;
        private Task added = Task.CompletedTask;

        protected SafeStorageService SafeStorageService { get; }

        protected BaseSafeApiCallerService(SafeStorageService safeStorageService, INetworkInfo networkInfo)
        {
            SafeStorageService = safeStorageService;
            this.networkInfo = networkInfo;
        }

        /// <summary>
        /// flush is true for a forced Send and for the final run started by Dispose; the token
        /// passed is always None.
        /// </summary>
        protected abstract Task SendQueueItems(CancellationToken cancel, bool flush);

        /// <summary>
        /// Starts the loop; called by the derived class at the end of its constructor.
        /// </summary>
        protected void FinishInit()
        {
            networkSubscription = networkInfo.WhenStatusChanged().SubscribeSafe(status =>
            {
                // Any reachable status starts a run without flush.
                if (status != InternetReachability.NotReachable)
                    WakeUp(false);
            });
            Task.Run(SendLoop);
        }

        public void Send<T>(T o, int id, bool forceSend = false) where T : class
        {
            added = SafeStorageService.Add(o, id).ContinueWith(t => WakeUp(forceSend));
        }

        protected void WakeUp(bool flush)
        {
            this.flush |= flush;
            wakeUp.TrySetResult(true);
        }

        private async Task SendLoop()
        {
            while (true)
            {
                // a wake-up from now on starts the next run as soon as this one ends
                wakeUp = new TaskCompletionSource<bool>();
                // Read before the run: if Dispose sets stopping during it, one more run follows
                // and sends what arrived meanwhile.
                var last = stopping;
                // Taken and cleared in one step, so a flush asked for during the run carries over
                // to the next run.
                var flushNow = Interlocked.Exchange(ref flush, false);
                try
                {
                    await SendQueueItems(CancellationToken.None, flushNow).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                }

                if (last)
                    break;
                // Ends on a wake-up or after five seconds, so items put back for later are
                // retried.
                await Task.WhenAny(wakeUp.Task, Task.Delay(RetryPeriod)).ConfigureAwait(false);
            }
        }

        /// <summary>Stops the loop after one last run, which sends what was given to <see cref="Send{T}"/> before.</summary>
        public void Dispose()
        {
            networkSubscription?.Dispose();
            // Stops only after the latest Add completes, so the final run sees that item.
            added.ContinueWith(t =>
            {
                stopping = true;
                WakeUp(true);
            });
        }
    }
}
