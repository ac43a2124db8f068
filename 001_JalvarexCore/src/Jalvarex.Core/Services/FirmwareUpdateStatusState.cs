namespace Jalvarex.Lib.Services
{
    public enum FirmwareUpdateStatusState
    {
        Discovering,
        Connecting,
        Initializing,
        Uploading,
        Succeeded,
        Failed,
        BadFirmware,
        Cancelled,
        Disconnected,
    }
}
