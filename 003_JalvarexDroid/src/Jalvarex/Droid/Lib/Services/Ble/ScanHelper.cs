/*
 * Wraps an Android BLE scanner behind an observable of discovered devices, each paired with a
 * signal strength. The first subscriber starts a filtered scan through Start, and the last one to
 * unsubscribe stops it through Stop, which also forgets the devices found so far. A later
 * subscriber first receives every device already found, with a signal value of 0. Scanner events
 * come in through a nested callback object, are deduplicated by device address, and are fired to
 * subscribers on the main thread, as are scan failures. The isScanning flag gates every callback,
 * so events that arrive after a stop or failure are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.OS;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Logging;
using Valvonix.Toolbox;
using Valvonix.Toolbox.Tools;

namespace Jalvarex.Droid.Lib.Services.Ble
{
    internal class ScanHelper : IDisposable
    {
        private readonly BluetoothAdapter bleAdapter;

        private readonly IMvxLog log;
        /// <summary>
        /// Devices found during the current scan, unique by address. It is cleared whenever a scan
        /// stops or fails, and replayed to each new subscriber.
        /// </summary>
        private readonly List<BluetoothDevice> discoveredPeripherals = new List<BluetoothDevice>();
        private readonly MyScanCallback scanCallback;

        /// <summary>
        /// Subscriber actions and their error handlers. The count decides when scanning starts
        /// (when it is 1 after a subscribe) and when it stops (when it reaches 0 after an
        /// unsubscribe).
        /// </summary>
        private readonly ActionList<Tuple<BluetoothDevice, int>> whenNearbyPeripheralDiscoveredActions =
            new ActionList<Tuple<BluetoothDevice, int>>();

        private readonly IMvxMainThreadAsyncDispatcher mainThread;
        /// <summary>
        /// Lets only one Start run at a time, so overlapping first subscriptions cannot call
        /// StartScan concurrently.
        /// </summary>
        private readonly SemaphoreSlim syncScan = new SemaphoreSlim(1);
        /// <summary>
        /// Set just before StartScan and cleared on stop or failure; every scanner callback checks
        /// it first.
        /// </summary>
        private bool isScanning;

        public ScanHelper(BluetoothAdapter bleAdapter, IMvxLog logger)
        {
            this.bleAdapter = bleAdapter;
            log = logger;
            mainThread = Mvx.Resolve<IMvxMainThreadAsyncDispatcher>();
            scanCallback = new MyScanCallback(this);
        }

        public bool IsScanning => isScanning;

        /// <summary>
        /// Returns the live list rather than a copy, so callers see additions and clears as they
        /// happen.
        /// </summary>
        public List<BluetoothDevice> DiscoveredPeripherals => discoveredPeripherals;

        public Observable<Tuple<BluetoothDevice, int>> NearbyPeripherals(ParcelUuid[] serviceUuidsToScan)
        {
            return new Observable<Tuple<BluetoothDevice, int>>((action, onErrorAction) =>
                    {
                        log.Trace($"NearbyPeripherals subscribed, having already {whenNearbyPeripheralDiscoveredActions.Count} subscribers");
                        // Registers the subscriber and keeps the returned remover for the
                        // unsubscribe handler below.
                        var remove = whenNearbyPeripheralDiscoveredActions.Add(action, onErrorAction);
                        // Unsubscribe handler: the scanner stops only once no subscriber remains,
                        // so the others keep receiving results.
                        return async () =>
                        {
                            remove();
                            if (whenNearbyPeripheralDiscoveredActions.Count == 0)
                            {
                                log.Trace($"NearbyPeripherals stopping discovery IsDiscovering:{bleAdapter?.IsDiscovering}");
                                await Stop(bleAdapter?.BluetoothLeScanner);
                            }
                        };
                    }, true)
                .WhenSubscribedAsync(async (action, onErrorAction) =>
                {
                    log.Trace($"NearbyPeripherals subscribed, notifying already discoveredPeripherals:{DiscoveredPeripherals.Count}");

                    // Replays from a snapshot copy because the list can change while the actions
                    // run. The signal slot is 0 because the original reading is not kept.
                    foreach (var device in DiscoveredPeripherals.ToList())
                    {
                        action(Tuple.Create(device, 0));
                        // If the subscriber left from inside its own callback, replay ends and no
                        // scan is started on its behalf.
                        if (!whenNearbyPeripheralDiscoveredActions.Contains(action))
                            return;
                    }

                    // first to subscribe, we need to start discovery first
                    if (whenNearbyPeripheralDiscoveredActions.Count == 1)
                    {
                        var bleScanner = bleAdapter?.BluetoothLeScanner;
                        log.Trace($"NearbyPeripherals starting discovery IsDiscovering:{bleAdapter?.IsDiscovering} scanner:{(bleScanner == null ? "null" : "non null")}");
                        if (bleScanner != null)
                        {
                            // One filter per service UUID. For example, two UUIDs give two
                            // filters, and Android reports a device that matches either of them.
                            var filters = serviceUuidsToScan.Select(uuid => new ScanFilter.Builder().SetServiceUuid(uuid).Build()).ToList();
                            await Start(bleScanner, filters);
                        }
                        else
                        {
                            // This error goes straight to this subscriber's handler, not through
                            // the main-thread dispatcher used for scan failures.
                            onErrorAction(new NullReferenceException(bleAdapter == null
                                ? "bluetoothAdapter is null"
                                : "bluetoothAdapter.BluetoothLeScanner is null"));
                        }
                    }
                });
        }

        /// <summary>
        /// Runs under the syncScan lock. It stops any running scan, flushes pending results, waits
        /// one second, and then calls StartScan unless every subscriber has left. When no settings
        /// are passed, it uses balanced mode, plus sticky matching on Android M and later.
        /// </summary>
        private async Task Start(BluetoothLeScanner bleScanner, List<ScanFilter> filters, ScanSettings settings = null)
        {
            log.Trace($"scanner Start isScanning:{isScanning}");
            // The finally block releases the semaphore even when StartScan throws or the early
            // return after the delay is taken.
            await syncScan.WaitAsync();

            try
            {
                if (isScanning) // in fact, just trying to be safe
                    await Stop(bleScanner);

                log.Trace("scanner flushing");
                bleScanner.FlushPendingScanResults(scanCallback);

                // One-second pause between the flush and the start of the new scan.
                await Task.Delay(1000);
                if (whenNearbyPeripheralDiscoveredActions.Count == 0) // the last subscriber left during the delay
                    return;

                // should be done just before Android.Bluetooth.LE.BluetoothLeScanner.StartScan (http://stackoverflow.com/questions/20442957/realize-scanning-in-bluetooth-4-0-on-android/22466958#comment-38068463)
                isScanning = true;

                if (settings == null)
                {
                    var b = new ScanSettings.Builder()
                        .SetScanMode(ScanMode.Balanced);
                    // only M because http://stackoverflow.com/questions/33856880/startscan-on-samsung-galaxy-s6-always-returns-scan-failed-out-of-hardware-resour)
                    if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
                        b.SetMatchMode(BluetoothScanMatchMode
                            .Sticky);
                    settings = b.Build();
                }

                log.Trace("scanner bleScanner.StartScan");
                try
                {
                    bleScanner.StartScan(filters, settings, scanCallback);
                }
                catch (Exception ex)
                {
                    // Resets the flag so callbacks stay ignored, then reports the exception to
                    // every subscriber on the main thread without awaiting the dispatch.
                    isScanning = false;
                    log.Error(ex, $"scanner bleScanner.StartScan exception mt:{!Thread.CurrentThread.IsBackground}");
                    mainThread.ExecuteOnMainThreadAsync(() => whenNearbyPeripheralDiscoveredActions.FireError(ex), false);
                }
            }
            finally
            {
                syncScan.Release();
            }
        }

        /// <summary>
        /// Does nothing unless a scan is running. Otherwise it clears the flag first so late
        /// callbacks are dropped, then stops and flushes the scanner, empties the device list and,
        /// by default, waits one second. Start calls it before restarting, the last unsubscribe
        /// calls it, and Dispose calls it without the wait.
        /// </summary>
        private async Task Stop(BluetoothLeScanner bleScanner, bool wait = true)
        {
            if (isScanning)
            {
                isScanning = false;

                if (bleScanner != null)
                {
                    try
                    {
                        bleScanner.StopScan(scanCallback);
                        bleScanner.FlushPendingScanResults(scanCallback);
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex, "NearbyPeripherals dispose crashed");
                        //ignore. As a safe measure, we always attempt to stop the scanner first. It may turns out that the scanner wasn't scanning anyway.
                    }
                }

                // After this, a subscriber to a restarted scan gets no replay of devices from the
                // previous scan.
                discoveredPeripherals.Clear();

                if (wait)
                    await Task.Delay(1000);
            }
        }

        /// <summary>
        /// Ignored when no scan is running. Otherwise it ends the scan state, forgets the devices
        /// found and reports a ScanFailureException carrying the code to every subscriber on the
        /// main thread.
        /// </summary>
        private void OnScanFailed(ScanFailure errorCode)
        {
            if (!isScanning)
                return;

            log.Warn($"Ble scan could not be started: code:{errorCode}");
            isScanning = false;
            discoveredPeripherals.Clear();
            mainThread.ExecuteOnMainThreadAsync(
                () => whenNearbyPeripheralDiscoveredActions.FireError(new ScanFailureException(errorCode)), false);
        }

        /// <summary>
        /// Drops callbacks that arrive after a stop and logs the result with its advertised
        /// services. It then adds and announces the device only if its address is new.
        /// </summary>
        private void OnScanResult(ScanCallbackType callbackType, ScanResult result)
        {
            if (!isScanning)
                return;
            var device = result.Device;
            log.Trace(
                $"ScanResult isScanning:{isScanning} name:{device.Name} rssi (dB):{result.Rssi} state:{device.BondState} id:{device.Address} servicesCount:{result.ScanRecord.ServiceUuids.Count}, notifying {whenNearbyPeripheralDiscoveredActions.Count} subscriber(s)");
            foreach (var su in result.ScanRecord.ServiceUuids)
                log.Trace($"ScanResult service:{su.Uuid}");

            if (!isScanning)
                return;
            // Uniqueness is by Address, so a device advertising repeatedly yields one entry and
            // one notification, carrying its first signal reading only.
            if (DiscoveredPeripherals.All(d => d.Address != device.Address))
            {
                DiscoveredPeripherals.Add(device);

                // The tuple captures the device and this result's signal value, and subscribers
                // are fired on the main thread without awaiting.
                Mvx.Resolve<IMvxMainThreadAsyncDispatcher>()
                    .ExecuteOnMainThreadAsync(() =>
                        whenNearbyPeripheralDiscoveredActions.Fire(Tuple.Create(device, result.Rssi)), false);
            }
        }

        /// <summary>
        /// Batched results are passed one by one through OnScanResult, so each gets the same gating
        /// and address deduplication.
        /// </summary>
        private void OnBatchScanResults(IList<ScanResult> results)
        {
            if (!isScanning)
                return;
            foreach (var scanResult in results)
                OnScanResult(ScanCallbackType.AllMatches, scanResult);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // With wait set to false, Stop has nothing to await, so it completes synchronously
                // before the callback object is disposed.
                Stop(bleAdapter?.BluetoothLeScanner, false).ConfigureAwait(false);
                scanCallback?.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Android scanner callback that forwards each event to the owning helper, which applies
        /// all the state checks.
        /// </summary>
        private class MyScanCallback : ScanCallback
        {
            private readonly ScanHelper helper;

            public MyScanCallback(ScanHelper helper)
            {
                this.helper = helper;
            }

            public override void OnScanFailed(ScanFailure errorCode)
            {
                helper.OnScanFailed(errorCode);
            }

            public override void OnScanResult(ScanCallbackType callbackType, ScanResult result)
            {
                helper.OnScanResult(callbackType, result);
            }

            public override void OnBatchScanResults(IList<ScanResult> results)
            {
                helper.OnBatchScanResults(results);
            }
        }
    }
}
