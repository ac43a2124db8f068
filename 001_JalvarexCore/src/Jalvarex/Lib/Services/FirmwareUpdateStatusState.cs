/*
 * Lists firmware update progress states. Each alias has the same value as its target: Failure and
 * Error equal Failed, Success equals Succeeded, Scanning equals Discovering, Connected equals
 * Initializing, and ConnectionFailed equals Disconnected.
 */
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
        Failure = Failed,
        Error = Failed,
        Success = Succeeded,
        Scanning = Discovering,
        Connected = Initializing,
        ConnectionFailed = Disconnected,
    }
}
