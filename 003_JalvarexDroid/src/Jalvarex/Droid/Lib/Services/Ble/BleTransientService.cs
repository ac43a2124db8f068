using Jalvarex.Lib.Services;

namespace Jalvarex.Droid.Lib.Services.Ble
{
    /// <summary>
    /// The simulator's helmet for a screen's own scan.
    /// </summary>
    public class BleTransientService : BleService, IBleTransientService
    {
    }
}
