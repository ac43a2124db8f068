/*
 * Plays a short bundled beep or a brief vibration, catching and tracing any platform error so
 * callers never see one, and returns an already-completed task either way. The beep ringtone is
 * loaded once, on first use.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Media;
using Android.OS;
using Jalvarex.Lib.Services;
using Valvonix.Services;
using Valvonix.Toolbox.Tools;

namespace Jalvarex.Droid.Lib.Services
{
	class SoundService : ISoundService
	{
		/// <summary>
		/// Built on first use from an android.resource URI pointing at the app's raw beep file,
		/// then reused.
		/// </summary>
		readonly Lazy<Ringtone> lazyBeepTone = new Lazy<Ringtone>(() =>
		{
			var uri = Android.Net.Uri.Parse(
				$"android.resource://{Application.Context.PackageName}/{Resource.Raw.fuzemeterbeep}");
			return RingtoneManager.GetRingtone(Application.Context, uri);
		});
		Ringtone BeepTone => lazyBeepTone.Value;

		public Task Beep()
		{
			try
			{
				var ringTone = BeepTone;
				// A beep still playing is stopped first, so each call restarts it from the
				// beginning.
				if (ringTone.IsPlaying)
				{
					ringTone.Stop();
				}
				ringTone.Play();
			}
			catch (Exception e)
			{
				Vap.Trace($"ringTone.Play failed: {e.ToLongString(true)}");
			}
			return Task.CompletedTask;
		}

		public Task Vibrate()
		{
			try
			{
				var vibrator = (Vibrator) Application.Context.GetSystemService(Android.Content.Context.VibratorService);
				if (vibrator != null && vibrator.HasVibrator)
				{
					// Any running vibration is cancelled first; the pattern waits 100 ms then
					// vibrates 300 ms, and repeat index -1 plays it once.
					vibrator.Cancel();
					var pattern = new[] { 100L, 300L };
					vibrator.Vibrate(pattern, -1);
				}
			}
			catch (Exception e)
			{
				Vap.Trace($"vibrator.Vibrate failed: {e.ToLongString(true)}");
			}
			return Task.FromResult<object>(null);
		}
	}
}
