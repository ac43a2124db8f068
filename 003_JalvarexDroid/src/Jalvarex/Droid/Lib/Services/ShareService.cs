using Android.App;
using Android.Content;
using Valvonix.Services;

namespace Jalvarex.Droid.Lib.Services
{
    /// <summary>
    /// Shares the app's text and link through the system's chooser of the apps that send text.
    /// </summary>
    public class ShareService : IShareService
    {
        public void ShareApp(string content = null, string url = null, string emailSubject = null)
        {
            // With a url, it is appended after a space. A null content then leaves a leading
            // space.
            var intent = new Intent(Intent.ActionSend).SetType("text/plain")
                .PutExtra(Intent.ExtraText, url == null ? content : $"{content} {url}")
                .PutExtra(Intent.ExtraSubject, emailSubject);
            // NewTask is required because the application context, not an activity, starts the
            // chooser.
            Application.Context.StartActivity(Intent.CreateChooser(intent, (string)null).AddFlags(ActivityFlags.NewTask));
        }
    }
}
