/*
 * Answers Bluetooth requests with fixed values and no radio. Query streams are built by Now, which
 * hands one preset value to each subscriber as it subscribes: adapter on, one nearby helmet at
 * -50, battery 100. Crash subscribers are collected in crashDetectedActions, and SimulateCrash
 * fires them with null. The break-light and accelerometer streams never emit. Commands update the
 * objects passed in and complete at once.
 */
using System;
using System.Threading.Tasks;
using Jalvarex.ApiSharedPcl.Responses;
using Jalvarex.Lib.Services;
using Valvonix.Toolbox;
using Valvonix.Toolbox.Tools;

namespace Jalvarex.Droid.Lib.Services.Ble
{
    /// <summary>
    /// The helmet of a simulator, which has no Bluetooth: one helmet always nearby, connected when asked, full battery;
    /// a crash is detected when SimulateCrash is called.
    /// </summary>
    public class BleService : IBleService
    {
        /// <summary>
        /// Static, so every instance, BleTransientService included, reports this same object.
        /// Renaming a connection whose Peripheral is Helmet therefore changes the name that later
        /// scans report.
        /// </summary>
        static readonly BlePeripheral Helmet = new BlePeripheral { Name = "Jalvarex simulator", Id = new Guid("00000000-0000-0000-0000-c0ffee000001") };
        /// <summary>
        /// Per instance, so SimulateCrash reaches only the CrashDetected subscribers of the same
        /// instance.
        /// </summary>
        readonly ActionList<object> crashDetectedActions = new ActionList<object>();

        public bool OpenBluetoothAuthorizationSettings() => false;

        public bool OpenBluetoothActivationSettings() => false;

        public IObservable<BluetoothActivationStatus> AdapterStatus => Now(BluetoothActivationStatus.On);

        public IObservable<BlePeripheralConnection> NearbyPeripherals(bool connectableOnly = true) =>
            Now(new BlePeripheralConnection { Peripheral = Helmet, State = BluetoothPeripheralState.Disconnected, SignalStrength = -50 });

        /// <summary>
        /// Echoes the given peripheral in the Connected state; isReconnection has no effect.
        /// </summary>
        public IObservable<BlePeripheralConnection> ConnectPeripheral(BlePeripheral peripheral, bool isReconnection = false) =>
            Now(new BlePeripheralConnection
            {
                Peripheral = peripheral,
                State = BluetoothPeripheralState.Connected,
                HardwareInfo = new BleHardwareInfo { SerialNumber = "SIMULATOR", MacAddress = "C0:FF:EE:00:00:01", Manufacturer = "Jalvarex" }
            });

        public Task DisconnectPeripheral(BlePeripheralConnection peripheral)
        {
            peripheral.State = BluetoothPeripheralState.Disconnected;
            return Task.CompletedTask;
        }

        public Task SetJalvarexMode(BlePeripheralConnection blePeripheralConnection, JalvarexMode mode) => Task.CompletedTask;

        public Task<bool> SetJalvarexName(BlePeripheralConnection blePeripheralConnection, string name)
        {
            blePeripheralConnection.Peripheral.Name = name;
            return Task.FromResult(true);
        }

        public Task<bool> SwitchToDFU(BlePeripheralConnection blePeripheralConnection) => Task.FromResult(true);

        public IObservable<int> BatteryLevel => Now(100);

        public IObservable<object> CrashDetected => new Observable<object>(action => crashDetectedActions.Add(action));

        /// <summary>
        /// The subscribe function never calls action and returns an empty callback, so subscribers
        /// get no value.
        /// </summary>
        public IObservable<TimeSpan> BreakLightOn => new Observable<TimeSpan>(action => () => { });

        public IObservable<byte[]> AccDataReceived => new Observable<byte[]>(action => () => { });

        public FirmwareOptions FirmwareOptions { set { } }

        public void SimulateCrash() => crashDetectedActions.Fire(null);

        /// <summary>An observable giving the value to each subscriber when it subscribes.</summary>
        internal static Observable<T> Now<T>(T value) => new Observable<T>(action => () => { }).WhenSubscribed(action => action(value));
    }
}
