/*
 * Wraps a BLE adapter manager in a device service that scans for peripherals advertising one
 * service and connects to one of them. On connection it reads hardware info and battery level,
 * subscribes to two vendor characteristics and fans their notifications out to subscriber lists.
 * ConnectPeripheral drives the flow: on Connected it runs DiscoverJalvarexHardwareInfo, lets the
 * caller abort during an Initializing notification, then runs InitJalvarexCharacteristics, which
 * caches characteristics in instance fields. The later writes (mode, firmware options, name, DFU)
 * use those cached fields, so they fail until a connection has initialised and again after its
 * teardown clears them. Battery level is polled by a timer that runs only while the battery
 * observable has subscribers.
 */
namespace Jalvarex.Droid.Lib.Services.Ble
{
    using Android.Bluetooth;
    using Jalvarex.Lib.Services;
    using MvvmCross;
    using MvvmCross.Logging;
    using Valvonix.Toolbox;
    using Valvonix.Toolbox.Tools;
    using Android.OS;
    using Android.Content;
    using Jalvarex.ApiSharedPcl.Responses;
    using Java.Util;
    using Microsoft.AppCenter.Crashes;
    using MvvmCross.Platforms.Android;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Keeps the Xamarin linker from stripping this type.
    /// </summary>
    [Android.Runtime.Preserve]
    internal class BleDeviceService : Jalvarex.Lib.Services.IBleService
    {
        private readonly IMvxLog log;
        private readonly IBleAdapterManager bleManager;
        /// <summary>
        /// Scan filter for NearbyPeripherals: only peripherals that advertise this service are
        /// reported.
        /// </summary>
        private static readonly ParcelUuid BleJalvarexAdvertisedService = new ParcelUuid(BleAndroidUtility.ToUuid("1550").Uuid);
        /// <summary>
        /// The vendor service must be present on the peripheral, or hardware discovery returns null
        /// and the connection is dropped.
        /// </summary>
        private static readonly ComparableUuid BleJalvarexDeviceService = "B1651550-9379-CF1B-B299-58593A6A721D";
        /// <summary>
        /// Standard Bluetooth SIG Battery Service, which must be present for discovery to succeed.
        /// </summary>
        private static readonly ComparableUuid BleBatteryService = "180F";
        /// <summary>
        /// Standard Device Information Service, which must be present; only its firmware revision
        /// is read.
        /// </summary>
        private static readonly ComparableUuid BleDeviceInformationService = "180A";

        /// <summary>
        /// Two-way control channel: its notifications carry crash and brake-light events, and
        /// SendState writes mode and option commands to it.
        /// </summary>
        private static readonly ComparableUuid BleJalvarexCaracState = "B1651234-9379-CF1B-B299-58593A6A721D";
        /// <summary>
        /// Its notifications are forwarded raw to AccDataReceived subscribers.
        /// </summary>
        private static readonly ComparableUuid BleJalvarexCaracAcc = "B1651556-9379-CF1B-B299-58593A6A721D";
        private static readonly ComparableUuid BleJalvarexCaracDfu = "B1650001-9379-CF1B-B299-58593A6A721D";
        private static readonly ComparableUuid BleJalvarexCaracDeviceName = "B1654321-9379-CF1B-B299-58593A6A721D";

        
        /// <summary>
        /// Standard characteristic UUIDs: battery level and the Device Information strings for
        /// serial, firmware, hardware and manufacturer.
        /// </summary>
        private static readonly ComparableUuid BleCaracBatteryLevel = "2A19";
        private static readonly ComparableUuid BleCaracSerialNumber = "2A25";
        private static readonly ComparableUuid BleCaracFirmwareRevision = "2A26";
        private static readonly ComparableUuid BleCaracHardwareRevision = "2A27";
        private static readonly ComparableUuid BleCaracManufacturer = "2A29";
        /// <summary>
        /// Keyed by peripheral Id and filled only after a connection fully initialises;
        /// ConnectedPeripheral takes its first entry.
        /// </summary>
        private readonly Dictionary<Guid, BlePeripheralConnectionAndroid> connectedPeripherals = new Dictionary<Guid, BlePeripheralConnectionAndroid>();
        /// <summary>
        /// ActionList.Add returns a remover, and BatteryLevel keys the timer's lifetime off this
        /// list's Count.
        /// </summary>
        private readonly ActionList<int> batteryLevelChangedSubscribers = new ActionList<int>();
        /// <summary>
        /// Plain lists; the dispatch loops iterate a ToList copy, so a subscriber can unsubscribe
        /// while being called.
        /// </summary>
        private readonly List<Action<object>> crashDetectedSubscribers = new List<Action<object>>();
        private readonly List<Action<TimeSpan>> breakLightOnSubscribers = new List<Action<TimeSpan>>();
        private readonly List<Action<byte[]>> accDataSubscribers = new List<Action<byte[]>>();

