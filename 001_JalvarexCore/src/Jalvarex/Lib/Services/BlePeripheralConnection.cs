/*
 * Holds the state of one Bluetooth LE peripheral connection, including its hardware details,
 * connection state and signal strength; the last error is read-only and the battery level is
 * write-only.
 */
namespace Jalvarex.Lib.Services
{
    public class BlePeripheralConnection
    {
        string lastError;

        public BlePeripheral Peripheral { get; set; }

        public BleHardwareInfo HardwareInfo { get; set; }

        public BluetoothPeripheralState State { get; set; }

        public float SignalStrength { get; set; }

        public string LastError => lastError;
        int lastBatteryLevel;
        public int LastBatteryLevel { set => lastBatteryLevel = value; }
    }
}
