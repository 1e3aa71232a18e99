/*
 * Builds and runs the raw SQL behind the combined job and capital works list, turning a
 * JobAndCapitalWorkFilter and a sort choice into one query. GetJobQuery and GetCapitalWorksQuery
 * each build either a row query or a count query for one source, and return an empty string when
 * the filter hides that source. GetListData unions the two row queries, then sorts and pages them,
 * while GetCount adds up the two counts. GetJob and GetCapitalWork reuse the same builders with a
 * filter narrowed to a single record, and GetJobLocations separately fetches asset location
 * geometry that overlaps given jobs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.Models;

namespace NormeTix.Data.DataServices.JobList
{
    public class JobForListService : IJobForListService
    {
        /// <summary>
        /// Serves list rows and counts for both jobs and capital works, because both queries map
        /// onto the same JobListItem columns.
        /// </summary>
        private readonly IReadableRepositoryAsync<JobListItem> _jobForListRepository;
        private readonly IReadableRepositoryAsync<JobLocation> _jobLocationRepository;

        /// <summary>
        /// Only GetJobLocations uses this, to record failures before returning null.
        /// </summary>
        private readonly ILogService _logService;

        public JobForListService(
            IReadableRepositoryAsync<JobListItem> jobForListRepository,
            IReadableRepositoryAsync<JobLocation> jobLocationRepository,
            ILogService logService)
        {
            _jobForListRepository = jobForListRepository;
            _jobLocationRepository = jobLocationRepository;
            _logService = logService;
        }

        /// <summary>
        /// Returns "" when jobs are hidden, which GetListData relies on to drop this half of the
        /// union. With forCount the select is a single count(distinct Job._id) and the trailing
        /// group by is left off, so the query gives one total instead of one row per job.
        /// </summary>
        private string GetJobQuery(JobAndCapitalWorkFilter filter, bool forCount)
        {
            if (!filter.ShowJobs)
            {
                return "";
            }

            // The column list, its order and its aliases must match the capital works select
            // column for column, because GetListData joins the two with union. Any column added
            // here needs a null or real value in the same position there. When a hazard response
            // is linked, the activity type is forced to Hazard and the colour and name come from
            // the hazard job type. The photo subqueries take the active photo with the highest
            // ImageType, then the newest. CompletedQuantity is null rather than zero when no
            // quantity timesheet item exists.
            var selectStatement = forCount ? "count(distinct Job._id)" : $@"Job._id as _id, Job._id as JobID, null as CapitalWorkID, Job.UniqueID as UniqueID, Job.ContractID, Contract.Name as ContractName, Contract.RegionID, Region.Name as RegionName, null as Name, Asset._id as AssetID, Asset.AssetTypeID, Asset.Name as AssetName, Asset.Code as AssetCode, 
                    ContractRoad.SectionName as AssetSectionName, 
                    AssetType.SpatialType as AssetSpatialType, Job.Priority as JobPriority, null as WorkTypeName, Job.CreatedDate as CreatedDate, Job.PlannedStart as PlannedStart, Job.DueDate as DueDate, Job.ApprovedDate as ApprovedDate, 
                    null as ActualStart, Job.CompletedDate as CompletedDate, 
                    Job.Modified as ModifiedDate, Job.AssignedUserID as AssignedUserID, (AssignedUser.FirstName || ' ' || AssignedUser.LastName) as AssignedUserName, AssignedCompany._id as AssignedCompanyID, 
                    AssignedCompany.Name as AssignedCompanyName, AssignedCompany.Abbreviation as AssignedCompanyAbbreviation, ActivityCategory.Code as ActivityCategoryCode, ActivityCategory.Name as ActivityCategoryName, Activity.Code as ActivityCode, Intervention._id as InterventionID, Intervention.Code as InterventionCode, Intervention.Name as InterventionName, Intervention.Usage as InterventionUsage, HazardResponse.HazardCode, Activity._id as ActivityID, 
                    case when (Response.HazardResponseID is null) then JobType.ActivityType else {(int) DatabaseValue.ActivityType.Hazard} end as JobTypeActivityType,
                    case when (Response.HazardResponseID is null) then JobType.Colour else HazardJobType.Colour end as JobTypeColour,
                    case when (Response.HazardResponseID is null) then JobType.Name else HazardJobType.Name end as JobTypeName,
                    Job.FutureWorks as FutureWorks, Job.Quantity as Quantity, Unit.Name as UnitName, 
                    Job.Carriageway as Carriageway, Job.ChainageFrom as ChainageFrom, Job.ChainageTo as ChainageTo, Point.Name as PointName, PointType.Code as PointTypeCode, Point.Forward as PointForward, Point.Reverse as PointReverse, Job.ETSID as JobEtsId, 
                    Job.GpsLat as JobGpsLat, Job.GpsLong as JobGpsLong, null as MarkerID,
                    exists (select ContractRoadForward._id from ContractRoad ContractRoadForward where ContractRoadForward.RoadID=Point.RoadID and ContractRoadForward.Status = {(int) DatabaseValue.Status.Active} and ContractRoadForward.ChainageFromForward is not null) as ContractRoadHasForward,
                    exists (select ContractRoadReverse._id from ContractRoad ContractRoadReverse where ContractRoadReverse.RoadID=Point.RoadID and ContractRoadReverse.Status = {(int) DatabaseValue.Status.Active} and ContractRoadReverse.ChainageFromReverse is not null) as ContractRoadHasReverse,
                    (select _id || FileExtension from Photo where SourceTableName='Job' and SourceTableID=Job._id and Status={(int) DatabaseValue.Status.Active} order by ImageType desc, Modified desc limit 1) as LatestPhotoFileName, 
                    (select ThumbnailURL from Photo where SourceTableName='Job' and SourceTableID=Job._id and Status={(int) DatabaseValue.Status.Active} order by ImageType desc, Modified desc limit 1) as ThumbnailURL, null as LocationWkb, Job.InspectionID as InspectionID,
                    ifNull(Intervention.MarkerText, Activity.MarkerText) as ActivityMarkerText, ifNull(Intervention.MarkerForeColour, Activity.MarkerForeColour) as ActivityMarkerForeColour, ifNull(Intervention.MarkerBackColour, Activity.MarkerBackColour) as ActivityMarkerBackColour, null as CapitalWorkBackColour,
                    (select sum(ifNull(TimesheetItem.Quantity, 0)) 
                        from TimesheetItem 
                        inner join Timesheet on TimesheetItem.TimesheetID = Timesheet._id 
                        inner join TimesheetType on TimesheetItem.TimesheetTypeID=TimesheetType._id
                        where Timesheet.Status={(int) DatabaseValue.Status.Active} and Timesheet.SourceTableName='Job' and Timesheet.SourceTableID=Job._id and TimesheetType.Type={(int) DatabaseValue.TimesheetTypeType.Quantity}) as CompletedQuantity,
                    (select exists(select TimesheetType._id from TimesheetType where Status={(int) DatabaseValue.Status.Active} and Type={(int) DatabaseValue.TimesheetTypeType.Quantity} and
                        (Display & {(int) DatabaseValue.TimesheetTypeDisplay.JobNotComplete} != 0 or Display & {(int) DatabaseValue.TimesheetTypeDisplay.JobNoConfirmation} != 0 or Display & {(int) DatabaseValue.TimesheetTypeDisplay.JobComplete} != 0)
                        and CompanyID=AssetType.CompanyID)) as TimesheetHasQuantity, Job.Completed, CurrentPlanner.FromDatetime as TeamPlannerStart, LatestComment.Comment, LatestComment.ActualModified as CommentDate, CommentCompany.Abbreviation as CommentCompany
                    {(filter.ContainerInspectionID != null ? ", CustomModuleLink.SortOrder ContainerSortOrder" : string.Empty)}";

            // Start of today as a Unix time, used so CurrentPlanner picks the earliest planner
            // entry that has not ended before today.
            long localTime = TimeUtility.UnixTimeFromDate(DateTime.Today.Date);

            // Inner joins drop jobs whose contract or region is not active, or whose intervention,
            // job type, activity or category is archived. The lookups are left joins, so a missing
            // user, point or unit only leaves nulls. Job.ParentJobID is null restricts the list to
            // top-level jobs. The correlated subqueries pick one row per job: the latest comment
            // by ActualModified, and the current planner entry. The group by keeps one row per job
            // when the filter's own joins multiply rows.
            return $@"select {selectStatement}
                                   from Job 
                                   inner join Contract on Job.ContractId = Contract._id and Contract.Status={(int) DatabaseValue.Status.Active} 
                                   inner join Region on Contract.RegionId = Region._id and Region.Status={(int) DatabaseValue.Status.Active} 
                                   inner join Asset on Job.AssetID=Asset._id
                                   inner join AssetType on Asset.AssetTypeID = AssetType._id
                                   left outer join Point on Job.PointID = Point._id and Point.Status={(int) DatabaseValue.Status.Active} 
                                   left outer join PointType on Point.PointTypeID = PointType._id and PointType.Status={(int) DatabaseValue.Status.Active}
                                   inner join Intervention on Job.InterventionID = Intervention._id and Intervention.Status<>{(int) DatabaseValue.Status.Archived}
                                   inner join JobType on Intervention.JobTypeID = JobType._id and JobType.Status<>{(int) DatabaseValue.Status.Archived}
                                   inner join Activity on Intervention.ActivityID = Activity._id and Activity.Status<>{(int) DatabaseValue.Status.Archived}
                                   inner join ActivityCategory on Activity.ActivityCategoryID = ActivityCategory._id and ActivityCategory.Status<>{(int) DatabaseValue.Status.Archived}
                                   left outer join JobType HazardJobType on JobType.HazardJobTypeID = HazardJobType._id and HazardJobType.Status<>{(int) DatabaseValue.Status.Archived}
                                   left outer join Unit on ifNull(Job.UnitID, Intervention.UnitID) = Unit._id and Unit.Status={(int) DatabaseValue.Status.Active}
                                   left outer join SystemUser CreatedUser on Job.CreatedUserId = CreatedUser._id and CreatedUser.Status={(int) DatabaseValue.Status.Active}
                                   left outer join SystemUser AssignedUser on Job.AssignedUserID = AssignedUser._id and AssignedUser.Status={(int) DatabaseValue.Status.Active}
                                   left outer join Company AssignedCompany on AssignedUser.CompanyId = AssignedCompany._id and AssignedCompany.Status={(int) DatabaseValue.Status.Active}
                                   left outer join Response on Job.ResponseID = Response._id and Response.Status={(int) DatabaseValue.Status.Active}
                                   left outer join HazardResponse on Response.HazardResponseID = HazardResponse._id and HazardResponse.Status={(int) DatabaseValue.Status.Active}
                                   left outer join ContractRoad on ContractRoad._id = Job.ContractRoadID
                                   left outer join Planner LastPlanner on LastPlanner._id = (select _id from Planner where SourceTableName = 'Job' and SourceTableID = Job._id order by Planner.ToDatetime desc limit 1)
                                   left outer join Planner CurrentPlanner on CurrentPlanner._id = (select _id from Planner where SourceTableName = 'Job' and SourceTableID = Job._id and Planner.ToDatetime >= {localTime} order by Planner.FromDatetime asc limit 1)
                                   left outer join JobComment LatestComment on LatestComment._id = (select _id from JobComment where JobComment.JobID = Job._id order by ActualModified desc limit 1)
                                   left outer join SystemUser CommentSystemUser on LatestComment.ModifiedUserID = CommentSystemUser._id
                                   left outer join Company CommentCompany on CommentSystemUser.CompanyID = CommentCompany._id
                                   {(filter.ContainerInspectionID != null ? $"left outer join CustomModuleLink on CustomModuleLink.SourceTableName = 'Job' and CustomModuleLink.SourceTableID = Job._id and CustomModuleLink.Status={(int) DatabaseValue.Status.Active}" : string.Empty)}
                                   {filter.BuildJobJoins()}
                                   where Job.Status={(int) DatabaseValue.Status.Active}
                                   and (AssignedUser._id is null or AssignedUser.Status={(int) DatabaseValue.Status.Active})
                                   and (Point._id is null or Point.Status={(int) DatabaseValue.Status.Active})
                                   and (ContractRoad._id is null or ContractRoad.Status <> {(int) DatabaseValue.Status.Archived})
                                   and {filter.BuildJobWhereClause()}
                                   and Job.ParentJobID is null 
                                   {(forCount ? "" : "group by Job._id")}";
        }

        /// <summary>
        /// Mirrors GetJobQuery for capital works, returning string.Empty when they are hidden.
        /// Nothing here adds a group by, so the row query depends on the filter's joins not
        /// duplicating rows, although GetListData's distinct and union still collapse exact
        /// duplicates.
        /// </summary>
        private string GetCapitalWorksQuery(JobAndCapitalWorkFilter filter, bool forCount)
        {
            if (!filter.ShowCapitalWorks)
            {
                return string.Empty;
            }

            string selectStatement;

            if (forCount)
            {
                selectStatement = "count(distinct CapitalWork._id)";
            }
            else
            {
                // Job-only columns are filled with null so the union lines up. Asset name and code
                // fall back to the road's, PlannedFinish stands in as DueDate, and Completed is 1
                // exactly when ActualFinish is set. The road-direction flags test the capital
                // work's road rather than a point's road.
                selectStatement =
                    $@"CapitalWork._id as _id, null as JobID, CapitalWork._id as CapitalWorkID, CapitalWork.UniqueID as UniqueID, CapitalWork.ContractID, Contract.Name as ContractName, Contract.RegionID, Region.Name as RegionName, CapitalWork.Name as Name, Asset._id as AssetID, Asset.AssetTypeID,
                                  ifNull(Asset.Name, Road.Name) as AssetName, ifNull(Asset.Code, Road.Code) as AssetCode, null as AssetSectionName, 
                                  null as AssetSpatialType, null as JobPriority, CapitalWorkType.Name as WorkTypeName, null as CreatedDate,
                                  CapitalWork.PlannedStart as PlannedStart, CapitalWork.PlannedFinish as DueDate, null as ApprovedDate, CapitalWork.ActualStart as ActualStart, CapitalWork.ActualFinish as CompletedDate, CapitalWork.Modified as ModifiedDate, 
                                  CapitalWork.SupervisorUserID as AssignedUserID, (SupervisorUser.FirstName || ' ' || SupervisorUser.LastName) as AssignedUserName, 
                                  SupervisorUser.CompanyID as AssignedCompanyID, SupervisorCompany.Name as AssignedCompanyName, SupervisorCompany.Abbreviation as AssignedCompanyAbbreviation, null as ActivityCategoryCode, null as ActivityCategoryName, null as ActivityCode, null as InterventionID, null as InterventionCode, null as InterventionName, null as InterventionUsage, null as HazardCode,
                                  null as ActivityID, null as JobTypeActivityType, null as JobTypeColour, null as JobTypeName,
                                  null as FutureWorks, CapitalWork.Area as Quantity, null as UnitName, CapitalWork.Carriageway as Carriageway, CapitalWork.FromTdi as ChainageFrom, CapitalWork.ToTdi as ChainageTo, null as PointName, null as PointTypeCode, null as PointForward, 
                                  null as PointReverse, null as JobEtsId, null as JobGpsLat, null as JobGpsLong, CapitalWork.MarkerID as MarkerID,
                                  exists (select ContractRoadForward._id from ContractRoad ContractRoadForward where ContractRoadForward.RoadID=Road._id and ContractRoadForward.Status = {(int) DatabaseValue.Status.Active} and ContractRoadForward.ChainageFromForward is not null) as ContractRoadHasForward,
                                  exists (select ContractRoadReverse._id from ContractRoad ContractRoadReverse where ContractRoadReverse.RoadID=Road._id and ContractRoadReverse.Status = {(int) DatabaseValue.Status.Active} and ContractRoadReverse.ChainageFromReverse is not null) as ContractRoadHasReverse,
                                  (select _id || FileExtension from Photo where SourceTableName='CapitalWork' and SourceTableID=CapitalWork._id and Status={(int) DatabaseValue.Status.Active} order by ImageType desc, Modified desc limit 1) as LatestPhotoFileName, 
                                  (select ThumbnailURL from Photo where SourceTableName='CapitalWork' and SourceTableID=CapitalWork._id and Status={(int) DatabaseValue.Status.Active} order by ImageType desc, Modified desc limit 1) as ThumbnailURL, 
                                  AsBinary(Location) as LocationWkb, null as InspectionID, null as ActivityMarkerText, null as ActivityMarkerForeColour, null as ActivityMarkerBackColour, ifNull(CapitalWork.BackgroundColour, CapitalWorkType.BackgroundColour) as CapitalWorkBackColour,
                                  null as CompletedQuantity, null as TimesheetHasQuantity, CASE WHEN CapitalWork.ActualFinish is null THEN 0 ELSE 1 END as Completed, null as TeamPlannerStart, null as Comment, null as CommentDate, null as CommentCompany
                                  {(filter.ContainerInspectionID != null ? ", CustomModuleLink.SortOrder ContainerSortOrder" : string.Empty)}";
            }

            // Every join here is a left join, so a capital work with no asset, road, supervisor or
            // contract still appears as long as it is active and passes the filter's where clause.
            return $@"select {selectStatement}
                              from CapitalWork 
                              left outer join Asset on CapitalWork.AssetID = Asset._id 
                              left outer join Road on CapitalWork.RoadID = Road._id and Road.Status={(int) DatabaseValue.Status.Active} 
                              left outer join SystemUser SupervisorUser on CapitalWork.SupervisorUserID = SupervisorUser._id and SupervisorUser.Status={(int) DatabaseValue.Status.Active} 
                              left outer join Company SupervisorCompany on SupervisorCompany._id = SupervisorUser.CompanyID and SupervisorCompany.Status={(int) DatabaseValue.Status.Active}
                              left outer join SystemUser CreatedUser on CapitalWork.CreatedUserID = CreatedUser._id and CreatedUser.Status={(int) DatabaseValue.Status.Active}
                              left outer join Contract on CapitalWork.ContractID = Contract._id and Contract.Status={(int) DatabaseValue.Status.Active}
                              left outer join Region on Contract.RegionId = Region._id and Region.Status={(int) DatabaseValue.Status.Active} 
                              left outer join CouncilRoad on CouncilRoad.RoadID = Road._id and CouncilRoad.Status={(int) DatabaseValue.Status.Active} and CouncilRoad.Status={(int) DatabaseValue.Status.Active}
                              left outer join CapitalWorkType on CapitalWorkType._id = CapitalWork.CapitalWorkTypeID and CapitalWorkType.Status={(int) DatabaseValue.Status.Active}
                              {(filter.ContainerInspectionID != null ? $"left outer join CustomModuleLink on CustomModuleLink.SourceTableName = 'CapitalWork' and CustomModuleLink.SourceTableID = CapitalWork._id and CustomModuleLink.Status={(int) DatabaseValue.Status.Active}" : string.Empty)}
                              {filter.BuildCapitalWorkJoins()}
                              where CapitalWork.Status={(int) DatabaseValue.Status.Active} and {filter.BuildCapitalWorksWhereClause()}";
        }

        /// <summary>
        /// Returns an empty list for null or empty input, and null when any query throws, so
        /// callers have to tell "no locations" apart from "failed". A job can produce several rows,
        /// one per matching asset location.
        /// </summary>
        public async Task<List<JobLocation>> GetJobLocations(List<int> jobIds)
        {
            try
            {
                var jobLocations = new List<JobLocation>();

                if (!jobIds.IsNullOrEmpty())
                {
                    // The IDs are split by ActionPerChunk so no single in (...) list holds every
                    // ID, and each chunk's rows are appended to the same result list.
                    await jobIds.ActionPerChunk(async chunkOfIds =>
                    {
                        // A location with null Carriageway matches every job on the same asset.
                        // Otherwise the carriageway must match and the chainage ranges must
                        // overlap strictly. For example, a job from 100 to 200 matches a location
                        // from 150 to 300, but not one from 200 to 300, because ranges that only
                        // touch fail the < tests.
                        string query = $@"select Job._id as JobID, AssetLocation._id as AssetLocationID, Road._id as RoadID, AssetLocation.AssetID, AssetLocation.Carriageway, AssetLocation.ChainageFrom, AssetLocation.ChainageTo, Job.ChainageFrom as JobChainageFrom, Job.ChainageTo as JobChainageTo, AsBinary(AssetLocation.Location) as LocationWkb
                                       from AssetLocation
                                       left outer join Road on AssetLocation.AssetID = Road.AssetID
                                       left outer join Job on AssetLocation.AssetID = Job.AssetID
                                       where AssetLocation.Status={(int) DatabaseValue.Status.Active}
                                       and Job.Status={(int) DatabaseValue.Status.Active}
                                       and (AssetLocation.Carriageway is null or (AssetLocation.Carriageway=Job.Carriageway and Job.ChainageFrom < AssetLocation.ChainageTo and AssetLocation.ChainageFrom < Job.ChainageTo))
                                       and Job._id in ({string.Join(",", chunkOfIds)})";

                        jobLocations.AddRange(await _jobLocationRepository.ExecuteQuery(query));
                    });
                }

                return jobLocations;
            }
            catch (Exception e)
            {
                await _logService.AddLog(LogLevel.Critical, "JobForListService", "Unable to get job locations", e);
                return null;
            }
        }

        /// <summary>
        /// page is zero-based: page 2 with pageSize 20 gives "limit 40, 20", which skips 40 rows
        /// and returns the next 20. Paging applies only when both values are given; otherwise every
        /// row is returned.
        /// </summary>
        public async Task<List<JobListItem>> GetListData(JobAndCapitalWorkFilter filter, JobForListSortOrder sortOrder, int? page = null, int? pageSize = null)
        {
            // Both builders would return empty strings here, so an empty list is returned instead
            // of running an invalid query.
            if (!filter.ShowJobs && !filter.ShowCapitalWorks)
            {
                return new List<JobListItem>();
            }

            string jobsString = GetJobQuery(filter, false);
            string capitalWorkString = GetCapitalWorksQuery(filter, false);
            // The union keyword is emitted only when both halves exist. A single half runs alone
            // inside the derived table.
            bool bothNotEmpty = !string.IsNullOrWhiteSpace(jobsString) && !string.IsNullOrWhiteSpace(capitalWorkString);

            // The two source queries are wrapped as tableResults so that one order by and limit
            // apply to the combined rows. Sorting uses the shared column aliases, for example
            // DueDate, which holds PlannedFinish for capital works.
            string sql =
                $@"select distinct tableResults.* 
                from 
                (
                    {jobsString}
                    {(bothNotEmpty ? "union" : "")}
                    {capitalWorkString}
                ) as tableResults  
                order by {SortOrderSql(sortOrder, filter.CurrentLatitude, filter.CurrentLongitude)}
                {(page != null && pageSize != null ? $" limit {page * pageSize}, {pageSize} " : "")}";

            return await _jobForListRepository.ExecuteQuery(sql);
        }

        /// <summary>
        /// Builds a one-off filter for a single job and runs only the job query. The result is null
        /// when no row matches.
        /// </summary>
        public async Task<JobListItem> GetJob(int jobId, string uniqueID, int? containerInspectionID = null)
        {
            var filter = new JobAndCapitalWorkFilter()
            {
                JobId = jobId,
                UniqueID = uniqueID,
                ShowAllJobTypes = true,
                ContainerInspectionID = containerInspectionID
            };

            var query = GetJobQuery(filter, false);

            var result = await _jobForListRepository.ExecuteQuery(query);
            // The ?. covers a null result from the repository, and FirstOrDefault covers an empty
            // one.
            return result?.FirstOrDefault();
        }

        /// <summary>
        /// All three capital work state flags are set so that the record is found whether it is
        /// open, in progress or completed.
        /// </summary>
        public async Task<JobListItem> GetCapitalWork(int capitalWorkId, int? containerInspectionID = null)
        {
            JobAndCapitalWorkFilter filter = new JobAndCapitalWorkFilter(){CapitalWorkId = capitalWorkId,
                                                                           ShowCapitalWorksOpen = true,
                                                                           ShowCapitalWorksCompleted = true,
                                                                           ShowCapitalWorksInProgress = true,
                                                                           ContainerInspectionID = containerInspectionID
            };
            var query = GetCapitalWorksQuery(filter, false);

            var result = await _jobForListRepository.ExecuteQuery(query);
            return result?.FirstOrDefault();
        }

        /// <summary>
        /// Sums two separate scalar counts, so a hidden source adds 0, and the result can differ
        /// from GetListData's row count when the union removes identical rows.
        /// </summary>
        public async Task<int> GetCount(JobAndCapitalWorkFilter filter)
        {
            var totalCount = 0;

            if (filter.ShowJobs)
            {
                totalCount += await _jobForListRepository.ScalarAsync<int>(GetJobQuery(filter, true));
            }
            if (filter.ShowCapitalWorks)
            {
                totalCount += await _jobForListRepository.ScalarAsync<int>(GetCapitalWorksQuery(filter, true));
            }

            return totalCount;
        }

        /// <summary>
        /// Returns the order by text for GetListData. It refers only to column aliases of the
        /// unioned results, never to base tables.
        /// </summary>
        private string SortOrderSql(JobForListSortOrder sortOrder, double? latitude, double? longitude)
        {
            switch (sortOrder)
            {
                case JobForListSortOrder.Priority:
                    return $@"JobPriority desc";

                // Proximity needs both coordinates; if either is missing the list falls back to
                // the response time ordering.
                case JobForListSortOrder.Proximity:
                    if (latitude != null && longitude != null)
                    {
                        return OrderByProximityClause(latitude.Value, longitude.Value);
                    }
                    goto default;

                case JobForListSortOrder.ResponseTime:
                default:
                    // A null DueDate is replaced by now plus 3650 days, so rows without a due date
                    // sort after rows that are due within that span.
                    return $"case when DueDate is null then {(TimeUtility.GetLocalTime() + TimeUtility.MillisecondsPerDay * 3650)} else DueDate end asc"; //+ 10 years in milliseconds 3650 * TimeUtility.MillisecondsPerDay

                case JobForListSortOrder.CreatedDate:
                    return $@"CreatedDate desc";

                case JobForListSortOrder.ChainageForward:
                    // Orders within each asset name by position in the forward direction.
                    // Forward-carriageway rows use ChainageFrom as is. Reverse rows are mapped
                    // through the point's offsets: with PointForward 500, PointReverse 300 and
                    // ChainageFrom 350, the key is 500 - (350 - 300) = 450. Without PointForward
                    // the key is 999999 - PointReverse. Any other carriageway value yields a null
                    // key.
                    return $"AssetName asc, case Carriageway when {(int) DatabaseValue.Carriageway.Forward} then ChainageFrom when {(int) DatabaseValue.Carriageway.Reverse} then case ifNull(PointForward, -1) when -1 then 999999 - PointReverse else PointForward - (ChainageFrom - PointReverse) end end";

                case JobForListSortOrder.ChainageReverse:
                    // The same mapping as ChainageForward with the directions swapped:
                    // reverse-carriageway rows keep ChainageFrom, and forward rows are converted
                    // using PointReverse and PointForward.
                    return $"AssetName asc, case Carriageway when {(int) DatabaseValue.Carriageway.Forward} then case ifNull(PointReverse, -1) when -1 then 999999 - PointForward else PointReverse - (ChainageFrom - PointForward) end when {(int) DatabaseValue.Carriageway.Reverse} then ChainageFrom end";

                case JobForListSortOrder.ScheduledStart:
                    // TeamPlannerStart is null for capital works and for jobs without a current
                    // planner entry, so PlannedStart decides between those rows.
                    return $" TeamPlannerStart asc, PlannedStart asc";

                case JobForListSortOrder.ModifiedDate:
                    return $" ModifiedDate desc";
            }
        }

        /// <summary>
        /// Orders by an approximate squared distance in square metres from the given point, and
        /// puts rows without GPS coordinates last. Capital works always have null JobGpsLat, so
        /// they always land after located jobs.
        /// </summary>
        private string OrderByProximityClause(double latitude, double longitude)
        {
            // Scales degrees of latitude and longitude to metres at the given latitude. At
            // latitude 0 this gives 111132.954 - 559.822 + 1.175 = 110574.307 per degree of
            // latitude and 111132.954 per degree of longitude. The values are squared because the
            // SQL compares squared distances, which keeps the same order as true distances without
            // needing a square root.
            double m1_lat = 111132.95400d - 559.822d * Math.Cos(2 * ToRadians(latitude)) + 1.175d * Math.Cos(4.0 * ToRadians(latitude));
            double m1_lat_sqd = m1_lat * m1_lat;
            double m2_lon = 111132.954d * Math.Cos(ToRadians(latitude));
            double m2_lon_sqd = m2_lon * m2_lon;

            // Sort key 0 for rows that have both coordinates and 1 for rows missing either, so
            // located rows come first whatever their distance.
            string withNoLocationsClause = $"(case when (JobGPSLat is null or JobGPSLong is null) then 1 else 0 end), ";
            // The coordinates are placed into the SQL as numbers through the invariant culture, so
            // the decimal separator is always a point.
            string proximityClause = FormattableString.Invariant($"{m1_lat_sqd}*(JobGPSLat - {latitude})*(JobGPSLat - {latitude}) + {m2_lon_sqd}*(JobGPSLong - {longitude})*(JobGPSLong - {longitude}) asc");

            return withNoLocationsClause + proximityClause;
        }

        /// <summary>
        /// Converts degrees to radians for Math.Cos; for example, 180 becomes π.
        /// </summary>
        private double ToRadians(double value)
        {
            return (Math.PI / 180) * value;
        }
    }
}
