/*
 * Lists how a Bluetooth device row is shown, based on whether the device is known, visible and
 * connectable.
 */
namespace Jalvarex.ViewModels.Home
{
    public enum BleDeviceItemStyle
    {
        Connected,
        KnownConnectable,
        KnownVisibleNonConnectable,
        KnownOffline,
        VisibleConnectable,
        VisibleNonConnectable,

    }
}
