using System;
using System.Threading;
using System.Threading.Tasks;

namespace Valvonix.Toolbox.Tools
{
    /// <summary>
    /// Calls callback(state) after dueTime ms, then every period ms, until cancelled. A call never overlaps the next one.
    /// </summary>
    public sealed class Timer2 : IDisposable
    {
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();

        /// <param name="continueOnCapturedContext">true to call back on the context that created the timer</param>
        public Timer2(Action<object> callback, object state, int dueTime, int period, bool continueOnCapturedContext)
        {
            Run(callback, state, dueTime, period, continueOnCapturedContext, cancel.Token);
        }

        /// <summary>
        /// Only cancellation is caught. Anything else thrown by the callback ends the loop.
        /// </summary>
        private static async void Run(Action<object> callback, object state, int dueTime, int period, bool continueOnCapturedContext, CancellationToken token)
        {
            try
            {
                await Task.Delay(dueTime, token).ConfigureAwait(continueOnCapturedContext);
                while (!token.IsCancellationRequested)
                {
                    callback(state);
                    // The period counts from the end of the callback. With period 1000 and a 200
                    // ms callback, calls start about 1200 ms apart.
                    await Task.Delay(period, token).ConfigureAwait(continueOnCapturedContext);
                }
            }
            catch (TaskCanceledException)
            {
            }
        }

        public void Cancel()
        {
            cancel.Cancel();
        }

        /// <summary>
        /// Cancel first so the pending delay ends before the source is disposed.
        /// </summary>
        public void Dispose()
        {
            cancel.Cancel();
            cancel.Dispose();
        }
    }
}
