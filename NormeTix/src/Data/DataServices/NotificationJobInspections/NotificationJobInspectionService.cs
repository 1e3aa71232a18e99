/*
 * Builds SQL text for notifications joined to their job or inspection and runs it through the
 * injected repository, returning matching rows or a count, or marking notifications read.
 * GetNotifications, GetNotificationsForList and GetCount each join GetBaseQuery, the conditions
 * from GetWhereClause and UserCompanyContractFilter, so every condition may use any alias the base
 * query joins. Filter values, App.UserID and App.CompanyID are formatted straight into the SQL
 * text. The repository is the only state kept; user and company are read from App each time a
 * query is built.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.Models;
using NormeTix.Models.Composite;

namespace NormeTix.Data.DataServices.NotificationJobInspections
{
    public class NotificationJobInspectionService : INotificationJobInspectionService
    {
        private readonly IWritableRepositoryAsync<NotificationJobInspection> _repository;

        /// <summary>
        /// Keeps a notification only when both the current user and the current company have an
        /// Active link to its contract. The contract comes from the Job, falling back to the
        /// Inspection, so a notification with neither never matches. App.UserID and App.CompanyID
        /// are read at each use, so a service built before login or kept across a switch of user
        /// filters for the current user.
        /// </summary>
        private string UserCompanyContractFilter =>
            $" exists (select SystemUserContract._id from SystemUserContract where SystemUserContract.SystemUserID={App.UserID} and SystemUserContract.Status={(int)DatabaseValue.Status.Active} and SystemUserContract.ContractID=ifNull(Job.ContractID, Inspection.ContractID))" +
            $" and exists (select CompanyContract._id from CompanyContract where CompanyContract.CompanyID={App.CompanyID} and CompanyContract.Status={(int)DatabaseValue.Status.Active} and CompanyContract.ContractID=ifNull(Job.ContractID, Inspection.ContractID))";

        /// <summary>
        /// The repository runs every statement this class builds; nothing else is set up.
        /// </summary>
        public NotificationJobInspectionService(IWritableRepositoryAsync<NotificationJobInspection> repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// When forCount is true only count(*) is selected, so GetCount shares the same joins and
        /// conditions as the row queries. The inner join on SystemUser drops any notification whose
        /// SystemUserID has no user row, while the left joins keep notifications that have no job
        /// or no inspection, leaving those columns null. The aliases JobAssignedUser,
        /// InspectionCreatedUser and InspectionAssignedUser are joined here only so GetWhereClause
        /// can test their CompanyID.
        /// </summary>
        private string GetBaseQuery(bool forCount)
        {
            // If the job's Response is Active and has a HazardResponseID, the row reports the
            // Hazard activity type and the colour and name of JobType.HazardJobTypeID; otherwise
            // it reports the job type's own values. Modified-user names come from the job's
            // modifier, falling back to the inspection's.
            return
                $@"select {(forCount ? "count(*)" : $@"Notification.*, Inspection.InspectionTypeID as InspectionTypeID, InspectionType.Name as InspectionTypeName, Inspection.UniqueID as InspectionUniqueID, Job.UniqueID as JobUniqueID,
                       ifNull(JobModifiedUser.FirstName, InspectionModifiedUser.FirstName) as ModifiedUserFirstName, ifNull(JobModifiedUser.LastName, InspectionModifiedUser.LastName) as ModifiedUserLastName,
                       SystemUser.FirstName as SystemUserFirstName, SystemUser.LastName as SystemUserLastName,
                       case when (Response.HazardResponseID is null) then JobType.ActivityType else {(int)DatabaseValue.ActivityType.Hazard} end as JobTypeActivityType,
                       case when (Response.HazardResponseID is null) then JobType.Colour else HazardJobType.Colour end as JobTypeColour,
                       case when (Response.HazardResponseID is null) then JobType.Name else HazardJobType.Name end as JobTypeName")}
                    from Notification
                    inner join SystemUser on Notification.SystemUserID=SystemUser._id 
                    left outer join Inspection on Notification.InspectionID = Inspection._id
                    left outer join InspectionType on Inspection.InspectionTypeID = InspectionType._id
                    left outer join Job on Notification.JobID = Job._id
                    left outer join Intervention on Job.InterventionID = Intervention._id
                    left outer join JobType on Intervention.JobTypeID = JobType._id
                    left outer join JobType HazardJobType on JobType.HazardJobTypeID = HazardJobType._id
                    left outer join Response on Job.ResponseID = Response._id and Response.Status={(int)DatabaseValue.Status.Active}
                    left outer join SystemUser JobAssignedUser on Job.AssignedUserID=JobAssignedUser._id
                    left outer join SystemUser JobModifiedUser on Job.ModifiedUserID=JobModifiedUser._id
                    left outer join SystemUser InspectionModifiedUser on Inspection.ModifiedUserID=InspectionModifiedUser._id
                    left outer join SystemUser InspectionCreatedUser on Inspection.CreatedUserId=InspectionCreatedUser._id
                    left outer join SystemUser InspectionAssignedUser on Inspection.AssignedUserId=InspectionAssignedUser._id ";
        }

        public async Task MarkAsRead(int notificationID)
        {
            // DateRead takes TimeUtility.UnixTimeLocal while Modified takes TimeUtility.UnixTime,
            // and the current App.UserID is recorded as the modifier.
            await _repository.ExecuteCommandAsync(
                $"update Notification set DateRead={TimeUtility.UnixTimeLocal}, Modified={TimeUtility.UnixTime}, ModifiedUserID={App.UserID} where _id = {notificationID}");
        }

        public async Task MarkAllAsRead()
        {
            // Updates every Notification row with a null DateRead, with no condition on user,
            // contract or status.
            await _repository.ExecuteCommandAsync(
                $"update Notification set DateRead={TimeUtility.UnixTimeLocal}, Modified={TimeUtility.UnixTime}, ModifiedUserID={App.UserID} where DateRead is null");
        }

        /// <summary>
        /// Unlike GetCount and GetNotificationsForList, this adds no Notification.Status condition
        /// and no ordering, so only the filter's Status limits the statuses returned.
        /// </summary>
        public async Task<List<NotificationJobInspection>> GetNotifications(INotificationJobInspectionFilter filter)
        {
            var whereClause = GetWhereClause(filter, false);

            // With an empty where clause the text becomes "where" followed straight by the
            // contract check, which stays valid; "and" is added only when there is a clause before
            // it.
            var sql = GetBaseQuery(false) + " where " + whereClause + " " +
                      (whereClause != "" ? "and" : "") + " " + UserCompanyContractFilter;

            return await _repository.ExecuteQuery(sql);
        }

        /// <summary>
        /// Returns active notifications matching any of orFilters and also all of andFilter, newest
        /// DateCreated first.
        /// </summary>
        public async Task<List<NotificationJobInspection>> GetNotificationsForList(
            List<INotificationJobInspectionFilter> orFilters, INotificationJobInspectionFilter andFilter)
        {
            var orFilterList = new List<string>();
            foreach (var filter in orFilters)
            {
                var filterClause = GetWhereClause(filter, false);
                // A filter with no conditions becomes "(1 = 1)" so that branch matches every row.
                // For example, one filter with Read = false and one empty filter give
                // "((Notification.DateRead is null) or (1 = 1))". SuppressResults in one filter
                // blocks only its own branch.
                orFilterList.Add("(" + (filterClause != "" ? filterClause : "1 = 1") + ")");
            }

            // With no or filters the clause stays empty and the query is limited only by the
            // contract check, andFilter and status.
            var orClause = orFilterList.Count > 0 ? "(" + string.Join(" or ", orFilterList) + ")" : "";

            // A null andFilter, or one giving no conditions, adds nothing.
            var andClause = andFilter != null ? GetWhereClause(andFilter, false) : "";
            if (!string.IsNullOrEmpty(andClause))
            {
                andClause = " and " + andClause;
            }

            var sql = $"{GetBaseQuery(false)} where {orClause} {(orClause != "" ? "and" : "")} {UserCompanyContractFilter}{andClause} and Notification.Status={(int)DatabaseValue.Status.Active} order by Notification.DateCreated desc";

            return await _repository.ExecuteQuery(sql);
        }

        /// <summary>
        /// Counts the rows that GetNotifications would return for the same filter, but only those
        /// with Active status.
        /// </summary>
        public async Task<int> GetCount(INotificationJobInspectionFilter filter)
        {
            var whereClause = GetWhereClause(filter, false);

            var sql = $"{GetBaseQuery(true)} where {whereClause} {(whereClause != "" ? "and" : "")} {UserCompanyContractFilter} and Notification.Status={(int)DatabaseValue.Status.Active}";

            return await _repository.ScalarAsync<int>(sql);
        }

        /// <summary>
        /// Joins each condition with "and"; callers here pass false because they write "where"
        /// themselves.
        /// </summary>
        private string GetWhereClause(INotificationJobInspectionFilter filter, bool addWhereKeyword = true)
        {
            var whereClauses = new List<string>();
            // Read and CreatedAfter are handled together: with Read = false and CreatedAfter =
            // 1000 the clause is "(Notification.DateRead is null or Notification.DateCreated >
            // 1000)", keeping unread rows plus any created after 1000, read or not.
            if (filter.Read != null && filter.CreatedAfter == null)
            {
                whereClauses.Add($"Notification.DateRead is {(filter.Read == true ? "not null" : "null")}");
            }
            else if (filter.Read != null && filter.CreatedAfter != null)
            {
                whereClauses.Add(
                    $"(Notification.DateRead is {(filter.Read == true ? "not null" : "null")} or Notification.DateCreated > {filter.CreatedAfter})");
            }
            else if (filter.Read == null && filter.CreatedAfter != null)
            {
                whereClauses.Add($"Notification.DateCreated > {filter.CreatedAfter}");
            }

            if (filter.JobIdNotNull != null)
            {
                whereClauses.Add($"Notification.JobId is {(filter.JobIdNotNull == true ? "not null" : "null")}");
            }

            if (filter.InspectionIdNotNull != null)
            {
                whereClauses.Add(
                    $"Notification.InspectionId is {(filter.InspectionIdNotNull == true ? "not null" : "null")}");
            }

            if (filter.EtsIdNotNull != null)
            {
                whereClauses.Add($"Notification.EtsId is {(filter.EtsIdNotNull == true ? "not null" : "null")}");
            }

            if (filter.HazardCodeNotNull != null)
            {
                whereClauses.Add(
                    $"Notification.HazardCode is {(filter.HazardCodeNotNull == true ? "not null" : "null")}");
            }

            if (filter.ActivityType != null)
            {
                whereClauses.Add($"Notification.ActivityType = {filter.ActivityType}");
            }

            if (filter.ActiveActions != null && filter.ActiveActions.Any())
            {
                // For ActiveActions [1, 4] this gives "Notification.Action & 1 > 0 and
                // Notification.Action & 4 > 0", so both bits must be set.
                whereClauses.Add(string.Join(" and ",
                    filter.ActiveActions.Select(action => $"Notification.Action & {action} > 0")));
            }

            if (filter.InactiveActions != null && filter.InactiveActions.Any())
            {
                whereClauses.Add(string.Join(" and ",
                    filter.InactiveActions.Select(action => $"Notification.Action & {action} = 0")));
            }

            if (filter.JobAssignedToCurrentUser != null)
            {
                // Notifications without a job always pass. A job whose AssignedUserID is null
                // fails for both true and false, since comparing null yields null.
                whereClauses.Add(
                    $"(Job._id is null or Job.AssignedUserID {(filter.JobAssignedToCurrentUser == true ? $"== {App.UserID}" : $"!= {App.UserID}")})");
            }

            if (filter.JobAssignedToCurrentCompany != null)
            {
                whereClauses.Add(
                    $"(Job._id is null or JobAssignedUser.CompanyID {(filter.JobAssignedToCurrentCompany == true ? $"== {App.CompanyID}" : $"!= {App.CompanyID}")})");
            }

            if (filter.InspectionUserIsCurrentUser != null)
            {
                // The same operand is applied to creator and assignee, so true keeps inspections
                // where either is the current user, and false keeps those where either is not.
                var operand = filter.InspectionUserIsCurrentUser == true
                    ? $"== {App.UserID}"
                    : $"!= {App.UserID}";
                whereClauses.Add(
                    $"(Inspection._id is null or Inspection.CreatedUserID {operand} or Inspection.AssignedUserID {operand})");
            }

            if (filter.InspectionUserInCurrentCompany != null)
            {
                var operand = filter.InspectionUserInCurrentCompany == true
                    ? $"== {App.CompanyID}"
                    : $"!= {App.CompanyID}";
                whereClauses.Add(
                    $"(Inspection._id is null or InspectionCreatedUser.CompanyID {operand} or InspectionAssignedUser.CompanyID {operand})");
            }

            // Inspection.InspectionTypeID is null when there is no inspection, so a type list
            // excludes job-only notifications.
            if (!filter.InspectionTypeIds.IsNullOrEmpty())
            {
                whereClauses.Add(
                    $"Inspection.InspectionTypeID in ({string.Join(",", filter.InspectionTypeIds)})");
            }

            if (filter.SystemUserId != null)
            {
                whereClauses.Add($"Notification.SystemUserID = {filter.SystemUserId}");
            }

            if (filter.Status != null)
            {
                whereClauses.Add($"Notification.Status = {filter.Status}");
            }

            if (filter.SuppressResults)
            {
                // Forces the joined clause to be false while every other condition is still built.
                whereClauses.Add($"1 = 0");
            }

            if (whereClauses.Count > 0)
            {
                return addWhereKeyword
                    ? "where " + string.Join(" and ", whereClauses)
                    : string.Join(" and ", whereClauses);
            }

            // An empty string, not "where", is returned so callers can test for "" before adding
            // "and".
            return string.Empty;
        }
    }
}
