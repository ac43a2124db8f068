// Stand-in for Mono.Android's Android.Content and Android.Content.PM namespaces: Context, Intent, broadcasts, package and permission types.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Util;

namespace Android.Content
{
    /// <summary>
    /// The app's view of the system. Files live under the host's data folder (<see cref="AndroidHost.DataFolder"/>),
    /// resources come from <see cref="AndroidHost.ResourceFolder"/>, system services from <see cref="AndroidHost.GetSystemService"/>,
    /// and starting activities or services, permissions and broadcasts go to <see cref="AndroidHost.Current"/>.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string BluetoothService = "bluetooth";
        public const string InputMethodService = "input_method";
        public const string LocationService = "location";
        public const string NotificationService = "notification";
        public const string VibratorService = "vibrator";
        public const string WindowService = "window";

        public virtual string PackageName => AndroidHost.Current.PackageName;

        public virtual PackageManager PackageManager { get; } = new PackageManager();

        public virtual Resources Resources => Resources.Instance;

        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();

        public virtual Context ApplicationContext => Application.Context;

        public virtual Java.IO.File CacheDir => DataDir("cache");

        public virtual Java.IO.File FilesDir => DataDir("files");

        /// <summary>
        /// The mode argument is ignored in this stub, while Android uses it for the folder's access
        /// rights.
        /// </summary>
        public virtual Java.IO.File GetDir(string name, FileCreationMode mode) => DataDir("app_" + name);

        public virtual Java.Lang.Object GetSystemService(string name) => AndroidHost.Current.GetSystemService(name);

        public virtual void StartActivity(Intent intent) => AndroidHost.Current.StartActivity(this, intent, -1);

        public virtual void StartService(Intent intent) => AndroidHost.Current.StartService(intent);

        public virtual Permission CheckSelfPermission(string permission) =>
            AndroidHost.Current.GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            AndroidHost.Current.Receivers.Add((receiver, filter));
            // Always returns null here, so a caller never gets a sticky broadcast back; Android
            // returns the current sticky intent that matches the filter, when there is one.
            return null;
        }

        /// <summary>
        /// A receiver that was never registered is silently ignored here, while Android throws
        /// IllegalArgumentException for it.
        /// </summary>
        public virtual void UnregisterReceiver(BroadcastReceiver receiver) =>
            AndroidHost.Current.Receivers.RemoveAll(r => r.Receiver == receiver);

        public string GetString(int resId) => Resources.GetString(resId);

        /// <summary>Styled attributes are not resolved: every value read is the caller's default.</summary>
        public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes) => new TypedArray();

        public TypedArray ObtainStyledAttributes(int resid, int[] attrs) => new TypedArray();

        private static Java.IO.File DataDir(string name)
        {
            var path = Path.Combine(AndroidHost.Current.DataFolder, name);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantWriteUriPermission = 0x2,
        ClearTask = 0x8000,
        ResetTaskIfNeeded = 0x200000,
        ExcludeFromRecents = 0x800000,
        ClearTop = 0x4000000,
        NewTask = 0x10000000
    }

    public enum FileCreationMode
    {
        Private = 0
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent()
        {
        }

        /// <summary>An explicit intent for an activity, service or receiver class.</summary>
        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public Intent(string action, Android.Net.Uri uri = null)
        {
            Action = action;
            Data = uri;
        }

        public Type ComponentType { get; set; }
        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public ActivityFlags Flags { get; set; }
        public string Type { get; set; }
        public Bundle Extras { get; } = new Bundle();

        /// <summary>The system's app chooser for the target intent, which it holds under ExtraIntent.</summary>
        public static Intent CreateChooser(Intent target, string title) =>
            new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            Extras.PutString(name, value);
            return this;
        }

        public Intent PutExtra(string name, IParcelable value)
        {
            Extras.PutParcelable(name, value);
            return this;
        }

        public bool HasExtra(string name) => Extras.ContainsKey(name);

        public string GetStringExtra(string name) => Extras.GetString(name);

        public IParcelable GetParcelableExtra(string name) => Extras.GetParcelable(name);

        public int GetIntExtra(string name, int defaultValue) => Extras.GetInt(name, defaultValue);

        public bool GetBooleanExtra(string name, bool defaultValue) => Extras.GetBoolean(name, defaultValue);

        public override string ToString() => $"Intent {{ act={Action} dat={Data} cmp={ComponentType?.Name} }}";
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> actions = new List<string>();

        public IntentFilter(string action)
        {
            actions.Add(action);
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    /// <summary>Declares a receiver to the manifest.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
    }

    /// <summary>Queries go to the providers that the Android stand-in's part 2 adds to this partial class.</summary>
    public partial class ContentResolver : Java.Lang.Object
    {
        public const string SchemeAndroidResource = "android.resource";
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message = null) : base(message)
        {
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public enum LaunchMode
    {
        SingleTask = 2
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }

    [Flags]
    public enum PackageInfoFlags
    {
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }

    /// <summary>Every feature asked for is present; the package's version is the app assembly's.</summary>
    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// Always true in this stub, whatever the name; Android answers from the features the
        /// device declares.
        /// </summary>
        public bool HasSystemFeature(string name) => true;

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var version = Application.Context.GetType().Assembly.GetName().Version ?? new Version(1, 0, 0);
            // The version comes from the app assembly, not from a manifest, and the flags are
            // ignored; for example 2.3.5 gives VersionName "2.3.5" and VersionCode 2 * 10000 + 3 *
            // 100 + 5 = 20305.
            return new PackageInfo { PackageName = packageName, VersionName = version.ToString(3), VersionCode = version.Major * 10000 + version.Minor * 100 + version.Build };
        }
    }
}
