/*
 * Uploads locally queued records to the server in a fixed priority order. Callers queue objects
 * through SendPriority, which stores them and then wakes the base service's sending loop.
 * SendQueueItems runs that loop; while a user session exists, it drains crash alerts first. It
 * then tries trips, crash speeds, positions, trip parts, plain speeds, the device record and logs,
 * one kind at a time. Whenever a step reports it handled items, the loop starts again from the
 * top, so higher-priority kinds are always rechecked before lower ones. Each Send method returns
 * true if it found something to send, whether or not the upload worked. On a failed upload the
 * items stay stored and their created date is pushed forward by a delay that depends on the kind.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalvarex.ApiSharedPcl;
using Jalvarex.ApiSharedPcl.Entities;
using MvvmCross.Logging;
using Valvonix.Services;
using Valvonix.Toolbox.Data.Services;
using Valvonix.Toolbox.Services;
using Valvonix.Toolbox.Tools;

namespace Jalvarex.Lib.Services
{
    public sealed class SafeApiCallerService : BaseSafeApiCallerService
    {
        /// <summary>
        /// When false, SendQueueItems returns at once and leaves everything queued.
        /// </summary>
        public bool IsEnabled { get; set; } = true;

        readonly ApiClient api;
        readonly IMvxLog log;

        public SafeApiCallerService(SafeStorageService safeStorageService, INetworkInfo networkInfo, ApiClient apiClient, IMvxLog logger) : base(safeStorageService, networkInfo)
        {
            api = apiClient;
            // FinishInit runs last, after api and log are assigned.
            log = logger ?? throw new ArgumentNullException(nameof(logger));
            FinishInit();
        }

        /// <summary>
        /// The store call runs first; WakeUp runs only after it completes. It receives false while
        /// the crash-alert drain is running, and true otherwise.
        /// </summary>
        public void SendPriority<T>(T o, int id, bool trace = true) where T : class
        {
            log.Trace($"SAC SendPriority {o.GetType().Name} id:{id}");
            SafeStorageService.Add<T>(o, id)
                              .ContinueWith(t => WakeUp(!sendingPriorityItems));

        }

        /// <summary>
        /// True only while SendQueueItems is inside the crash-alert loop; read by SendPriority.
        /// </summary>
        bool sendingPriorityItems;
        protected override async Task SendQueueItems(CancellationToken cancel, bool flush)
        {
            if (!IsEnabled)
                return;

            var hasItems = false;
            // Records which step was running, so the outer catch can log it: 1 crash alerts, 2
            // trips, 3 crash speeds, 4 positions, 5 trip parts, 6 speeds, 7 device, 8 logs.
            var state = 0;
            do
            {
                try
                {
                    // Without a session nothing is sent, and hasItems keeps its current value for
                    // the loop condition.
                    if (api.HasUserSession)
                    {
                        sendingPriorityItems = true;

                        state = 1;
                        try
                        {
                            // Keeps sending until SendCrashAlerts finds no alert or cancellation
                            // is requested; a failed alert still counts as handled and loops
                            // again.
                            while (!cancel.IsCancellationRequested && await SendCrashAlerts(cancel).ConfigureAwait(false)) { }
                        }
                        catch (Exception e) { log.Error(e, "SAC SendCrashAlerts failed"); }

                        sendingPriorityItems = false;

                        state = 2;
                        try
                        {
                            hasItems = !cancel.IsCancellationRequested && await SendTrips(cancel).ConfigureAwait(false);
                            // In a do-while, continue jumps to the loop condition; with hasItems
                            // true, it restarts from the crash alerts, so later steps wait until
                            // trips report nothing.
                            if (hasItems)
                                continue;
                        }
                        catch (Exception e) { log.Error(e, "SAC SendTrips failed"); }

                        state = 3;
                        try
                        {
                            hasItems = !cancel.IsCancellationRequested && await SendCrashSpeeds(cancel).ConfigureAwait(false);
                            if (hasItems)
                                continue;
                        }
                        catch (Exception e) { log.Error(e, "SAC SendCrashSpeeds failed"); }

                        state = 4;
                        try
                        {
                            hasItems = !cancel.IsCancellationRequested && await SendPositions(cancel).ConfigureAwait(false);
                            if (hasItems)
                                continue;
                        }
                        catch (Exception e) { log.Error(e, "SAC SendPositions failed"); }

                        state = 5;
                        try
                        {
                            hasItems = !cancel.IsCancellationRequested && await SendTripParts(cancel).ConfigureAwait(false);
                            if (hasItems)
                                continue;
                        }
                        catch (Exception e) { log.Error(e, "SAC SendTripParts failed"); }

                        state = 6;
                        try
                        {
                            hasItems = !cancel.IsCancellationRequested && await SendMaybeSpeeds(cancel).ConfigureAwait(false);
                            if (hasItems)
                                continue;
                        }
                        catch (Exception e) { log.Error(e, "SAC SendMaybeSpeeds failed"); }

                        state = 7;
                        try
                        {
                            hasItems = !cancel.IsCancellationRequested && await SendJalvarexDevice(cancel).ConfigureAwait(false);
                            if (hasItems)
                                continue;
                        }
                        catch (Exception e) { log.Error(e, "SAC SendJalvarexDevice failed"); }

                        state = 8;
                        try
                        {
                            hasItems = !cancel.IsCancellationRequested && await SendLogs(cancel).ConfigureAwait(false);
                            // Logs are the last step, so the loop repeats only if SendLogs found
                            // entries; otherwise hasItems is false and the loop ends.
                            continue;
                        }
                        catch (Exception e) { log.Error(e, "SAC SendLogs failed"); }

                    }
                }
                catch (Exception e)
                {
                    // Reached only for errors outside the per-step handlers. It tries to upload
                    // the stored logs, waits one second, then forces another pass by setting
                    // hasItems.
                    log.Error(e, $"SAC crashed state:{state}");
                    if (!cancel.IsCancellationRequested)
                    {
                        try
                        {
                            await SendLogs(cancel).ConfigureAwait(false);
                            await Task.Delay(1000, cancel);
                        }
                        catch (TaskCanceledException) { }
                        catch (Exception e2)
                        {
                            Console.WriteLine($"SAC exception sending logs: {e2.ToLongString()}");
                        }
                    }

                    hasItems = true;
                }

            } while (hasItems && !cancel.IsCancellationRequested);
        }

        /// <summary>
        /// Takes up to 50 stored log entries and sorts them by storage id, the tuple's first item;
        /// the third item is the payload. On success they are deleted; on failure each becomes
        /// eligible again 30 seconds later.
        /// </summary>
        async Task<bool> SendLogs(CancellationToken cancel)
        {
            var items = await SafeStorageService.GetLastCreated<LogEntry>(50);
            var sortedItems = items.OrderBy(item => item.Item1).ToList();
            if (sortedItems.Count == 0)
                return false;

            var result = await api.SetLogs(sortedItems.Select(o => o.Item3).ToList(), cancel).ConfigureAwait(false);
            if (result.IsSuccess)
            {
                await SafeStorageService.RemoveStoredObjects(sortedItems.Select(o => o.Item1).ToList());
            }
            else
            {
                await SafeStorageService.SetMultipleDateCreated(sortedItems.Select(o => o.Item1).ToList(), DateTimeOffset.Now.AddSeconds(30));
            }

            return true;
        }

        /// <summary>
        /// Sends up to 50 positions in one call; on failure all of them are postponed by 30 seconds
        /// together.
        /// </summary>
        async Task<bool> SendPositions(CancellationToken cancel)
        {
            var items = await SafeStorageService.GetLastCreated<GeoPosition>(50);
            if (items.Count == 0)
                return false;
            log.Trace($"SAC SendPositions {items.Count}");
            var result = await api.SetPositions(items.Select(o => o.Item3).ToList(), cancel).ConfigureAwait(false);
            if (result.IsSuccess)
            {
                await SafeStorageService.RemoveStoredObjects(items.Select(o => o.Item1).ToList());
            }
            else
            {
                log.Trace($"SAC SendPositions failed cancelled:{result.IsCancelled}");
                await SafeStorageService.SetMultipleDateCreated(items.Select(o => o.Item1).ToList(), DateTimeOffset.Now.AddSeconds(30));
            }

            return true;
        }

        async Task<bool> SendJalvarexDevice(CancellationToken cancel)
        {
            // A returned id of 0 means nothing of this type is stored.
            var (id, device) = await SafeStorageService.GetLastCreated<JalvarexDevice>();
            if (id == 0)
                return false;
            log.Trace($"SAC SendJalvarexDevice {device.MacAddress}");

            var result = await api.SetJalvarexDevice(device, cancel).ConfigureAwait(false);
            if (result.IsSuccess)
            {
                await SafeStorageService.RemoveStoredObject(id);
            }
            else
            {
                log.Trace($"SAC SendJalvarexDevice failed cancelled:{result.IsCancelled}");
                await SafeStorageService.SetDateCreated(id, DateTimeOffset.Now.AddSeconds(120));
            }

            return true;
        }

        /// <summary>
        /// Ordinary speed samples are held back while their trip is still queued. Example: 100
        /// speeds are fetched, and 70 belong to trips still in storage; the remaining 30 are sent,
        /// capped at 50. If all 100 belong to queued trips, it returns false and the loop moves on.
        /// </summary>
        async Task<bool> SendMaybeSpeeds(CancellationToken cancel)
        {
            var items = await SafeStorageService.GetLastCreated<Speed>(100);
            if (items.Count == 0)
                return false;
            log.Trace($"SAC SendMaybeSpeeds count={items.Count}");

            var trips = await SafeStorageService.GetAll<Trip>();
            var notSentTripIds = trips.Select(t=>t.Item3.UniqueId).ToList();

            items = items.Where(o => !notSentTripIds.Contains(o.Item3.TripUniqueId)).Take(50).ToList();
            if (items.Count == 0)
                return false;

            var result = await api.SetSpeeds(items.Select(o => o.Item3).ToList(), cancel).ConfigureAwait(false);
            if (result.IsSuccess)
            {
                await SafeStorageService.RemoveStoredObjects(items.Select(o => o.Item1).ToList());
            }
            else
            {
                log.Trace($"SAC SendMaybeSpeeds failed cancelled:{result.IsCancelled}");
                await SafeStorageService.SetMultipleDateCreated(items.Select(o => o.Item1).ToList(), DateTimeOffset.Now.AddSeconds(240));
            }

            return true;
        }

        /// <summary>
        /// Wraps a Speed so crash speeds are stored as their own type, apart from ordinary speeds,
        /// and sent earlier (step 3 rather than 6) with a shorter retry delay.
        /// </summary>
        public class CrashSpeed
        {
            public Speed Speed { get; set; }
        }
        /// <summary>
        /// Same filtering as SendMaybeSpeeds, on the wrapped Speed's trip id. The unwrapped speeds
        /// go through the same SetSpeeds call, and failures are postponed by 120 seconds.
        /// </summary>
        async Task<bool> SendCrashSpeeds(CancellationToken cancel)
        {
            var items = await SafeStorageService.GetLastCreated<CrashSpeed>(100);
            if (items.Count == 0)
                return false;
            log.Trace($"SAC SendCrashSpeeds count={items.Count}");

            var trips = await SafeStorageService.GetAll<Trip>();
            var notSentTripIds = trips.Select(t => t.Item3.UniqueId).ToList();

            items = items.Where(o => !notSentTripIds.Contains(o.Item3.Speed.TripUniqueId)).Take(50).ToList();
            if (items.Count == 0)
                return false;

            var result = await api.SetSpeeds(items.Select(o => o.Item3.Speed).ToList(), cancel).ConfigureAwait(false);
            if (result.IsSuccess)
            {
                await SafeStorageService.RemoveStoredObjects(items.Select(o => o.Item1).ToList());
            }
            else
            {
                log.Trace($"SAC SendCrashSpeeds failed cancelled:{result.IsCancelled}");
                await SafeStorageService.SetMultipleDateCreated(items.Select(o => o.Item1).ToList(), DateTimeOffset.Now.AddSeconds(120));
            }

            return true;
        }

        /// <summary>
        /// Sends a single alert per call; the 5-second postponement on failure is the shortest of
        /// all kinds.
        /// </summary>
        async Task<bool> SendCrashAlerts(CancellationToken cancel)
        {
            var (id, crashAlert) = await SafeStorageService.GetLastCreated<CrashAlert>();
            if (id == 0)
                return false;
            log.Trace($"SAC SendCrashAlert {crashAlert.UniqueId}");

            var result = await api.SetCrashAlert(crashAlert, cancel).ConfigureAwait(false);
            if (result.IsSuccess)
            {
                await SafeStorageService.RemoveStoredObject(id);
            }
            else
            {
                log.Trace($"SAC SendCrashAlerts failed cancelled:{result.IsCancelled}");
                await SafeStorageService.SetDateCreated(id, DateTimeOffset.Now.AddSeconds(5));
            }

            return true;
        }

        /// <summary>
        /// Sends one trip per call and postpones a failed one by 10 seconds. Speeds for a trip are
        /// only sent once that trip is gone from storage.
        /// </summary>
        async Task<bool> SendTrips(CancellationToken cancel)
        {
            var (id, trip) = await SafeStorageService.GetLastCreated<Trip>();
            if (id == 0)
                return false;
            log.Trace($"SAC SendTrip {trip.UniqueId}");

            var result = await api.SetTrip(trip, cancel).ConfigureAwait(false);
            if (result.IsSuccess)
            {
                await SafeStorageService.RemoveStoredObject(id);
            }
            else
            {
                log.Trace($"SAC SendTrip failed cancelled:{result.IsCancelled}");
                await SafeStorageService.SetDateCreated(id, DateTimeOffset.Now.AddSeconds(10));
            }

            return true;
        }

        /// <summary>
        /// Sends one trip part per call; a failure is postponed by 20 seconds.
        /// </summary>
        async Task<bool> SendTripParts(CancellationToken cancel)
        {
            var (id, tripPart) = await SafeStorageService.GetLastCreated<TripPart>();
            if (id == 0)
                return false;
            log.Trace($"SAC SendTripPart {tripPart.UniqueId}");

            var result = await api.SetTripPart(tripPart, cancel).ConfigureAwait(false);
            if (result.IsSuccess)
            {
                await SafeStorageService.RemoveStoredObject(id);
            }
            else
            {
                log.Trace($"SAC SendTripPart failed cancelled:{result.IsCancelled}");
                await SafeStorageService.SetDateCreated(id, DateTimeOffset.Now.AddSeconds(20));
            }

            return true;
        }



    }
}
