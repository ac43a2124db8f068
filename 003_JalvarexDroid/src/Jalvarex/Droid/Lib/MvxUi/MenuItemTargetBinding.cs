/*
 * Binds an Android menu item's click to a view-model ICommand under the binding name Click, and
 * keeps the item's enabled state in step with the command's CanExecute. Each SetValueImpl moves
 * the CanExecuteChanged subscription from the previous command to the new one. It also installs a
 * click listener that runs the command and sets the enabled flag once up front. Later changes
 * arrive through OnCommandOnCanExecuteChanged, and Dispose detaches both the event handler and the
 * listener.
 */
using System;
using System.Windows.Input;
using Android.Views;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Platforms.Android.Binding.Target;

namespace Jalvarex.Droid.Lib.MvxUi
{
    /// <summary>
    /// Command target binding
    /// </summary>
    public class MenuItemTargetBinding
        : MvxAndroidTargetBinding<IMenuItem, ICommand>
    {
        public new const string Name = "Click";

        public static void Register(IMvxTargetBindingFactoryRegistry registry)
        {
            registry.RegisterCustomBindingFactory<IMenuItem>(Name, view => new MenuItemTargetBinding(view));
        }

        /// <summary>
        /// Java-side listener wrapper: Android calls OnMenuItemClick, which forwards to the
        /// supplied delegate and reports false when no delegate was given.
        /// </summary>
        private class MenuItemOnMenuItemClickListener : Java.Lang.Object, IMenuItemOnMenuItemClickListener
        {
            private readonly Func<IMenuItem, bool> action;

            public  MenuItemOnMenuItemClickListener(Func<IMenuItem, bool> action)
            {
                this.action = action;
            }

            public bool OnMenuItemClick(IMenuItem item)
            {
                return action?.Invoke(item) ?? false;
            }
        }
        
        /// <summary>
        /// Weak so the command can be collected; the click listener, the CanExecuteChanged handler
        /// and Dispose each look it up again when they run.
        /// </summary>
        private WeakReference<ICommand> weakCommand;

        public override MvxBindingMode DefaultMode { get;} = MvxBindingMode.OneWay;

        public MenuItemTargetBinding(IMenuItem target)
            : base(target)
        {
        }

        protected override void SetValueImpl(IMenuItem menuItem, ICommand command)
        {
            if (command == null)
                return;

            // Unsubscribes the previous command, if it is still alive, so that replacing the bound
            // command does not leave the old one toggling this item.
            if (weakCommand != null && weakCommand.TryGetTarget(out var oldCommand))
                oldCommand.CanExecuteChanged -= OnCommandOnCanExecuteChanged;
            weakCommand = new WeakReference<ICommand>(command);

            command.CanExecuteChanged += OnCommandOnCanExecuteChanged;

            // The lambda reads the field rather than the local, so it runs whichever command was
            // bound most recently. Returning true consumes the click only when the command
            // actually ran.
            menuItem.SetOnMenuItemClickListener(new MenuItemOnMenuItemClickListener(item =>
            {
                if (weakCommand.TryGetTarget(out var comm) && comm.CanExecute(null))
                {
                    comm.Execute(null);
                    return true;
                }
                return false;
            }));

            // Sets the initial enabled state, since CanExecuteChanged only reports later changes.
            menuItem.SetEnabled(command.CanExecute(null));
        }

        /// <summary>
        /// Refreshes the enabled flag when the command's ability to run changes; it does nothing if
        /// the command was collected or Target is null.
        /// </summary>
        private void OnCommandOnCanExecuteChanged(object sender, EventArgs args)
        {
            if (weakCommand.TryGetTarget(out var comm))
            {
                Target?.SetEnabled(comm.CanExecute(null));
            }
        }
        
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                if (weakCommand.TryGetTarget(out var comm))
                {
                    comm.CanExecuteChanged -= OnCommandOnCanExecuteChanged;
                }
                // Clearing the listener drops the Java reference to the closure, which captures
                // this binding.
                Target?.SetOnMenuItemClickListener(null);
            }
            base.Dispose(isDisposing);
        }
    }
}
