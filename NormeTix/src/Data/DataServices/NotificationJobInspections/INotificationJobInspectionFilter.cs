/*
 * Declares the criteria for querying notification, job and inspection entries. They cover status,
 * read state and not-null checks on linked IDs. They also cover activity type, active and inactive
 * action lists, a creation cutoff, a user, current-user and current-company conditions, inspection
 * type IDs and a suppress switch.
 */
using System.Collections.Generic;

namespace NormeTix.Data.DataServices.NotificationJobInspections
{
    public interface INotificationJobInspectionFilter
    {
        int? Status { get; set; }
        /// <summary>
        /// These nullable bools can hold null as well as true and false, unlike SuppressResults.
        /// </summary>
        bool? Read { get; set; }
        bool? JobIdNotNull { get; set; }
        bool? InspectionIdNotNull { get; set; }
        bool? EtsIdNotNull { get; set; }
        bool? HazardCodeNotNull { get; set; }
        int? ActivityType { get; set; }
        List<int> ActiveActions { get; set; }
        List<int> InactiveActions { get; set; }
        /// <summary>
        /// CreatedAfter is a long, not a DateTime.
        /// </summary>
        long? CreatedAfter { get; set; }
        int? SystemUserId { get; set; }
        bool? JobAssignedToCurrentUser { get; set; }
        bool? InspectionUserIsCurrentUser { get; set; }
        bool? JobAssignedToCurrentCompany { get; set; }
        bool? InspectionUserInCurrentCompany { get; set; }
        List<int> InspectionTypeIds { get; set; }
        /// <summary>
        /// A plain bool, so it is always either true or false.
        /// </summary>
        bool SuppressResults { get; set; }
    }
}
