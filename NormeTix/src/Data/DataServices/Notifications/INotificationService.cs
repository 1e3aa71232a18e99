/*
 * Declares notification access: a writable Notification repository and a mark-all-as-read
 * operation.
 */
using NormeTix.Data.Repository;
using NormeTix.Models;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace NormeTix.Data.DataServices.Notifications
{
    public interface INotificationService
    {
        IWritableRepositoryAsync<Notification> Repository { get; }

        Task MarkAllAsRead();
    }
}
