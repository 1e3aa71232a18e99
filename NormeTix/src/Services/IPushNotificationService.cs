/*
 * Notification contract: setup, an async unread check, and a settable flag for the alerts button.
 */
using System.Threading.Tasks;

namespace NormeTix.Services
{
    public interface IPushNotificationService
    {
        void SetupForNotifications();
        Task<bool> AreThereUnreadNotifications();
        bool HideGoToAlertsButton { get; set; }
    }
}
