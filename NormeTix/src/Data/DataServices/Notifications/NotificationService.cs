/*
 * Marks notifications read through the injected repository with the same SQL update as
 * NotificationJobInspectionService.MarkAllAsRead.
 */
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Extras;
using NormeTix.Models;

namespace NormeTix.Data.DataServices.Notifications
{
    public class NotificationService : INotificationService
    {
        public IWritableRepositoryAsync<Notification> Repository { get; private set; }

        public NotificationService(IWritableRepositoryAsync<Notification> repository)
        {
            Repository = repository;
        }

        /// <summary>
        /// Stamps every row whose DateRead is null with local time as DateRead and
        /// TimeUtility.UnixTime as Modified, whoever the notification belongs to.
        /// </summary>
        public async Task MarkAllAsRead()
        {
            await Repository.ExecuteCommandAsync(
                $"update Notification set DateRead={TimeUtility.UnixTimeLocal}, Modified={TimeUtility.UnixTime}, ModifiedUserID={App.UserID} where DateRead is null");
        }
    }
}