        /// <summary>
        /// These subscriptions and characteristic fields belong to the service instance, not to a
        /// peripheral, and are overwritten by each initialised connection and cleared by its
        /// teardown.
        /// </summary>
        private IDisposable bleJalvarexCaracStateCharacSubscription;
        private IDisposable accCharacSubscription;
        private BluetoothGattCharacteristic bleJalvarexCaracStateCharac;
        private BluetoothGattCharacteristic bleCaracBatteryLevelCharac = null;
        private BluetoothGattCharacteristic bleCaracDeviceNameCharac = null;
        private BluetoothGattCharacteristic bleJalvarexCaracDfuCarac = null;
        /// <summary>
        /// Exists only while BatteryLevel has at least one subscriber.
        /// </summary>
        private Timer batteryTimer;
        /// <summary>
        /// If set before connecting, these options are written to the device at the end of
        /// InitJalvarexCharacteristics.
        /// </summary>
        public FirmwareOptions FirmwareOptions { get; set; }
        /// <summary>
        /// Null when nothing is connected, because FirstOrDefault on an empty dictionary yields a
        /// default pair with a null Value.
        /// </summary>
        public BlePeripheralConnection ConnectedPeripheral => connectedPeripherals.FirstOrDefault().Value;

        [Android.Runtime.Preserve]
        public BleDeviceService(IBleAdapterManager bleManager, IMvxLog logger)
        {
            this.log = logger;
            this.bleManager = bleManager;
        }

        /// <summary>
        /// There is no separate authorization screen here; this sends the same enable request.
        /// </summary>
        public bool OpenBluetoothAuthorizationSettings() => this.OpenBluetoothActivationSettings();

        /// <summary>
        /// Returns false when there is no adapter or the request could not be started; true only
        /// means the enable request was shown, not that Bluetooth is now on.
        /// </summary>
        public bool OpenBluetoothActivationSettings()
        {
            if (!this.bleManager.HasBluetoothAdapter)
                return false;

            var intent = new Intent(BluetoothAdapter.ActionRequestEnable);

            // The cast throws if the top activity does not implement IActivityWithCallback; the
            // catch below turns that into false.
            try
            {
                ((IActivityWithCallback)Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity)
                    .StartActivityForResult(intent);
            }
            catch (Exception ex)
            {
                this.log.Warn($"Can not open bluetooth settings: {ex.ToLongString()}");

                return false;
            }

            return true;
        }

        public IObservable<BluetoothActivationStatus> AdapterStatus => this.bleManager.AdapterState;

        /// <summary>
        /// Each scan result becomes a fresh Disconnected connection object whose Id is derived from
        /// the MAC address by AddressToGuid, the same Id ConnectPeripheral later passes to
        /// PeripheralFromId.
        /// </summary>
        public IObservable<BlePeripheralConnection> NearbyPeripherals(bool connectableOnly = true) => this
            .bleManager.NearbyPeripherals(new[] { BleJalvarexAdvertisedService })
            .Select(tuple => new BlePeripheralConnectionAndroid
            {
                Peripheral = new BlePeripheralAndroid
                {
                    Id = BleAndroidUtility.AddressToGuid(tuple.Item1.Address),
                    Name = tuple.Item1.Name,
                    Device = tuple.Item1,
                },
                State = BluetoothPeripheralState.Disconnected,
                SignalStrength = tuple.Item2,
            });


