/*
 * Lists Bluetooth adapter states; Unsupported is an alias with the same underlying value as
 * Unavailable.
 */
namespace Jalvarex.Lib.Services
{
    public enum BluetoothActivationStatus
    {
        Unknown,
        ShouldAskAuthorization,
        Unauthorized,
        Off,
        On,
        Unavailable,
        Unsupported = Unavailable
    }
}
