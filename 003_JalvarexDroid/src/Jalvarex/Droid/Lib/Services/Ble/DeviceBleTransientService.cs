/*
 * Exposes BleDeviceService as IBleTransientService on Android, adding no behaviour and only
 * forwarding the adapter manager and logger to the base constructor.
 */
using Android.Runtime;
using Jalvarex.Lib.Services;
using MvvmCross.Logging;

namespace Jalvarex.Droid.Lib.Services.Ble
{
    [Preserve]

    class DeviceBleTransientService : BleDeviceService, IBleTransientService
    {
        [Preserve]
        public DeviceBleTransientService(IBleAdapterManager bleManager, IMvxLog logger) : base(bleManager, logger)
        {
        }
    }
}
