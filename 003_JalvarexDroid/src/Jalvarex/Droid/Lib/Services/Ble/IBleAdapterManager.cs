using System;
using Android.Bluetooth;
using Android.OS;
using Jalvarex.Lib.Services;
using Valvonix.Toolbox;

namespace Jalvarex.Droid.Lib.Services.Ble
{
    public interface IBleAdapterManager : IDisposable
    {
        bool HasBluetoothAdapter { get; }
        /// <summary>
        /// Observable Sequence of bluetooth adapter status (eg: WasUnauthorized, PoweredOff, PoweredOn)
        /// </summary>
        Observable<BluetoothActivationStatus> AdapterState { get; }
        /// <summary>
        /// Discover any peripheral from an id
        /// </summary>
        BluetoothDevice PeripheralFromId(Guid id);
        /// <summary>
        /// Observable sequence (not a look-through version of) of BluetoothDevice each time one is discovered.
        /// </summary>
        Observable<Tuple<BluetoothDevice, int>> NearbyPeripherals(ParcelUuid[] serviceUuidsToScan);
        
        /// <summary>
        /// Observable sequence of _all_ connection attempt and disconnects for given PeripheralWrapper.
        /// </summary>
        Observable<Tuple<PeripheralConnectionController, ProfileState>> ConnectPeripheral(BluetoothDevice peripheral, bool isReconnection = false);
    }
}