        /// <summary>
        /// Returns a cold observable: connecting starts on subscription, every state change is
        /// pushed to the subscriber, and disposing the subscription disconnects and clears the
        /// cached characteristics.
        /// </summary>
        public IObservable<BlePeripheralConnection> ConnectPeripheral(BlePeripheral blePeripheral, bool isReconnection = false)
        {
            var peripheral = this.bleManager.PeripheralFromId(blePeripheral.Id);
            if (peripheral == null)
            {
                this.log.Error($"ConnectPeripheral can not find peripheral id {blePeripheral.Id}");

                // Unknown Id: the observable errors as soon as it is subscribed and needs no
                // cleanup.
                return new Observable<BlePeripheralConnection>(
                    (action, onErrorAction) =>
                    {
                        onErrorAction(new Exception($"ConnectPeripheral can not find peripheral id {blePeripheral.Id}"));

                        return () => { };
                    });
            }

            return Observable<BlePeripheralConnection>.CreateAsync((action, onErrorAction) =>
            {
                var connectPeripheralObservable = this.bleManager.ConnectPeripheral(peripheral, isReconnection);

                // Each event from the adapter manager carries the controller and the new profile
                // state.
                connectPeripheralObservable.Subscribe(new LockingActionObserver<Tuple<PeripheralConnectionController, ProfileState>>(
                    async tuple =>
                    {
                        var peripheralConnectionController = tuple.Item1;
                        var id = peripheralConnectionController.Id;
                        var state = tuple.Item2;
                        this.log.Trace($"BleService.ConnectPeripheral event {state} for {peripheralConnectionController.Name}");
                        // Reuses the recorded connection object so hardware info persists across
                        // events; a new object is not stored until initialisation succeeds.
                        if (!this.connectedPeripherals.TryGetValue(id, out var peripheralConnection))
                        {
                            peripheralConnection = new BlePeripheralConnectionAndroid
                            {
                                PeripheralConnection = peripheralConnectionController,
                                Peripheral = blePeripheral
                            };
                        }

                        // The cast assumes the controller's state enum and
                        // BluetoothPeripheralState share numeric values.
                        peripheralConnection.State = (BluetoothPeripheralState)peripheralConnectionController.State;
                        // Signal strength is not measured on connection events, so it is fixed at
                        // -100.
                        peripheralConnection.SignalStrength = -100;

                        if (state == ProfileState.Connected)
                        {
                            this.log.Trace($"BleService.ConnectPeripheral starting DiscoverJalvarexHardwareInfo");
                            // Null means a required service or characteristic was missing or a
                            // read failed; the subscriber gets an error and the link is dropped.
                            var hardwareInfoAndBattery = await this.DiscoverJalvarexHardwareInfo(peripheralConnectionController);
                            if (hardwareInfoAndBattery == null)
                            {
                                this.log.Trace($"BleService.ConnectPeripheral DiscoverJalvarexHardwareInfo failed. Disconnecting.");

                                onErrorAction(new Exception("BleService.ConnectPeripheral DiscoverJalvarexHardwareInfo failed. Disconnecting."));
                                await peripheralConnectionController.Disconnect();
                                return;
                            }

                            peripheralConnection.HardwareInfo = hardwareInfoAndBattery.Item1;
                            peripheralConnection.LastBatteryLevel = hardwareInfoAndBattery.Item2;

                            // The subscriber sees Initializing first and may abort by setting
                            // State to Cancelled or NotifiedRetrying on the object it receives.
                            // Exceptions it throws are logged and the connection goes on.
                            var previousState = peripheralConnection.State;
                            peripheralConnection.State = BluetoothPeripheralState.Initializing;
                            this.log.Trace($"BleService.ConnectPeripheral notifying subscribers for {peripheralConnection.State}");
                            try
                            {
                                await action(peripheralConnection);
                            }
                            catch (Exception ex)
                            {
                                this.log.Error($"BleService.ConnectPeripheral action exception {ex.ToLongString()}");
                            }

                            // On either abort state, InitJalvarexCharacteristics is skipped and
                            // nothing is recorded. Only NotifiedRetrying actively disconnects;
                            // Cancelled just returns.
                            if (peripheralConnection.State == BluetoothPeripheralState.Cancelled || peripheralConnection.State == BluetoothPeripheralState.NotifiedRetrying)
                            {
                                this.log.Trace($"BleService.ConnectPeripheral action returned CancelConnection. Disconnecting.");
                                if (peripheralConnection.State == BluetoothPeripheralState.NotifiedRetrying)
                                    await peripheralConnectionController.Disconnect();

                                return;
                            }

                            // Restores the controller-derived state before the second
                            // notification.
                            peripheralConnection.State = previousState;

                            this.log.Trace($"BleService.ConnectPeripheral starting InitJalvarexCharacteristics");
                            if (await this.InitJalvarexCharacteristics(peripheralConnectionController))
                            {
                                // The peripheral counts as connected only from here; battery
                                // subscribers then get the level read during discovery.
                                this.connectedPeripherals[blePeripheral.Id] = peripheralConnection;

                                this.log.Trace($"BleService.ConnectPeripheral notifying subscribers for {peripheralConnection.State}");
                                await action(peripheralConnection);
                                this.batteryLevelChangedSubscribers.Fire(hardwareInfoAndBattery.Item2);
                            }
                            else
                            {
                                onErrorAction(new Exception("BleService.ConnectPeripheral InitJalvarexCharacteristics failed. Disconnecting."));
                                await peripheralConnectionController.Disconnect();
                            }
                        }
                        else if (state == ProfileState.Disconnected || state == ProfileState.Disconnecting)
                        {
                            // Disconnected and Disconnecting are handled alike: the entry is
                            // removed and the subscriber receives the state set above.
                            this.log.Trace($"BleService.ConnectPeripheral disconnecting/ted, notifying subscribers");

                            this.connectedPeripherals.Remove(blePeripheral.Id);
                            this.log.Trace($"BleService.ConnectPeripheral notifying subscribers for {peripheralConnection.State}");
                            await action(peripheralConnection);
                        }
                        else
                        {
                            this.log.Trace($"BleService.ConnectPeripheral event ignored");
                        }
                    }, 
                    
                    ex =>
                    {
                        this.log.Trace($"ConnectPeripheral observable exception {ex.Message}");
                        onErrorAction(ex);
                    }));

                // Teardown: the disconnect task is not awaited, so the remaining cleanup runs
                // immediately.
                return () =>
                {
                    this.log.Trace($"BleService.ConnectPeripheral released for {peripheral.Name}");
                    if (this.connectedPeripherals.TryGetValue(blePeripheral.Id, out var blePeripheralConnection))
                    {
                        this.log.Trace($"BleService.ConnectPeripheral Releasing {peripheral.Name}");
                        this.DisconnectPeripheral(blePeripheralConnection);
                        this.connectedPeripherals.Remove(blePeripheral.Id);
                    }

                    this.log.Trace("BleService.ConnectPeripheral disposing bleJalvarexCaracStateCharacSubscription");
                    // Since these fields are instance-wide, tearing down any connection stops
                    // notifications and clears the characteristics for the whole service.
                    this.bleJalvarexCaracStateCharacSubscription?.Dispose();
                    this.log.Trace("BleService.ConnectPeripheral disposing accCharacSubscription");
                    this.accCharacSubscription?.Dispose();
                    this.log.Trace("BleService.ConnectPeripheral disposing connectPeripheralObservable");
                    connectPeripheralObservable.Dispose();
                    // Nulling these makes SendState, SwitchToDFU and BatteryTimerCallback bail out
                    // until the next successful connection.
                    this.bleJalvarexCaracStateCharacSubscription = this.accCharacSubscription = connectPeripheralObservable = null;

                    this.log.Trace("BleService.ConnectPeripheral disposing bleJalvarexCaracStateCharac");
                    this.bleJalvarexCaracStateCharac?.Dispose();
                    this.log.Trace("BleService.ConnectPeripheral disposing bleCaracBatteryLevelCharac");
                    this.bleCaracBatteryLevelCharac?.Dispose();
                    this.log.Trace("BleService.ConnectPeripheral disposing bleJalvarexCaracDfuCarac");
                    this.bleJalvarexCaracDfuCarac?.Dispose();
                    this.bleJalvarexCaracStateCharac = this.bleCaracBatteryLevelCharac = this.bleJalvarexCaracDfuCarac = null;
                };
            }, true);
        }

