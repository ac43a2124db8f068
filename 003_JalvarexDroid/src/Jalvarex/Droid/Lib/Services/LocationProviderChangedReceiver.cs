/*
 * Manifest-registered receiver for location mode and provider-change broadcasts. It logs any
 * provider-enabled or status extras, then republishes each of the two actions as a
 * LocationProviderChangedMessage carrying the raw intent. When no messenger can be resolved, the
 * broadcast is ignored.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using MvvmCross;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;

namespace Jalvarex.Droid.Lib.Services
{
	[IntentFilter(new[] { Android.Locations.LocationManager.ModeChangedAction})] //android.location.MODE_CHANGED
	[IntentFilter(new[] { Android.Locations.LocationManager.ProvidersChangedAction})] //"android.location.PROVIDERS_CHANGED"
	[BroadcastReceiver]
	[Preserve]
	public class LocationProviderChangedReceiver : BroadcastReceiver
	{
		// Resolved on the first broadcast that gets past the messenger check.
		readonly Lazy<IMvxLog> logger = new Lazy<IMvxLog>(Mvx.Resolve<IMvxLog>);
		
		[Preserve]
		public LocationProviderChangedReceiver()
		{
		}

		[Preserve]
		public override void OnReceive(Context context, Intent intent)
		{
			if (!Mvx.TryResolve(out IMvxMessenger messenger))
				return;
			
			var log = this.logger.Value;

			log.Trace("LocationProviderChangedReceiver {0}", intent.Action);
			
			// Extras are logged only when present, so a missing extra is never read as false or 0.
			if (intent.HasExtra(Android.Locations.LocationManager.KeyProviderEnabled))
			{
				var enabled = intent.GetBooleanExtra(Android.Locations.LocationManager.KeyProviderEnabled, false);
				log.Trace("LocationProviderChangedReceiver enabled:{0}", enabled);
			}
			
			if (intent.HasExtra(Android.Locations.LocationManager.KeyStatusChanged))
			{
				var status = intent.GetIntExtra(Android.Locations.LocationManager.KeyStatusChanged, 0);
				log.Trace("LocationProviderChangedReceiver status:{0}", status);
			}

			// Both actions publish the same message type; any other action publishes nothing.
			if (intent.Action == Android.Locations.LocationManager.ModeChangedAction)
			{
				messenger.Publish(new LocationProviderChangedMessage(this, intent));
			}
			else if (intent.Action == Android.Locations.LocationManager.ProvidersChangedAction)
			{
				messenger.Publish(new LocationProviderChangedMessage(this, intent));
			}
		}
	}

	/// <summary>
	/// Carries the broadcast intent unchanged, so subscribers read its action and extras
	/// themselves.
	/// </summary>
	public class LocationProviderChangedMessage : MvxMessage
	{
		public Intent Intent { get; }

		public LocationProviderChangedMessage(object sender, Intent intent) : base(sender)
		{
			Intent = intent;
		}
	}
}
