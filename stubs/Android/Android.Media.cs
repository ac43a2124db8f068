// Stand-in for Mono.Android's Android.Media ringtones: nothing sounds; each sound played goes to AndroidHost.PlayedSounds.
using Android.App;
using Android.Content;

namespace Android.Media
{
    public enum RingtoneType
    {
        Notification = 2,
        Alarm = 4
    }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) =>
            Android.Net.Uri.Parse("content://settings/system/" + (type == RingtoneType.Notification ? "notification_sound" : type == RingtoneType.Alarm ? "alarm_alert" : "ringtone"));

        /// <summary>
        /// This stub never returns null, where Android returns null when the uri cannot be opened
        /// as a ringtone.
        /// </summary>
        public static Ringtone GetRingtone(Context context, Android.Net.Uri uri) => new Ringtone(uri);
    }

    /// <summary>Plays until stopped.</summary>
    public class Ringtone : Java.Lang.Object
    {
        internal Ringtone(Android.Net.Uri uri)
        {
            Uri = uri;
        }

        public Android.Net.Uri Uri { get; }

        public bool IsPlaying { get; private set; }

        public void Play()
        {
            IsPlaying = true;
            AndroidHost.Current.PlaySound(Uri);
        }

        public void Stop() => IsPlaying = false;
    }
}