        /// <summary>
        /// Returns a completed task when the argument is not an Android connection or has no
        /// controller.
        /// </summary>
        public Task DisconnectPeripheral(BlePeripheralConnection blePeripheral) => (blePeripheral as BlePeripheralConnectionAndroid)?.PeripheralConnection?.Disconnect() ?? Task.FromResult<object>(null);

        /// <summary>
        /// Needs all three services. It reads only the firmware revision and fills the other info
        /// fields with fixed values, then reads battery level and caches the DFU characteristic.
        /// Any missing piece, failed read or exception gives null, which ConnectPeripheral treats
        /// as failure.
        /// </summary>
        private async Task<Tuple<BleHardwareInfo, int>> DiscoverJalvarexHardwareInfo(PeripheralConnectionController peripheralController)
        {
            var services = await peripheralController.DiscoverServices(false);
            log.Trace($"DiscoverJalvarexHardwareInfo DiscoveredService ServicesCount:{services?.Count} error:{services == null}");
            if (services == null)
                return null;

            var deviceInformationService = services.FirstOrDefault(s => s.Uuid == BleDeviceInformationService);
            var bleBatteryService = services.FirstOrDefault(s => s.Uuid == BleBatteryService);
            var jalvarexService = services.FirstOrDefault(s => s.Uuid == BleJalvarexDeviceService);

            if (deviceInformationService == null || bleBatteryService == null || jalvarexService == null)
            {
                return null;
            }

            try
            {
                BluetoothGattCharacteristic charac;

                var hwInfo = new BleHardwareInfo
                {
                    MacAddress = peripheralController.Address
                };

                // Only characteristics whose UUID is in this list are read, each with a 5000
                // timeout passed to ReadValue; one failed read aborts discovery.
                var deviceInformationCharacUuids = new[]
                {
                    BleCaracFirmwareRevision,
                };

                foreach (var c in deviceInformationService.Characteristics.Where(c => deviceInformationCharacUuids.Any(c2 => c2 == c.Uuid)))
                {
                    charac = c;

                    if (! await peripheralController.ReadValue(charac, 5000))
                    {
                        this.log.Trace($"DiscoverJalvarexHardwareInfo peripheralController.ReadValue failed for charac {charac.Uuid}");
                        return null;
                    }

                    // The value is read from offset 0 as a string.
                    var str = charac.GetStringValue(0);
                    switch (charac.Uuid)
                    {
                        case var uuid when uuid == BleCaracSerialNumber:
                            hwInfo.SerialNumber = str;
                            break;
                        case var uuid when uuid == BleCaracFirmwareRevision:
                            hwInfo.FirmwareRevision = str;
                            break;
                        case var uuid when uuid == BleCaracHardwareRevision:
                            hwInfo.HardwareRevision = str;
                            break;
                        case var uuid when uuid == BleCaracManufacturer:
                            hwInfo.Manufacturer = str;
                            break;
                    }
                }

                // These fixed values overwrite anything the loop stored for these three fields.
                hwInfo.Manufacturer = "JALVAREX";
                hwInfo.HardwareRevision = "-";
                hwInfo.SerialNumber = "-";

                charac = bleBatteryService.Characteristics.FirstOrDefault(c => c.Uuid == BleCaracBatteryLevel);
                if (charac == null)
                {
                    this.log.Trace("DiscoverJalvarexHardwareInfo BleCaracBatteryLevel not found");
                    return null;
                }

                // Short pause between successive GATT operations.
                await Task.Delay(100);
                if (!await peripheralController.ReadValue(charac, 5000))
                {
                    this.log.Trace($"DiscoverJalvarexHardwareInfo BleCaracBatteryLevel ReadValue failed");
                    return null;
                }

                // Uint8 at offset 0 gives a level of 0 to 255.
                var batteryLevel = charac.GetIntValue(GattFormat.Uint8, 0);

                // The DFU characteristic may be null here; InitJalvarexCharacteristics looks it up
                // again and requires it.
                bleJalvarexCaracDfuCarac = jalvarexService.Characteristics.FirstOrDefault(c => c.Uuid == BleJalvarexCaracDfu);

                await Task.Delay(100);

                return Tuple.Create(hwInfo, batteryLevel);
            }
            catch (Exception e)
            {
                log.Error(() => e.ToLongString());

                return null;
            }
        }

