namespace Jalvarex.Lib.Services
{
    /// <summary>
    /// An action button shown on a local notification.
    /// </summary>
    public class NotificationActionOption
    {
    }
}
