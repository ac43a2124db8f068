/*
 * Holds the callback fields of the two partial observers, with the locking one also keeping a
 * SemaphoreSlim, and gives both an OnCompleted that does nothing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Valvonix.Toolbox
{
	public partial class ActionObserver<T>
	{
		private readonly Action<T> onNextAction;
		private readonly Action<Exception> onErrorAction;

		public void OnCompleted()
		{
		}
	}

	public partial class LockingActionObserver<T>
	{
		private readonly Func<T, Task> onNextAction;
		private readonly Action<Exception> onErrorAction;
		private readonly SemaphoreSlim lockCall;

		public void OnCompleted()
		{
		}
	}
}