        /// <summary>
        /// Flattens the characteristics of all discovered services and requires all five vendor and
        /// battery characteristics. If any is missing, it disposes the ones found, clears the
        /// fields and returns false. Otherwise it subscribes to the state and accelerometer
        /// notifications and writes the firmware options, and returns true even if those writes
        /// fail.
        /// </summary>
        private async Task<bool> InitJalvarexCharacteristics(PeripheralConnectionController connection)
        {
            var characs = connection.Services
                .SelectMany(service => service.Characteristics, (service, characteristic) => new { service, characteristic })
                .Where(a => a.characteristic != null)
                .Select(a => a.characteristic)
                .ToList();

            bleJalvarexCaracStateCharac = characs.FirstOrDefault(c => c.Uuid == BleJalvarexCaracState);
            var bleJalvarexCaracAccCarac = characs.FirstOrDefault(c => c.Uuid == BleJalvarexCaracAcc);
            this.bleCaracBatteryLevelCharac = characs.FirstOrDefault(c => c.Uuid == BleCaracBatteryLevel);
            this.bleJalvarexCaracDfuCarac = characs.FirstOrDefault(c => c.Uuid == BleJalvarexCaracDfu);
            this.bleCaracDeviceNameCharac = characs.FirstOrDefault(c => c.Uuid == BleJalvarexCaracDeviceName);

            if (bleJalvarexCaracStateCharac == null || bleJalvarexCaracAccCarac == null || this.bleCaracBatteryLevelCharac == null ||
                this.bleJalvarexCaracDfuCarac == null || this.bleCaracDeviceNameCharac == null)
            {
                this.log.Error($"InitJalvarexCharacteristics failed State:{this.bleJalvarexCaracStateCharac != null} acc:{bleJalvarexCaracAccCarac != null} battery:{this.bleCaracBatteryLevelCharac != null} dfu:{this.bleJalvarexCaracDfuCarac != null} name:{this.bleCaracDeviceNameCharac != null}");

                // The accelerometer characteristic is a local here, so it is disposed but has no
                // field to clear.
                this.bleJalvarexCaracStateCharac?.Dispose();
                bleJalvarexCaracAccCarac?.Dispose();
                this.bleCaracBatteryLevelCharac?.Dispose();
                this.bleJalvarexCaracDfuCarac?.Dispose();
                this.bleCaracDeviceNameCharac?.Dispose();

                this.bleJalvarexCaracStateCharac = this.bleCaracBatteryLevelCharac = this.bleJalvarexCaracDfuCarac = this.bleCaracDeviceNameCharac = null;

                return false;
            }

            // The first byte of a state notification is a PrivateJalvarexMode code, and codes with
            // no case are only logged. For BreakLightOn, bytes 1 and 2 form a big-endian count of
            // 100 ms units: 08 00 0A gives 10 × 100 = 1000 ms.
            this.bleJalvarexCaracStateCharacSubscription = connection.CharacteristicNotification(this.bleJalvarexCaracStateCharac)
                .Subscribe(characteristic =>
                {
                    var data = characteristic.GetValue();

                    if (data != null && data.Length >= 1)
                    {
                        this.log.Trace($"PeripheralOnUpdatedCharacterteristicValue JALVAREX_WRITE_CHARACTERISTIC_UUID data={data.Aggregate(new StringBuilder(), (sb, b) => sb.AppendFormat("{0:X2}", b), sb => sb.ToString())}");

                        switch ((PrivateJalvarexMode)data[0])
                        {
                            case PrivateJalvarexMode.Crashed:
                                foreach (var subscriber in this.crashDetectedSubscribers.ToList())
                                {
                                    subscriber(null);
                                }
                                break;

                            case PrivateJalvarexMode.BreakLightOn:
                                var timeOn = TimeSpan.FromMilliseconds((100 * (data[1] << 8 | data[2])));
                                foreach (var subscriber in this.breakLightOnSubscribers.ToList())
                                {
                                    subscriber(timeOn);
                                }
                                break;
                        }
                    }
                });

            // Accelerometer payloads are forwarded unchanged; a null value is only logged.
            this.accCharacSubscription = connection.CharacteristicNotification(bleJalvarexCaracAccCarac)
                .Subscribe(characteristic =>
                {
                    var data = characteristic.GetValue();

                    if (data != null)
                    {
                        foreach (var subscriber in this.accDataSubscribers.ToList())
                        {
                            subscriber(data);
                        }
                    }
                    else
                    {
                        this.log.Error("PeripheralOnUpdatedCharacterteristicValue JALVAREX_NOTIFY_CHARACTERISTIC_UUID received empty data");
                    }
                });

            // Runs after both subscriptions exist, so device replies on the state characteristic
            // are not missed.
            if (this.FirmwareOptions != null)
                await this.SetJalvarexFirmwareOptions(connection, this.FirmwareOptions);

            return true;
        }

