/*
 * Runs the ride and emergency-call workflow on top of a Bluetooth device service, a location
 * service and an API sender. Device events, location permission changes and messenger messages all
 * feed one home state machine: CanChangeHomeStateTo checks a transition, and ChangeHomeState
 * applies it and begins, pauses, resumes or ends the current trip. While a trip runs, location
 * batches update the last trip part's distance and a short list of recent positions, and send a
 * point about every 110 m. A crash event creates a crash alert that carries those recent
 * positions, and acceleration samples are then linked to that alert. RideChanged reports totals at
 * most once per 250 ms.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalvarex.ApiModels.Entities;
using Jalvarex.ApiSharedPcl.Entities;
using Jalvarex.Lib.Models;
using Jalvarex.Lib.Resources;
using Jalvarex.Lib.Tools;
using Jalvarex.ViewModels;
using Jalvarex.ViewModels.Home;
using MvvmCross.Base;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using Valvonix.MvvmCross.UserInteraction;
using Valvonix.Services;
using Valvonix.Toolbox;
using Valvonix.Toolbox.Tools;

namespace Jalvarex.Lib.Services
{
    // Handle the roadtrip E-Call logic
    public sealed class WorkerService : IDisposable
    {
        private readonly IMvxLog log;
        private readonly UserSession userSession;
        private readonly INotificationService notificationService;
        private readonly SafeApiCallerService safeApiCallerService;
        private readonly SafeStorageService safeStorageService;
        private readonly ILocationService locationService;
        private readonly IMvxMessenger messenger;
        private readonly JalvarexService jalvarexService;

        /// <summary>
        /// Lets only one caller at a time change lastGeoPosition and lastGeoPositions, so a
        /// location batch and RefreshLastLocation cannot interleave.
        /// </summary>
        private readonly SemaphoreSlim syncLocationChanged = new SemaphoreSlim(1, 1);

        private readonly IDisposable accDataReceivedSubscription;
        private readonly IDisposable crashDetectedSubscription;
        private readonly IDisposable geolocAuthorizationChangedSubscription;
        private readonly IDisposable resumeLastTripMessageDataSubscription;
        private readonly IDisposable breakLightOnSubscription;
        /// <summary>
        /// Exists only while a trip part is open: UnpauseTrip creates it, and PauseTrip and EndTrip
        /// dispose it and set it to null.
        /// </summary>
        private IDisposable locationChangedSubscription;
        private IDisposable waitBatteryLevel;

        public bool ShouldStartTripOnJalvarexConnection { get; set; }

        public LightMode JalvarexLightMode { get; private set; }
        public event EventHandler<EventArgs> JalvarexLightModeChanged;


        public HomeState HomeState => currentHomeState;
        public event EventHandler<HomeStateEventArgs> HomeStateChanging;
        private HomeState currentHomeState;


        private bool isLocationEnabled;
        /// <summary>
        /// Shared throttle timestamp in UTC: FireRideChanged updates it, and both FireRideChanged
        /// and RefreshLastLocation skip work when it is less than 250 ms old.
        /// </summary>
        private DateTime dateLastRideFired;

        private CrashAlert currentCrashAlert;
        /// <summary>
        /// Counts acceleration samples sent after a crash alert starts; crash detection resets it
        /// to 0.
        /// </summary>
        private int accDataReceived;
        private Trip currentTrip;
        private GeoPosition lastGeoPosition;
        /// <summary>
        /// Up to 6 distinct recent positions, newest at index 0, kept by SetLastGeoPosition and
        /// copied into each crash alert.
        /// </summary>
        private readonly List<GeoPosition> lastGeoPositions = new List<GeoPosition>();

        public class PositionFoundChangedMessage : MvxMessage
        {
            public PositionFoundChangedMessage(object sender) : base(sender)
            {
            }
        }

        public WorkerService(IMvxLog log, UserSession userSession, INotificationService notificationService, ILocationService locationService, SafeApiCallerService safeApiCallerService, SafeStorageService safeStorageService, IProperties properties, IMvxMessenger messenger, JalvarexService jalvarexService, ISoundService soundService)
        {
            this.log = log;
            this.userSession = userSession;
            this.notificationService = notificationService;
            this.locationService = locationService;
            this.safeApiCallerService = safeApiCallerService;
            this.safeStorageService = safeStorageService;
            this.messenger = messenger;
            this.jalvarexService = jalvarexService;

            accDataReceivedSubscription = jalvarexService.AccDataReceived.Subscribe(async data =>
            {
                // Samples are dropped unless e-call is enabled, a session token exists and a trip
                // is running.
                if (!userSession.EnableEcall || userSession.AccessToken == null)
                    return;

                var trip = currentTrip;
                if (trip == null)
                    return;

                var crashAlert = currentCrashAlert;
                if (crashAlert != null)
                {
                    // Values 0 to 400 pass this check before the increment, so at most 401 samples
                    // are sent per crash alert.
                    if (accDataReceived > 400)
                        return;
                    accDataReceived++;
                }

                // Each sample must be exactly 20 bytes; it is sent as Base64 text in DataString.
                if (data.Length != 20)
                {
                    log.Error($"Unknown acc data length, should be 20 but is {data.Length}");
                    return;
                }
                var dataString = Convert.ToBase64String(data);

                var speed = new Speed
                {
                    Id = await safeStorageService.GetNextId<Speed>(),
                    CrashAlertId = crashAlert?.Id,
                    CrashAlertUniqueId = crashAlert?.UniqueId,
                    TripUniqueId = trip.UniqueId,
                    UniqueId = Guid.NewGuid(),
                    DateCreated = DateTimeOffset.Now,
                    DataString = dataString,
                };

                // While an alert is active, the sample is wrapped in CrashSpeed with the alert's
                // ids; otherwise it is sent as a plain trip sample.
                if (crashAlert != null)
                    safeApiCallerService.Send(new SafeApiCallerService.CrashSpeed { Speed = speed }, speed.Id);
                else
                    safeApiCallerService.Send(speed, speed.Id);
            });

            crashDetectedSubscription = jalvarexService.CrashDetected.SubscribeSafe(async unused =>
            {
                var trip = currentTrip;
                // A crash needs e-call enabled, a token, a running trip and at least one known
                // position.
                var conditionsOk = userSession.EnableEcall && userSession.AccessToken != null && trip != null && lastGeoPosition != null;
                // If only the state check fails, the handler returns without stopping the alert;
                // the light reset below runs only when the preconditions fail.
                if (!CanChangeHomeStateTo(HomeState.AccidentDetected, true) || !conditionsOk)
                {
                    if (!conditionsOk)
                    {
                        log.Trace($"crash ignored: enableEcall:{userSession.EnableEcall} AccessToken:{(userSession.AccessToken != null ? "non null" : "null")} currentTrip:{trip?.Id} canChange:{CanChangeHomeStateTo(HomeState.AccidentDetected, true)} lastGeoPosition:{lastGeoPosition?.Id} homeState:{currentHomeState}");
                        await Task.Delay(100);
                        StopCrashAlert();
                    }
                    return;
                }

                // Pulls the freshest known location first, so the speed check and the copied
                // positions use current data.
                await RefreshLastLocation();

                // 10 / 3.6 turns 10 km/h into about 2.78 m/s. Users without the distributor claim,
                // including users whose Claims is null, have crashes ignored below that speed. An
                // unknown (null) speed skips this check.
                if (userSession.User.Claims?.Split(';').Contains(UserInfo.DistributeurClaim) != true
                    && lastGeoPosition.Speed is double speed && speed < 10d / 3.6d)
                {
                    log.Trace($"crash ignored: speed<10Km/h ({speed}m/s) currentTrip:{trip.Id}");
                    await Task.Delay(100);
                    StopCrashAlert();
                    return;
                }

                //Copy values to avoid last part update messing points
                var lastGeoPositions = this.lastGeoPositions.ToList();
                // Each copied point gets the trip's ids and a new UniqueId, so it is sent as its
                // own record inside the alert.
                foreach (var geoPosition in lastGeoPositions)
                {
                    geoPosition.TripId = trip.Id;
                    geoPosition.TripUniqueId = trip.UniqueId;
                    geoPosition.UniqueId = Guid.NewGuid();
                }

                accDataReceived = 0;

                var crashAlert = currentCrashAlert = new CrashAlert
                {
                    Id = await safeStorageService.GetNextId<CrashAlert>(),
                    UniqueId = Guid.NewGuid(),
                    TripId = trip.Id,
                    DateCreated = DateTimeOffset.Now,
                    LastGeoPositions = lastGeoPositions,
                    Trip = trip,
                };

                // Sent through the priority path, unlike trip points and samples.
                safeApiCallerService.SendPriority(crashAlert, crashAlert.Id);

                log.Trace($"Crash detected !");

                // Only Running may move to AccidentDetected, so a crash during Paused or Idle is
                // rejected by the check above.
                ChangeHomeState(HomeState.AccidentDetected);
            });

            geolocAuthorizationChangedSubscription = locationService.GeolocAuthorizationChanged.SubscribeSafe(state =>
            {
                // A null authorization state counts as disabled.
                isLocationEnabled = state ?? false;

                // Leaving Disabled needs permission back and a state that allows Idle. Scanning
                // restarts on a background task only if the device is not connected and scanning
                // is enabled.
                if (isLocationEnabled && currentHomeState == HomeState.Disabled && CanChangeHomeStateTo(HomeState.Idle, true))
                {
                    ChangeHomeState(HomeState.Idle);
                    if (!jalvarexService.IsJalvarexConnected && jalvarexService.IsJalvarexScanEnabled)
                        Task.Run(() => jalvarexService.StartBleDetection());
                }
                else if (!isLocationEnabled && currentHomeState != HomeState.Disabled)
                {
                    // Scanning stops only when no device is connected; a connected device keeps
                    // its link.
                    if (!jalvarexService.IsJalvarexConnected)
                        jalvarexService.StopBleDetection();
                    ChangeHomeState(HomeState.Disabled, EndCause.LocationPermissionDenied);
                }
            });

            resumeLastTripMessageDataSubscription = messenger.Subscribe<MvxMessage<ResumeLastTripMessageData>>(async message =>
            {
                log.Trace($"ResumeLastTripMessageData received: Resume:{message.Data.Resume}");
                // Waits 50 ms before acting on the message. Resume moves to Running when the state
                // machine allows it; any other case goes to Idle and ends a running trip with
                // ApplicationClosed.
                await Task.Delay(50);

                if (message.Data.Resume && CanChangeHomeStateTo(HomeState.Running))
                    ChangeHomeState(HomeState.Running);
                else
                    ChangeHomeState(HomeState.Idle, EndCause.ApplicationClosed);
            });

            // Any TimeSpan message on the messenger counts as a brake-light event and triggers the
            // beep and vibrate options that are on.
            breakLightOnSubscription = messenger.Subscribe<MvxMessage<TimeSpan>>(async message =>
            {
                if (IsBeepOnBreak)
                    await soundService.Beep();
                if (IsVibrateOnBreak)
                    await soundService.Vibrate();
            });

            jalvarexService.PropertyChanged += OnJalvarexServiceOnPropertyChanged;
        }

        public bool IsBeepOnBreak { get; set; }

        public bool IsVibrateOnBreak { get; set; } 

        /// <summary>
        /// async void event handler, so exceptions from the awaited calls are not returned to the
        /// raiser. Only changes to IsJalvarexConnected are handled.
        /// </summary>
        private async void OnJalvarexServiceOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(JalvarexService.IsJalvarexConnected))
            {
                if (jalvarexService.IsJalvarexConnected)
                {
                    // On connect, the lights are set to on with brake detection, and the local
                    // copy and its event are updated to match.
                    var initialJalvarexLightMode = LightMode.On | LightMode.DetectBreak;
                    await jalvarexService.SetJalvarexLightMode(LightMode.Unknown, initialJalvarexLightMode);
                    var conn = jalvarexService.CurrentConnection;
                    JalvarexLightMode = initialJalvarexLightMode;
                    JalvarexLightModeChanged?.Invoke(this, EventArgs.Empty);

                    // The comparison uses HomeState's numeric order. States below Idle move to
                    // Running or Idle depending on ShouldStartTripOnJalvarexConnection.
                    if (currentHomeState < HomeState.Idle)
                        ChangeHomeState(ShouldStartTripOnJalvarexConnection ? HomeState.Running : HomeState.Idle);

                    var hi = conn.HardwareInfo;
                    // Reports the device's hardware info. forceSend is passed so the record is
                    // sent whatever the sender's own rules are.
                    safeApiCallerService.Send(new JalvarexDevice
                    {
                        MacAddress = hi.MacAddress,
                        FirmwareVersion = hi.FirmwareRevision,
                        HardwareVersion = hi.HardwareRevision,
                        Model = hi.Manufacturer,
                        Serial = hi.SerialNumber
                    }, await safeStorageService.GetNextId<JalvarexDevice>(), forceSend: true);

                    waitBatteryLevel?.Dispose();
                    // The subscription disposes itself on the first battery level it receives, so
                    // it fires at most once per connection.
                    waitBatteryLevel = jalvarexService.BatteryLevel.Subscribe(batteryLevel =>
                    {
                        waitBatteryLevel?.Dispose();
                        waitBatteryLevel = null;
                    });
                }
                else if (currentHomeState >= HomeState.Idle)
                    ChangeHomeState(HomeState.Disabled, EndCause.JalvarexDisconnected);
            }
        }

        /// <summary>
        /// Applies a transition only if CanChangeHomeStateTo allows it, then adjusts the target to
        /// the connection and permission state, runs the trip side effects, raises
        /// HomeStateChanging and stores the new state.
        /// </summary>
        public void ChangeHomeState(HomeState newState, EndCause endCause = EndCause.None)
        {
            var old = currentHomeState;
            log.Trace($"ChangeHomeState received from {old} to {newState}");
            if (newState == old)
                return;
            if (CanChangeHomeStateTo(newState))
            {
                // Any state at or above Idle needs a connected device and location permission. For
                // example, a request for Idle while disconnected becomes Disabled.
                var firstSystemConditionsOk = jalvarexService.IsJalvarexConnected && isLocationEnabled;
                if (newState >= HomeState.Idle && !firstSystemConditionsOk)
                {
                    newState = HomeState.Disabled;
                }
                else if (newState == HomeState.Disabled && firstSystemConditionsOk && currentTrip != null)
                {
                    BeginTrip();
                    newState = HomeState.Running;
                }

                // The adjusted target may equal the current state, for example Disabled to Idle
                // while still disconnected becomes Disabled again, so nothing happens.
                if (newState == old)
                    return;

                log.Trace($"ChangeHomeState from {old} to {newState}");

                if (old >= HomeState.Running && newState <= HomeState.Idle)
                {
                    EndTrip(endCause);
                    // currentHomeState is still the old state here because it is assigned later,
                    // so this checks whether the trip that just ended was running and not in an
                    // accident.
                    if (currentHomeState >= HomeState.Running
                        && currentHomeState != HomeState.AccidentDetected
                        && endCause == EndCause.JalvarexDisconnected
                        && ShouldStartTripOnJalvarexConnection)
                    {
                        notificationService.NotifyLocal(Texts.Home_RoadTrip_JalvarexDisconnected_NotifTitle, Texts.Home_RoadTrip_JalvarexDisconnected_NotifBody, "", NotificationSoundType.Default);
                    }
                }
                if (old == HomeState.AccidentDetected && newState != HomeState.AccidentDetected)
                    StopCrashAlert();


                // Pausing closes the current part; returning from Paused to Running or above opens
                // a new part.
                if (newState == HomeState.Paused)
                    PauseTrip();
                else if (old == HomeState.Paused && newState >= HomeState.Running)
                    UnpauseTrip();

                // Raised before currentHomeState is assigned, so handlers reading HomeState still
                // see the old value.
                HomeStateChanging?.Invoke(this, new HomeStateEventArgs { OldState = old, NewState = newState });
                currentHomeState = newState;

                // Moving from Idle or below into Running asks for notification permission and
                // starts a trip if none exists.
                if (old <= HomeState.Idle && newState == HomeState.Running)
                {
                    notificationService.RequestAuthorization();
                    if (currentTrip == null)
                        BeginTrip();
                }
            }
        }

        /// <summary>
        /// Idempotent: the confirmation is sent only the first time for the current alert.
        /// </summary>
        public void ConfirmCrashAlert()
        {
            var crashAlert = currentCrashAlert;
            if (crashAlert != null && !crashAlert.IsConfirmedByApp)
            {
                crashAlert.IsConfirmedByApp = true;
                safeApiCallerService.Send(crashAlert, crashAlert.Id);
            }
        }
        /// <summary>
        /// Sends the cancellation flag and then clears the alert and restores the lights.
        /// </summary>
        public void CancelCrashAlert()
        {
            var crashAlert = currentCrashAlert;
            if (crashAlert != null)
            {
                crashAlert.IsCancelledByApp = true;
                safeApiCallerService.Send(crashAlert, crashAlert.Id);
                StopCrashAlert();
            }
        }


        /// <summary>
        /// Clears the active alert, which also stops acceleration samples from being linked to it,
        /// and updates the lights if a device is connected.
        /// </summary>
        private void StopCrashAlert()
        {
            log.Trace($"Stopping crash alert");
            currentCrashAlert = null;
            if (jalvarexService.IsJalvarexConnected)
            {
                var lightMode = JalvarexLightMode;
                // & binds tighter than |, so the new mode is DetectBreak plus whatever On bit the
                // old mode had.
                JalvarexLightMode = LightMode.DetectBreak | lightMode & LightMode.On;
                // The blink rate depends on whether the light stays on: Blink1000 if On is kept,
                // otherwise Blink500.
                var blink = (JalvarexLightMode & LightMode.On) != 0 ? LightMode.Blink1000 : LightMode.Blink500;
                // The first argument is the old mode plus Warning and the chosen blink, without
                // DetectBreak; the second is the new stored mode.
                var target = (lightMode | LightMode.Warning | blink) & ~LightMode.DetectBreak;

                jalvarexService.SetJalvarexLightMode(target, JalvarexLightMode);
                JalvarexLightModeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Transition table keyed on the current state. Moving to the same state is never listed,
        /// so it returns false. checkOnly silences only the table-miss warning.
        /// </summary>
        public bool CanChangeHomeStateTo(HomeState newState, bool checkOnly = false)
        {
            var old = currentHomeState;

            //Unauthorized, break
            if (newState == HomeState.AccidentDetected && !userSession.EnableEcall)
            {
                log.Warn($"Can not change state from {old} to {newState}");
                return false;
            }

            switch (old)
            {
                case HomeState.Unknown:
                    if (newState == HomeState.Idle || newState == HomeState.Disabled)
                        return true;
                    break;
                case HomeState.Disabled:
                    if (newState == HomeState.Idle || newState == HomeState.Running)
                        return true;
                    break;
                case HomeState.Idle:
                    if (newState == HomeState.Running || newState == HomeState.Disabled)
                        return true;
                    break;
                case HomeState.Paused:
                    if (newState == HomeState.Running || newState == HomeState.Idle || newState == HomeState.Disabled)
                        return true;
                    break;
                case HomeState.Running:
                    // Running is the only state from which AccidentDetected is reachable.
                    if (newState == HomeState.Paused || newState == HomeState.Idle || newState == HomeState.AccidentDetected || newState == HomeState.Disabled)
                        return true;
                    break;
                case HomeState.AccidentDetected:
                    if (newState == HomeState.Running || newState == HomeState.Idle || newState == HomeState.Disabled)
                        return true;
                    break;
                default:
                    log.Error($"Unknown state {old}");
                    return false;
            }

            if (!checkOnly)
                log.Warn($"Can not change state from {old} to {newState}");

            return false;
        }

        /// <summary>
        /// With no trip, creates one, sends it and opens its first part with the same start time.
        /// With a trip, only refreshes the ride totals.
        /// </summary>
        private async Task BeginTrip()
        {
            log.Trace($"BeginTrip hasCurrentTrip:{currentTrip != null}");
            if (currentTrip == null)
            {
                var now = DateTimeOffset.Now;

                var trip = currentTrip = new Trip
                {
                    Id = await safeStorageService.GetNextId<Trip>(),
                    UniqueId = Guid.NewGuid(),
                    DateStart = now,
                    TripParts = new List<TripPart>(),
                };

                safeApiCallerService.Send(trip, trip.Id);
                await UnpauseTrip(now);
            }
            FireRideChanged(currentTrip);
        }

        /// <summary>
        /// Handles one batch of positions for the running trip under the semaphore. It fills in
        /// missing speeds, adds up the distance, updates the recent-position list and sends points
        /// spaced at least 110 m apart.
        /// </summary>
        private async Task OnLocationChanged(IList<GeoPosition> geoPositions)
        {
            var trip = currentTrip;
            if (trip == null)
                return;
            await syncLocationChanged.WaitAsync();

            try
            {
                var lastGeoPos = lastGeoPosition;
                // The last part is the one currently open; UnpauseTrip adds one before this
                // subscription exists.
                var lastPart = trip.TripParts.Last();
                double totalDistance = 0d;
                double distanceToLastSent = lastPart.DistanceToLastSent;
                // With no previous position (a new part), the first point of the batch is always
                // sent.
                bool isFirstPoint = lastGeoPos == null;
                foreach (var geoPosition in geoPositions)
                {
                    FixGeoPosition(geoPosition, lastGeoPos);
                    if (lastGeoPos != null)
                    {
                        var d = DistanceHelper.DistanceMeters(lastGeoPos, geoPosition);
                        totalDistance += d;
                        distanceToLastSent += d;
                    }
                    lastGeoPos = geoPosition;
                    SetLastGeoPosition(geoPosition);

                    // The distance since the last sent point carries over between batches. For
                    // example, 80 m stored, then steps of 20 m and 15 m: 100 m sends nothing, 115
                    // m sends the point and resets to 0.
                    if (isFirstPoint || distanceToLastSent >= 110)
                    {
                        log.Trace($"OnLocationChanged sending new point distanceToLast:{distanceToLastSent}m");
                        distanceToLastSent = 0d;
                        isFirstPoint = false;
                        geoPosition.TripId = trip.Id;
                        geoPosition.TripUniqueId = trip.UniqueId;
                        geoPosition.UniqueId = Guid.NewGuid();
                        geoPosition.Id = await safeStorageService.GetNextId<GeoPosition>();
                        safeApiCallerService.Send(geoPosition, geoPosition.Id);
                    }
                }

                // The casts drop the fraction, so a batch of 35.7 m adds 35 m.
                lastPart.Distance += (int)totalDistance;
                lastPart.DistanceToLastSent = (int)distanceToLastSent;

                log.Trace($"OnLocationChanged points:{geoPositions.Count} distance:{totalDistance}m totalDist:{lastPart.Distance}m");
                FireRideChanged(trip);
            }
            finally
            {
                syncLocationChanged.Release();
            }
        }


        private void PauseTrip()
        {
            locationChangedSubscription?.Dispose();
            locationChangedSubscription = null;

            // Stamps the end time on the open part and sends it; EndTrip later skips re-closing it
            // because DateEnd is set.
            var lastPart = currentTrip.TripParts.Last();
            lastPart.DateEnd = DateTimeOffset.Now;
            safeApiCallerService.Send(lastPart, lastPart.Id);
        }
        /// <summary>
        /// Opens a new part for the current trip, starting at dateStart or now, and starts
        /// listening for locations again.
        /// </summary>
        private async Task UnpauseTrip(DateTimeOffset? dateStart = default)
        {
            var now = dateStart ?? DateTimeOffset.Now;
            var trip = currentTrip;
            if (trip == null)
                return;
            var part = new TripPart
            {
                Id = await safeStorageService.GetNextId<TripPart>(),
                UniqueId = Guid.NewGuid(),
                TripId = trip.Id,
                TripUniqueId = trip.UniqueId,
                DateStart = now,
            };
            trip.TripParts.Add(part);

            safeApiCallerService.Send(part, part.Id);
            // Clearing the last position makes the next point count as a first point and stops
            // distance from bridging the paused gap.
            SetLastGeoPosition(null);
            lastGeoPositions.Clear();

            locationChangedSubscription = locationService.LocationChanged.Subscribe(OnLocationChanged, null, true);
        }

        /// <summary>
        /// currentTrip is cleared before sending, so handlers running at the same time see no trip
        /// and stop working on it.
        /// </summary>
        private void EndTrip(EndCause endCause)
        {
            var trip = currentTrip;
            if (trip != null)
            {
                log.Trace($"EndTrip endCause:{endCause} currentTripId:{trip.Id}");
                locationChangedSubscription?.Dispose();
                locationChangedSubscription = null;

                currentTrip = null;

                trip.EndCause = endCause;
                var now = DateTimeOffset.Now;
                trip.DateEnd = now;
                safeApiCallerService.Send(trip, trip.Id);
                var lastPart = trip.TripParts.Last();
                // The last part is closed here only if a pause has not already closed it.
                if (lastPart.DateEnd == null)
                {
                    lastPart.DateEnd = now;
                    safeApiCallerService.Send(lastPart, lastPart.Id);
                }

                FireRideChanged(trip);
            }
        }

        public void RefreshRideInfo()
        {
            var trip = currentTrip;
            if (trip != null)
                FireRideChanged(trip);
        }

        /// <summary>
        /// Adopts the service's last known location when it is newer and differs in position or
        /// speed, then refreshes the ride totals. Exceptions are logged, not thrown.
        /// </summary>
        public async Task RefreshLastLocation()
        {
            try
            {
                var trip = currentTrip;
                if (trip == null)
                    return;

                // Uses the same 250 ms throttle as FireRideChanged and returns early while it is
                // active.
                if ((DateTime.UtcNow - dateLastRideFired).TotalMilliseconds < 250)
                    return;

                var lastLoc = locationService?.LastKnownLocation;
                var lastPos = lastGeoPosition;
                if (lastLoc != null)
                {
                    // Fills in the speed against the stored position before comparing, so a
                    // missing speed does not count as a change.
                    FixGeoPosition(lastLoc, lastGeoPosition);

                    if (lastPos != null
                        && (lastLoc.DateCreated <= lastPos.DateCreated
                            || (lastLoc.Latitude == lastPos.Latitude
                                && lastLoc.Longitude == lastPos.Longitude
                                && lastLoc.Speed == lastPos.Speed)))
                    { }
                    else
                    {
                        // Takes the same semaphore as OnLocationChanged so the recent-position
                        // list is not changed by two callers at once.
                        await syncLocationChanged.WaitAsync();
                        try
                        {
                            SetLastGeoPosition(lastLoc);
                        }
                        finally
                        {
                            syncLocationChanged.Release();
                        }
                    }
                }

                FireRideChanged(trip);
            }
            catch (Exception ex)
            {
                log.Error(ex.ToLongString());
            }
        }


        /// <summary>
        /// Sums distance and duration over all parts; the open part runs up to now. For example,
        /// parts of 1200 m and 800 m report 2000 m. A negative or missing speed is reported as 0.
        /// </summary>
        private void FireRideChanged(Trip trip)
        {
            var now = DateTime.UtcNow;
            if ((now - dateLastRideFired).TotalMilliseconds < 250)
                return;
            dateLastRideFired = now;

            int dist = 0;
            var duration = TimeSpan.Zero;
            foreach (var part in trip.TripParts)
            {
                dist += part.Distance;
                duration += (part.DateEnd ?? DateTimeOffset.Now) - part.DateStart;
            }
            var lastSpeed = Math.Max(0d, lastGeoPosition?.Speed ?? 0);

            RideChanged?.Invoke(this, new RideChangedEventArgs(dist, duration, (float)lastSpeed));
        }
        public event EventHandler<RideChangedEventArgs> RideChanged;

        public bool PositionFound { get; private set; }

        /// <summary>
        /// Each read starts a new lookup for the current last position.
        /// </summary>
        public Task<string> PositionCountryCode => locationService.GetCountryCode(lastGeoPosition);

        /// <summary>
        /// Fills in a missing speed only. Example: 50 m covered in 5 s gives 10 m/s. Gaps of 0.1 s
        /// or less, or 60 s or more, copy the previous speed instead.
        /// </summary>
        private void FixGeoPosition(GeoPosition pos, GeoPosition previousPos)
        {
            if (pos.Speed == null && previousPos != null)
            {
                var duration = (pos.DateCreated - previousPos.DateCreated).TotalSeconds;
                if (duration > 0.1 && duration < 60)
                {
                    pos.Speed = DistanceHelper.DistanceMeters(previousPos, pos) / duration;
                    return;
                }
                pos.Speed = previousPos.Speed;
            }
        }

        private void SetLastGeoPosition(GeoPosition geoPosition)
        {
            var old = lastGeoPosition;
            lastGeoPosition = geoPosition;
            if (geoPosition != null)
            {
                // Same coordinates do not add a new entry; only a changed speed is copied onto the
                // newest entry.
                if (old != null
                    && old.Latitude == geoPosition.Latitude
                    && old.Longitude == geoPosition.Longitude)
                {
                    if (old.Speed != geoPosition.Speed)
                        lastGeoPositions[0].Speed = geoPosition.Speed;
                }
                else
                {
                    lastGeoPositions.Insert(0, geoPosition);
                    var count = lastGeoPositions.Count;
                    // Inserting at the front and removing the last entry keeps the list at 6
                    // positions at most, dropping the oldest.
                    if (count > 6)
                        lastGeoPositions.RemoveAt(count - 1);
                }
            }

            // PositionFound and its message change only when the position goes from none to some
            // or from some to none.
            if ((old == null && geoPosition != null)
                || (old != null && geoPosition == null))
            {
                PositionFound = geoPosition != null;
                messenger.Publish(new PositionFoundChangedMessage(this));
            }
        }

        /// <summary>
        /// Stops any crash alert and ends the trip as ApplicationClosed before unhooking the
        /// handlers. It also disposes the API sender.
        /// </summary>
        public void Dispose()
        {
            log.Trace($"Disposing WorkerService");
            StopCrashAlert();
            EndTrip(EndCause.ApplicationClosed);
            jalvarexService.PropertyChanged -= OnJalvarexServiceOnPropertyChanged;
            accDataReceivedSubscription?.Dispose();
            crashDetectedSubscription?.Dispose();
            geolocAuthorizationChangedSubscription?.Dispose();
            resumeLastTripMessageDataSubscription?.Dispose();
            breakLightOnSubscription?.Dispose();
            safeApiCallerService.Dispose();
        }
    }
}
