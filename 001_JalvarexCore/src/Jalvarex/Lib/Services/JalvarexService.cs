/*
 * Keeps one Bluetooth LE device connected. It watches the adapter status, scans nearby peripherals
 * once the adapter is on, and connects automatically to a remembered device; when none is
 * remembered, it asks the user whether to connect to the first one seen. Connection updates flow
 * through OnJalvarexConnectionChanged, which stops the scan while connecting, runs a firmware
 * check once hardware info is discovered, publishes the connected state, and on any other state
 * clears the connection and may restart the scan. The adapter, scan and connection subscriptions
 * are fields shared by these paths: while a connection subscription exists, the scan skips every
 * peripheral it reports, and the scan-enabled flag gates automatic scanning. StartBleDetection
 * begins the whole cycle and Dispose releases the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Jalvarex.Lib.Models;
using Jalvarex.Lib.Resources;
using Jalvarex.ViewModels;
using Jalvarex.ViewModels.Home;
using MvvmCross;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using Valvonix.MvvmCross.UserInteraction;
using Valvonix.Toolbox;
using Valvonix.Toolbox.Tools;

namespace Jalvarex.Lib.Services
{
    public sealed class JalvarexService : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Peripheral ids the scan must not auto-connect to; kept only in memory, so the list is
        /// empty again for each new instance.
        /// </summary>
        private readonly List<Guid> ignoreDevices = new List<Guid>();
        private readonly MainDbContext db;
        private readonly IBleService bleService;
        private readonly IMvxLog log;
        private readonly IMvxMessenger messenger;

        private readonly IDisposable deviceShutdownRequestSubscription;
        /// <summary>
        /// Its token is passed to the firmware check; the connection error handler cancels it, and
        /// it is replaced with a fresh source when a new connection attempt starts.
        /// </summary>
        private CancellationTokenSource cancelConnectionSource = new CancellationTokenSource();
        private IDisposable bleAdapterStatusSubscription;
        private IDisposable blePeripheralDetectionSubscription;
        private IDisposable blePeripheralConnectionSubscription;

        /// <summary>
        /// In-memory mirror of the BlePeripheral table, loaded in the constructor and updated
        /// together with the database by AddKnownDevice and RemoveKnownDevice.
        /// </summary>
        private readonly List<BlePeripheral> knownDevices;
        /// <summary>
        /// Cancels whichever Bluetooth confirm dialog is still open when the adapter status changes
        /// again.
        /// </summary>
        private CancellationTokenSource dismissBleConfirm;
        private BlePeripheralConnection currentConnection;
        private bool isJalvarexConnected;
        private bool isJalvarexScanEnabled = true;
        /// <summary>
        /// Last adapter status seen; a lost connection restarts the scan only when this is On.
        /// </summary>
        private BluetoothActivationStatus lastBleStatus;
        /// <summary>
        /// Created by DisconnectJalvarex and completed when OnJalvarexConnectionChanged handles the
        /// resulting disconnect state.
        /// </summary>
        private TaskCompletionSource<object> deviceDisconnectedTask;
        /// <summary>
        /// Set when a running scan is stopped; StartJalvarexScan resets it before subscribing and
        /// checks it afterwards.
        /// </summary>
        private bool shouldStopJalvarexScan;
        public IReadOnlyList<BlePeripheral> KnownDevices => knownDevices;
        public string JalvarexName => currentConnection?.Peripheral.Name;
        public BlePeripheralConnection CurrentConnection => currentConnection;
        public IObservable<byte[]> AccDataReceived => bleService.AccDataReceived;
        public IObservable<object> CrashDetected => bleService.CrashDetected;

        public bool IsJalvarexConnected
        {
            get => isJalvarexConnected;
            // Each assignment raises PropertyChanged and also publishes a
            // DeviceConnectionStateChanged message, even when the value is unchanged.
            private set
            {
                isJalvarexConnected = value;
                OnPropertyChanged();
                messenger.Publish(new MvxMessage<DeviceConnectionStateChanged>(this, new DeviceConnectionStateChanged(value)));
            }
        }
        public bool IsJalvarexScanEnabled
        {
            get => isJalvarexScanEnabled;
            // Disabling stops a running scan. Enabling starts one only when no scan is running and
            // no connection is in progress, so an active connection is never disturbed.
            set
            {
                if (isJalvarexScanEnabled == value)
                    return;

                isJalvarexScanEnabled = value;
                var started = blePeripheralDetectionSubscription != null;
                var connecting = blePeripheralConnectionSubscription != null;

                if (!value && started)
                {
                    StopJalvarexScan();
                }
                else if (value && !started && !connecting)
                {
                    StartJalvarexScan();
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each subscriber gets its own subscription to the service's battery stream; every reading
        /// is also stored on the current connection. Disposing the subscriber's handle
        /// unsubscribes.
        /// </summary>
        public IObservable<int> BatteryLevel => new Observable<int>(action =>
        {
            var subscription = bleService.BatteryLevel.Subscribe(percent =>
            {
                var connection = currentConnection;
                if (connection != null)
                    connection.LastBatteryLevel = percent;
                action(percent);
            });
            return subscription.Dispose;
        }, true);

        /// <summary>
        /// The On bit is compared first and sent as LightOn or LightOff. The remaining flags are
        /// then compared without On. If they differ, Error is sent when they equal exactly Warning,
        /// otherwise Charging. Nothing is sent while disconnected.
        /// </summary>
        public async Task SetJalvarexLightMode(LightMode oldLightMode, LightMode newLightMode)
        {
            if (CurrentConnection == null || !isJalvarexConnected)
                return;

            var oldOn = (oldLightMode & LightMode.On) != 0;
            var newOn = (newLightMode & LightMode.On) != 0;

            if (!oldOn && newOn)
                await bleService.SetJalvarexMode(CurrentConnection, JalvarexMode.LightOn);
            else if (oldOn && !newOn)
                await bleService.SetJalvarexMode(CurrentConnection, JalvarexMode.LightOff);

            // Clearing On from both values keeps an on/off toggle alone from also triggering a
            // mode change below.
            oldLightMode &= ~LightMode.On;
            newLightMode &= ~LightMode.On;

            if (oldLightMode != newLightMode)
                await bleService.SetJalvarexMode(CurrentConnection, newLightMode == LightMode.Warning ? JalvarexMode.Error : JalvarexMode.Charging);
        }

        public JalvarexService(IUserSession userSession, IBleService bleService, IMvxLog logger, IMvxMessenger messenger)
        {
            this.db = userSession.MainDbService.Db;
            this.bleService = bleService;
            this.log = logger;
            this.messenger = messenger;

            // Known devices are read once from the database; later changes go through
            // AddKnownDevice and RemoveKnownDevice.
            knownDevices = db.Table<BlePeripheral>().ToList();

            // The returned token is kept in a field so the message subscription stays active until
            // Dispose. On a shutdown request, a connected device is put to Sleep.
            deviceShutdownRequestSubscription = messenger.Subscribe<MvxMessage<DeviceShutdownRequest>>(async _ =>
            {
                if (isJalvarexConnected)
                {
                    await bleService.SetJalvarexMode(currentConnection, JalvarexMode.Sleep);
                }
            });
        }

        /// <summary>
        /// Stops listening to the adapter and stops the scan, but leaves an existing connection
        /// subscription alone.
        /// </summary>
        public void StopBleDetection()
        {
            bleAdapterStatusSubscription?.Dispose();
            bleAdapterStatusSubscription = null;

            StopJalvarexScan();
        }

        public void StartBleDetection()
        {
            log.Trace("StartBleDetection");
            // Every status change first cancels the confirm dialog opened for the previous status,
            // so only one dialog tracks the current state.
            bleAdapterStatusSubscription = bleService.AdapterStatus.Subscribe(async status =>
            {
                log.Trace($"bleService.AdapterStatus changed to {status}");
                lastBleStatus = status;
                dismissBleConfirm?.Cancel();
                dismissBleConfirm = new CancellationTokenSource();

                // Any state other than On drops the connection state, the scan and the connection
                // subscription before the user is prompted.
                if (status != BluetoothActivationStatus.On)
                {
                    IsJalvarexConnected = false;
                    StopJalvarexScan();
                    blePeripheralConnectionSubscription?.Dispose();
                    blePeripheralConnectionSubscription = null;
                }

                if (status == BluetoothActivationStatus.Unauthorized)
                {
                    if (await Mvx.Resolve<IUserInteraction>().Confirm(Texts.JalvarexService_BluetoothUnauthorized_Body,
                            Texts.JalvarexService_BluetoothUnauthorized_Title,
                            Texts.JalvarexService_BluetoothUnauthorized_OpenSettings, Texts.Cancel,
                            dismissBleConfirm.Token))
                    {
                        bleService.OpenBluetoothAuthorizationSettings();
                    }
                }
                else if (status == BluetoothActivationStatus.Off)
                {
                    if (await Mvx.Resolve<IUserInteraction>().Confirm(Texts.JalvarexService_BluetoothDisabled_Body,
                            Texts.JalvarexService_BluetoothDisabled_Title,
                            Texts.JalvarexService_BluetoothDisabled_OpenSettings, Texts.Cancel, dismissBleConfirm.Token))
                    {
                        bleService.OpenBluetoothActivationSettings();
                    }
                }
                else if (status == BluetoothActivationStatus.On)
                {
                    // Reached only for On, which is the only case where scanning resumes.
                    StartJalvarexScan();
                }
            });
        }

        /// <summary>
        /// Removes the device from the list and the database. By default it is also ignored for the
        /// rest of the session, so the scan does not reconnect it.
        /// </summary>
        public void ForgetJalvarex(Guid peripheralId, bool addToIgnoreList = true)
        {
            RemoveKnownDevice(peripheralId);
            if (addToIgnoreList && !ignoreDevices.Contains(peripheralId))
                ignoreDevices.Add(peripheralId);
        }

        public async Task DisconnectJalvarex()
        {
            if (currentConnection != null)
            {
                // Ignoring the id first keeps the scan from reconnecting automatically to the
                // device being disconnected.
                ignoreDevices.Add(currentConnection.Peripheral.Id);
                // The completion source is created before disconnecting so that the disconnect
                // state can complete it in OnJalvarexConnectionChanged; the method then waits
                // until that state has been handled.
                deviceDisconnectedTask = new TaskCompletionSource<object>();
                await bleService.DisconnectPeripheral(currentConnection);
                log.Trace("jalvarexService: bleService.DisconnectPeripheral awaiting disconnected");
                await deviceDisconnectedTask.Task;
                log.Trace("jalvarexService: bleService.DisconnectPeripheral disconnected done");
                deviceDisconnectedTask = null;
            }
        }

        /// <summary>
        /// Returns false when no device is connected; otherwise returns the result of the name
        /// change.
        /// </summary>
        public async Task<bool> RenameJalvarex(string newName)
        {
            var c = currentConnection;
            if (c == null)
                return false;
            return await bleService.SetJalvarexName(c, newName);
        }

        public async Task<bool> SwitchToDfu(BlePeripheralConnection blePeripheralConnection)
        {
            var ok = await bleService.SwitchToDFU(blePeripheralConnection);
            await Task.Delay(200); //wait to let internal observers react
            // Scanning is disabled through the property, so a running scan is stopped and no
            // automatic connection competes with the DFU switch.
            if (ok)
            {
                IsJalvarexScanEnabled = false;
            }
            return ok;
        }

        /// <summary>
        /// Manual connections are accepted only while automatic scanning is off. The device is
        /// removed from the ignore list and remembered, and any current device is fully
        /// disconnected before the new connection starts.
        /// </summary>
        public async Task ConnectJalvarex(BlePeripheralConnection blePeripheralConnection)
        {
            log.Trace($"ConnectJalvarex: manual connection to {blePeripheralConnection.Peripheral.Name}");
            if (isJalvarexScanEnabled)
            {
                return; //ignore requests during auto connection/update
            }
            ignoreDevices.RemoveAll(id => id == blePeripheralConnection.Peripheral.Id);
            AddKnownDevice(blePeripheralConnection.Peripheral);
            await DisconnectJalvarex();

            ConnectJalvarexPrivate(blePeripheralConnection);
        }

        /// <summary>
        /// Replaces any existing connection subscription. Each connection update goes to
        /// OnJalvarexConnectionChanged, and the second callback handles a failing connection
        /// stream.
        /// </summary>
        private void ConnectJalvarexPrivate(BlePeripheralConnection blePeripheralConnection)
        {
            if (blePeripheralConnectionSubscription != null)
            {
                log.Trace("ConnectJalvarexPrivate: blePeripheralConnectionSubscription is not null");
                blePeripheralConnectionSubscription.Dispose();
                blePeripheralConnectionSubscription = null;
            }
            blePeripheralConnectionSubscription = bleService
                    .ConnectPeripheral(blePeripheralConnection.Peripheral, false)
                    .Subscribe(new LockingActionObserver<BlePeripheralConnection>(OnJalvarexConnectionChanged,
                            async exception =>
                                {
                                    try
                                    {
                                        log.Trace($"ConnectJalvarexPrivate: disconnecting as exception occurred: {exception?.Message}");
                                        // Cancelling stops a firmware check that may still be
                                        // running with this token.
                                        cancelConnectionSource.Cancel();
                                        await bleService.DisconnectPeripheral(blePeripheralConnection);
                                        // When the device was marked connected, a Disconnected
                                        // state is pushed through the normal handler so that it
                                        // clears the connection and may restart scanning.
                                        // Otherwise the same cleanup is done here directly.
                                        if (isJalvarexConnected)
                                        {
                                            log.Trace("ConnectJalvarexPrivate: isJalvarexConnected true after disconnect");
                                            blePeripheralConnection.State = BluetoothPeripheralState.Disconnected;
                                            await OnJalvarexConnectionChanged(blePeripheralConnection);
                                        }
                                        else
                                        {
                                            log.Trace("ConnectJalvarexPrivate: disposing blePeripheralConnectionSubscription");
                                            blePeripheralConnectionSubscription?.Dispose();
                                            blePeripheralConnectionSubscription = null;
                                            IsJalvarexConnected = false;
                                            StartJalvarexScan();
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // Errors during this cleanup are only logged and never
                                        // reach the connection stream.
                                        log.Error("OnJalvarexConnectionError exception: " + e.ToLongString(true));
                                    }
                                }
                    ));
        }


        /// <summary>
        /// Adds the device only if no entry has the same Id, so the list and the table stay free of
        /// duplicates.
        /// </summary>
        private void AddKnownDevice(BlePeripheral device)
        {
            if (knownDevices.All(peripheral => peripheral.Id != device.Id))
            {
                knownDevices.Add(device);
                db.Insert(device, typeof(BlePeripheral));
            }
        }

        private void RemoveKnownDevice(Guid deviceId)
        {
            // When no entry matches, FirstOrDefault yields null and the Remove call changes
            // nothing; the database delete still runs by id.
            knownDevices.Remove(knownDevices.FirstOrDefault(d => d.Id == deviceId));
            db.Table<BlePeripheral>().Delete(d => d.Id == deviceId);
        }

        /// <summary>
        /// Does nothing while scanning is disabled. Each reported peripheral goes through these
        /// checks in order: a connection is already in progress, the id is ignored, the user is
        /// asked about pairing when no device is remembered, and then the device is connected only
        /// if it is known.
        /// </summary>
        private void StartJalvarexScan()
        {
            log.Trace($"StartJalvarexScan starting isJalvarexScanEnabled:{isJalvarexScanEnabled}");
            if (!isJalvarexScanEnabled)
                return;

            shouldStopJalvarexScan = false;
            blePeripheralDetectionSubscription = bleService
                    .NearbyPeripherals(true)
                    .Subscribe(new LockingActionObserver<BlePeripheralConnection>(async blePeripheralConnection =>
                                {
                                    log.Trace(
                                            $"StartJalvarexScan NearbyPeripheral: state changed detected: {blePeripheralConnection.Peripheral.Name} {blePeripheralConnection.Peripheral.Id} {blePeripheralConnection.SignalStrength} {blePeripheralConnection.State} {blePeripheralConnection.LastError}");
                                    // While a connection subscription exists, every peripheral
                                    // reported by the scan is skipped.
                                    if (blePeripheralConnectionSubscription != null)
                                    {
                                        log.Trace($"StartJalvarexScan NearbyPeripherals: blePeripheralConnectionSubscription!=null, ignoring device id {blePeripheralConnection.Peripheral.Id}");
                                        return;

                                    }

                                    if (ignoreDevices.Contains(blePeripheralConnection.Peripheral.Id))
                                    {
                                        log.Trace($"StartJalvarexScan NearbyPeripherals: ignoring device id {blePeripheralConnection.Peripheral.Id}");
                                        return;
                                    }

                                    // With no remembered device, the first peripheral that is not
                                    // ignored triggers a prompt. If the user declines, its id is
                                    // ignored for the session; if the user accepts, it becomes
                                    // known and connects below.
                                    if (KnownDevices.Count == 0)
                                    {
                                        log.Trace("StartJalvarexScan NearbyPeripherals: new device detected");
                                        if (!await Mvx.Resolve<IUserInteraction>().Confirm(Texts.ManageJalvarex_NewJalvarexText,
                                                blePeripheralConnection.Peripheral.Name, Texts.ManageJalvarex_Connect,
                                                Texts.ManageJalvarex_DontConnnect))
                                        {
                                            log.Trace("StartJalvarexScan NearbyPeripherals: new device ignored (setting name cancelled)");
                                            ignoreDevices.Add(blePeripheralConnection.Peripheral.Id);
                                            return;
                                        }
                                        AddKnownDevice(blePeripheralConnection.Peripheral);
                                    }


                                    // When a device is already remembered, unknown peripherals
                                    // fall through this check and nothing happens. For example,
                                    // with A known, a scan reporting B does nothing, while a scan
                                    // reporting A stops the scan and connects to A.
                                    if (KnownDevices.Any(peripheral => peripheral.Id == blePeripheralConnection.Peripheral.Id))
                                    {
                                        StopJalvarexScan();
                                        log.Trace("StartJalvarexScan NearbyPeripherals: automatic (re)connection to device");
                                        ConnectJalvarexPrivate(blePeripheralConnection);
                                    }
                                }
                                , null));

            // If a stop was recorded while Subscribe was running, the subscription just assigned
            // is disposed at once.
            if (shouldStopJalvarexScan)
            {
                StopJalvarexScan();
                shouldStopJalvarexScan = false;
            }
        }

        /// <summary>
        /// Returns the upgrader in every case. Its firmware options are copied to the BLE service
        /// only when they exist and the check was not cancelled.
        /// </summary>
        private async Task<JalvarexFirmwareUpgrader> CheckFirmware(BlePeripheralConnection blePeripheralConnection, CancellationToken cancel)
        {
            var upgrader = Mvx.IoCConstruct<JalvarexFirmwareUpgrader>();
            await upgrader.CheckFirmware(blePeripheralConnection, false, cancel);
            if (upgrader.FirmwareOptions != null && !cancel.IsCancellationRequested)
                bleService.FirmwareOptions = upgrader.FirmwareOptions;
            return upgrader;
        }

        private void StopJalvarexScan()
        {
            if (blePeripheralDetectionSubscription != null)
            {
                log.Trace("StopJalvarexScan disposing blePeripheralDetectionSubscription");
                // Recording the stop lets StartJalvarexScan detect a stop request that arrives
                // while it is subscribing.
                shouldStopJalvarexScan = true;
                blePeripheralDetectionSubscription?.Dispose();
                blePeripheralDetectionSubscription = null;
            }
        }

        private async Task OnJalvarexConnectionChanged(BlePeripheralConnection blePeripheralConnection)
        {
            log.Trace($"OnJalvarexConnectionChanged Ble device {blePeripheralConnection.Peripheral.Name} state:{blePeripheralConnection.State} signal:{blePeripheralConnection.SignalStrength}Db error:{blePeripheralConnection.LastError} id:{blePeripheralConnection.Peripheral.Id}");

            // Any active connection phase stops the scan. A token cancelled by an earlier error is
            // replaced so that the firmware check below is not cancelled from the start.
            if (blePeripheralConnection.State == BluetoothPeripheralState.HardwareInfoDiscovered ||
                blePeripheralConnection.State == BluetoothPeripheralState.Connecting ||
                blePeripheralConnection.State == BluetoothPeripheralState.Connected)
            {
                if (cancelConnectionSource.IsCancellationRequested)
                    cancelConnectionSource = new CancellationTokenSource();
                StopJalvarexScan();
            }

            if (blePeripheralConnection.State == BluetoothPeripheralState.HardwareInfoDiscovered)
            {
                var dialog = Mvx.Resolve<IUserInteraction>();
                var dismiss = new CancellationTokenSource();
                // The wait indicator stays up until the dismiss token is cancelled in the finally
                // block, including when the check throws.
                dialog.WaitIndicator(dismiss.Token, Texts.JalvarexService_CheckingFirwareVersion);
                try
                {
                    log.Trace("OnJalvarexConnectionChanged: checking firmware");
                    var firmwareUpgrader = await CheckFirmware(blePeripheralConnection, cancelConnectionSource.Token).ConfigureAwait(false);
                    // When an update will run, the connection is marked as cancelled and the scan
                    // flag is cleared through the field, which raises no PropertyChanged and
                    // starts or stops no scan. The completion callback sets the property again, so
                    // scanning can resume once the update finishes.
                    if (firmwareUpgrader.WillUpdateFirmware == true) // false and null means attempting to continue unsafe
                    {
                        log.Trace("OnJalvarexConnectionChanged: new device firmware updating (checkfirmware returned true)");

                        blePeripheralConnection.State = BluetoothPeripheralState.CancelConnection;
                        isJalvarexScanEnabled = false;
                        await firmwareUpgrader.UpdateFirmware(blePeripheralConnection, () => { IsJalvarexScanEnabled = true; });
                    }
                }
                finally
                {
                    dismiss.Cancel();
                }
                // After the check, a cancelled connection state drops the connection subscription,
                // which lets the scan react to peripherals again.
                if (blePeripheralConnectionSubscription != null 
                    && (blePeripheralConnection.State == BluetoothPeripheralState.CancelConnection ||
                    blePeripheralConnection.State == BluetoothPeripheralState.CancelConnectionAndDisconnect))
                {
                    log.Trace("OnJalvarexConnectionChanged: disposing STARTED blePeripheralConnectionSubscription");
                    blePeripheralConnectionSubscription.Dispose();
                    blePeripheralConnectionSubscription = null;
                    log.Trace("OnJalvarexConnectionChanged: disposed DONE blePeripheralConnectionSubscription");
                }
            }
            else if (blePeripheralConnection.State == BluetoothPeripheralState.Connected)
            {
                log.Trace($"OnJalvarexConnectionChanged Ble device2 {blePeripheralConnection.Peripheral.Name} state:{blePeripheralConnection.State} signal:{blePeripheralConnection.SignalStrength}Db error:{blePeripheralConnection.LastError} id:{blePeripheralConnection.Peripheral.Id}");

                // The connection is stored before the flag is raised, so listeners to the property
                // or the message already see CurrentConnection.
                currentConnection = blePeripheralConnection;
                IsJalvarexConnected = true;
            }
            else if (blePeripheralConnection.State != BluetoothPeripheralState.Connecting)
            {
                log.Trace($"OnJalvarexConnectionChanged state:{blePeripheralConnection.State} isJalvarexConnected:{isJalvarexConnected} blePeripheralConnectionSubscription:{(blePeripheralConnectionSubscription != null ? "non null" : "null")}");

                // False is published only on a real change, so repeated disconnect states do not
                // send repeated messages.
                if (isJalvarexConnected)
                    IsJalvarexConnected = false;

                currentConnection = null;
                blePeripheralConnectionSubscription?.Dispose();
                blePeripheralConnectionSubscription = null;
                // Releases a waiting DisconnectJalvarex. TrySetResult tolerates a source that has
                // already been completed.
                deviceDisconnectedTask?.TrySetResult(null);
                log.Trace($"JalvarexIsConnected received {blePeripheralConnection.State}, lastBleStatus={lastBleStatus}, isJalvarexScanEnabled={isJalvarexScanEnabled}");
                // The scan restarts after a 500 ms pause, and only while the adapter is on and
                // automatic scanning is enabled.
                if (lastBleStatus == BluetoothActivationStatus.On && isJalvarexScanEnabled)
                {
                    await Task.Delay(500);
                    StartJalvarexScan();
                }
            }
            else
            {
                log.Trace($"JalvarexIsConnected connection.State doing nothing {blePeripheralConnection.State} isJalvarexConnected:{isJalvarexConnected}");
            }
        }


        /// <summary>
        /// Releases the message and BLE subscriptions; the connection itself is not closed here.
        /// </summary>
        public void Dispose()
        {
            deviceShutdownRequestSubscription.Dispose();
            log.Trace("Disposing bleAdapterStatusSubscription");
            bleAdapterStatusSubscription?.Dispose();
            log.Trace("Disposing blePeripheralDetectionSubscription");
            blePeripheralDetectionSubscription?.Dispose();
            log.Trace("Disposing blePeripheralConnectionSubscription");
            blePeripheralConnectionSubscription?.Dispose();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setter of
        /// IsJalvarexConnected raises the event for "IsJalvarexConnected".
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// resets JALVAREX MCU, for debugging purpose only
        /// </summary>
        public void SimulateCrash()
        {
            // The connection check is the only guard here; the call itself is made without passing
            // the connection.
            if (CurrentConnection != null)
            {
                bleService.SimulateCrash();
            }
        }
    }
}
