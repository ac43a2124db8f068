/*
 * Android application entry point that sets the culture and starts MvvmCross in two stages. It
 * also tracks activity lifecycle events to keep the current activity, a foreground flag and the
 * network service's application state. OnCreate builds the primary setup synchronously. It then
 * hands the secondary setup to MvxAndroidSetupSingleton2, which completes InitTask on a pool
 * thread. When the splash screen resumes, the app start runs only after InitTask completes, and
 * the splash is finished once another activity resumes. The activity callbacks share the current
 * Activity, the last resumed activity and a count of started activities.
 */
using System;
using System.Reflection;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Core;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;
using Valvonix.Services;
using Valvonix.Toolbox;
using Valvonix.Toolbox.Services;
using Valvonix.Toolbox.Tools;
using Jalvarex.Droid.Views;
using Jalvarex.Droid.Views.Home;
using Jalvarex.Droid.Views.Signup;
using MvvmCross.Platforms.Android;
using Java.Util;

namespace Jalvarex.Droid.Lib.Startup
{
    [Application(Debuggable = false)]
    public class MainApp : MvxAndroidApplication, Application.IActivityLifecycleCallbacks, IMvxAndroidCurrentTopActivity
    {
        [Preserve]
        protected MainApp(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        [Preserve]
        public MainApp() : base()
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            Console.WriteLine($"before culture={CultureInfo.CurrentCulture.Name} iso3={Java.Util.Locale.Default.ISO3Language} iso2={Java.Util.Locale.Default.Language}");
            // The culture is only replaced when the device language is Hebrew and .NET reports the
            // invariant culture. Any other language keeps its culture untouched.
            if (Java.Util.Locale.Default.ISO3Language == "heb" && CultureInfo.CurrentCulture == CultureInfo.InvariantCulture)
            {
                try
                {
                    // The name is built from the device country, so country IL gives he-IL. If the
                    // CultureInfo constructor throws for that name, the catch falls back to en-US.
                    var hebrewCulture = new CultureInfo($"he-{Java.Util.Locale.Default.Country}");
                    CultureInfo.CurrentUICulture = hebrewCulture;
                    CultureInfo.CurrentCulture = hebrewCulture;
                    CultureInfo.DefaultThreadCurrentCulture = hebrewCulture;
                }
                catch
                {
                    Console.WriteLine($"Can not set culture to he-{Java.Util.Locale.Default.Country} ! Setting en-Us instead.");
                    var englishCulture = new CultureInfo("en-US");
                    CultureInfo.CurrentUICulture = englishCulture;
                    CultureInfo.CurrentCulture = englishCulture;
                    CultureInfo.DefaultThreadCurrentCulture = englishCulture;
                }
            }
            Console.WriteLine($"before culture={CultureInfo.CurrentCulture.Name} iso3={Java.Util.Locale.Default.ISO3Language} iso2={Java.Util.Locale.Default.Language}");

            // The order matters. Primary setup runs first, this object is registered as the
            // top-activity provider, and lifecycle callbacks are hooked before secondary setup
            // starts in the background.
            var setup = MvxAndroidSetupSingleton2.CreatePrimary(this);
            Mvx.RegisterSingleton<IMvxAndroidCurrentTopActivity>(this);
            RegisterActivityLifecycleCallbacks(this);

            setup.CreateSecondary();
        }


        protected override void RegisterSetup()
        {
            this.RegisterSetupType<Setup>(typeof(Setup).Assembly);
        }

        /// <summary>
        /// On disposal the shared setup singleton is disposed and the lifecycle callbacks
        /// registered in OnCreate are removed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                MvxSetupSingleton.Instance.Dispose();
                UnregisterActivityLifecycleCallbacks(this);
            }
            base.Dispose(disposing);
        }

        public Activity Activity
        {
            get;
            private set;
        }

        /// <summary>
        /// Static so code without a MainApp reference can check the foreground state; it is set
        /// from sessionDepth in OnActivityStarted and OnActivityStopped.
        /// </summary>
        public static bool IsActivityInForeground
        {
            get;
            private set;
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            Activity = activity;
        }
        /// <summary>
        /// Only the current activity clears the reference. If that activity is the task root and is
        /// Home or SignIn, the app start is reset so a later launch runs Start again.
        /// </summary>
        public void OnActivityDestroyed(Activity activity)
        {
            if (Activity == activity)
            {
                Activity = null;
                if (activity.IsTaskRoot && (activity is HomeActivity || activity is SignInActivity))
                    Mvx.Resolve<IMvxAppStart>().ResetStart();
            }
        }
        public void OnActivityPaused(Activity activity)
        {
        }

        /// <summary>
        /// Previous resumed activity, compared on the next resume to decide whether the splash
        /// screen should be finished.
        /// </summary>
        Activity lastResumedActivity;
        /// <summary>
        /// Resuming the splash screen queues IMvxAppStart.Start after InitTask completes, on a pool
        /// thread. Failures there are only traced, and the network state is set to Active after a
        /// successful start.
        /// </summary>
        public void OnActivityResumed(Activity activity)
        {
            var last = lastResumedActivity;
            Activity = lastResumedActivity = activity;
            // relaunch app start
            if (activity is Views.SplashScreen)
                MvxAndroidSetupSingleton2.InitTask.Task.ContinueWith(t =>
                {
                    ThreadPool.QueueUserWorkItem(state =>
                    {
                        try
                        {
                            Vap.Trace("Calling IMvxAppStart.Start()");
                            Mvx.Resolve<IMvxAppStart>().Start();
                            if (Mvx.TryResolve<INetworkInfo>(out var networkInfo))
                                ((NetworkInfo)networkInfo).SetState(ApplicationState.Active);
                        }
                        catch (Exception e)
                        {
                            Vap.Trace(e.ToLongString());
                        }
                    });
                });
            
            // When a different activity resumes after the splash, the network state goes back to
            // its default value and the splash activity is finished.
            if (last is Views.SplashScreen && last != activity)
            {
                if (Mvx.TryResolve<INetworkInfo>(out var networkInfo))
                    ((NetworkInfo)networkInfo).SetState(default(ApplicationState));
                last.Finish();
            }
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }
            
        /// <summary>
        /// Number of activities started and not yet stopped. For example, A starts (0→1,
        /// foreground), B starts (2), A stops (1), then B stops (0, background).
        /// </summary>
        private int sessionDepth = 0;

        public void OnActivityStarted(Activity activity)
        {
            if (sessionDepth == 0)
            {
                IsActivityInForeground = true;
                if (Mvx.TryResolve<INetworkInfo>(out var networkInfo))
                    ((NetworkInfo)networkInfo).SetState(ApplicationState.Foreground);
            }
            sessionDepth++;
        }

        public void OnActivityStopped(Activity activity)
        {
            // The guard keeps the count from going below zero if a stop arrives without a matching
            // start.
            if (sessionDepth > 0)
                sessionDepth--;
            if (sessionDepth == 0)
            {
                IsActivityInForeground = false;
                if (Mvx.TryResolve<INetworkInfo>(out var networkInfo))
                    ((NetworkInfo)networkInfo).SetState(ApplicationState.Background);
            }
        }
    }
}
