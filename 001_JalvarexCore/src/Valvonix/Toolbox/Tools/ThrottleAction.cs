/*
 * Debounces actions by key: each call cancels the pending action for that key and schedules the
 * new one after a delay, so only the last call in a burst runs. Throttle uses the constructor
 * delay and tracks its source in actions; AddThrottle uses its own delay and tracks it in
 * addedActions. Throttle and DoNow cancel pending work in both maps, while AddThrottle cancels
 * only its own. The cancelAll token stops every pending action at once.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Valvonix.Toolbox.Tools
{
    public class ThrottleAction
    {
        private readonly CancellationToken cancelAll;
        private readonly TimeSpan delayBeforeAction;

        private readonly ConcurrentDictionary<string, CancellationTokenSource> actions
            = new ConcurrentDictionary<string, CancellationTokenSource>();

        private readonly ConcurrentDictionary<string, CancellationTokenSource> addedActions
            = new ConcurrentDictionary<string, CancellationTokenSource>();

        public ThrottleAction(TimeSpan delayBeforeAction, CancellationToken cancelAll)
        {
            this.delayBeforeAction = delayBeforeAction;
            this.cancelAll = cancelAll;
        }

        public void Throttle(string key, Action action)
        {
            CancellationTokenSource cts;
            if (this.actions.TryRemove(key, out cts)) cts.Cancel();
            if (this.addedActions.TryRemove(key, out cts)) cts.Cancel();

            cts = new CancellationTokenSource();
            this.actions[key] = cts;
            // Not awaited: the call returns at once and the action runs later if nothing cancels
            // it first.
            RunAction(this.delayBeforeAction, key, action, cts.Token);
        }

        public void AddThrottle(string key, TimeSpan delay, Action action)
        {
            CancellationTokenSource cts;
            if (this.addedActions.TryRemove(key, out cts)) cts.Cancel();

            cts = new CancellationTokenSource();
            this.addedActions[key] = cts;
            RunAction(delay, key, action, cts.Token);
        }

        public void DoNow(string key, Action action)
        {
            CancellationTokenSource cts;
            if(this.actions.TryRemove(key, out cts)) cts.Cancel();
            if(this.addedActions.TryRemove(key, out cts)) cts.Cancel();

            // Runs synchronously on the caller's thread, after every pending action for the key
            // has been cancelled.
            action();
        }
        
        private async Task RunAction(TimeSpan delay, string key, Action action, CancellationToken cancel)
        {
            // Either the per-key source or cancelAll can stop the wait.
            using var linkedSource = CancellationTokenSource.CreateLinkedTokenSource(cancel, this.cancelAll);
            var linkedCancel = linkedSource.Token;
            try
            {
                await Task.Delay(delay, linkedCancel);
            }
            catch (TaskCanceledException)
            {
                //ignore
            }

            // The cancellation exception is swallowed above, so this check alone decides whether
            // the action runs.
            if (!linkedCancel.IsCancellationRequested)
            {
                action();
            }
            // Removes the entry only if it still belongs to this call, because a newer Throttle
            // may have replaced it. Entries in addedActions are left in place until the next call
            // for the key replaces them.
            if (this.actions.TryGetValue(key, out var current) && current.Token == cancel)
                this.actions.TryRemove(key, out _);
        }
    }
}
