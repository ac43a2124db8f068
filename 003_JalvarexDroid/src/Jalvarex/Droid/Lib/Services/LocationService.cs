/*
 * Wraps Android's LocationManager to give shared code the device position, the
 * location-authorization state and a way to open the app settings screen. Position updates come
 * from LocationForegroundAndroidService through the MvvmCross messenger: each LocationMessage is
 * converted to a GeoPosition, stored as the last known location and fired to LocationChanged
 * subscribers. The foreground service is started when the first LocationChanged subscriber arrives
 * and told to stop when the last one leaves. Provider-change messages recompute IsGeolocAuthorized
 * and fire it to GeolocAuthorizationChanged subscribers. The constructor seeds the last known
 * location from the platform cache when a recent, accurate enough fix exists.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Locations;
using Jalvarex.ApiSharedPcl.Entities;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using Valvonix.Toolbox.Tools;
using MvvmCross;
using MvvmCross.Logging;
using MvvmCross.Platforms.Android;
using Android.Support.V4.Content;
using Android;
using Android.OS;
using Valvonix.Toolbox;

namespace Jalvarex.Droid.Lib.Services
{
	/// <summary>
	/// Preserve keeps every member from being stripped by the Xamarin linker.
	/// </summary>
	[Android.Runtime.Preserve(AllMembers = true)]
	public sealed class LocationService : ILocationService, IDisposable
	{
		readonly IMvxMessenger messenger;
		readonly IMvxLog log;
		readonly LocationServiceOptions options;
		/// <summary>
		/// Callback lists behind the two observables; the count of the location list decides when
		/// the foreground service is started and stopped.
		/// </summary>
		readonly ActionList<bool?> whenGeolocAuthorizationChangedActions = new ActionList<bool?>();
		readonly ActionList<IList<GeoPosition>> whenGeolocLocationChangedActions = new ActionList<IList<GeoPosition>>();

		/// <summary>
		/// Providers left out when deciding whether location is enabled; a new array is built on
		/// every read.
		/// </summary>
		IReadOnlyList<string> IgnoredProviders => new[] { LocationManager.PassiveProvider, "local_database" };

		readonly LocationManager locationManager = Application.Context.GetSystemService(Context.LocationService) as LocationManager;
		readonly IDisposable locationProviderChangedSubscription;
		readonly IDisposable locationChangedSubscription;

		/// <summary>
		/// Written by the constructor and the location message callback, read through
		/// LastKnownLocation; it stays null until a usable fix arrives.
		/// </summary>
		GeoPosition lastKnownLocation;

		public LocationService(
			LocationServiceOptions options,
			IMvxMessenger messenger,
			IMvxLog logger)
		{
			this.options = options;
			this.messenger = messenger;
			this.log = logger;
			// MvvmCross keeps a subscription only while its token is referenced, so both tokens
			// are stored in fields and disposed in Dispose.
			locationProviderChangedSubscription = messenger.Subscribe<LocationProviderChangedMessage>(message =>
			{
				OnReceive(message.Intent);
			});
			locationChangedSubscription = messenger.Subscribe<LocationForegroundAndroidService.LocationMessage>(message =>
			{
				var loc = FromLocation(message.Location);
				lastKnownLocation = loc;
				// Each message yields a one-element list, so subscribers get positions one at a
				// time even though the type allows several.
				whenGeolocLocationChangedActions.Fire(new List<GeoPosition> { loc });
			});

			if (IsGeolocEnabled)
			{
				try
				{
					// Tries GPS first, then network, then passive, taking the first provider that
					// has a cached fix.
					Android.Locations.Location lastLocation = locationManager.GetLastKnownLocation(LocationManager.GpsProvider) ??
																locationManager.GetLastKnownLocation(LocationManager.NetworkProvider) ??
																locationManager.GetLastKnownLocation(LocationManager.PassiveProvider);
					// The cached fix must report an accuracy, and that accuracy must be below
					// options.MaximumWeakHorizontalAccuracy; a fix without accuracy is rejected.
					if (lastLocation != null && lastLocation.HasAccuracy && lastLocation.Accuracy < options.MaximumWeakHorizontalAccuracy)
					{
						// Location.Time is UTC milliseconds since the epoch, so it is compared
						// with now minus 60 minutes in the same unit; e.g. a fix taken 90 minutes
						// ago falls below the cutoff and is dropped.
						long lastLocationTime = lastLocation.Time, acceptableTime = DateTimeOffset.Now.AddMinutes(-60).ToUnixTimeMilliseconds();
						if (lastLocationTime > acceptableTime)
						{
							lastKnownLocation = FromLocation(lastLocation);
							// Returning here skips the trace below, which therefore only runs when
							// no fix qualified.
							return;
						}
					}
					log.Trace("Can not get LastKnownLocation: no provider have a last known location (or accuracy is unknown or out of limits)");
				}
				catch (Exception e)
				{
					// Failures such as a SecurityException from missing permission are only
					// traced; the service is still built, with no last known location.
					log.Trace($"Can not get LastKnownLocation: {e.Message}");
				}
			}
		}

		/// <summary>
		/// Reverse-geocodes with at most one result; returns null when no Geocoder backend exists
		/// or when the lookup finds no address.
		/// </summary>
		public async Task<string> GetCountryCode(GeoPosition position)
		{
			if (Geocoder.IsPresent)
			{
				var geoCoder = new Geocoder(Application.Context);
				var results = await geoCoder.GetFromLocationAsync(position.Latitude, position.Longitude, 1);
				return results.Select(c => c.CountryCode).FirstOrDefault();
			}

			return null;
		}

		/// <summary>
		/// Options reach the foreground service as a JSON string extra, so they must be
		/// serializable by Json.NET.
		/// </summary>
		void Start()
		{
			var context = Application.Context;
			context.StartService(new Intent(context, typeof(LocationForegroundAndroidService))
								 .PutExtra(LocationForegroundAndroidService.OptionsExtra, JsonConvert.SerializeObject(options)));
		}

		/// <summary>
		/// Stopping is sent as a ControlMessage on the messenger rather than as an intent, carrying
		/// the same options.
		/// </summary>
		void Stop()
		{
			messenger.Publish(new LocationForegroundAndroidService.ControlMessage(this, LocationForegroundAndroidService.ControlAction.Stop, options));
		}

		public GeoPosition LastKnownLocation => lastKnownLocation;

		/// <summary>
		/// The extras are only traced; the value fired to listeners is recomputed from the current
		/// providers and permissions, not read from the intent.
		/// </summary>
		void OnReceive(Intent intent)
		{
			log.Trace($"LocationProviderChangedReceiver {intent.Action}");
			if (intent.HasExtra(LocationManager.KeyProviderEnabled))
			{
				var enabled = intent.GetBooleanExtra(LocationManager.KeyProviderEnabled, false);
				log.Trace($"LocationProviderChangedReceiver enabled:{enabled}");
			}

			if (intent.HasExtra(LocationManager.KeyStatusChanged))
			{
				var status = intent.GetIntExtra(LocationManager.KeyStatusChanged, 0);
				log.Trace($"LocationProviderChangedReceiver status:{status}");
			}

			whenGeolocAuthorizationChangedActions.Fire(IsGeolocAuthorized);
		}

		/// <summary>
		/// True when at least one enabled provider remains after removing the ignored ones; e.g.
		/// with only the passive provider enabled it is false.
		/// </summary>
		bool IsGeolocEnabled => locationManager.GetProviders(true).Except(IgnoredProviders).Any();

		/// <summary>
		/// Each read builds a new Observable; subscribing adds the callback and starts the service
		/// when it is the first, and the returned disposer removes it and stops the service once
		/// none remain.
		/// </summary>
		public Observable<IList<GeoPosition>> LocationChanged => new Observable<IList<GeoPosition>>(action =>
		{
			var remove = whenGeolocLocationChangedActions.Add(action);
			if (whenGeolocLocationChangedActions.Count == 1)
			{
				Start();
			}
			return () =>
			{
				remove();
				if (whenGeolocLocationChangedActions.Count == 0)
					Stop();
			};
		}, true);

		/// <summary>
		/// Null when the device lists no providers at all, false when no usable provider is
		/// enabled, true below Android 6.0 (API 23), and otherwise true only when both fine and
		/// coarse location are granted, null if either is missing.
		/// </summary>
		public bool? IsGeolocAuthorized
		{
			get
			{
				if (locationManager.GetProviders(false).Count == 0)
					return null; // no providers

				if (!IsGeolocEnabled)
					return false;

				if (Build.VERSION.SdkInt < BuildVersionCodes.M)
					return true; // below 23, permission are given when the user install the app

				var context = Application.Context;
				var fineLocation = context.CheckSelfPermission(Manifest.Permission.AccessFineLocation) == Android.Content.PM.Permission.Granted;
				var coarseLocation = context.CheckSelfPermission(Manifest.Permission.AccessCoarseLocation) == Android.Content.PM.Permission.Granted;
				return fineLocation && coarseLocation ? true : (bool?)null;
			}
		}

		/// <summary>
		/// Requests missing location permissions through the top activity, which must implement
		/// IActivityWithCallback; returns true at once if both are already granted, and null if no
		/// such activity is available.
		/// </summary>
		public async Task<bool?> AskGeolocAuthorization()
		{
			var context = Application.Context;
			var fineLocation = context.CheckSelfPermission(Manifest.Permission.AccessFineLocation) == Android.Content.PM.Permission.Granted;
			var coarseLocation = context.CheckSelfPermission(Manifest.Permission.AccessCoarseLocation) == Android.Content.PM.Permission.Granted;
			if (fineLocation && coarseLocation)
				return true;

			var topActivity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>()?.Activity;
			var activity = (topActivity as IActivityWithCallback);
			if (activity == null)
			{
				log.Trace($"top activity {topActivity?.GetType()} must implement IActivityWithCallback to use this method");
				return null;
			}

			// Only permissions not yet granted are requested, so the list holds one or two
			// entries.
			var permissionList = new List<string>();
			if (!fineLocation)
			{
				permissionList.Add(Manifest.Permission.AccessFineLocation);
			}
			if (!coarseLocation)
			{
				permissionList.Add(Manifest.Permission.AccessCoarseLocation);
			}

			var (_, results) = await activity.StartRequestPermissions(permissionList.ToArray());
			// Listeners get the new state whatever the user chose.
			whenGeolocAuthorizationChangedActions.Fire(IsGeolocAuthorized);
			// True only when the result count matches the request and every result is Granted; a
			// missing or short result array gives null, e.g. two permissions requested and one
			// result returned.
			return results?.Length == permissionList.Count ? results.All(r => r == Android.Content.PM.Permission.Granted) : (bool?)null;
		}

		/// <summary>
		/// Each new subscriber is called at once with the current authorization value, then
		/// receives later changes.
		/// </summary>
		public Observable<bool?> GeolocAuthorizationChanged => new Observable<bool?>(action => whenGeolocAuthorizationChangedActions.Add(action), true)
			.WhenSubscribed(action => action(IsGeolocAuthorized));

		public void ShowAppSettings()
		{
			// Falls back to the application context when no activity is on top, which is why
			// NewTask is added to the intents below.
			Context appContext = Mvx.Resolve<IMvxAndroidCurrentTopActivity>()?.Activity ?? Application.Context;

			if (appContext == null)
			{
				log.Error("Can not open ActionApplicationDetailsSettings, context is null");
			}

			try
			{
				log.Trace("Opening ActionApplicationDetailsSettings");
				appContext?.StartActivity(new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings)
										  .SetData(Android.Net.Uri.Parse("package:" + appContext.PackageName))
										  .AddFlags(ActivityFlags.NewTask | ActivityFlags.ExcludeFromRecents));
			}
			catch
			{
				// If the app details screen cannot be opened, the general list of installed apps
				// is opened instead.
				log.Error("Can not open ActionApplicationDetailsSettings, trying ActionManageApplicationsSettings");
				appContext?.StartActivity(new Intent(Android.Provider.Settings.ActionManageApplicationsSettings)
										  .AddFlags(ActivityFlags.NewTask | ActivityFlags.ExcludeFromRecents));
			}
		}

		/// <summary>
		/// Converts a platform fix: the time becomes local time, a missing bearing becomes -1,
		/// bearing and accuracy are rounded to whole numbers and a missing speed becomes null; e.g.
		/// bearing 271.6 gives 272.
		/// </summary>
		GeoPosition FromLocation(Android.Locations.Location loc)
		{
			if (loc is null)
				return null;

			return new GeoPosition
			{
				DateCreated = TimeZoneInfo.ConvertTime(AndroidExtensions.ToDateTimeOffset(loc.Time), TimeZoneInfo.Local),
				Direction = loc.HasBearing ? (short)Math.Round(loc.Bearing) : (short)-1,
				Latitude = loc.Latitude,
				Longitude = loc.Longitude,
				HorizontalPrecision = (int)Math.Round(loc.Accuracy),
				Speed = loc.HasSpeed ? loc.Speed : (double?)null
			};
		}

		/// <summary>
		/// Releases both messenger subscriptions; it does not stop the foreground service.
		/// </summary>
		public void Dispose()
		{
			locationChangedSubscription.Dispose();
			locationProviderChangedSubscription.Dispose();
		}
	}
}
