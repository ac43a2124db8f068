/*
 * Declares the app's Bluetooth LE access. Adapter state, nearby peripherals and connections are
 * exposed as observables, while commands sent to a connected peripheral are tasks. A
 * BlePeripheralConnection comes from NearbyPeripherals or ConnectPeripheral, and the mode, name,
 * DFU and disconnect calls take that connection. Device events such as battery level, crashes,
 * brake light and raw accelerometer bytes arrive on their own observable streams.
 */
using System;
using System.Threading.Tasks;
using Jalvarex.ApiSharedPcl.Responses;

namespace Jalvarex.Lib.Services
{
    public interface IBleService
    {
        bool OpenBluetoothAuthorizationSettings();

        bool OpenBluetoothActivationSettings();

        IObservable<BluetoothActivationStatus> AdapterStatus { get; }

        /// <summary>
        /// Defaults to listing only peripherals that accept connections; pass false to include the
        /// others.
        /// </summary>
        IObservable<BlePeripheralConnection> NearbyPeripherals(bool connectableOnly = true);

        IObservable<BlePeripheralConnection> ConnectPeripheral(BlePeripheral peripheral, bool isReconnection = false);

        Task DisconnectPeripheral(BlePeripheralConnection peripheral);

        Task SetJalvarexMode(BlePeripheralConnection blePeripheralConnection, JalvarexMode mode);

        Task<bool> SetJalvarexName(BlePeripheralConnection blePeripheralConnection, string name);

        Task<bool> SwitchToDFU(BlePeripheralConnection blePeripheralConnection);

        IObservable<int> BatteryLevel { get; }

        IObservable<object> CrashDetected { get; }

        IObservable<TimeSpan> BreakLightOn { get; }

        IObservable<byte[]> AccDataReceived { get; }

        /// <summary>
        /// Write-only, so implementations receive firmware options but callers cannot read them
        /// back through this interface.
        /// </summary>
        FirmwareOptions FirmwareOptions { set; }

        void SimulateCrash();
    }
}
