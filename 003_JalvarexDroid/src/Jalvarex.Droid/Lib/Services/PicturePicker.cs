using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Provider;
using Jalvarex.Droid.Lib.Services;
using MvvmCross;
using MvvmCross.Platforms.Android;

namespace Valvonix.Mvvmcross.PicturePicker.Droid
{
    /// <summary>
    /// Asks the camera or the gallery app for a picture through the top activity and copies the file it answers to the target file.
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
            return Pick(new Intent(MediaStore.ActionImageCapture), targetFile);
        }

        private static async Task<bool> Pick(Intent intent, string targetFile)
        {
            if (!(Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity is IActivityWithCallback activity))
                return false;
            var (result, data) = await activity.StartActivityForResult(intent);
            if (result != Result.Ok || data?.Data == null)
                return false;
            File.Copy(new Uri(data.Data.ToString()).LocalPath, targetFile, true);
            return true;
        }
    }
}
