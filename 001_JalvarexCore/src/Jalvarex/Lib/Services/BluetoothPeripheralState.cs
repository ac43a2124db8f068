/*
 * Lists a peripheral's connection states. Initializing, Cancelled and NotifiedRetrying are aliases
 * that share values with HardwareInfoDiscovered, CancelConnection and
 * CancelConnectionAndDisconnect, so they compare equal to those members.
 */
namespace Jalvarex.Lib.Services
{
    public enum BluetoothPeripheralState
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting,
        HardwareInfoDiscovered,
        CancelConnection,
        CancelConnectionAndDisconnect,
        Initializing = HardwareInfoDiscovered,
        Cancelled = CancelConnection,
        NotifiedRetrying = CancelConnectionAndDisconnect
    }
}
