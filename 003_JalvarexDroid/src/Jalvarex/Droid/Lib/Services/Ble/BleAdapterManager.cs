/*
 * Wraps the Android Bluetooth adapter. It reports whether BLE is present, publishes adapter on/off
 * changes, resolves devices from Guid ids, hands scanning to ScanHelper and shares connections per
 * device address. Adapter state comes from a system broadcast subscribed in the constructor and
 * flows into one ActionList that every AdapterState subscriber joins. Connections live in a
 * dictionary of TrackedPeripheral entries keyed by address, so all subscribers for one device
 * share one controller and one connection attempt. An entry is dropped when its last subscriber
 * leaves, and Dispose ends the broadcast subscription.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Valvonix.Toolbox;
using Android.Bluetooth;
using Android.Content;
using Android.App;
using MvvmCross;
using MvvmCross.Logging;
using Preserve = Android.Runtime.PreserveAttribute;
using Valvonix.Toolbox.Tools;
using Jalvarex.Lib;
using Jalvarex.Lib.Services;

namespace Jalvarex.Droid.Lib.Services.Ble
{
    [Preserve(AllMembers = true)]
    public class BleAdapterManager : IBleAdapterManager, IDisposable
    {
        readonly IMvxLog log;
        readonly BluetoothAdapter bluetoothAdapter;
        readonly IDisposable bluetoothAdapterStateChangedSubscription;
        /// <summary>
        /// Shared by every AdapterState observable; the broadcast handler fires On or Off into it.
        /// </summary>
        readonly ActionList<BluetoothActivationStatus> whenAdapterStateChangedActions = new ActionList<BluetoothActivationStatus>();
        readonly Context context;
        /// <summary>
        /// Stays null, like bluetoothAdapter, when the device lacks the BLE feature.
        /// </summary>
        ScanHelper scanHelper;
        /// <summary>
        /// One entry per device address, added on the first ConnectPeripheral and removed when its
        /// last subscriber unsubscribes.
        /// </summary>
        readonly Dictionary<string, TrackedPeripheral> trackedPeripherals = new Dictionary<string, TrackedPeripheral>();

        [Preserve]
        public BleAdapterManager(IMvxLog logger)
        {
            log = logger;
            context = Application.Context;

            // Gates all adapter access: without the feature the adapter stays null, and the
            // null-conditional reads below turn that into Off, Unsupported or a null device.
            HasBluetoothAdapter = context.PackageManager.HasSystemFeature("android.hardware.bluetooth_le");
            if (HasBluetoothAdapter)
            {
                var bluetoothManager = (BluetoothManager)context.GetSystemService(Context.BluetoothService);
                bluetoothAdapter = bluetoothManager.Adapter;
                scanHelper = new ScanHelper(bluetoothAdapter, log);
            }

            // Subscribed even when there is no adapter. The handler reads IsEnabled from the
            // adapter rather than the intent, so each broadcast reports whatever IsEnabled says at
            // that moment, and subscribers may get the same value more than once.
            bluetoothAdapterStateChangedSubscription = AndroidObservable.ObserveBroadcast(new IntentFilter(BluetoothAdapter.ActionStateChanged)).Subscribe(intent =>
            {
                log.Trace($"AdapterState changed intent received, IsEnabled:{bluetoothAdapter?.IsEnabled}");
                // Parsed as (IsEnabled ?? false) ? On : Off, so a missing adapter reports Off
                // here, never Unsupported.
                var state = bluetoothAdapter?.IsEnabled ?? false ? BluetoothActivationStatus.On : BluetoothActivationStatus.Off;
                whenAdapterStateChangedActions.Fire(state);
            }, null, true);
        }

        public bool HasBluetoothAdapter { get; }


        /// <summary>
        /// Reverses AddressToGuid, rebuilding the colon-separated address from the Guid; returns
        /// null when there is no adapter.
        /// </summary>
        public BluetoothDevice PeripheralFromId(Guid id)
        {
            var address = BleAndroidUtility.GuidToAddress(id);
            return bluetoothAdapter?.GetRemoteDevice(address);
        }

        /// <summary>
        /// Each read builds a new observable over the shared action list. On subscribe the caller
        /// first gets the current state (Unsupported with no adapter, else On or Off) and then
        /// every later broadcast.
        /// </summary>
        public Observable<BluetoothActivationStatus> AdapterState => new Observable<BluetoothActivationStatus>(action =>
                    {
                        return whenAdapterStateChangedActions.Add(action, null);
                    }, true)
                    .WhenSubscribed(action =>
                    {
                        log.Trace("AdapterState called subscribed, refreshing state");
                        action(bluetoothAdapter == null ? BluetoothActivationStatus.Unsupported : bluetoothAdapter?.IsEnabled ?? false ? BluetoothActivationStatus.On : BluetoothActivationStatus.Off);
                    });

        public Observable<Tuple<BluetoothDevice, int>> NearbyPeripherals(ParcelUuid[] serviceUuidsToScan)
        {
            return scanHelper.NearbyPeripherals(serviceUuidsToScan);
        }

        /// <summary>
        /// Subscribers receive (controller, NewState) on successful state changes and a
        /// GattException when a change reports a failing status. isReconnection only matters for
        /// the first subscriber of a new entry: when true, the handler is attached without calling
        /// ConnectAsync.
        /// </summary>
        public Observable<Tuple<PeripheralConnectionController, ProfileState>> ConnectPeripheral(BluetoothDevice peripheral, bool isReconnection = false)
        {
            var id = peripheral.Address; // address is the prefedred way to identify a peripheral (https://developer.android.com/reference/android/bluetooth/BluetoothDevice#getAddress())

            // Reusing the entry lets a second caller for the same address join the running
            // connection instead of opening another.
            if (!trackedPeripherals.TryGetValue(id, out var trackedPeripheral))
            {
                trackedPeripheral = new TrackedPeripheral()
                {
                    PeripheralConnection = new PeripheralConnectionController(peripheral, log),
                    Actions = new ActionList<Tuple<PeripheralConnectionController, ProfileState>>()
                };

                /********* on connection state chage (OnConnectionStateChange) is done here (ie, before handling subscription/action)
                * connection process:
                * 1) initial subscription => subscribe
                * 2) call bluetoothGatt.connect() which calls onConnectionStateChange => back to this code below
                * 3) notify subscriptor as regular callback are fired
                */
                trackedPeripheral.ConnectionStateChangeAction = (o, args) =>
                {
                    log.Trace($"trackedPeripheral.ConnectionStateChangeAction NewState:{args.NewState} Status:{args.Status} notifying {trackedPeripheral.Actions.Count} actions");
                    // A non-Success status goes to every subscriber's error action, and the new
                    // state is not delivered.
                    if (args.Status != GattStatus.Success)
                    {
                        trackedPeripheral.Actions.FireError(new GattException(args.Status));
                    }
                    else
                    {
                        trackedPeripheral.Actions.Fire(Tuple.Create(trackedPeripheral.PeripheralConnection, args.NewState));
                    }
                };

                trackedPeripherals.Add(id, trackedPeripheral);
            }

            return new Observable<Tuple<PeripheralConnectionController, ProfileState>>((action, onErrorAction) =>
            {
                // Add returns the remover; the Action returned below is this subscription's
                // unsubscribe handler.
                var removeAction = trackedPeripheral.Actions.Add(action, onErrorAction);

                return new Action(() =>
                {
                    log.Trace($"BleAdapterManager.ConnectPeripheral released for {peripheral.Name}");
                    removeAction();
                    // Once the last subscriber leaves, the handler is detached and the entry
                    // forgotten. The next ConnectPeripheral then builds a fresh controller with
                    // IsNewConnection true and connects again.
                    if (trackedPeripheral.Actions.Count == 0)
                    {
                        log.Trace($"BleAdapterManager.ConnectPeripheral(Remove) removing tracking for {peripheral.Name} as action.count=0");
                        trackedPeripheral.PeripheralConnection.ConnectionStateChange -= trackedPeripheral.ConnectionStateChangeAction;
                        trackedPeripherals.Remove(id);
                    }
                });
            }, true).AddWhenSubscribed(action =>
            {
                // Only the first subscription of an entry attaches the handler and starts the
                // connection; clearing the flag first makes later subscribers skip both.
                if (trackedPeripheral.IsNewConnection)
                {
                    trackedPeripheral.IsNewConnection = false;

                    // Attached before ConnectAsync so the first state change raised by the
                    // connection reaches the subscribers.
                    trackedPeripheral.PeripheralConnection.ConnectionStateChange += trackedPeripheral.ConnectionStateChangeAction;
                    if (!isReconnection)
                    {
                        log.Trace($"bleCentralManager.ConnectPeripheral: connecting as IsNewConnection and isReconnection=false. actions.Count={trackedPeripheral.Actions.Count}");
                        trackedPeripheral.PeripheralConnection.ConnectAsync(context);
                    }
                    else
                    {
                        log.Trace($"bleCentralManager.ConnectPeripheral: don't connect as IsNewConnection and isReconnection=true. actions.Count={trackedPeripheral.Actions.Count}");
                    }
                } else
                {
                    log.Trace($"bleCentralManager.ConnectPeripheral: don't connect again as IsNewConnection=false. actions.Count={trackedPeripheral.Actions.Count}");
                }
            });
        }


        public void Dispose()
        {
            bluetoothAdapterStateChangedSubscription?.Dispose();
        }


        /// <summary>
        /// Per-address bookkeeping: the controller, its subscribers, the handler attached to its
        /// ConnectionStateChange (kept so it can be detached) and whether the connection has been
        /// started.
        /// </summary>
        class TrackedPeripheral
        {
            public bool IsNewConnection { get; set; } = true;

            public PeripheralConnectionController PeripheralConnection { get; set; }

            public ActionList<Tuple<PeripheralConnectionController, ProfileState>> Actions { get; set; }

            public EventHandler<ConnectionStateChangeEventArgs> ConnectionStateChangeAction { get; set; }
        }


        /// <summary>
        /// Delivered through the subscribers' error actions; GattStatus lets handlers inspect the
        /// failing status.
        /// </summary>
        public class GattException : Exception
        {
            public GattStatus GattStatus { get; }
            public GattException(GattStatus gattStatus) : base($"GattException: {gattStatus.ToString()} ({gattStatus})")
            {
                GattStatus = gattStatus;
            }
        }
    }
}
