/*
 * Base view models shared by the app's screens. BaseViewModel resolves navigation, logging and the
 * main-thread dispatcher from the container. It caches commands by the name of the property that
 * creates them, and runs back handling through the overridable OnWillBack and OnBack hooks. The
 * generic variants add a stored navigation parameter and, for view models that return a result,
 * cancel a pending result when the view is destroyed. MvxMessage<T> is a messenger message
 * carrying a typed payload.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Jalvarex.Lib.Services;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Valvonix.Toolbox;
using Valvonix.Toolbox.Data;
using Valvonix.Toolbox.Mvvmcross.Tools;
using Valvonix.Toolbox.Tools;

namespace Jalvarex.ViewModels
{
    public class MvxMessage<T> : MvvmCross.Plugin.Messenger.MvxMessage
    {
        public T Data { get; }

        public MvxMessage(object sender, T additionalInfo) : base(sender)
        {
            Data = additionalInfo;
        }

    }


    public abstract class BaseViewModel <TParameter> : BaseViewModel, IMvxViewModel<TParameter>
	where TParameter : class
	{

  
    protected TParameter Parameter { get; set; }


		/// <summary>
		/// Called by navigation before initialization; an override that skips this base leaves
		/// Parameter null.
		/// </summary>
		public virtual void Prepare(TParameter parameter)
		{
			Parameter = parameter;
		}

        protected BaseViewModel() : base(true)
        {
        }


    
        
    }

	public abstract class BaseViewModel<TParameter, TResult> : BaseViewModel<TParameter>, IMvxViewModel<TParameter, TResult>
		where TParameter : class
    {

        public TaskCompletionSource<object> CloseCompletionSource { get; set; }

		/// <summary>
		/// If the view goes away while a caller still awaits the result, the pending task is
		/// cancelled so the awaiter is released. A completed or faulted task is left as it is.
		/// </summary>
		public override void ViewDestroy(bool viewFinishing = true)
		{
			if (CloseCompletionSource != null &&
				!CloseCompletionSource.Task.IsCompleted &&
				!CloseCompletionSource.Task.IsFaulted)
			{
				CloseCompletionSource?.TrySetCanceled();
			}

			base.ViewDestroy(viewFinishing);
		}
    }


    public class BaseViewModel : MvvmCross.ViewModels.MvxViewModel, IBackViewModel, Valvonix.Toolbox.Tools.IOptimizedCellModel
    {
        /// <summary>
        /// Each command is created once per name. commandName defaults to the calling property, so
        /// a getter such as BackCommand returns the same instance on every access, and later calls
        /// ignore any new action and canExecute.
        /// </summary>
        protected IMvxAsyncCommand MakeCommand(Action action, Func<bool> canExecute = null, [CallerMemberName]string commandName = null)
        {
            if (commands.TryGetValue(commandName, out var c))
                return c;

            commands.Add(commandName, MvxPreventRepeatCommand.Create(ref c, action, canExecute));

            return c;
        }

        protected IMvxAsyncCommand MakeCommand(Func<Task> action, Func<bool> canExecute = null, [CallerMemberName]string commandName = null)
        {
            if (commands.TryGetValue(commandName, out var c))
                return c;

            commands.Add(commandName, MvxPreventRepeatCommand.Create(ref c, action, canExecute));
            return c;
        }

        /// <summary>
        /// Same caching for commands that take a parameter. All overloads share one dictionary, so
        /// one name maps to one command.
        /// </summary>
        protected IMvxCommand MakeCommand<TParam>(Action<TParam> action, Func<TParam, bool> canExecute = null, [CallerMemberName]string commandName = null)
        {
            if (commands.TryGetValue(commandName, out var c))
                return c;

            commands.Add(commandName, MvxPreventRepeatCommand<TParam>.Create(ref c, action, canExecute));
            return c;
        }
        protected IMvxCommand MakeCommand<TParam>(Func<TParam, Task> action, Func<TParam, bool> canExecute = null, [CallerMemberName]string commandName = null)
        {
            if (commands.TryGetValue(commandName, out var c))
                return c;

            commands.Add(commandName, MvxPreventRepeatCommand<TParam>.Create(ref c, action, canExecute));
            return c;
        }

        protected IMvxNavigationService Navigation { get; }
        protected IMvxLog Log { get; }
        protected IMvxMainThreadAsyncDispatcher MainThread { get; }
        /// <summary>
        /// Cancelled when back handling succeeds. Work that should stop on back can use its token,
        /// as ConfirmSmsCodeViewModel does.
        /// </summary>
        protected CancellationTokenSource BackCancel = new CancellationTokenSource();
        /// <summary>
        /// Keyed by the name of the property that created the command.
        /// </summary>
        private readonly Dictionary<string, IMvxAsyncCommand> commands = new Dictionary<string, IMvxAsyncCommand>();

        /// <summary>
        /// Services come from the container, so they must be registered before any view model is
        /// constructed.
        /// </summary>
        public BaseViewModel(bool addStats = true)
        {
            Navigation = Mvx.Resolve<IMvxNavigationService>();
            Log = Mvx.Resolve<IMvxLog>();
            MainThread = Mvx.Resolve<IMvxMainThreadAsyncDispatcher>();
        }

        public void RaisePropertiesChanged(params string[] propertyNames)
        {
            foreach (var name in propertyNames)
                base.RaisePropertyChanged(name);
        }


        /// <summary>
        /// OnWillBack can veto the whole back step. Once it allows it, OnBack decides only whether
        /// BackCancel is cancelled, and CloseOnBack runs in both cases.
        /// </summary>
        public IMvxAsyncCommand WillBackCommand => MakeCommand(async () =>
        {
            Log.Trace($"WillBackCommand detected on {GetType().Name}");
            if (await OnWillBack().ConfigureAwait(false))
            {
                if (await OnBack().ConfigureAwait(false))
                {
                    BackCancel.Cancel();
                }
                else
                    Log.Trace($"BackCommand NOT cancelled on {GetType().Name}");
                await CloseOnBack();
            }
            else
                Log.Trace($"WillBackCommand NOT cancelled on {GetType().Name}");
        });

        /// <summary>
        /// Default close step after a will-back; it closes this view model through navigation, and
        /// subclasses may override it.
        /// </summary>
        protected virtual async Task CloseOnBack()
        {
            await Navigation.Close(this);
        }

        /// <summary>
        /// Unlike WillBackCommand, this does not close the view model. If OnBack allows it, pending
        /// work is cancelled and the view model is disposed when it implements IDisposable.
        /// </summary>
        public ICommand BackCommand => MakeCommand(async () =>
        {
            Log.Trace($"BackCommand detected on {GetType().Name}");
            if (await OnBack().ConfigureAwait(false))
            {
                BackCancel.Cancel();
                this.DisposeIfDisposable();
            }
            else
                Log.Trace($"BackCommand NOT cancelled on {GetType().Name}");
        });


        public virtual Task<bool> OnWillBack() => Task.FromResult(true);
        public virtual Task<bool> OnBack() => Task.FromResult(true);


        /// <summary>
        /// Runs the action on the main thread and logs its exceptions instead of rethrowing them;
        /// with no dispatcher the action does not run at all.
        /// </summary>
        protected async Task InvokeOnMainThreadAsync(Action action)
        {
            var mainThread = MainThread;
            if (mainThread != null)
                await mainThread.ExecuteOnMainThreadAsync(() =>
                {
                    try
                    {
                        action.Invoke();
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex.ToLongString(true));
                    }
                });
        }


        /// <summary>
        /// Returns default(T) when the action throws or no dispatcher is available, so callers
        /// cannot tell those cases apart from a real default result.
        /// </summary>
        protected async Task<T> InvokeOnMainThreadAsync<T>(Func<T> action)
        {
            var toReturn = default(T);
            var mainThread = MainThread;
            if (mainThread != null)
                await mainThread.ExecuteOnMainThreadAsync(() =>
                {
                    try
                    {
                        toReturn = action.Invoke();
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex.ToLongString(true));
                    }
                });
            return toReturn;
        }

  

        /// <summary>
        /// Does nothing for a name with no cached command, for example before its property has
        /// first been read.
        /// </summary>
        protected void NotifyCanExecuteChanged(string commandName)
        {
            if (commands.TryGetValue(commandName, out var c))
                c.RaiseCanExecuteChanged();
        }



        #region OnAppearing

        /// <summary>
        /// Per-instance flag, so ViewAppearingFirstTime runs on the first appearance only and not
        /// on later ones.
        /// </summary>
        bool isInitWhenAppeared = false;

        public override void ViewAppearing()
        {
            if (!isInitWhenAppeared)
            {
                isInitWhenAppeared = true;
                ViewAppearingFirstTime();
            }
        }

        protected virtual void ViewAppearingFirstTime()
        {
        }


  

        #endregion

    }
    
}