        /// <summary>
        /// Each property read builds a new observable. The first subscriber starts the timer, with
        /// its first tick right away and then every 60000 ms, and removing the last subscriber
        /// disposes it.
        /// </summary>
        public IObservable<int> BatteryLevel => new Observable<int>(action =>
        {
            var remove = this.batteryLevelChangedSubscribers.Add(action);
            if (this.batteryLevelChangedSubscribers.Count == 1 && this.batteryTimer == null)
                this.batteryTimer = new Timer(this.BatteryTimerCallback, null, 0, 60000);

            return () =>
            {
                remove();
                if (this.batteryLevelChangedSubscribers.Count == 0 && this.batteryTimer != null)
                {
                    this.batteryTimer.Dispose();
                    this.batteryTimer = null;
                }
            };
        });

        /// <summary>
        /// Timer callback: reads the battery characteristic of the first connected peripheral and
        /// fires subscribers with its first byte. It skips when there is no characteristic, no
        /// peripheral, a failed read or a zero value.
        /// </summary>
        private async void BatteryTimerCallback(object state)
        {
            if (this.bleCaracBatteryLevelCharac == null)
                return;

            // With no connected peripheral the null chain falls back to false, so the callback
            // returns.
            if (! await ((this.ConnectedPeripheral as BlePeripheralConnectionAndroid)?.PeripheralConnection?.ReadValue(this.bleCaracBatteryLevelCharac, 5000) ?? Task.FromResult(false)))
                return;

            // An empty array yields 0, which the zero check below discards; a null array gives no
            // value at all.
            var v = this.bleCaracBatteryLevelCharac.GetValue()?.FirstOrDefault();
            if (v.HasValue)
            {
                var battery = (int) v.Value;
                if (battery != 0)
                    this.batteryLevelChangedSubscribers.Fire(battery);
            }
        }

