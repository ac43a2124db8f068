/*
 * Lists notification sounds; EmergencyLoud has the same value as Alert.
 */
namespace Jalvarex.Lib.Services
{
    public enum NotificationSoundType
    {
       None,
        Default,
        Alert,
        LowBattery,
        EmergencyLoud = Alert,
    }
}
