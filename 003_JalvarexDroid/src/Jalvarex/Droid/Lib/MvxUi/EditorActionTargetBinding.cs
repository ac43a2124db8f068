/*
 * Connects an EditText's editor action to a view-model ICommand through MvvmCross under the
 * binding name EditorAction. Register adds the same factory for both EditText and
 * AppCompatEditText. Each binding holds the command weakly and runs it when the action fires,
 * provided CanExecute allows it.
 */
using System;
using System.Windows.Input;
using Android.Support.V7.Widget;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Platforms.Android.Binding.Target;

namespace Jalvarex.Droid.Lib.MvxUi
{
    /// <summary>
    ///     Command target binding
    /// </summary>
    public class EditorActionTargetBinding : MvxAndroidTargetBinding<EditText, ICommand>
    {
        public new const string Name = "EditorAction";

        /// <summary>
        /// Held weakly so the binding does not keep the view-model command alive; once the command
        /// is collected, editor actions do nothing.
        /// </summary>
        private WeakReference<ICommand> weakCommand;

        public static void Register(IMvxTargetBindingFactoryRegistry registry)
        {
            registry.RegisterCustomBindingFactory<EditText>(Name, view => new EditorActionTargetBinding(view));
            registry.RegisterCustomBindingFactory<AppCompatEditText>(Name, view => new EditorActionTargetBinding(view));
        }

        public override MvxBindingMode DefaultMode { get;} = MvxBindingMode.OneWay;

        public EditorActionTargetBinding(EditText target)
            : base(target)
        {
        }

        protected override void SetValueImpl(EditText editText, ICommand command)
        {
            // A null value leaves the previous command and handler in place rather than clearing
            // them.
            if (command == null)
                return;

            weakCommand = new WeakReference<ICommand>(command);

            // Unsubscribing first keeps exactly one handler attached when the value is set again,
            // so a single editor action cannot run the command twice.
            editText.EditorAction -= OnEditTextOnEditorAction;
            editText.EditorAction += OnEditTextOnEditorAction;
        }

        private void OnEditTextOnEditorAction(object sender, TextView.EditorActionEventArgs args)
        {
            // The binding carries no parameter, so CanExecute and Execute both receive null.
            if (weakCommand.TryGetTarget(out var command) && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                // Target is checked for null, so the handler is only detached while the view still
                // exists.
                var target = Target;
                if (target != null)
                {
                    target.EditorAction -= OnEditTextOnEditorAction;
                }
            }
            base.Dispose(isDisposing);
        }
    }
}
