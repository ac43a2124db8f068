using System;
using System.Threading.Tasks;

namespace Valvonix.Toolbox
{
	public static class ToolboxExtensions
	{
		/// <summary>
		/// Does nothing when o is null or not IDisposable.
		/// </summary>
		public static void DisposeIfDisposable(this object o)
		{
			(o as IDisposable)?.Dispose();
		}

		/// <summary>
		/// Subscribes an action whose exceptions are logged instead of thrown; calls are not run concurrently.
		/// </summary>
		public static IDisposable SubscribeSafe<T>(this IObservable<T> observable, Func<T, Task> action)
		{
			return observable.Subscribe(new LockingActionObserver<T>(action));
		}

		public static IDisposable SubscribeSafe<T>(this IObservable<T> observable, Action<T> action)
		{
			// Wrapped so synchronous actions get the same locking observer.
			return observable.SubscribeSafe(t =>
			{
				action(t);
				return Task.CompletedTask;
			});
		}
	}
}
