/*
 * Each call makes a TaskCompletionSource and hands Show a function that builds the dialog plus a
 * cancelled action; buttons, back and the dismiss token all complete that source, and TrySetResult
 * keeps whichever comes first. Show resolves the top activity, builds and shows on its UI thread
 * and wires back and the token to cancelled. WaitIndicator shows its dialog after a delay and lets
 * the message change while it is up.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Widget;
using MvvmCross;
using MvvmCross.Platforms.Android;

namespace Valvonix.MvvmCross.UserInteraction.Droid
{
    /// <summary>
    /// Dialogs shown on the top activity, on the main thread. The back key cancels the dialogs the user may dismiss.
    /// </summary>
    public class UserInteraction : IUserInteraction
    {
        public Task Alert(string message, string title = "", string okButton = "OK")
        {
            var tcs = new TaskCompletionSource<bool>();
            Show((activity, builder) => builder.SetTitle(title).SetMessage(message)
                .SetPositiveButton(okButton, (s, e) => tcs.TrySetResult(true)), default, () => tcs.TrySetResult(false));
            return tcs.Task;
        }

        public Task<bool> Confirm(string message, string title, string okButton, string cancelButton, CancellationToken dismiss = default)
        {
            var tcs = new TaskCompletionSource<bool>();
            Show((activity, builder) => builder.SetTitle(title).SetMessage(message)
                .SetPositiveButton(okButton, (s, e) => tcs.TrySetResult(true))
                .SetNegativeButton(cancelButton, (s, e) => tcs.TrySetResult(false)), dismiss, () => tcs.TrySetResult(false));
            return tcs.Task;
        }

        public Task<string> Input(string message, string defaultValue, string placeholder, string title, string okButton, string cancelButton)
        {
            var tcs = new TaskCompletionSource<string>();
            Show((activity, builder) =>
            {
                var input = new EditText(activity) { Id = Android.Resource.Id.Edit, Text = defaultValue, Hint = placeholder };
                // OK completes with the box's text at that moment; the negative button and back
                // complete with null.
                return builder.SetTitle(title).SetMessage(message).SetView(input)
                    .SetPositiveButton(okButton, (s, e) => tcs.TrySetResult(input.Text))
                    .SetNegativeButton(cancelButton, (s, e) => tcs.TrySetResult(null));
            }, default, () => tcs.TrySetResult(null));
            return tcs.Task;
        }

        public Task<int> Menu(CancellationToken dismiss = default, bool userCanDismiss = true, string title = null, string cancelButton = null, string destructiveButton = null, params string[] buttons)
        {
            var tcs = new TaskCompletionSource<int>();
            var items = destructiveButton == null ? buttons : new[] { destructiveButton }.Concat(buttons).ToArray();
            Show((activity, builder) =>
            {
                // With userCanDismiss false, back does not cancel, leaving a list item, the cancel
                // button or the token.
                builder.SetTitle(title).SetCancelable(userCanDismiss)
                    .SetItems(items, (s, e) => tcs.TrySetResult(destructiveButton == null ? e.Which + 2 : e.Which + 1));
                return cancelButton == null ? builder : builder.SetNegativeButton(cancelButton, (s, e) => tcs.TrySetResult(0));
            }, dismiss, () => tcs.TrySetResult(0));
            return tcs.Task;
        }

        public void ActivityIndicator(CancellationToken dismiss, int delaySeconds = 0)
        {
            WaitIndicator(dismiss, null, null, delaySeconds);
        }

        public IWaitIndicator WaitIndicator(CancellationToken dismiss, string message, string title = null, int delaySeconds = 0)
        {
            var indicator = new Indicator(message);
            // A token cancelled during the delay cancels Task.Delay, and OnlyOnRanToCompletion
            // then skips the dialog; with 0 seconds it shows at once.
            Task.Delay(TimeSpan.FromSeconds(delaySeconds), dismiss).ContinueWith(t =>
                Show((activity, builder) => builder.SetTitle(title).SetMessage(indicator.Body).SetView(new ProgressBar(activity)).SetCancelable(false),
                    dismiss, null, dialog => indicator.Dialog = dialog), TaskContinuationOptions.OnlyOnRanToCompletion);
            return indicator;
        }

        /// <summary>
        /// Builds and shows the dialog on the top activity's main thread; a cancelled dismiss token closes it. cancelled runs when
        /// the dialog closes with no button clicked.
        /// </summary>
        private static void Show(Func<Activity, AlertDialog.Builder, AlertDialog.Builder> build, CancellationToken dismiss, Action cancelled, Action<AlertDialog> shown = null)
        {
            var activity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            activity.RunOnUiThread(() =>
            {
                // The token may be cancelled before the UI thread runs this; then nothing is shown
                // and the caller is completed as cancelled.
                if (dismiss.IsCancellationRequested)
                {
                    cancelled?.Invoke();
                    return;
                }
                var dialog = build(activity, new AlertDialog.Builder(activity)).Create();
                dialog.CancelEvent += (s, e) => cancelled?.Invoke();
                dialog.Show();
                shown?.Invoke(dialog);
                // Token callbacks run on the cancelling thread, hence the hop to the UI thread; a
                // dialog already closed by a button is left alone.
                dismiss.Register(() => activity.RunOnUiThread(() =>
                {
                    if (!dialog.IsShowing)
                        return;
                    dialog.Dismiss();
                    // Dismiss raises no CancelEvent, so cancelled is called here.
                    cancelled?.Invoke();
                }));
            });
        }

        class Indicator : IWaitIndicator
        {
            string body;

            public Indicator(string body)
            {
                this.body = body;
            }

            public AlertDialog Dialog { get; set; }

            public string Body
            {
                get => body;
                set
                {
                    body = value;
                    // Before the dialog exists, Dialog is null and only body changes, which Show
                    // reads when it builds the dialog.
                    Application.SynchronizationContext.Post(state => Dialog?.SetMessage(body), null);
                }
            }
        }
    }
}
