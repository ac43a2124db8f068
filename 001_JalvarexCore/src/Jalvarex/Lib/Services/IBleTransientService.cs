using System;

namespace Jalvarex.Lib.Services
{
    /// <summary>
    /// Bluetooth scanning used while a screen is open (helmet list).
    /// </summary>
    public interface IBleTransientService
    {
        IObservable<BluetoothActivationStatus> AdapterStatus { get; }

        /// <summary>
        /// Callers that omit the argument get connectableOnly set to true.
        /// </summary>
        IObservable<BlePeripheralConnection> NearbyPeripherals(bool connectableOnly = true);
    }
}
