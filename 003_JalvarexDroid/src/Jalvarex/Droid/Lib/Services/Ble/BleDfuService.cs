using System;
using Jalvarex.Lib.Services;

namespace Jalvarex.Droid.Lib.Services.Ble
{
    /// <summary>
    /// The simulator's firmware update: the whole firmware is taken at once.
    /// </summary>
    public class BleDfuService : IBleDfuService
    {
        /// <summary>
        /// Each subscriber gets one Succeeded status at 100 percent as it subscribes; the firmware
        /// and address are never read.
        /// </summary>
        public IObservable<FirmwareUpdateStatus> UpdateFirmware(IDfuFirmware firmware, string macAddress) =>
            BleService.Now(new FirmwareUpdateStatus { State = FirmwareUpdateStatusState.Succeeded, PercentDone = 100 });
    }
}
