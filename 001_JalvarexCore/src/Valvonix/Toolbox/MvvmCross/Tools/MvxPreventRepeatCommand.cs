/*
 * Creates async commands that ignore a new execution while the previous one is still running. Each
 * Create wraps a plain or task-returning action, with an optional predicate, into a
 * PreventRepeatCommand. It also stores that command through the ref argument. The command keeps a
 * running flag, and CanExecute reports false while the flag is set. CanExecuteChanged fires when
 * an execution starts and when it ends, so bound controls can disable and re-enable.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;

namespace Valvonix.Toolbox.Mvvmcross.Tools
{
    /// <summary>
    /// Makes commands that ignore a new execution while the previous one is still running.
    /// </summary>
    public static class MvxPreventRepeatCommand
    {
        public static IMvxAsyncCommand Create(ref IMvxAsyncCommand command, Action action, Func<bool> canExecute)
        {
            return Create(ref command, () =>
            {
                action();
                return Task.CompletedTask;
            }, canExecute);
        }

        public static IMvxAsyncCommand Create(ref IMvxAsyncCommand command, Func<Task> action, Func<bool> canExecute)
        {
            // A null canExecute stays null, so CanExecute then depends only on the running flag.
            return command = new PreventRepeatCommand(p => action(), canExecute == null ? null : p => canExecute());
        }
    }

    public static class MvxPreventRepeatCommand<TParam>
    {
        public static IMvxAsyncCommand Create(ref IMvxAsyncCommand command, Action<TParam> action, Func<TParam, bool> canExecute)
        {
            return Create(ref command, p =>
            {
                action(p);
                return Task.CompletedTask;
            }, canExecute);
        }

        public static IMvxAsyncCommand Create(ref IMvxAsyncCommand command, Func<TParam, Task> action, Func<TParam, bool> canExecute)
        {
            // The object parameter is cast to TParam, so a parameter of another type makes the
            // call throw.
            return command = new PreventRepeatCommand(p => action((TParam)p), canExecute == null ? null : p => canExecute((TParam)p));
        }
    }

    internal sealed class PreventRepeatCommand : IMvxAsyncCommand
    {
        private readonly Func<object, Task> action;
        private readonly Func<object, bool> canExecute;
        private int running;

        public PreventRepeatCommand(Func<object, Task> action, Func<object, bool> canExecute)
        {
            this.action = action;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => running == 0 && (canExecute?.Invoke(parameter) ?? true);

        public void Execute(object parameter) => _ = ExecuteAsync(parameter);

        public void Execute() => Execute(null);

        public async Task ExecuteAsync(object parameter = null)
        {
            // CompareExchange moves running from 0 to 1 for only one caller, so two calls that
            // both pass CanExecute still run the action once.
            if (!CanExecute(parameter) || Interlocked.CompareExchange(ref running, 1, 0) != 0)
                return;
            RaiseCanExecuteChanged();
            try
            {
                await action(parameter);
            }
            finally
            {
                // Reset in finally so an action that throws still re-enables the command.
                running = 0;
                RaiseCanExecuteChanged();
            }
        }

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
