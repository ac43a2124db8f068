/*
 * Reports device, screen and app details and opens the store or dialer. Build strings are captured
 * by property initializers, and screen size is measured once in the constructor. The device ID,
 * tablet flag and app versions are read from the application context on each access. Activities
 * are started from the application context, which is not an activity, so each intent adds NewTask.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Provider;
using Android.Util;
using Android.Views;
using Java.IO;
using Java.Lang;
using Android.OS;
using System;
using Android.Runtime;
using File = Java.IO.File;
using Uri = Android.Net.Uri;

namespace Valvonix.Toolbox.Services
{
    [Preserve(AllMembers = true)]
    public class HardwareInfo : IHardwareInfo
    {
        public string Manufacturer { get; } = global::Android.OS.Build.Manufacturer;
        public string Model { get; } = global::Android.OS.Build.Model;
        public string OperatingSystem { get; } = "android";
        public string OperatingSystemVersion { get; } = global::Android.OS.Build.VERSION.Release;
        /// <summary>
        /// String.Equals is ordinal here, so only the exact build type "userdebug" counts.
        /// </summary>
        public bool IsSimulator { get; } = System.String.Equals(global::Android.OS.Build.Type, "userdebug");

        public HardwareInfo()
        {
            // GetSystemService returns a Java object, so JavaCast is needed to reach the window
            // manager interface.
            var windowManager = Application.Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
            if ((int) global::Android.OS.Build.VERSION.SdkInt >= 11)
            {
                var realSize = new Point();
                try
                {
                    // GetRealSize measures the whole display, system bars included; if the runtime
                    // lacks it, NoSuchMethodError falls through to GetSize, which leaves out
                    // system decorations.
                    windowManager.DefaultDisplay.GetRealSize(realSize);
                    ScreenHeight = realSize.Y;
                    ScreenWidth = realSize.X;
                }
                catch (NoSuchMethodError)
                {
                    var size = new Point();
                    windowManager.DefaultDisplay.GetSize(size);
                    ScreenHeight = size.Y;
                    ScreenWidth = size.X;
                }
            }
            else
            {
                // Below API level 11, the pixel dimensions come from DisplayMetrics.
                var metrics = new DisplayMetrics();
                windowManager.DefaultDisplay.GetMetrics(metrics);
                ScreenHeight = metrics.HeightPixels;
                ScreenWidth = metrics.WidthPixels;
            }
        }

        /// <summary>
        /// Both sizes are in pixels and fixed at construction, so they do not follow later
        /// rotation.
        /// </summary>
        public int ScreenHeight { get; }
        public int ScreenWidth { get; }

        public string DeviceId => Settings.Secure.GetString(
            Application.Context.ApplicationContext.ContentResolver, Settings.Secure.AndroidId);

        /// <summary>
        /// The mask keeps only the size bits, so Large (3) and XLarge (4) pass and Small or Normal
        /// do not.
        /// </summary>
        public bool IsTablet => (Application.Context.Resources.Configuration.ScreenLayout & ScreenLayout.SizeMask) >= ScreenLayout.SizeLarge;

        public string AppVersion => Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionName;

        /// <summary>
        /// The invariant culture keeps a code such as 1042 as "1042" with no group separators.
        /// </summary>
        public string AppBuildVersion => Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionCode.ToString(global::System.Globalization.CultureInfo.InvariantCulture);

        public void OpenStoreOnAppUpdate()
        {
            var context = Application.Context;
            var appPackageName = context.PackageName;
            try
            {
                // The market scheme needs a store app; if none handles it,
                // ActivityNotFoundException sends the same package ID to the web store page.
                var intent = new Intent(Intent.ActionView, Uri.Parse($"market://details?id={appPackageName}"));
                context.StartActivity(intent.AddFlags(ActivityFlags.ClearTop |
                                                      ActivityFlags.NewTask |
                                                      ActivityFlags.ResetTaskIfNeeded));
            }
            catch (ActivityNotFoundException)
            {
                var intent = new Intent(Intent.ActionView,
                    Uri.Parse($"https://play.google.com/store/apps/details?id={appPackageName}"));
                context.StartActivity(intent.AddFlags(ActivityFlags.ClearTop |
                                                      ActivityFlags.NewTask |
                                                      ActivityFlags.ResetTaskIfNeeded));
            }
        }

        public string GetLibraryFolder()
        {
            // GetDir creates the private "library" directory if needed; FilesDir is the fallback,
            // and a null result from both gives a null path.
            var dir = (Application.Context.GetDir("library", FileCreationMode.Private) ?? Application.Context.FilesDir);
            return dir?.AbsoluteFile.AbsolutePath;
        }

        public void Dial(string phoneNumber)
        {
            try
            {
                // ActionDial opens the dialer with the number filled in but does not place the
                // call; if no app handles it, nothing happens.
                var intent = new Intent(Intent.ActionDial, Uri.Parse($"tel:{phoneNumber}"));
                Application.Context.StartActivity(intent.AddFlags(ActivityFlags.ClearTop |
                                                      ActivityFlags.NewTask |
                                                      ActivityFlags.ResetTaskIfNeeded));
            }
            catch (ActivityNotFoundException)
            {
            }
        }
    }
}
