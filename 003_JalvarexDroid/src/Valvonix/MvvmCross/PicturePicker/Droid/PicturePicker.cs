/*
 * Both calls go through Pick, which starts the intent on the top activity and awaits its answer.
 * The camera path judges only the result code, since the camera has written the file itself, while
 * the gallery path copies the content URI it gets back into the target file.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Provider;
using Android.Support.V4.Content;
using Jalvarex.Droid.Lib.Services;
using MvvmCross;
using MvvmCross.Platforms.Android;

namespace Valvonix.Mvvmcross.PicturePicker.Droid
{
    /// <summary>
    /// Asks the camera or the gallery app for a picture through the top activity: the camera writes it to the target file (shared by
    /// the app's file provider), the picture the gallery answers is copied to the target file.
    /// </summary>
    public class PicturePicker : IPicturePicker
    {
        public bool HasCamera => Application.Context.PackageManager.HasSystemFeature("android.hardware.camera");

        public Task<bool> ChoosePictureFromLibrary(string targetFile, CancellationToken? cancel, int maxPixelWidth, int maxPixelHeight, int percentQuality)
        {
            return Pick(new Intent(Intent.ActionGetContent).SetType("image/*"), targetFile);
        }

        public Task<bool> TakePicture(string targetFile, CancellationToken? cancel, int maxPixelWidth, int maxPixelHeight, int percentQuality, bool useFrontCamera, bool saveToGallery)
        {
            // The authority must match a FileProvider declared by the app whose paths cover
            // targetFile, or GetUriForFile throws.
            var output = FileProvider.GetUriForFile(Application.Context, Application.Context.PackageName + ".fileprovider", new Java.IO.File(targetFile));
            // The write grant lets the camera app write to that content URI.
            return Pick(new Intent(MediaStore.ActionImageCapture).PutExtra(MediaStore.ExtraOutput, output).AddFlags(ActivityFlags.GrantWriteUriPermission), targetFile);
        }

        private static async Task<bool> Pick(Intent intent, string targetFile)
        {
            // Without an IActivityWithCallback on top, nothing starts and the result is false.
            if (!(Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity is IActivityWithCallback activity))
                return false;
            var (result, data) = await activity.StartActivityForResult(intent);
            // Only the camera intent carries ExtraOutput, so this tells the two paths apart.
            if (intent.HasExtra(MediaStore.ExtraOutput))
                return result == Result.Ok;
            if (result != Result.Ok || data?.Data == null)
                return false;
            // File.Create replaces any file already at targetFile.
            using (var input = Application.Context.ContentResolver.OpenInputStream(data.Data))
            using (var output = File.Create(targetFile))
                input.CopyTo(output);
            return true;
        }
    }
}
