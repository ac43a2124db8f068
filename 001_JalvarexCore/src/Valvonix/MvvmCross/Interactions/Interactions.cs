using System;
using System.Threading.Tasks;

namespace Valvonix.Mvvmcross.Interactions
{

	/// <summary>
	/// Inspired from http://www.reactiveui.net/docs/handbook/interactions/
	/// Holds a callback used to request input from another part of the app.
	/// Useful for displaying ViewModels & opening forms.
	/// I.e. the right part of the app is matched against request type. It doesn't matter if a request to open the Login form is raised
	///	from a ViewModel or from any other service, as long as a handler has been registered on the Interaction instance wrapping the Login ViewModel.
	/// </summary>
	/// <typeparam name="TRequest"></typeparam>
	/// <typeparam name="TResult"></typeparam>
	public class Interaction<TRequest, TResult>: IDisposable
	{
		private WeakReference<Func<TRequest, Task<TResult>>> action;
		private Func<TRequest, Task<TResult>> registered;//keeps the block alive: often nothing else holds it

		/// <summary>
		/// Registers a block that is called when an inputrequest is raised.
		/// </summary>
		public Func<TRequest, Task<TResult>> Action
		{
			// Only one handler at a time: a new value replaces the previous one, and null removes
			// it.
			set
			{
				registered = value;
				if (value == null)
				{
					action?.SetTarget(null);
					action = null;
				}
				else
				{
					// The weak reference is created once and then retargeted.
					if (action == null)
						action = new WeakReference<Func<TRequest, Task<TResult>>>(value);
					else
						action.SetTarget(value);
				}
			}
		}

		/// <summary>
		/// Raises a request for user input.
		/// This method returns whatever was returned by the callback for handling it, or the default value for the TResult type when no callback has been registered .
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		public async Task<TResult> Raise(TRequest request)
		{
			// With no handler this returns default(TResult), for example null or false.
			if (action != null && action.TryGetTarget(out var act))
				return await act(request);

            return default(TResult);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Clearing the handler is all disposing does.
				Action = null;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
