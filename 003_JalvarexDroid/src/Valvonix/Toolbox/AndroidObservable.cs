using System;
using Android.App;
using Android.Content;

namespace Valvonix.Toolbox
{
    public static class AndroidObservable
    {
        /// <summary>
        /// Every intent broadcast for the filter, received on the application context; the receiver is unregistered when the observable is disposed.
        /// </summary>
        public static Observable<Intent> ObserveBroadcast(IntentFilter filter)
        {
            // Each subscription registers its own receiver.
            return new Observable<Intent>(action =>
            {
                var receiver = new ActionBroadcastReceiver(action);
                // Registered without a handler, so OnReceive runs on the main thread.
                Application.Context.RegisterReceiver(receiver, filter);
                // Unregistering a receiver twice throws, so dispose each subscription only once.
                return () => Application.Context.UnregisterReceiver(receiver);
            });
        }

        class ActionBroadcastReceiver : BroadcastReceiver
        {
            readonly Action<Intent> action;

            public ActionBroadcastReceiver(Action<Intent> action)
            {
                this.action = action;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                action(intent);
            }
        }
    }
}
