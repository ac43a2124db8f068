/*
 * Adapts a callback-style source to IObservable. Each constructor hands register a dispatch
 * delegate that fans a value, and for two of them an error, out to the current subscribers. It
 * keeps the action register returns and calls it on Dispose. Subscribers are added by Subscribe
 * and remove themselves when disposed; when the last one leaves, the observable disposes itself
 * unless told not to. Actions added with AddWhenSubscribed run for each new subscriber only,
 * letting the source push it initial values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Valvonix.Toolbox
{
	// Observables
	public sealed class Observable<T> : IObservable<T>, IDisposable
	{
		private readonly Action unregisterAction;
		private readonly bool disposeWhenAllUnsubscribed;
		private readonly List<Subscriber<T>> subscribers =
			new List<Subscriber<T>>();
		private readonly List<Action<Action<T>>> whenSubscribed =
			new List<Action<Action<T>>>();
		private readonly List<Func<Action<T>, Action<Exception>, Task>> whenSubscribedWithError =
			new List<Func<Action<T>, Action<Exception>, Task>>();

		public Observable(Func<System.Action<T>, System.Action> register,
			bool disposeWhenAllUnsubscribed = true)
		{
			this.disposeWhenAllUnsubscribed = disposeWhenAllUnsubscribed;
			unregisterAction = register(o =>
			{
				// Iterating over a copy lets a subscriber dispose itself during notification
				// without breaking the enumeration.
				foreach (var subscriber in subscribers.ToList())
					subscriber.TriggerObserver(o);
			});
		}
		
		public static Observable<T> CreateAsync(Func<Func<T, Task>, Action<Exception>, Action> register,
			bool disposeWhenAllUnsubscribed = true)
		{
			return new Observable<T>(register, disposeWhenAllUnsubscribed);
		}

		private Observable(Func<Func<T, Task>, Action<Exception>, Action> register,
			bool disposeWhenAllUnsubscribed = true)
		{
			this.disposeWhenAllUnsubscribed = disposeWhenAllUnsubscribed;
			unregisterAction = register(async action =>
			{
				// Subscribers are awaited one after another, so the next one isn't notified until
				// the previous task completes.
				foreach (var subscriber in subscribers.ToList())
					await subscriber.TriggerObserverAsync(action);
			}, exception =>
			{
				foreach (var subscriber in subscribers.ToList())
					subscriber.TriggerError(exception);
			});
		}

		public Observable(Func<Action<T>, Action<Exception>, Action> register,
			bool disposeWhenAllUnsubscribed = true)
		{
			this.disposeWhenAllUnsubscribed = disposeWhenAllUnsubscribed;
			unregisterAction = register(action =>
			{
				foreach (var subscriber in subscribers.ToList())
					subscriber.TriggerObserver(action);
			}, exception =>
			{
				foreach (var subscriber in subscribers.ToList())
					subscriber.TriggerError(exception);
			});
		}
		
		public IDisposable Subscribe(IObserver<T> observer)
		{
			return Subscribe(observer, true);
		}
		public IDisposable Subscribe(IObserver<T> observer, bool triggerWhenSubscribedActions)
		{
			var subscriber =
				new Subscriber<T>(observer,
					sub =>
					{
						subscribers.Remove(sub);
						// Count is checked only after a removal, so an observable that never had a
						// subscriber is not disposed this way.
						if (subscribers.Count == 0 && disposeWhenAllUnsubscribed)
							Dispose();
					});
			subscribers.Add(subscriber);
			
			if (triggerWhenSubscribedActions)
				TriggerWhenSubscribedActions(subscriber);
			
			return subscriber;
		}

		internal void TriggerWhenSubscribedActions(Subscriber<T> subscriber)
		{
			foreach (var action in whenSubscribed.ToList())
				action(subscriber.TriggerObserver);
			// A faulted task reports its first inner exception to this subscriber's OnError.
			foreach (var action in whenSubscribedWithError.ToList())
				action(subscriber.TriggerObserver, subscriber.TriggerError)
					.ContinueWith(t => subscriber.TriggerError(t.Exception.InnerException), TaskContinuationOptions.OnlyOnFaulted);
		}

		public void Dispose()
		{
			unregisterAction();
		}

		/// <summary>
		/// Returns this so registrations can be chained.
		/// </summary>
		public Observable<T> AddWhenSubscribed(Action<Action<T>> action)
		{
			whenSubscribed.Add(action);
			return this;
		}
		public Observable<T> AddWhenSubscribed(Func<Action<T>, Action<Exception>, Task> action)
		{
			whenSubscribedWithError.Add(action);
			return this;
		}
	}
}
