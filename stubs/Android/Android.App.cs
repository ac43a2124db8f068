// Stand-in for Mono.Android's Android.App namespace: Application, Activity, Service, AlertDialog, notifications, manifest attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class Application : Context
    {
        private static Application current;
        private readonly List<IActivityLifecycleCallbacks> callbacks = new List<IActivityLifecycleCallbacks>();

        /// <summary>Creating the app makes it <see cref="Context"/>.</summary>
        public Application()
        {
            current = this;
        }

        /// <summary>
        /// The Java handle and ownership arguments are ignored in this stub, unlike Mono.Android,
        /// which binds the managed object to that Java instance.
        /// </summary>
        public Application(IntPtr javaReference, JniHandleOwnership transfer) : this()
        {
        }

        /// <summary>The app; a plain Application until the host creates the app's own.</summary>
        public static Context Context => current ?? new Application();

        /// <summary>The main thread's: posts to <see cref="Looper.MainLooper"/>.</summary>
        public static SynchronizationContext SynchronizationContext => Looper.MainLooper.SynchronizationContext;

        public virtual void OnCreate()
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => callbacks.Add(callback);

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => callbacks.Remove(callback);

        internal static void Dispatch(Action<IActivityLifecycleCallbacks> call)
        {
            foreach (var callback in current?.callbacks.ToList() ?? new List<IActivityLifecycleCallbacks>())
                call(callback);
        }

        public interface IActivityLifecycleCallbacks : IJavaObject
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    /// <summary>
    /// A screen. The host moves it through its lifecycle (OnCreate, OnStart, OnResume, OnPause, OnStop, OnDestroy, in Android's
    /// order; each base call tells the app's lifecycle callbacks); starting, finishing and permission requests go to the host.
    /// Its views hang under <see cref="Window"/>.DecorView.
    /// </summary>
    public class Activity : Context
    {
        internal const int Destroyed = -1, Initialized = 0, Created = 1, Started = 2, Resumed = 3;

        private Window window;
        private bool stopped;

        public Intent Intent { get; set; }

        public string Title { get; set; }

        public bool IsFinishing { get; internal set; }

        public bool IsTaskRoot => AndroidHost.Current.Activities.FirstOrDefault() == this;

        public Window Window => window ??= new Window(this);

        /// <summary>The options menu (action bar items), built again on each resume and fragment change.</summary>
        public IMenu OptionsMenu { get; private set; }

        internal int State { get; private set; }
        internal Activity Caller { get; set; }
        internal int RequestCode { get; set; } = -1;
        internal Result ResultCode { get; private set; }
        internal Intent ResultData { get; private set; }

        public View FindViewById(int id) => Window.DecorView.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            AndroidHost.Current.FinishActivity(this);
        }

        public void FinishAndRemoveTask()
        {
            foreach (var activity in AndroidHost.Current.Activities.ToList())
                activity.Finish();
        }

        public void StartActivityForResult(Intent intent, int requestCode) => AndroidHost.Current.StartActivity(this, intent, requestCode);

        public void RequestPermissions(string[] permissions, int requestCode) => AndroidHost.Current.RequestPermissions(this, permissions, requestCode);

        /// <summary>
        /// Always false in this stub, so the app never shows a rationale; on Android it returns
        /// true once the user has denied the permission without asking not to be asked again.
        /// </summary>
        public bool ShouldShowRequestPermissionRationale(string permission) => false;

        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
                action();
            else
                Looper.MainLooper.Post(action);
        }

        public void InvalidateOptionsMenu()
        {
            var menu = new Menu(this);
            OnCreateOptionsMenu(menu);
            CreateFragmentMenus(menu);
            OptionsMenu = menu;
        }

        protected internal virtual void OnCreate(Bundle savedInstanceState) => Application.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));

        protected internal virtual void OnRestart()
        {
        }

        protected internal virtual void OnStart() => Application.Dispatch(c => c.OnActivityStarted(this));

        protected internal virtual void OnResume() => Application.Dispatch(c => c.OnActivityResumed(this));

        protected internal virtual void OnPause() => Application.Dispatch(c => c.OnActivityPaused(this));

        protected internal virtual void OnStop() => Application.Dispatch(c => c.OnActivityStopped(this));

        protected internal virtual void OnDestroy() => Application.Dispatch(c => c.OnActivityDestroyed(this));

        protected internal virtual void OnNewIntent(Intent intent)
        {
        }

        protected internal virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public virtual void OnBackPressed() => Finish();

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        internal virtual void CreateFragmentMenus(IMenu menu)
        {
        }

        internal virtual bool FragmentsItemSelected(IMenuItem item) => false;

        /// <summary>Called when the activity reaches a state, for a FragmentActivity to bring its fragments along.</summary>
        internal virtual void OnStateReached(int state)
        {
        }

        /// <summary>Moves the activity up or down its lifecycle to the state, one step at a time.</summary>
        internal void MoveTo(int target)
        {
            while (State != Destroyed && State < target)
            {
                switch (State)
                {
                    case Initialized:
                        OnCreate(null);
                        break;
                    case Created:
                        if (stopped)
                            OnRestart();
                        stopped = false;
                        OnStart();
                        break;
                    default:
                        OnResume();
                        break;
                }
                OnStateReached(++State);
                if (State == Resumed)
                    InvalidateOptionsMenu();
            }
            while (State != Destroyed && State > target)
            {
                var next = State == Created ? Destroyed : State - 1;
                OnStateReached(next);
                State = next;
                switch (next)
                {
                    case Started:
                        OnPause();
                        break;
                    case Created:
                        stopped = true;
                        OnStop();
                        break;
                    default:
                        OnDestroy();
                        break;
                }
            }
        }
    }

    public abstract class Service : Context
    {
        private int foregroundId;

        protected Service()
        {
        }

        /// <summary>
        /// Both arguments are ignored here, unlike Mono.Android, which attaches the service object
        /// to the given Java handle.
        /// </summary>
        protected Service(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public virtual void OnDestroy()
        {
        }

        public abstract IBinder OnBind(Intent intent);

        public void StopSelf() => AndroidHost.Current.StopService(this);

        public void StartForeground(int id, Notification notification)
        {
            foregroundId = id;
            ((NotificationManager)GetSystemService(NotificationService)).Notify(id, notification);
        }

        public void StopForeground(bool removeNotification)
        {
            if (removeNotification)
                ((NotificationManager)GetSystemService(NotificationService)).Cancel(foregroundId);
        }
    }

    public enum StartCommandResult
    {
        Sticky = 1,
        NotSticky = 2
    }

    [Flags]
    public enum StartCommandFlags
    {
    }

    /// <summary>A dialog: the host lists open ones (<see cref="AndroidHost.Dialogs"/>) and taps their buttons (GetButton(...).PerformClick()).</summary>
    public class AlertDialog : Java.Lang.Object
    {
        private readonly Dictionary<DialogButtonType, Button> buttons = new Dictionary<DialogButtonType, Button>();

        public string Title { get; private set; }
        public string Message { get; private set; }
        public bool IsShowing { get; private set; }

        /// <summary>The builder's SetView (e.g. an EditText to type into).</summary>
        public View View { get; private set; }

        /// <summary>The builder's SetItems, one button each; a click chooses the item.</summary>
        public List<Button> Items { get; } = new List<Button>();

        /// <summary>Whether the back key cancels the dialog (the host calls Cancel).</summary>
        public bool Cancelable { get; private set; } = true;

        public event EventHandler CancelEvent;

        public Button GetButton(int whichButton) => buttons.TryGetValue((DialogButtonType)whichButton, out var button) ? button : null;

        public void SetMessage(string message) => Message = message;

        public void Cancel()
        {
            Dismiss();
            CancelEvent?.Invoke(this, EventArgs.Empty);
        }

        public void Show()
        {
            IsShowing = true;
            AndroidHost.Current.ShowDialog(this);
        }

        public void Dismiss()
        {
            IsShowing = false;
            AndroidHost.Current.DismissDialog(this);
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Context context;
            private readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context)
            {
                this.context = context;
            }

            public Builder SetTitle(string title) => Set(() => dialog.Title = title);

            public Builder SetMessage(string message) => Set(() => dialog.Message = message);

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Positive, text, handler);

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Negative, text, handler);

            public Builder SetView(View view) => Set(() => dialog.View = view);

            public Builder SetCancelable(bool cancelable) => Set(() => dialog.Cancelable = cancelable);

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) =>
                Set(() => dialog.Items.AddRange(items.Select((item, i) => Button(item, i, handler))));

            /// <summary>
            /// Returns the one dialog this builder has been filling in, so calling Create or Show
            /// again gives the same object; Android's builder makes a new AlertDialog on each call.
            /// </summary>
            public AlertDialog Create() => dialog;

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }

            private Builder SetButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler) =>
                Set(() => dialog.buttons[which] = Button(text, (int)which, handler));

            private Builder Set(Action set)
            {
                set();
                return this;
            }

            private Button Button(string text, int which, EventHandler<DialogClickEventArgs> handler)
            {
                var button = new Button(context) { Text = text };
                button.Click += (sender, args) =>
                {
                    dialog.Dismiss();
                    handler?.Invoke(dialog, new DialogClickEventArgs(which));
                };
                return button;
            }
        }
    }

    /// <summary>A notification; its title and text are in Extras under ExtraTitle and ExtraText, as on Android.</summary>
    public class Notification : Java.Lang.Object
    {
        public const string ExtraTitle = "android.title";
        public const string ExtraText = "android.text";
        public const string ExtraBigText = "android.bigText";

        public NotificationFlags Flags { get; set; }
        public int Defaults { get; set; }
        public int Icon { get; set; }
        public int Priority { get; set; }
        public long[] Vibrate { get; set; }
        public Android.Net.Uri Sound { get; set; }
        public PendingIntent ContentIntent { get; set; }
        public Bundle Extras { get; } = new Bundle();

        public class Builder : Java.Lang.Object
        {
            private readonly Notification notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder SetOngoing(bool ongoing) => Set(() => notification.Flags = ongoing ? notification.Flags | NotificationFlags.OngoingEvent : notification.Flags & ~NotificationFlags.OngoingEvent);

            public Builder SetContentTitle(string title) => Set(() => notification.Extras.PutString(ExtraTitle, title));

            public Builder SetContentText(string text) => Set(() => notification.Extras.PutString(ExtraText, text));

            public Builder SetSmallIcon(int icon) => Set(() => notification.Icon = icon);

            public Builder SetContentIntent(PendingIntent intent) => Set(() => notification.ContentIntent = intent);

            public Notification Build() => notification;

            private Builder Set(Action set)
            {
                set();
                return this;
            }
        }
    }

    [Flags]
    public enum NotificationFlags
    {
        Insistent = 4,
        OngoingEvent = 2,
        AutoCancel = 16
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Lights = 4,
        All = -1
    }

    /// <summary>Holds the notifications shown, by id, for the host to show.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        public Dictionary<int, Notification> ActiveNotifications { get; } = new Dictionary<int, Notification>();

        /// <summary>Shows the notification and plays its sound (its own, or the default one when its defaults say so).</summary>
        public void Notify(int id, Notification notification)
        {
            lock (ActiveNotifications)
                ActiveNotifications[id] = notification;
            var sound = notification.Sound ?? ((notification.Defaults & (int)NotificationDefaults.Sound) != 0 ? Android.Media.RingtoneManager.GetDefaultUri(Android.Media.RingtoneType.Notification) : null);
            if (sound != null)
                AndroidHost.Current.PlaySound(sound);
        }

        public void Cancel(int id)
        {
            lock (ActiveNotifications)
                ActiveNotifications.Remove(id);
        }

        public void CancelAll()
        {
            lock (ActiveNotifications)
                ActiveNotifications.Clear();
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
    }

    public class PendingIntent : Java.Lang.Object
    {
        private PendingIntent(Intent intent)
        {
            Intent = intent;
        }

        public Intent Intent { get; }

        /// <summary>
        /// The context, request code and flags are ignored in this stub, and each call wraps the
        /// intent in a new object; on Android the request code and flags decide whether a matching
        /// PendingIntent is reused or updated.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public LaunchMode LaunchMode { get; set; }
        public bool MainLauncher { get; set; }
        public string Name { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
    }
}

namespace Android.Content
{
    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3
    }

    public class DialogClickEventArgs(int which) : EventArgs
    {
        public int Which { get; } = which;
    }
}
