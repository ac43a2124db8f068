/*
 * Adapts delegates to IObserver. ActionObserver forwards each call straight to its actions.
 * LockingActionObserver runs an asynchronous action and takes a one-slot semaphore in OnNext, so
 * calls through that path run one at a time in arrival order. OnNextAsync calls the action
 * directly without the semaphore, so it can overlap with OnNext calls.
 */
using System;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Logging;
using Valvonix.Toolbox.Tools;

namespace Valvonix.Toolbox
{
	public interface IAsyncObserver<in T> : IObserver<T>
	{
		Task OnNextAsync(T value);
	}

	public partial class ActionObserver<T> : IObserver<T>
	{
		/// <summary>
		/// The next action is called without a null check in OnNext, while the error action may be
		/// null and is then ignored.
		/// </summary>
		public ActionObserver(Action<T> onNextAction, Action<Exception> onErrorAction)
		{
			this.onNextAction = onNextAction;
			this.onErrorAction = onErrorAction;
		}

		public void OnNext(T value)
		{
			onNextAction(value);
		}

		public void OnError(Exception error)
		{
			onErrorAction?.Invoke(error);
		}
	}

	public partial class LockingActionObserver<T> : IAsyncObserver<T>
	{
		public LockingActionObserver(Func<T, Task> onNextAction, Action<Exception> onErrorAction = null)
		{
			// An initial count of 1 lets only one OnNext body run at a time; later calls wait for
			// Release.
			lockCall = new System.Threading.SemaphoreSlim(1);

			this.onNextAction = onNextAction;
			this.onErrorAction = onErrorAction;
		}

		/// <summary>
		/// Returns the action's task unchanged: it takes no lock, catches no exception and leaves
		/// awaiting and error handling to the caller.
		/// </summary>
		public Task OnNextAsync(T value)
		{
			return onNextAction(value);
		}

		public async void OnNext(T value)
		{
			// ConfigureAwait(false) lets the action and the release continue off the caller's
			// synchronization context.
			await lockCall.WaitAsync().ConfigureAwait(false);
			try
			{
				await onNextAction(value).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				//do not throw, because an exception thrown in an 'async void' will result in a crash
				Mvx.Resolve<IMvxLog>().Error($"LockingActionObserver action throws: {e.ToLongString(true)}");
			}
			finally
			{
				// The release sits in finally, so a failing action cannot keep the semaphore held
				// and block every later OnNext.
				lockCall.Release();
			}
		}

		public void OnError(Exception error)
		{
			onErrorAction?.Invoke(error);
		}
	}
}
