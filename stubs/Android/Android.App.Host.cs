// Stand-in for the Android OS's own part (activity manager, package manager, system services): the seam a host program drives.
//
// The seam, in short:
//  - AndroidHost.Current is the OS the stand-in talks to. A host program (e.g. stubs/AndroidHost) may replace it with a subclass
//    that overrides the virtual members to watch or answer them (print screens, answer external intents), calling base for the rest.
//  - DataFolder (files, cache, databases; default a fresh temp folder) and ResourceFolder (the app's Resources: layout/, values/;
//    default "Resources" next to the running program) are set before the app starts.
//  - Start(applicationType, launcherActivityType) posts the app's creation and its launch to the main loop, Looper.MainLooper,
//    which the host then runs on its main thread (Loop(), or RunOne(timeout) message by message). Everything below runs there.
//  - Activities start (StartActivity, posted) in Android's order: the previous one pauses, the new one is created, started,
//    resumed, the previous one stops; Finish pauses the activity, gives its result to the one that started it for a result,
//    resumes the one below and destroys it. Back is PressBack(). Intents no app class answers (links, dialer, settings,
//    sign-in screens) are kept in ExternalIntents; the host answers one with DeliverResult.
//  - RequestPermissions grants every permission asked for. Dialogs shown are in Dialogs.
//  - The host taps and types into views as a user: view.DispatchTouchEvent(down/up MotionEvents) or PerformClick(),
//    textView.Text = "...", compoundButton.Checked, menu.PerformIdentifierAction(id, 0),
//    toolbar.PerformNavigationClick(), dialog.GetButton((int)DialogButtonType.Positive).PerformClick(), dialog.Items[i].PerformClick()
//    (a list dialog), ((EditText)dialog.View).Text = "..." (an input dialog), dialog.Cancel() (back, when dialog.Cancelable).
//  - Devices and outside services (part 2): the helmet is ((BluetoothManager)GetSystemService(Context.BluetoothService)).Adapter.Helmet
//    (SimulatedHelmet); GPS fixes go to ((LocationManager)GetSystemService(Context.LocationService)).SetLocation(lat, lon, speed);
//    the phone book is ContentResolver.Contacts; shown notifications are in NotificationManager.ActiveNotifications and sounds
//    played in PlayedSounds; a Google or Facebook sign-in screen waits in ExternalIntents until AnswerSignIn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.App
{
    public class AndroidHost
    {
        public const string ExtraEmail = "email", ExtraFirstName = "first_name", ExtraLastName = "last_name", ExtraBirthday = "birthday";

        private static List<Type> appTypes;
        private static int assembliesSeen;
        private string packageName;

        public static AndroidHost Current { get; set; } = new AndroidHost();

        public string DataFolder { get; set; } = Path.Combine(Path.GetTempPath(), "android-" + Guid.NewGuid().ToString("N"));

        public string ResourceFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>The package name; by default the app assembly's name in lower case.</summary>
        public string PackageName
        {
            get => packageName ?? Application.Context.GetType().Assembly.GetName().Name.ToLowerInvariant();
            set => packageName = value;
        }

        /// <summary>The task's activities, bottom first.</summary>
        public List<Activity> Activities { get; } = new List<Activity>();

        public Activity TopActivity => Activities.LastOrDefault();

        public List<(Activity From, Intent Intent, int RequestCode)> ExternalIntents { get; } = new List<(Activity, Intent, int)>();

        public List<AlertDialog> Dialogs { get; } = new List<AlertDialog>();

        public HashSet<string> GrantedPermissions { get; } = new HashSet<string>();

        public List<Service> Services { get; } = new List<Service>();

        public List<(BroadcastReceiver Receiver, IntentFilter Filter)> Receivers { get; } = new List<(BroadcastReceiver, IntentFilter)>();

        /// <summary>The sounds played (ringtones, notification sounds), oldest first.</summary>
        public List<Android.Net.Uri> PlayedSounds { get; } = new List<Android.Net.Uri>();

        /// <summary>System services by name, made on first ask; the host or other stand-ins may put their own here.</summary>
        public Dictionary<string, Java.Lang.Object> SystemServices { get; } = new Dictionary<string, Java.Lang.Object>();

        /// <summary>Creates the app (it becomes Application.Context), calls its OnCreate, then starts the launcher activity.</summary>
        public void Start(Type applicationType, Type launcherActivityType) => Looper.MainLooper.Post(() =>
        {
            var application = (Application)Activator.CreateInstance(applicationType);
            application.OnCreate();
            Launch(application, new Intent(application, launcherActivityType), -1);
        });

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            lock (SystemServices)
            {
                if (!SystemServices.TryGetValue(name, out var service))
                {
                    switch (name)
                    {
                        case Context.BluetoothService:
                            service = new BluetoothManager();
                            break;
                        case Context.LocationService:
                            service = new LocationManager();
                            break;
                        case Context.InputMethodService:
                            service = new InputMethodManager();
                            break;
                        case Context.NotificationService:
                            service = new NotificationManager();
                            break;
                        case Context.VibratorService:
                            service = new Vibrator();
                            break;
                        case Context.WindowService:
                            service = new WindowManager();
                            break;
                        default:
                            return null;
                    }
                    SystemServices[name] = service;
                }
                return service;
            }
        }

        /// <summary>Starts the intent's activity; requestCode is -1 unless a result is expected.</summary>
        public virtual void StartActivity(Context from, Intent intent, int requestCode) => Looper.MainLooper.Post(() => Launch(from, intent, requestCode));

        public virtual void FinishActivity(Activity activity) => Looper.MainLooper.Post(() => Remove(activity));

        /// <summary>The back key: the top activity's OnBackPressed.</summary>
        public void PressBack() => Looper.MainLooper.Post(() => TopActivity?.OnBackPressed());

        /// <summary>Answers a StartActivityForResult that the host handled itself (see ExternalIntents).</summary>
        public void DeliverResult(Activity activity, int requestCode, Result resultCode, Intent data) =>
            Looper.MainLooper.Post(() => activity.OnActivityResult(requestCode, resultCode, data));

        /// <summary>
        /// Answers a sign-in screen of ExternalIntents (Google's or Facebook's) as the person would: with the account (the app gets a
        /// token the replacement API accepts for it, and the birthday if given), or cancelled when email is null.
        /// </summary>
        public void AnswerSignIn((Activity From, Intent Intent, int RequestCode) request, string email, string firstName, string lastName, string birthday = null)
        {
            ExternalIntents.Remove(request);
            DeliverResult(request.From, request.RequestCode, email == null ? Result.Canceled : Result.Ok, email == null ? null
                : new Intent().PutExtra(ExtraEmail, email).PutExtra(ExtraFirstName, firstName).PutExtra(ExtraLastName, lastName).PutExtra(ExtraBirthday, birthday));
        }

        /// <summary>The provider token of a sign-in answer: base64 of the UTF-8 JSON {"Email","FirstName","LastName"}.</summary>
        internal static string ProviderToken(Intent answer) => Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new
        {
            Email = answer.GetStringExtra(ExtraEmail),
            FirstName = answer.GetStringExtra(ExtraFirstName),
            LastName = answer.GetStringExtra(ExtraLastName)
        })));

        public virtual void PlaySound(Android.Net.Uri sound)
        {
            lock (PlayedSounds)
                PlayedSounds.Add(sound);
        }

        /// <summary>Grants every permission asked for.</summary>
        public virtual void RequestPermissions(Activity activity, string[] permissions, int requestCode) => Looper.MainLooper.Post(() =>
        {
            GrantedPermissions.UnionWith(permissions);
            activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray());
        });

        public virtual void StartService(Intent intent) => Looper.MainLooper.Post(() =>
        {
            var service = Services.FirstOrDefault(s => s.GetType() == intent.ComponentType);
            if (service == null)
            {
                service = (Service)Activator.CreateInstance(intent.ComponentType);
                Services.Add(service);
                service.OnCreate();
            }
            // startId here is the number of running services, not a count of start requests as on
            // Android, so two starts of one service can get the same id.
            service.OnStartCommand(intent, 0, Services.Count);
        });

        public virtual void StopService(Service service) => Looper.MainLooper.Post(() =>
        {
            if (Services.Remove(service))
                service.OnDestroy();
        });

        /// <summary>A system broadcast, to the app's receivers whose [IntentFilter] names its action.</summary>
        public void SendBroadcast(Intent intent) => Looper.MainLooper.Post(() =>
        {
            foreach (var type in AppTypes().Where(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action))
                                                        && t.IsDefined(typeof(BroadcastReceiverAttribute))))
                ((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(Application.Context, intent);
        });

        public virtual void ShowDialog(AlertDialog dialog) => Dialogs.Add(dialog);

        public virtual void DismissDialog(AlertDialog dialog) => Dialogs.Remove(dialog);

        /// <summary>The public types of the loaded assemblies and of all they reference, but .NET's own.</summary>
        internal static IEnumerable<Type> AppTypes()
        {
            lock (typeof(AndroidHost))
            {
                var count = 0;
                while (count != AppDomain.CurrentDomain.GetAssemblies().Length)
                {
                    count = AppDomain.CurrentDomain.GetAssemblies().Length;
                    if (appTypes != null && count == assembliesSeen)
                        return appTypes;
                    foreach (var reference in AppAssemblies().SelectMany(a => a.GetReferencedAssemblies()).Where(n => !IsFramework(n.Name)).ToList())
                    {
                        try
                        {
                            Assembly.Load(reference);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                assembliesSeen = count;
                return appTypes = AppAssemblies().SelectMany(a =>
                {
                    try
                    {
                        return a.GetExportedTypes();
                    }
                    catch (Exception)
                    {
                        return Type.EmptyTypes;
                    }
                }).ToList();
            }
        }

        private static IEnumerable<Assembly> AppAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && !IsFramework(a.GetName().Name));

        private static bool IsFramework(string name) => name.StartsWith("System") || name.StartsWith("Microsoft") || name == "netstandard" || name == "mscorlib";

        private void Launch(Context from, Intent intent, int requestCode)
        {
            var type = intent.ComponentType;
            if (type == null || !typeof(Activity).IsAssignableFrom(type))
            {
                ExternalIntents.Add((from as Activity, intent, requestCode));
                return;
            }
            var singleTask = type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode == LaunchMode.SingleTask;
            var existing = singleTask || intent.Flags.HasFlag(ActivityFlags.ClearTop) ? Activities.LastOrDefault(a => a.GetType() == type && !a.IsFinishing) : null;
            var previous = TopActivity;
            if (intent.Flags.HasFlag(ActivityFlags.ClearTask))
                Activities.ForEach(a => a.Finish());
            if (existing != null)
            {
                foreach (var above in Activities.Skip(Activities.IndexOf(existing) + 1).Reverse().ToList())
                {
                    above.IsFinishing = true;
                    Remove(above);
                }
                existing.MoveTo(Activity.Started);
                existing.Intent = intent;
                existing.OnNewIntent(intent);
                existing.MoveTo(Activity.Resumed);
                return;
            }
            previous?.MoveTo(Activity.Started);
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            activity.Caller = requestCode >= 0 ? from as Activity : null;
            activity.RequestCode = requestCode;
            Activities.Add(activity);
            activity.MoveTo(Activity.Resumed);
            if (previous != null && !previous.IsFinishing)
                previous.MoveTo(Activity.Created);
        }

        private void Remove(Activity activity)
        {
            var index = Activities.IndexOf(activity);
            if (index < 0)
                return;
            var wasTop = activity == TopActivity;
            activity.MoveTo(Activity.Started);
            if (activity.Caller != null && Activities.Contains(activity.Caller))
                activity.Caller.OnActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
            if (wasTop)
                Activities.Take(index).LastOrDefault(a => !a.IsFinishing)?.MoveTo(Activity.Resumed);
            activity.MoveTo(Activity.Destroyed);
            Activities.Remove(activity);
        }
    }
}
