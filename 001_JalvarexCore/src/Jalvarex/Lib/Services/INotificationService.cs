/*
 * Declares notification handling: a permission request whose result can be null, posting local
 * notifications, and clearing them.
 */
using System.Threading.Tasks;

namespace Jalvarex.Lib.Services
{
    public interface INotificationService
    {
        Task<bool?> RequestAuthorization();

        /// <summary>
        /// Returns a string for the posted notification; the direct actions are a params array, so
        /// callers may pass none.
        /// </summary>
        string NotifyLocal(
            string title,
            string body,
            string link,
            NotificationSoundType notificationSoundType,
            params NotificationActionOption[] directActions);

        void ClearNotifications();
    }
}