        public IObservable<object> CrashDetected => new Observable<object>(action =>
        {
            this.crashDetectedSubscribers.Add(action);
            return () => this.crashDetectedSubscribers.Remove(action);
        });

        /// <summary>
        /// Notifies local crash subscribers first, then tells the device CrashTriggered; that write
        /// is not awaited and its result is ignored.
        /// </summary>
        public void SimulateCrash()
        {
            this.log.Trace($"Simulate carsh notifying {this.crashDetectedSubscribers.Count} subscriber(s)");
            foreach (var subscriber in this.crashDetectedSubscribers.ToList())
            {
                subscriber(null);
            }

            this.SetJalvarexMode(this.ConnectedPeripheral, JalvarexMode.CrashTriggered);
        }

        public IObservable<TimeSpan> BreakLightOn => new Observable<TimeSpan>(action =>
        {
            this.breakLightOnSubscribers.Add(action);
            return () => this.breakLightOnSubscribers.Remove(action);
        });

        public IObservable<byte[]> AccDataReceived => new Observable<byte[]>(action =>
        {
            this.accDataSubscribers.Add(action);
            return () => this.accDataSubscribers.Remove(action);
        });

        /// <summary>
        /// Sends a 3-byte command: the mode code followed by two zero bytes. A null connection
        /// makes SendState return false, while a connection of another subtype throws at the cast.
        /// </summary>
        public async Task SetJalvarexMode(BlePeripheralConnection blePeripheralConnection, JalvarexMode mode)
        {
            this.log.Trace($"setting jalvarex mode to {mode}");
            await this.SendState((BlePeripheralConnectionAndroid) blePeripheralConnection, new byte[] { (byte) mode, 0, 0 });
        }

        /// <summary>
        /// Three writes in order, each a code byte followed by a big-endian value. For example,
        /// Estimate1 = 70000 sends 13 00 01 11 70, and Inclination = 300 sends 15 01 2C. The write
        /// results are not checked.
        /// </summary>
        private async Task SetJalvarexFirmwareOptions(PeripheralConnectionController connection, FirmwareOptions options)
        {
            this.log.Trace($"setting jalvarex firmware options to {options.Estimate1} {options.Estimate2} {options.Inclination}°");
            await this.SendState(connection, new byte[] { (byte)PrivateJalvarexMode.Estimate1 }.Concat(this.ConvertInt32(options.Estimate1)).ToArray(), nameof(SetJalvarexFirmwareOptions));
            await this.SendState(connection, new byte[] { (byte)PrivateJalvarexMode.Estimate2 }.Concat(this.ConvertInt32(options.Estimate2)).ToArray(), nameof(SetJalvarexFirmwareOptions));
            await this.SendState(connection, new byte[] { (byte)PrivateJalvarexMode.InclinationThreshold }.Concat(this.ConvertInt16(options.Inclination)).ToArray(), nameof(SetJalvarexFirmwareOptions));
        }

        /// <summary>
        /// Big-endian low 16 bits; higher bits are dropped, so 70000 becomes 11 70 and -1 becomes
        /// FF FF.
        /// </summary>
        private byte[] ConvertInt16(int value)
        {
            return new byte[]
            {
                (byte)((value >> 8) & 0xFF),
                (byte)(value & 0xFF)
            };
        }

        /// <summary>
        /// Big-endian 4 bytes: 0x00011170 becomes 00 01 11 70.
        /// </summary>
        private byte[] ConvertInt32(uint value)
        {
            return new byte[]
            {
                (byte)((value >> 24) & 0xFF),
                (byte)((value >> 16) & 0xFF),
                (byte)((value >> 8) & 0xFF),
                (byte)(value & 0xFF)
            };
        }


