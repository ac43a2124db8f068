/*
 * Holds the progress percentage and current state of a firmware update.
 */
using Jalvarex.Lib.Services;

namespace Jalvarex.Lib.Services
{
    public class FirmwareUpdateStatus
    {
        public int PercentDone { get; set; }

        public FirmwareUpdateStatusState State { get; set; }
    }
}
