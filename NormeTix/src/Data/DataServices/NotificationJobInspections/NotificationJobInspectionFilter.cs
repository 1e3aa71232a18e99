/*
 * Settable criteria for notification queries, which
 * NotificationJobInspectionService.GetWhereClause turns into SQL conditions; a null or empty
 * member adds no condition.
 */
using System.Collections.Generic;

namespace NormeTix.Data.DataServices.NotificationJobInspections
{
    public class NotificationJobInspectionFilter : INotificationJobInspectionFilter
    {
        public int? Status { get; set; }
        /// <summary>
        /// True keeps read notifications, false keeps unread ones; when CreatedAfter is also set,
        /// the two are joined with "or" instead of both being required.
        /// </summary>
        public bool? Read { get; set; }
        public bool? JobIdNotNull { get; set; }
        public bool? InspectionIdNotNull { get; set; }
        public bool? EtsIdNotNull { get; set; }
        public bool? HazardCodeNotNull { get; set; }
        public int? ActivityType { get; set; }
        /// <summary>
        /// Each listed value is a bit that must be set in Notification.Action; InactiveActions
        /// requires each listed bit to be clear.
        /// </summary>
        public List<int> ActiveActions { get; set; }
        public List<int> InactiveActions { get; set; }
        public long? CreatedAfter { get; set; }
        public int? SystemUserId { get; set; }
        public bool? JobAssignedToCurrentUser { get; set; }
        public bool? InspectionUserIsCurrentUser { get; set; }
        public bool? CapitalWorkAssignedToCurrentUser { get; set; }
        public bool? JobAssignedToCurrentCompany { get; set; }
        public bool? InspectionUserInCurrentCompany { get; set; }
        public bool? CapitalWorkAssignedToCurrentCompany { get; set; }
        public List<int> InspectionTypeIds { get; set; }
        /// <summary>
        /// When true, the service adds "1 = 0", so this filter matches nothing.
        /// </summary>
        public bool SuppressResults { get; set; }
    }
}