        /// <summary>
        /// Cuts the trimmed name to 11 characters, then drops trailing characters until its UTF-8
        /// form fits in 11 bytes. For example, nine "é" (18 bytes) shrink one at a time to five (10
        /// bytes). Returns false for a blank name, no controller or no name characteristic;
        /// otherwise returns the write result.
        /// </summary>
        public async Task<bool> SetJalvarexName(BlePeripheralConnection blePeripheralConnection, string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return false;

            name = name.Trim();
            if (name.Length > 11)
                name = name.Substring(0, 11);

            while (Encoding.UTF8.GetBytes(name).Length > 11)
            {
                name = name.Substring(0, name.Length - 1);
            }

            var peripheralController = (blePeripheralConnection as BlePeripheralConnectionAndroid)?.PeripheralConnection;
            if(peripheralController == null)
                return false;

            if (this.bleCaracDeviceNameCharac == null)
            {
                this.log.Error($"{nameof(SetJalvarexName)} peripheral id {blePeripheralConnection.Peripheral.Id}: {nameof(this.bleCaracDeviceNameCharac)} is null while writing name:{name}");
                return false;
            }

            var nameBytes = Encoding.UTF8.GetBytes(name);
            
            // Enables notification before writing; its result is not checked.
            await peripheralController.EnableNotification(this.bleCaracDeviceNameCharac);

            this.bleCaracDeviceNameCharac.SetValue(nameBytes);
            return await peripheralController.WriteValue(this.bleCaracDeviceNameCharac, GattWriteType.Default);
        }

        /// <summary>
        /// Writes 0x01 to the DFU characteristic. A failed write is only logged, so the result is
        /// false only when there is no controller or no cached DFU characteristic.
        /// </summary>
        public async Task<bool> SwitchToDFU(BlePeripheralConnection blePeripheralConnection)
        {
            var peripheralController = (blePeripheralConnection as BlePeripheralConnectionAndroid)?.PeripheralConnection;
            if(peripheralController == null)
                return false;

            if (this.bleJalvarexCaracDfuCarac == null)
            {
                this.log.Error($"{nameof(this.SwitchToDFU)} peripheral id {blePeripheralConnection.Peripheral.Id}: {nameof(this.bleJalvarexCaracDfuCarac)} is null");
                return false;
            }

            await peripheralController.EnableNotification(this.bleJalvarexCaracDfuCarac);

            this.bleJalvarexCaracDfuCarac.SetValue(new byte[] { 0x01 });

            if (!await peripheralController.WriteValue(this.bleJalvarexCaracDfuCarac, GattWriteType.Default))
            {
                this.log.Warn($"{nameof(this.SwitchToDFU)} failed to WriteValue. Ignoring");
            }
            else
            {
                this.log.Info($"{nameof(this.SwitchToDFU)} succeeded");
            }

            return true;
        }

        /// <summary>
        /// Resolves the controller; returns false when there is none. CallerMemberName fills in the
        /// caller for the log lines.
        /// </summary>
        private Task<bool> SendState(BlePeripheralConnectionAndroid blePeripheral, byte[] data, [System.Runtime.CompilerServices.CallerMemberName] string caller = null)
        {
            var peripheralController = blePeripheral?.PeripheralConnection;
            if (peripheralController == null)
                return Task.FromResult(false);

            return this.SendState(peripheralController, data, caller);
        }

        /// <summary>
        /// Writes to the cached state characteristic. The data must hold at least one byte because
        /// data[0] is logged; every caller here passes a leading code byte.
        /// </summary>
        private async Task<bool> SendState(PeripheralConnectionController connection, byte[] data, [System.Runtime.CompilerServices.CallerMemberName] string caller = null)
        {
            if (this.bleJalvarexCaracStateCharac == null)
            {
                this.log.Error($"{nameof(SendState)} peripheral id {connection.Id}: {nameof(this.bleJalvarexCaracStateCharac)} is null");
                return false;
            }

            this.log.Trace($"Ble writing state called by {caller}: data0:{data[0]:X}");
            this.bleJalvarexCaracStateCharac.SetValue(data);
            var result = await connection.WriteValue(this.bleJalvarexCaracStateCharac, GattWriteType.Default);
            this.log.Trace($"Ble writed state {(result ? "SUCCEEDED" : "FAILED")} called by {caller}: data0:{data[0]:X}");

            return result;
        }

        /// <summary>
        /// Codes in the first byte of state-characteristic data: Crashed and BreakLightOn arrive in
        /// notifications, and Estimate1, Estimate2 and InclinationThreshold prefix option writes.
        /// </summary>
        private enum PrivateJalvarexMode : byte
        {
            Crashed = 7,
            BreakLightOn = 8,
            Dfu = 9,
            AccLevel = 10,
            Estimate1 = 0x13,
            Estimate2 = 0x14,
            InclinationThreshold = 0x15
        }
    }
}
