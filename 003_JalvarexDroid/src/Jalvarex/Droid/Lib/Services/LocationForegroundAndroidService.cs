/*
 * Android foreground service that requests fused location updates and republishes accurate fixes
 * on the MvvmCross messenger. OnCreate builds the ongoing notification and starts connecting a
 * GoogleApiClient. Each start command reads LocationServiceOptions as JSON from the intent and,
 * once that client task completes, requests updates on a dedicated HandlerThread. A Stop
 * ControlMessage removes the updates and quits the thread. OnDestroy and Dispose disconnect the
 * client, and the isDestroyed flag covers a client that connects after destruction.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.Gms.Location;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Jalvarex.Droid.Views.Home;
using Jalvarex.Lib.Resources;
using MvvmCross;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using Valvonix.Toolbox;
using Valvonix.Toolbox.Tools;

namespace Jalvarex.Droid.Lib.Services
{
	[Service]
	[Preserve]
	public class LocationForegroundAndroidService : Service, Android.Gms.Location.ILocationListener
	{
		/// <summary>
		/// Stop is the only action the subscription handles.
		/// </summary>
		public enum ControlAction
		{
			Stop
		}
		
		/// <summary>
		/// Received through the messenger subscription made in OnStartCommand; the handler reads
		/// only Action.
		/// </summary>
		public class ControlMessage : MvxMessage
		{
			public ControlAction Action { get; }
			public LocationServiceOptions Options { get; }

			public ControlMessage(object sender, ControlAction action, LocationServiceOptions options) : base(sender)
			{
				Action = action;
				Options = options;
			}
		}

		/// <summary>
		/// Gives bound clients a direct reference to the running service instance.
		/// </summary>
		public class LocationAndroidServiceBinder : Binder
		{
			public LocationForegroundAndroidService Service { get; }
			public LocationAndroidServiceBinder(LocationForegroundAndroidService service)
			{
                Service = service;
			}
		}

		/// <summary>
		/// Published once for each fix that passes the accuracy filter.
		/// </summary>
		public class LocationMessage : MvxMessage
		{
			public Location Location { get; }

			public LocationMessage(object sender, Location location) : base(sender)
			{
				Location = location;
			}
		}

		/// <summary>
		/// Intent extra key whose value is the JSON form of LocationServiceOptions.
		/// </summary>
		public const string OptionsExtra = "OptionsExtra";
		
		const int NotificationId = 55245;

		Notification notification;
		IDisposable locationServiceControlSubscription;

		/// <summary>
		/// Started once in OnCreate. Its result is null when the connection failed or threw, and
		/// later continuations read Result.
		/// </summary>
		Task<GoogleApiClient> createGoogleClientTask;
		/// <summary>
		/// Lets the OnCreate continuation disconnect a client that finishes connecting after
		/// OnDestroy.
		/// </summary>
		bool isDestroyed;
		/// <summary>
		/// Non-null only while updates are requested; StopLocationUpdates uses it as its running
		/// flag.
		/// </summary>
		HandlerThread thread;
		LocationServiceOptions locationServiceOptions;
		IMvxMessenger messenger;
		IMvxLog log;

		
		[Preserve]
		public LocationForegroundAndroidService()
		{
		}

		[Preserve]
		public LocationForegroundAndroidService(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public override void OnCreate()
		{
			var title = Texts.Home_TripRunningNotificationTitle;
			var text = Texts.Home_TripRunningNotificationContent;

			notification=new Notification.Builder(this)
				.SetOngoing(true)
				.SetContentTitle(title)
				.SetContentText(text)
				.SetSmallIcon(Resource.Drawable.ic_notification)
				.SetContentIntent(PendingIntent.GetActivity(this, 0,
					new Intent(this, typeof(HomeActivity)),
					0))
				.Build();

			// If the client cannot be created, the service stops itself.
			createGoogleClientTask = CreateApiClient();
			createGoogleClientTask.ContinueWith(t =>
			{
				if (isDestroyed)
				{
					t.Result?.Disconnect();
					return;
				}

				if (t.Result == null)
				{
					log.Trace("Can not create google api client. Stopping.");
					StopSelf();
				}
			});
		}

		void Android.Gms.Location.ILocationListener.OnLocationChanged(Location loc)
		{
			// Fixes are dropped until OnStartCommand has resolved the messenger and log and
			// StartLocationUpdates has stored the options.
			if (locationServiceOptions == null || log == null || messenger == null)
				return;
			
			//testing accuracy is mandatory to avoid uncoherent locations on older devices
			if (loc.HasAccuracy && loc.Accuracy < locationServiceOptions.MaximumWeakHorizontalAccuracy)
			{
				// Reached only when accuracy is reported and strictly below the limit, e.g. 30 m
				// against a limit of 50 m; 50 m itself is dropped.
				log.Trace($"LocationChanged received accuracy:{loc.Accuracy}m");
				messenger.Publish(new LocationMessage(this, loc));
			}
			else
			{
				// Also reached for fixes with no accuracy at all, where the logged value carries
				// no meaning.
				log.Trace($"LocationChanged received but is not accurate enough: {loc.Accuracy}m");
			}
		}

		
		/// <summary>
		/// Swapping the thread into a local and nulling the field makes a repeated stop a no-op.
		/// The looper is quit only after removal completes, so callbacks never target a dead
		/// looper. Result is already available here because thread is set only after the client
		/// task succeeded.
		/// </summary>
		void StopLocationUpdates()
		{
			if (thread != null)
			{
				var stoppedThread = thread;
				thread = null;
				StopForeground(true);
				LocationServices.FusedLocationApi.RemoveLocationUpdatesAsync(createGoogleClientTask.Result, this)
					.ContinueWith(t =>
					{
						stoppedThread.Quit();
						stoppedThread.Dispose();
					});
			}
		}

		void StartLocationUpdates(LocationServiceOptions options)
		{
			// Goes into the foreground at once, before the client is ready, and drops back out if
			// the client turns out to be null.
			StartForeground(NotificationId, notification);
			
			createGoogleClientTask.ContinueWith(t =>
			{
				var client = t.Result;
				if (client == null)
				{
					StopForeground(true);
					log.Error("Can not start location updates: google client failed");
					return;
				}

				var request = CreateLocationRequest(options);
				
				this.locationServiceOptions = options;
				
				// Location callbacks run on this thread's looper, not the UI thread.
				thread = new HandlerThread("location");
				thread.Start();
				
				LocationServices.FusedLocationApi.RequestLocationUpdates(client, request, this, thread.Looper);
			});
		}

		public static LocationRequest CreateLocationRequest(LocationServiceOptions options)
		{
			// A negative MovementThreshold is clamped, e.g. -5 becomes 0 m. Updates are asked for
			// every 1000 ms, accepted as often as every 250 ms and batched for at most 1000 ms, at
			// balanced power priority.
			return new LocationRequest()
					.SetSmallestDisplacement((float)Math.Max(0, options.MovementThreshold))
					.SetInterval(1000)
					.SetFastestInterval(250)
					.SetMaxWaitTime(1000)
					.SetPriority(LocationRequest.PriorityBalancedPowerAccuracy)
				;
		}

		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			// The messenger, log and Stop subscription are set up once, on the first start
			// command. The subscription token is kept in a field because MvvmCross subscriptions
			// are weak by default.
			if (this.messenger == null)
			{
				this.messenger = Mvx.Resolve<IMvxMessenger>();
				this.log = Mvx.Resolve<IMvxLog>();
				this.locationServiceControlSubscription = this.messenger.Subscribe<ControlMessage>(message =>
				{
					switch (message.Action)
					{
						case ControlAction.Stop:
							StopLocationUpdates();
							break;
					}
				});
			}
			
			// The intent must carry the options JSON. NotSticky means Android won't restart the
			// service after killing it.
			var options = JsonConvert.DeserializeObject<LocationServiceOptions>(intent.GetStringExtra(OptionsExtra));
			StartLocationUpdates(options);
			return StartCommandResult.NotSticky;
		}

		public override void OnDestroy()
		{
			isDestroyed = true;
			this.locationServiceControlSubscription?.Dispose();
			this.locationServiceControlSubscription = null;
			StopLocationUpdates();
			StopForeground(true);
			// If the client task is still running, the OnCreate continuation disconnects it
			// through isDestroyed.
			if (createGoogleClientTask.IsCompleted)
				createGoogleClientTask.Result?.Disconnect();
		}

		protected override void Dispose(bool disposing)
		{
			// Only in the managed dispose path are the subscription released and the client
			// disconnected.
			if (disposing)
			{
				this.locationServiceControlSubscription?.Dispose();
				this.locationServiceControlSubscription = null;
				StopForeground(true);
				if (createGoogleClientTask.IsCompleted)
				{
					createGoogleClientTask.Result?.Disconnect();
				}
			}

			base.Dispose(disposing);
		}

		//called on UI thread
		async Task<GoogleApiClient> CreateApiClient()
		{
			// Completed by the first of the connected or failed callbacks; the suspension callback
			// does nothing.
			var gcConnected = new TaskCompletionSource<bool>();

			var apiClientBuilder = new GoogleApiClient.Builder(this)
					.AddConnectionCallbacks(bundle => { gcConnected.TrySetResult(true); }, cause => { })
					.AddOnConnectionFailedListener(result =>
					{
						if (!result.IsSuccess)
						{
							log.Warn($"GoogleApiClient AddOnConnectionFailedListener: " +
							            $"hasResolution:{result.HasResolution} " +
							            $"code:{result.ErrorCode}:{result.ErrorMessage}");
						}

						gcConnected.TrySetResult(result.IsSuccess);
					})
					.AddApi(LocationServices.API)
				;
			try
			{
				var client = apiClientBuilder.Build();

				client.Connect();
				var res = await gcConnected.Task;
				if (!res)
				{
					// A client that failed to connect is disposed and null is returned; exceptions
					// from building or connecting are logged and also give null.
					client.Dispose();
				}

				return res ? client : null;
			}
			catch (Exception e)
			{
				log.Error(e.ToLongString());
				return null;
			}
		}

		/// <summary>
		/// Every bind returns a new binder around this instance.
		/// </summary>
		public override IBinder OnBind(Intent intent) => new LocationAndroidServiceBinder(this);
	}
}
