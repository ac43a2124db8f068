/*
 * Declares firmware update for the device at a MAC address, with progress reported as a stream of
 * statuses.
 */
using System;

namespace Jalvarex.Lib.Services
{
    public interface IBleDfuService
    {
        IObservable<FirmwareUpdateStatus> UpdateFirmware(IDfuFirmware firmware, string macAddress);
    }
}
