/*
 * Pairs an observer with the callback that unsubscribes it, and forwards values and errors to that
 * observer.
 */
using System;
using System.Threading.Tasks;

namespace Valvonix.Toolbox
{
	public sealed class Subscriber<T>: IDisposable
	{
		readonly IObserver<T> observer;
		readonly Action<Subscriber<T>> unsubscribeAction;

		public Subscriber(IObserver<T> observer, Action<Subscriber<T>> unsubscribeAction)
		{
			this.observer = observer;
			this.unsubscribeAction = unsubscribeAction;
		}

		public void Dispose()
		{
			unsubscribeAction(this);
		}

		public void TriggerObserver(T intent) => observer.OnNext(intent);

		public Task TriggerObserverAsync(T intent)
		{
			// Observers implementing IAsyncObserver return their own task; others are called
			// synchronously and get a completed task back.
			if (observer is IAsyncObserver<T> asyncObserver)
				return asyncObserver.OnNextAsync(intent);
			
			TriggerObserver(intent);
			return Task.FromResult<object>(null);
		}

		public void TriggerError(Exception e) => observer.OnError(e);
	}
	
}
