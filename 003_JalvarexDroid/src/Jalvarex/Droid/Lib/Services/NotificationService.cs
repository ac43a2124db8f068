/*
 * Posts and clears local notifications through Android's NotificationManager, with sound and
 * vibration chosen by NotificationSoundType. Authorization is reported as granted without asking
 * the user.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Media;
using Android.Net;
using Android.Support.V4.App;
using Jalvarex.Droid.Views.Home;
using Jalvarex.Lib.Services;
using MvvmCross.Platforms.Android;

namespace Jalvarex.Droid.Lib.Services
{
	[Android.Runtime.Preserve(AllMembers = true)]
	class NotificationService : INotificationService
	{
		/// <summary>
		/// Cancels every notification this app has posted.
		/// </summary>
		public void ClearNotifications()
		{
			((NotificationManager) Application.Context.GetSystemService(Context.NotificationService)).CancelAll();
		}

		/// <summary>
		/// Tapping the notification opens HomeActivity; link only supplies the notification id as
		/// its string hash, so calling again with the same link replaces the earlier notification,
		/// and that hash is returned as a string.
		/// </summary>
		public string NotifyLocal(string title, string body, string link, NotificationSoundType notificationSoundType, params NotificationActionOption[] directActions)
		{
			var context = Application.Context;
			var intent = new Intent(context, typeof(HomeActivity));
			// Request code 0 with no flags means each call reuses a matching pending intent for
			// HomeActivity.
			var pendingIntent = PendingIntent.GetActivity(context, 0, intent, 0);
			var notificationId = link.GetHashCode();
			// The channel id is fixed; on Android 8 and later a channel with this id must exist
			// for the notification to appear.
			var notification = new NotificationCompat.Builder(context, "valvonixapp")
							   .SetAutoCancel(true)
							   .SetSmallIcon(Resource.Drawable.ic_notification)
							   .SetContentTitle(title)
							   .SetContentText(body)
							   .SetStyle(new NotificationCompat.BigTextStyle().BigText(body))
							   .SetContentIntent(pendingIntent)
							   .SetPriority(NotificationCompat.PriorityMax);


			if (notificationSoundType != NotificationSoundType.None)
			{
				// Pattern values are milliseconds, alternating wait and vibrate with the first
				// entry as the initial wait: on is 100, offshort and offlong are both 300 and off
				// is 700; the other pattern waits 100, vibrates 200, waits 100 and vibrates 500.
				int on = 100, offshort = 3 * on, offlong = 3 * on, off = 7 * on;
				var vibrate = notificationSoundType == NotificationSoundType.EmergencyLoud ? new long[] { offlong, on, offlong, on, offlong, on, offlong, offshort, offlong, offshort, offlong, offshort, offlong, on, offlong, on, offlong, on, off } : new long[] { 100, 200, 100, 500 };
				// EmergencyLoud plays a sound from the app's raw resources through an
				// android.resource URI; other types use the system default notification sound.
				var sound = notificationSoundType == NotificationSoundType.EmergencyLoud ? Android.Net.Uri.Parse($"{ContentResolver.SchemeAndroidResource}://{context.PackageName}/{Resource.Raw.emergency_alarm}") : RingtoneManager.GetDefaultUri(RingtoneType.Notification);

				notification.SetVibrate(vibrate)
					.SetSound(sound);
			}
			else
			{
				// With no sound type, only the default light behavior is requested.
				notification.SetDefaults((int) NotificationDefaults.Lights);
			}

			var builtNotification = notification.Build();
			if (notificationSoundType == NotificationSoundType.EmergencyLoud)
			{
				// Insistent repeats the sound until the notification is cancelled or the
				// notification shade is opened.
				builtNotification.Flags |= NotificationFlags.Insistent;
			}

			var notificationManager = (NotificationManager) context.GetSystemService(Context.NotificationService);
			notificationManager.Notify(notificationId, builtNotification);
			return notificationId.ToString();
		}

		public Task<bool?> RequestAuthorization()
		{
			// Always reports true without prompting.
			return Task.FromResult((bool?)true);
		}
	}
}
