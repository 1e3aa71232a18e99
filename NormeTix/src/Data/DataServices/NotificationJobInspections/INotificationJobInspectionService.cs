/*
 * Declares notification queries and updates: mark one or all as read, fetch by a filter, fetch for
 * a list from a list of filters plus one separate filter, and count.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Models.Composite;

namespace NormeTix.Data.DataServices.NotificationJobInspections
{
    public interface INotificationJobInspectionService
    {
        Task MarkAsRead(int notificationID);
        Task MarkAllAsRead();
        Task<List<NotificationJobInspection>> GetNotifications(INotificationJobInspectionFilter filter);
        /// <summary>
        /// Takes a list of filters and one separate filter; the two parameters have different
        /// types.
        /// </summary>
        Task<List<NotificationJobInspection>> GetNotificationsForList(List<INotificationJobInspectionFilter> orFilters, INotificationJobInspectionFilter andFilter);
        Task<int> GetCount(INotificationJobInspectionFilter filter);
    }
}
