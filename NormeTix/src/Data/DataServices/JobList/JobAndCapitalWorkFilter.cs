/*
 * Holds the settings for job and capital-work lists and turns them into SQL text: join fragments
 * and where clauses that a caller splices into its own job and capital-work queries. The settings
 * arrive through LoadFromSettings and its date-range helper, through ApplyJobFilterFromJSON, or
 * through direct property sets, and the Build methods then read only those properties.
 * BuildJobJoins and BuildJobWhereClause have to be called on the same filter state, because
 * several where conditions test tables such as Flag, JobAsset, CouncilRoad, ChildJob and
 * WorkflowItem that only the join builder adds; BuildCapitalWorkJoins pairs with
 * BuildCapitalWorksWhereClause in the same way. Most single-column conditions go through a
 * where-clause service resolved from the MvvmCross container. The private helpers write the
 * chainage, distance, status, company-contract and synchronised conditions themselves, and the
 * clone methods copy the whole filter.
 */
using Acr.UserDialogs;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Services;
using NormeTix.Settings;
using MvvmCross;
using Newtonsoft.Json;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;
using SkiaSharp;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace NormeTix.Data.DataServices.JobList {
    /// <summary>
    /// Implements IDeepClonable through ShallowClone and DeepClone at the end of the class. For the
    /// conditions this class writes itself, a null property means the condition is left out of the
    /// SQL. The where builders return the literal 1=0, which no row satisfies, when the job-type or
    /// capital-work status settings leave nothing to show.
    /// </summary>
    public class JobAndCapitalWorkFilter : IDeepClonable {
        public bool SavedOpenSearch;
        public bool SavedApprovedSearch;
        public bool SavedCompletedSearch;
        public bool SavedNoActionSearch;
        public JobTypeSubFilter SavedJobTypeFilter;
        public bool? SavedShowOnlyCapitalWorksSearch;

        /// <summary>
        /// True when at least one job-type sub-filter is present or ShowAllJobTypes is set; when it
        /// is false, BuildJobWhereClause returns 1=0 without looking at any other property.
        /// </summary>
        public bool ShowJobs => !JobTypeFilters.IsNullOrEmpty() || ShowAllJobTypes;

        /// <summary>
        /// False only when all three capital-work status flags are explicitly false, since each
        /// null counts as shown through the ?? true default; for example Open=false,
        /// InProgress=null, Completed=false gives true. The status clause helpers treat null the
        /// other way, as not shown, because they test != true.
        /// </summary>
        public bool ShowCapitalWorks => !(ShowCapitalWorksOpen ?? true) && !(ShowCapitalWorksInProgress ?? true) && !(ShowCapitalWorksCompleted ?? true) ? false : true;

        /// <summary>
        /// Shape of each RoadSections entry in the custom filter JSON, so that Json.NET can bind
        /// road-section objects to typed properties while deserialising CustomJobFilterJSON.
        /// </summary>
        private class ContractRoadJSON {
            public int ID { get; set; }
            public int AssetID { get; set; }
            public string AssetCode { get; set; }
            public string AssetName { get; set; }
            public DatabaseValue.Carriageway? AssetDirection { get; set; }
            public DatabaseValue.AssetStage AssetStage { get; set; }
            public decimal? AssetConstructionCost { get; set; }
            public decimal? Cost { get; set; }
            public int? AssetChainageFrom { get; set; }
            public int? AssetChainageTo { get; set; }
            public int ContractID { get; set; }
            public bool UserAdded { get; set; }
            public int AssetTypeID { get; set; }
            public double? Latitude { get; set; }
            public double? Longitude { get; set; }
            public int? ContractRoadID { get; set; }
            public int? RoadID { get; set; }
            public string SectionName { get; set; }
            public string FullAssetName { get; set; }
            public DatabaseValue.AssetTypeSpatialType SpatialType { get; set; }
        }

        /// <summary>
        /// Deserialisation target for ApplyJobFilterFromJSON. Most criteria are lists, but that
        /// method carries over only the first element of the code, assigned-user, assigned-company
        /// and contract lists, and only into properties that are still null; the other members are
        /// bound by Json.NET but not copied.
        /// </summary>
        private class CustomJobFilterJSON {
            public List<DatabaseValue.JobType> JobTypes { get; set; }
            public List<int> ContractIDs { get; set; }
            public List<int> CouncilIDs { get; set; }

            public List<DatabaseValue.DateJobFilterType> DateTypes { get; set; }
            public DateTime? FromDate { get; set; }
            public string FromDateString { get; set; }
            public DateTime? ToDate { get; set; }
            public string ToDateString { get; set; }

            public string IDOrReference { get; set; }
            public List<int> AssignedCompanyIDs { get; set; }
            public List<int> AssignedUserIDs { get; set; }
            public DatabaseValue.JobType Source { get; set; }
            public bool FutureWorks { get; set; }

            public List<ContractRoadJSON> RoadSections { get; set; }
            public List<int> RoadClasses { get; set; }

            public List<string> ActivityCategoryCodes { get; set; }
            public List<string> ActivityCodes { get; set; }
            public List<string> InterventionCodes { get; set; }
            public List<int> Priorities { get; set; }
            public List<int> FlaggedUserIDs { get; set; }
            public DatabaseValue.JobOnTimeStatus OnTimeStatus { get; set; }

            // jobtype filter safety
            public bool KeepJobTypeFilter { get; set; }
            public bool SelectTabFromClickThrough { get; set; }
            public bool ShowArchivedContracts { get; set; }

            public string WorkflowItemCode { get; set; }
            public int? WorkflowItemID { get; set; }
        }

        /// <summary>
        /// JobId and UniqueID are combined with OR in the job where clause, so setting both finds a
        /// job that matches either one; CapitalWorkId and CapitalWorkTaskId are ORed in the same
        /// way in the capital-work clause.
        /// </summary>
        public int? JobId { get; set; }
        public string UniqueID { get; set; }
        public int? CapitalWorkId { get; set; }
        public int? CapitalWorkTaskId { get; set; }

        /// <summary>
        /// Each JobTypeFilters entry becomes one parenthesised clause, and the entries are joined
        /// with OR, so a job that matches any sub-filter is kept. ShowAllJobTypes lets the job
        /// clause go on with 1=1 in place of that block when no entry yields a clause.
        /// </summary>
        public bool ShowAllJobTypes { get; set; }
        public List<JobTypeSubFilter> JobTypeFilters { get; set; }
        /// <summary>
        /// Applied by AddCapitalWorksStatusClause or AddCapitalWorkTaskStatusClause: each flag that
        /// is not exactly true adds an exclusion, so a null flag hides that status in the where
        /// clause.
        /// </summary>
        public bool? ShowCapitalWorksOpen { get; set; }
        public bool? ShowCapitalWorksInProgress { get; set; }
        public bool? ShowCapitalWorksCompleted { get; set; }

        /// <summary>
        /// Radius for both distance conditions, used only when CurrentLatitude and CurrentLongitude
        /// are also set. The job clause compares its square against squared distances built from
        /// metres-per-degree constants, so there it is treated as metres.
        /// </summary>
        public int? DistanceFromMe { get; set; }

        /// <summary>
        /// When true, the assigned user, the assigned company, FlaggedToMe and FlaggedToUserId each
        /// add a separate AND condition. When false, the ones that produce text are grouped into
        /// one OR block, so a job assigned to user 7 and a job flagged to the current user both
        /// pass.
        /// </summary>
        public bool UseAndForAssignedToAndFlagged { get; set; } // false = OR
        public int? JobAssignedToUserId { get; set; }
        public int? JobAssignedToCompanyId { get; set; }
        public int? CapitalWorkAssignedToUserId { get; set; }
        public int? CapitalWorkAssignedToCompanyId { get; set; }
        /// <summary>
        /// FlaggedToMe=true makes BuildJobJoins limit the Flag join to the current user's flags,
        /// and it also makes BuildCapitalWorksWhereClause return 1=0, so no capital works are
        /// listed while it is on.
        /// </summary>
        public bool? FlaggedToMe { get; set; }
        public int? FlaggedToUserId { get; set; }
        
        public bool? JobAssignedToMyCompanyOnly { get; set; }
        public bool? CapitalWorkAssignedToMyCompanyOnly { get; set; }

        /// <summary>
        /// Each priority flag that is exactly true adds its DatabaseValue.Priority number to the IN
        /// list for Job.Priority; null and false both leave that priority out.
        /// </summary>
        public bool? PriorityUrgent { get; set; }
        public bool? PriorityHigh { get; set; }
        public bool? PriorityMedium { get; set; }
        public bool? PriorityLow { get; set; }

        /// <summary>
        /// The current position feeds both distance clauses; if either coordinate is null, no
        /// distance condition is written, whatever DistanceFromMe holds.
        /// </summary>
        public double? CurrentLatitude { get; set; }
        public double? CurrentLongitude { get; set; }
        public int? WithinMetres { get; set; }

        /// <summary>
        /// Chainage matching needs ChainageRadius plus at least one of the two ranges. Without the
        /// radius, both ranges are ignored by AddChainageClause and by the JobAsset join test in
        /// BuildJobJoins.
        /// </summary>
        public ChainageRange ForwardChainageRange { get; set; }
        public ChainageRange ReverseChainageRange { get; set; }
        public int? ChainageRadius { get; set; }

        /// <summary>
        /// NotJobId and NotCapitalWorkId each exclude one record through a not-equals condition,
        /// and HasParentId is passed to a not-null test on Job.ParentJobID.
        /// </summary>
        public int? NotJobId { get; set; }
        public int? NotCapitalWorkId { get; set; }
        public bool? HasParentId { get; set; }
        public int? ParentJobId { get; set; }
        public int? RegionId { get; set; }
        public int? ContractId { get; set; }
        /// <summary>
        /// InspectionIdForJobs makes BuildJobJoins add the ChildJob join. The where clause then
        /// matches the inspection on either Job.InspectionID or ChildJob.InspectionID, so a parent
        /// job is also found through an active child job that carries the inspection.
        /// </summary>
        public int? InspectionIdForJobs { get; set; }
        /// <summary>
        /// NotCouncilIds also adds the CouncilRoad join; see AddJobNotCouncilClause. NotContractIds
        /// is applied as a NOT IN condition, and it also drops whole contract groups in
        /// AddCompanyContractClause.
        /// </summary>
        public List<int> NotContractIds { get; set; }
        public List<int> NotCouncilIds { get; set; }

        /// <summary>
        /// Company and contract pairs that limit which assignee or supervisor companies are
        /// accepted on each contract; they are grouped by contract id in AddCompanyContractClause
        /// and AddCapitalWorkTasksCompanyContractClause.
        /// </summary>
        public List<CompanyIdContractId> JobCompanyIdContractIds { get; set; }
        public List<CompanyIdContractId> CapitalWorkCompanyIdContractIds { get; set; }
        public List<CompanyIdContractId> CapitalWorkTasksCompanyIdContractIds { get; set; }

        public int? AssetId { get; set; }
        public int? AssetTypeId { get; set; }
        public List<int> NotAssetIds { get; set; }
        public List<int> NotPointTypeIds { get; set; }
        public int? ActivityCategoryId { get; set; }
        public string ActivityCategoryCode { get; set; }
        public int? ActivityId { get; set; }
        public string ActivityCode { get; set; }
        public int? InterventionId { get; set; }
        public string InterventionCode { get; set; }

        /// <summary>
        /// Date bounds are stored as long values and written into the SQL as numbers;
        /// LoadDateFilteringFromSettings fills one From/To pair through ToLong. The capital-work
        /// clause reuses these job-named fields on its own columns: the created bounds on
        /// ActualStart, the completed bounds on ActualFinish, and the due and planned bounds on
        /// PlannedStart and PlannedFinish.
        /// </summary>
        public long? CreatedDateFrom { get; set; }
        public List<DatabaseValue.JobCompleteStatus> JobCompletedStatuses { get; set; }
        public long? CompletedDateFrom { get; set; }
        public long? CompletedDateTo { get; set; }
        public long? CurrentPlannedStartTo { get; set; }
        public long? CurrentPlannedStartFrom { get; set; }
        public long? CurrentPlannedStartFromIfCompletionNull { get; set; }
        public long? CurrentPlannedCompletionTo { get; set; }
        public long? CurrentPlannedCompletionFrom { get; set; }
        public long? PlannedStartTo { get; set; }
        public long? PlannedStartFrom { get; set; }
        public long? PlannedCompletionTo { get; set; }
        public long? PlannedCompletionFrom { get; set; }
        /// <summary>
        /// When true, the job clause passes allowNull and the matching Job.PlannedStart or
        /// Job.PlannedCompletion column with each planner bound, and both of those columns are then
        /// passed to a not-null test.
        /// </summary>
        public bool? PlannedStartOrCompletionNotNull { get; set; }
        public long? DueDateFrom { get; set; }
        public long? DueDateTo { get; set; }

        public long? CreatedDateTo { get; set; }
        public int? CreatedUserId { get; set; }
        public int? CreatedCompanyId { get; set; }
        public long? ShowFutureWorksCreatedAfter { get; set; }

        public int? LinkedJobId { get; set; }

        /// <summary>
        /// Synchronised=true adds id &gt; 0 and false adds id &lt; 0 on the record's _id column;
        /// null adds nothing.
        /// </summary>
        public bool? Synchronised { get; set; }        
        public bool? Overdue { get; set; }
        public int? RelatedSystemUserId { get; set; }
        public bool? Ets { get; set; }

        public bool EnableJobFiltering { get; set; }
        public bool EnableCapitalWorkFiltering { get; set; }

        /// <summary>
        /// Either container inspection value limits results to records whose CustomModuleLink row
        /// matches it; when both are set, a match on either one is enough.
        /// </summary>
        public int? ContainerInspectionID { get; set; }
        public string ContainerInspectionUniqueID { get; set; }

        /// <summary>
        /// Setting either workflow value adds the WorkflowItemHistory and WorkflowItem joins. Those
        /// joins take only the most recently modified active history row for each record, so the
        /// filter tests the record's current workflow item.
        /// </summary>
        public string WorkflowItemCode { get; set; }
        public int? WorkflowItemID { get; set; }

        public bool ArchivedAssetData { get; set; }

        /// <summary>
        /// Explicit id lists for IN and NOT IN conditions; they are turned into arrays with ?., so
        /// a null list passes null to the service.
        /// </summary>
        public List<int> JobIDs { get; set; }
        public List<int> CapitalWorkIDs { get; set; }
        public List<int> NotJobIDs { get; set; }
        public List<int> NotCapitalWorkIDs { get; set; }
        public List<int> NotCapitalWorkTaskIDs { get; set; }
        /// <summary>
        /// Tested with ST_Intersects after AsText writes the polygon as WKT. Jobs are tested by a
        /// point built from GPSLong and GPSLat, and capital works by their stored Location
        /// geometry.
        /// </summary>
        public Polygon LocationBounds { get; set; }

        /// <summary>
        /// Read only when LocationBounds is set: jobs that have both chainage values then pass the
        /// bounds test whatever their GPS point is.
        /// </summary>
        public bool IncludeAllLinearJobs { get; set; }

        /// <summary>
        /// Merges a saved custom filter given as JSON into this filter without overriding values
        /// that are already set. Each x = x ?? (x = ...) line keeps a non-null property, otherwise
        /// takes the first list element, or null for an empty list; for example ActivityCodes
        /// ["A1","B2"] with ActivityCode null sets A1. JobId is overwritten whenever IDOrReference
        /// parses as an int ("123" sets 123), while a non-numeric reference leaves it unchanged.
        /// Each list read here must be present in the JSON, because .Count is called on it.
        /// </summary>
        public void ApplyJobFilterFromJSON(string jsonText) {
            var customFilter = JsonConvert.DeserializeObject<CustomJobFilterJSON>(jsonText);
            if (int.TryParse(customFilter.IDOrReference, out int jobId))
                JobId = jobId;
            InterventionCode = InterventionCode ?? (InterventionCode = customFilter.InterventionCodes.Count > 0 ? customFilter.InterventionCodes[0] : null);
            ActivityCode = ActivityCode ?? (ActivityCode = customFilter.ActivityCodes.Count > 0 ? customFilter.ActivityCodes[0] : null);
            ActivityCategoryCode = ActivityCategoryCode ?? (ActivityCategoryCode = customFilter.ActivityCategoryCodes.Count > 0 ? customFilter.ActivityCategoryCodes[0] : null);            
            JobAssignedToUserId = JobAssignedToUserId ?? (JobAssignedToUserId = customFilter.AssignedUserIDs.Count > 0 ? customFilter.AssignedUserIDs[0] : (int?)null);
            JobAssignedToCompanyId = JobAssignedToCompanyId ?? (JobAssignedToCompanyId = customFilter.AssignedCompanyIDs.Count > 0 ? customFilter.AssignedCompanyIDs[0] : (int?)null);
            ContractId = ContractId ?? (ContractId = customFilter.ContractIDs.Count > 0 ? customFilter.ContractIDs[0] : (int?)null);
            WorkflowItemCode = WorkflowItemCode ?? customFilter.WorkflowItemCode;
            WorkflowItemID = WorkflowItemID ?? customFilter.WorkflowItemID;
        }

        /// <summary>
        /// Rebuilds the filter from stored user settings. JobTypeFilters is replaced by a new list,
        /// so later additions or removals in the caller's list do not reach this filter, though the
        /// entries themselves are shared. The capital-work assignee user and company come from the
        /// same settings as the job ones, and the date bounds are set last.
        /// </summary>
        public void LoadFromSettings(ISettingsService settingsService, List<JobTypeSubFilter> jobTypeFilters) {
            JobTypeFilters = new List<JobTypeSubFilter>();
            JobTypeFilters.AddRange(jobTypeFilters);
            PriorityLow = settingsService.ShowJobsPriorityLow;
            PriorityMedium = settingsService.ShowJobsPriorityMedium;
            PriorityHigh = settingsService.ShowJobsPriorityHigh;
            PriorityUrgent = settingsService.ShowJobsPriorityUrgent;
            JobAssignedToUserId = settingsService.ShowJobsAssignedToUserID;
            JobAssignedToCompanyId = settingsService.ShowJobsAssignedToCompanyID;
            CapitalWorkAssignedToUserId = settingsService.ShowJobsAssignedToUserID;
            CapitalWorkAssignedToCompanyId = settingsService.ShowJobsAssignedToCompanyID;
            FlaggedToMe = settingsService.ShowJobsFlagged;
            DistanceFromMe = settingsService.JobDistanceFromMe;
            ShowCapitalWorksOpen = settingsService.ShowCapitalWorksOpen;
            ShowCapitalWorksInProgress = settingsService.ShowCapitalWorksInProgress;
            ShowCapitalWorksCompleted = settingsService.ShowCapitalWorksCompleted;
            WorkflowItemCode = settingsService.JobWorkflowItemCode;
            LoadDateFilteringFromSettings(settingsService);
        }

        /// <summary>
        /// Maps the stored date field and duration onto one pair of From/To bounds. Both settings
        /// must be non-null, otherwise no bound changes; a field or duration outside the listed
        /// cases also changes nothing.
        /// </summary>
        private void LoadDateFilteringFromSettings(ISettingsService settingsService) {
            // Computes an inclusive range from DateTime.Today and hands both ends to the setter
            // callbacks; each range ends one millisecond before the next period starts.
            void SetJobDateDuration(DateDuration duration, Action<long> fromDate, Action<long> toDate) {
                var today = DateTime.Today;
                switch (duration) {
                    case DateDuration.Today:
                        // Covers today from midnight to 23:59:59.999.
                        fromDate(today.ToLong());
                        toDate(today.AddDays(1).AddMilliseconds(-1).ToLong());
                        break;
                    case DateDuration.ThisWeek:
                        // Weeks run Monday to Sunday. DayOfWeek numbers Sunday as 0 and Saturday
                        // as 6, so this gives the days since Monday: Wednesday (3) gives 2 and
                        // steps back to Monday. Sunday (0) is mapped to 6, so it steps back six
                        // days to the previous Monday rather than forward, and the range ends at
                        // 23:59:59.999 on that Sunday.
                        var dayOfWeek = (int)today.DayOfWeek == (int)DayOfWeek.Sunday ? (int)DayOfWeek.Saturday : (int)today.DayOfWeek - 1;
                        var weekFromDate = today.AddDays(-dayOfWeek);
                        fromDate(weekFromDate.ToLong());
                        toDate(weekFromDate.AddDays(7).AddMilliseconds(-1).ToLong());
                        break;
                    case DateDuration.ThisMonth:
                        // Steps back Day - 1 days to the first of the month; on the 17th that is
                        // 16 days.
                        var monthFromDate = today.AddDays(-(today.Day - 1));
                        // This adds DaysInMonth days, then removes one millisecond, so the end is
                        // 23:59:59.999 on the last day. For example, a 30-day month starting on
                        // the 1st ends at 23:59:59.999 on the 30th.
                        var monthToDate = monthFromDate.AddDays(DateTime.DaysInMonth(monthFromDate.Year, monthFromDate.Month)).AddMilliseconds(-1);
                        fromDate(monthFromDate.ToLong());
                        toDate(monthToDate.ToLong());
                        break;
                }
            }
            // Writes through closures on this instance: Open sets the created-date bounds,
            // Completed the completed-date bounds and Due the due-date bounds.
            if (settingsService.JobDateField != null && settingsService.JobDateDuration != null) {
                switch (settingsService.JobDateField) {
                    case JobDateField.Open:
                        SetJobDateDuration(settingsService.JobDateDuration.Value, (value) => { this.CreatedDateFrom = value; }, (value) => { this.CreatedDateTo = value; });
                        break;
                    case JobDateField.Completed:
                        SetJobDateDuration(settingsService.JobDateDuration.Value, (value) => { this.CompletedDateFrom = value; }, (value) => { this.CompletedDateTo = value; });
                        break;
                    case JobDateField.Due:
                        SetJobDateDuration(settingsService.JobDateDuration.Value, (value) => { this.DueDateFrom = value; }, (value) => { this.DueDateTo = value; });
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the left outer joins that the job where clause needs, joined by spaces, or an
        /// empty string when none apply. Each join is added only when a property whose condition
        /// tests that table is set. Left outer joins keep jobs that have no matching row in the
        /// result, and the where clause then decides on them.
        /// </summary>
        public string BuildJobJoins() {
            var list = new List<string>();
            if (InspectionIdForJobs != null) {
                // ChildJob supplies the second inspection column tested for InspectionIdForJobs,
                // and only active child jobs join. A parent with several active children joins
                // once for each child.
                list.Add($"left outer join Job ChildJob on ChildJob.ParentJobID = Job._id and ChildJob.Status={(int)DatabaseValue.Status.Active}");
            }
            if (!NotCouncilIds.IsNullOrEmpty()) {
                // Joins council roads through Point.RoadID, so the query that uses it must already
                // join Point; the chainage span test against the council road is written in
                // AddJobNotCouncilClause.
                list.Add($"left outer join CouncilRoad on CouncilRoad.RoadID = Point.RoadID and CouncilRoad.Status={(int)DatabaseValue.Status.Active}");
            }
            // The asset and chainage clauses both test JobAsset, so either one needs the join.
            if (AssetId != null || ((ForwardChainageRange != null || ReverseChainageRange != null) && ChainageRadius != null)) {
                list.Add($"left outer join JobAsset on JobAsset.JobID=Job._id and JobAsset.Status={(int)DatabaseValue.Status.Active}");
            }
            if (FlaggedToMe == true || FlaggedToUserId != null) {
                // With FlaggedToMe, the join condition itself limits Flag rows to App.UserID, so a
                // non-null Flag._id means the current user flagged the job. With only
                // FlaggedToUserId, every active flag joins and the user test is left to the where
                // clause.
                list.Add($"left outer join Flag on Flag.JobId = Job._id {(FlaggedToMe == true ? $"and Flag.SystemUserId = {App.UserID}" : "")} and Flag.Status={(int)DatabaseValue.Status.Active}");
            }
            if (WorkflowItemCode != null || WorkflowItemID != null) {
                // The subquery picks the one active history row with the latest Modified value for
                // this job, so each job joins at most one WorkflowItemHistory row and one
                // WorkflowItem.
                list.Add($"left outer join WorkflowItemHistory on WorkflowItemHistory._id = (select _id from WorkflowItemHistory where SourceTableName='Job' and SourceTableID=Job._id and Status={(int)DatabaseValue.Status.Active} order by Modified desc limit 1)");
                list.Add($"left outer join WorkflowItem on WorkflowItemHistory.WorkflowItemID=WorkflowItem._id");
            }
            return String.Join(" ", list);
        }

        /// <summary>
        /// Builds the job where clause by appending AND conditions to a builder that starts with
        /// either the OR-joined job-type block or 1=1. Tables such as Intervention, Activity,
        /// AssignedCompany, AssignedUser, CurrentPlanner, LastPlanner, Point, Response and
        /// CustomModuleLink are not joined here or in BuildJobJoins, so the caller's query has to
        /// provide them.
        /// </summary>
        public string BuildJobWhereClause() {
            if (!ShowJobs) {
                return "1=0";
            }

            var @where = new StringBuilder();
            var jobTypeClauses = new List<string>();
            if (!JobTypeFilters.IsNullOrEmpty()) {
                foreach (var filter in JobTypeFilters) {
                    var providedActivityTypeFilter = string.Empty;
                    // Hazard sub-filters keep only jobs that have a hazard response, Routine ones
                    // only jobs without one; other activity types add no response test.
                    if (filter.ActivityType == DatabaseValue.ActivityType.Hazard) {
                        providedActivityTypeFilter = " and Response.HazardResponseID is not null";
                    }
                    else if (filter.ActivityType == DatabaseValue.ActivityType.Routine) {
                        providedActivityTypeFilter = " and Response.HazardResponseID is null";
                    }
                    var activityTypeFilter = string.Empty;
                    if (!filter.JobTypeIDs.IsNullOrEmpty()) {
                        var jobTypeIds = filter.JobTypeIDs;
                        // Provisional sub-filters that show neither approved nor completed jobs
                        // are narrowed to the single DisplayedJobTypeID; for example JobTypeIDs
                        // 4,5 with DisplayedJobTypeID 4 give Intervention.JobTypeID in (4).
                        if (filter.ActivityType == DatabaseValue.ActivityType.Provisional && filter.ShowApproved != true && filter.ShowCompleted != true) {
                            jobTypeIds = new List<int>() { filter.DisplayedJobTypeID };
                        }
                        // Built only when the sub-filter has job type ids. Otherwise
                        // activityTypeFilter stays empty, the Hazard or Routine response test is
                        // dropped with it, and the sub-filter is limited by completion state
                        // alone.
                        activityTypeFilter = "(Intervention.JobTypeID in (" + String.Join(",", jobTypeIds) + ")" + providedActivityTypeFilter + ")";
                    }
                    string clause = string.Empty;
                    // Provisional and PreApproved sub-filters use the approval-aware clause, with
                    // their nullable flags defaulted to false; every other type uses open,
                    // completed and no-action only. A null result means the sub-filter has nothing
                    // ticked and adds nothing.
                    if (filter.ActivityType == DatabaseValue.ActivityType.Provisional || filter.ActivityType == DatabaseValue.ActivityType.PreApproved) {
                        clause = GetProvisionalClause((filter.ShowApproved ?? false), (filter.ShowSubmitted ?? false), (filter.ShowFuture ?? false), (filter.ShowCompleted ?? false), (filter.ShowNoAction ?? false), activityTypeFilter);
                    }
                    else {
                        clause = GetJobTypeClause(filter.ShowOpen, filter.ShowCompleted, filter.ShowNoAction, activityTypeFilter);
                    }
                    if (clause != null) {
                        jobTypeClauses.Add(clause);
                    }
                }
            }
            if (jobTypeClauses.Count == 0 && !ShowAllJobTypes) {
                // No usable sub-filter and no ShowAllJobTypes means nothing can match, so 1=0 is
                // returned and every other condition is skipped.
                return "1=0";
            }

            if (!jobTypeClauses.IsNullOrEmpty()) {
                // The sub-filter clauses share one set of parentheses so that the later AND
                // conditions apply to all of them; 1=1 stands in when ShowAllJobTypes lets every
                // type through, so every later condition can begin with " and ".
                @where.Append("(").Append(String.Join(" or ", jobTypeClauses)).Append(")");
            }
            else {
                @where.Append("1=1");
            }

            // Priorities
            var enabledPriorities = new List<int>();
            // The order of these checks sets the order of the numbers in the IN list.
            if (PriorityUrgent == true) { enabledPriorities.Add((int)DatabaseValue.Priority.Urgent); }
            if (PriorityHigh == true) { enabledPriorities.Add((int)DatabaseValue.Priority.High); }
            if (PriorityMedium == true) { enabledPriorities.Add((int)DatabaseValue.Priority.Medium); }
            if (PriorityLow == true) { enabledPriorities.Add((int)DatabaseValue.Priority.Low); }

            // Location Bounds
            if (LocationBounds != null) {
                // The job's point is assembled in SQL as POINT(long lat) text, which matches the
                // x-then-y order of the WKT polygon; = 1 tests the spatial function's integer
                // result.
                var locationBoundsClause = $"ST_Intersects(GeomFromText('{LocationBounds.AsText()}'), ST_GeomFromText('POINT(' || Job.GPSLong || ' ' || Job.GPSLat || ')')) = 1";
                if (IncludeAllLinearJobs) {
                    // This OR sits inside the parentheses appended below, so it widens only the
                    // bounds test and not the rest of the clause.
                    locationBoundsClause += $" OR (Job.ChainageFrom IS NOT NULL AND Job.ChainageTo IS NOT NULL)";
                }
                @where.Append(" and (" + locationBoundsClause + ")");
            }

            // Resolved from the MvvmCross IoC container on each call; the service writes the
            // single-column conditions below into the same builder.
            var filterService = Mvx.IoCProvider.Resolve<IWhereClauseService>();
            filterService.AddInClause(@where, "Job.Priority", enabledPriorities.ToArray(), allowNull: true);

            if (JobId != null || !String.IsNullOrWhiteSpace(UniqueID)) {
                var clauses = new List<string>();
                if (JobId != null) { clauses.Add($"Job._id = {JobId}"); }
                // Single quotes in UniqueID are doubled so that the value stays one SQL string
                // literal.
                if (!String.IsNullOrWhiteSpace(UniqueID)) { clauses.Add($"Job.UniqueID = '{UniqueID.Replace("'", "''")}'"); }

                @where.Append(" and (" + String.Join(" or ", clauses) + ")");
            }

            filterService.AddInClause(@where, "Job._id", JobIDs?.ToArray(), allowNull: true);
            filterService.AddNotInClause(@where, "Job._id", NotJobIDs?.ToArray());

            filterService.AddBooleanClause(@where, JobAssignedToMyCompanyOnly, "AssignedCompany._id", App.CompanyID.ToString());

            filterService.AddEqualsClause(@where, "Intervention.ActivityID", ActivityId);
            filterService.AddEqualsClause(@where, "Job.InterventionID", InterventionId);
            filterService.AddEqualsClause(@where, "Asset.AssetTypeID", AssetTypeId);
            // Compared against the activity code and the intervention code joined by a dot, so the
            // value has to be written in that combined form.
            filterService.AddEqualsClause(@where, "Activity.Code || '.' || Intervention.Code", InterventionCode);
            filterService.AddEqualsClause(@where, "Activity.Code", ActivityCode);
            filterService.AddEqualsClause(@where, "ActivityCategory.Code", ActivityCategoryCode);

            // Checks Job table first, and if that doesn't match checks Job Assets table. This to cover use case where Job table has 1st asset, then multiple assets added via Activity Assets and won't have been deleted
            var jobAssetClause = new StringBuilder();
            // The builder is still empty here, so the length test passes false and the asset
            // condition starts without " and ". The chainage call then sees a non-zero length only
            // if the asset condition wrote something, so the two are joined with " and " only when
            // both are present.
            filterService.AddEqualsClause(jobAssetClause, new string[] { "Job.AssetID" }, AssetId, jobAssetClause.Length > 0);
            AddChainageClause(jobAssetClause, "Job.Carriageway", "Job.ChainageFrom", "Job.ChainageTo", jobAssetClause.Length > 0);
            
            // This follows the same shape as the job clause above, but against JobAsset, which is
            // joined when AssetId or a chainage range is set.
            var activityAssetClause = new StringBuilder();
            filterService.AddEqualsClause(activityAssetClause, new string[] { "JobAsset.AssetID" }, AssetId, activityAssetClause.Length > 0);
            AddChainageClause(activityAssetClause, "JobAsset.Carriageway", "JobAsset.ChainageFrom", "JobAsset.ChainageTo", activityAssetClause.Length > 0);

            // The pair is only added when both sides produced text.
            if (!String.IsNullOrWhiteSpace(jobAssetClause.ToString()) && !String.IsNullOrWhiteSpace(activityAssetClause.ToString())) {
                @where.Append($" and (({jobAssetClause}) or ({activityAssetClause}))");
            }

            filterService.AddNotEqualsClause(@where, "Job._id", NotJobId);
            filterService.AddNotNullClause(@where, HasParentId, "Job.ParentJobID");
            filterService.AddEqualsClause(@where, "Job.ParentJobID", ParentJobId);
            filterService.AddEqualsClause(@where, "Contract.RegionID", RegionId);
            filterService.AddEqualsClause(@where, "Job.ContractID", ContractId);
            filterService.AddEqualsClause(@where, "Activity.ActivityCategoryID", ActivityCategoryId);
            filterService.AddGreaterThanOrEqualToClause(@where, "Job.CreatedDate", CreatedDateFrom);
            filterService.AddGreaterThanOrEqualToClause(@where, "Job.CompletedDate", CompletedDateFrom);
            filterService.AddLessThanOrEqualToClause(@where, "Job.CompletedDate", CompletedDateTo);
            // Completed statuses are cast to their integer values for the IN list; a null list
            // passes null.
            filterService.AddInClause(@where, "Job.Completed", JobCompletedStatuses?.ConvertAll(status => (int)status).ToArray());
            // The current planned bounds test CurrentPlanner dates; when
            // PlannedStartOrCompletionNotNull is true, allowNull and isNullFieldName tie each
            // bound to the matching Job.PlannedStart or Job.PlannedCompletion column.
            filterService.AddLessThanOrEqualToClause(@where, "CurrentPlanner.FromDatetime", CurrentPlannedStartTo, allowNull: PlannedStartOrCompletionNotNull ?? false, isNullFieldName: "Job.PlannedStart");
            filterService.AddGreaterThanOrEqualToClause(@where, "CurrentPlanner.FromDatetime", CurrentPlannedStartFrom, allowNull: PlannedStartOrCompletionNotNull ?? false, isNullFieldName: "Job.PlannedStart");
            if (CurrentPlannedStartFromIfCompletionNull != null) {
                // Keeps jobs that have any planned completion, from the current planner or from
                // the job, and keeps jobs without one only when their effective start (the
                // planner's first, then Job.PlannedStart) is on or after the bound. IfNull returns
                // its first non-null argument.
                @where.Append($" and (IfNull(CurrentPlanner.ToDatetime,Job.PlannedCompletion) is not null or IfNull(CurrentPlanner.FromDatetime,Job.PlannedStart) >= {CurrentPlannedStartFromIfCompletionNull})");
            }
            filterService.AddLessThanOrEqualToClause(@where, "CurrentPlanner.ToDatetime", CurrentPlannedCompletionTo, allowNull: PlannedStartOrCompletionNotNull ?? false, isNullFieldName: "Job.PlannedCompletion");
            filterService.AddGreaterThanOrEqualToClause(@where, "CurrentPlanner.ToDatetime", CurrentPlannedCompletionFrom, allowNull: PlannedStartOrCompletionNotNull ?? false, isNullFieldName: "Job.PlannedCompletion");
            // The remaining planned bounds use LastPlanner, with the same null handling as the
            // CurrentPlanner block above.
            filterService.AddLessThanOrEqualToClause(@where, "LastPlanner.FromDatetime", PlannedStartTo, allowNull: PlannedStartOrCompletionNotNull ?? false, isNullFieldName: "Job.PlannedStart");
            filterService.AddGreaterThanOrEqualToClause(@where, "LastPlanner.FromDatetime", PlannedStartFrom, allowNull: PlannedStartOrCompletionNotNull ?? false, isNullFieldName: "Job.PlannedStart");
            filterService.AddLessThanOrEqualToClause(@where, "LastPlanner.ToDatetime", PlannedCompletionTo, allowNull: PlannedStartOrCompletionNotNull ?? false, isNullFieldName: "Job.PlannedCompletion");
            filterService.AddGreaterThanOrEqualToClause(@where, "LastPlanner.ToDatetime", PlannedCompletionFrom, allowNull: PlannedStartOrCompletionNotNull ?? false, isNullFieldName: "Job.PlannedCompletion");
            if (PlannedStartOrCompletionNotNull ?? false) {
                filterService.AddNotNullClause(@where, new List<string> { "Job.PlannedStart", "Job.PlannedCompletion" });
            }
            filterService.AddGreaterThanOrEqualToClause(@where, "Job.DueDate", DueDateFrom);
            filterService.AddLessThanOrEqualToClause(@where, "Job.DueDate", DueDateTo);
            filterService.AddLessThanOrEqualToClause(@where, "Job.CreatedDate", CreatedDateTo);
            filterService.AddEqualsClause(@where, "Job.CreatedUserID", CreatedUserId);
            // RelatedSystemUserId is passed once with the creator, modifier and assignee columns
            // together as one array.
            filterService.AddEqualsClause(@where, new string[] { "Job.CreatedUserID", "Job.ModifiedUserID", "Job.AssignedUserID" }, RelatedSystemUserId);
            filterService.AddEqualsClause(@where, "CreatedUser.CompanyID", CreatedCompanyId);
            filterService.AddEqualsClause(@where, new string[] { "Job.InspectionID", "ChildJob.InspectionID" }, InspectionIdForJobs);
            filterService.AddNotInClause(@where, "Job.ContractID", NotContractIds?.ToArray(), allowNull: true);
            // Needs the CouncilRoad join that BuildJobJoins adds for the same NotCouncilIds.
            AddJobNotCouncilClause(@where);
            if (!NotAssetIds.IsNullOrEmpty()) {
                // Excludes any job that has a JobAsset row for a listed asset, whatever that row's
                // Status; the not exists subquery means this does not depend on the JobAsset join.
                @where.Append(" and not exists (select 1 from JobAsset where JobAsset.JobID = Job._id and JobAsset.AssetID in (" + String.Join(",", NotAssetIds) + "))");
            }
            filterService.AddNotInClause(@where, "Point.PointTypeID", NotPointTypeIds?.ToArray(), allowNull: true);
            filterService.AddEqualsClause(@where, "Job.LinkedJobID", LinkedJobId);
            AddSynchronisedClause(@where, "Job._id");
            // DateTime.Now is read when the string is built, so the overdue cutoff stays fixed for
            // as long as the clause text is reused.
            filterService.AddLessThanClause(@where, "Job.DueDate", Overdue == null ? (long?)null : DateTime.Now.ToLong()); // overdue is "upcoming" too
            AddJobDistanceFromMeClause(@where);
            filterService.AddNotNullClause(@where, Ets, "Job.ETSID");

            if (ContainerInspectionID.HasValue || ContainerInspectionUniqueID != null) {
                var clauses = new List<string>();
                if (ContainerInspectionID.HasValue) {
                    // Both container conditions are collected first and ORed, so a link row found
                    // by either id or unique id is enough.
                    clauses.Add($"CustomModuleLink.InspectionID = {ContainerInspectionID}");
                }
                if (ContainerInspectionUniqueID != null) {
                    // Quotes are doubled here as for UniqueID above.
                    clauses.Add($"CustomModuleLink.InspectionUniqueID = '{ContainerInspectionUniqueID.Replace("'", "''")}'");
                }

                if (clauses.Count > 0) {
                    @where.Append(" and (" + String.Join(" or ", clauses) + ")");
                }
            }

            filterService.AddEqualsClause(@where, "WorkflowItem.Code", WorkflowItemCode);
            filterService.AddEqualsClause(@where, "WorkflowItemHistory.WorkflowItemID", WorkflowItemID);

            if (UseAndForAssignedToAndFlagged) {
                filterService.AddEqualsClause(@where, "Job.AssignedUserID", JobAssignedToUserId);
                filterService.AddEqualsClause(@where, "AssignedUser.CompanyID", JobAssignedToCompanyId);
                // In AND mode, FlaggedToMe is tested as a non-null Flag._id, which relies on the
                // current-user Flag join that BuildJobJoins adds for the same setting.
                filterService.AddNotNullTrueClause(@where, FlaggedToMe, "Flag._id");
                filterService.AddEqualsClause(@where, "Flag.SystemUserID", FlaggedToUserId);
            }
            else {
                // In OR mode each group is built in its own builder without a leading " and ", and
                // the returned flags decide what enters the OR list. The assigned user and company
                // share one builder, so with both set they stay ANDed inside their group, as in
                // (user and company) or flagged. With none set, nothing is appended.
                var systemUserClause = new StringBuilder();
                bool systemUserAdded = filterService.AddEqualsClause(systemUserClause, "Job.AssignedUserID", JobAssignedToUserId, false);
                systemUserAdded |= filterService.AddEqualsClause(systemUserClause, "AssignedUser.CompanyID", JobAssignedToCompanyId, systemUserAdded);

                var flaggedClause = new StringBuilder();
                bool flagAdded = filterService.AddNotNullTrueClause(flaggedClause, FlaggedToMe, "Flag._id", false);
                var flaggedToUserClause = new StringBuilder();
                bool flagUserAdded = filterService.AddEqualsClause(flaggedToUserClause, "Flag.SystemUserID", FlaggedToUserId, false);

                var combinedClauses = new List<string>();
                if (systemUserAdded) { combinedClauses.Add(systemUserClause.ToString()); }
                if (flagAdded) { combinedClauses.Add(flaggedClause.ToString()); }
                if (flagUserAdded) { combinedClauses.Add(flaggedToUserClause.ToString()); }

                if (systemUserAdded | flagAdded | flagUserAdded) {
                    @where.Append(" and (" + String.Join(" or ", combinedClauses) + ")");
                }
            }


            // The company and contract limit is applied after the assignee block.
            AddJobCompanyContractClause(@where);

            return @where.ToString();
        }

        /// <summary>
        /// Capital-work counterpart of the workflow joins in BuildJobJoins, matching history rows
        /// where SourceTableName is 'CapitalWork'; it returns an empty string when no workflow
        /// filter is set.
        /// </summary>
        public string BuildCapitalWorkJoins() {
            var list = new List<string>();
            if (WorkflowItemCode != null || WorkflowItemID != null) {
                list.Add($"left outer join WorkflowItemHistory on WorkflowItemHistory._id = (select _id from WorkflowItemHistory where SourceTableName='CapitalWork' and SourceTableID=CapitalWork._id and Status={(int)DatabaseValue.Status.Active} order by Modified desc limit 1)");
                list.Add($"left outer join WorkflowItem on WorkflowItemHistory.WorkflowItemID=WorkflowItem._id");
            }
            return String.Join(" ", list);
        }

        /// <summary>
        /// Builds the capital-work where clause, starting from 1=1 and appending AND conditions.
        /// forCapitalWorkTask switches the status tests to CapitalWorkTask columns; the task id,
        /// NotCapitalWorkTaskIDs and task company tests also refer to CapitalWorkTask. Other
        /// conditions refer to CapitalWork, Contract, Asset, CreatedUser, SupervisorCompany and
        /// CustomModuleLink, which the caller's query must supply.
        /// </summary>
        public string BuildCapitalWorksWhereClause(bool forCapitalWorkTask = false) {
            var @where = new StringBuilder();

            // Returns 1=0 when every status is explicitly off, and whenever FlaggedToMe is true,
            // because this method writes no flag condition for capital works.
            if (!ShowCapitalWorks || FlaggedToMe == true) {
                return "1=0";
            }

            @where.Append("1=1");

            var filterService = Mvx.IoCProvider.Resolve<IWhereClauseService>();

            if (forCapitalWorkTask) {
                AddCapitalWorkTaskStatusClause(@where);
            }
            else {
                AddCapitalWorksStatusClause(@where);
            }
            AddSynchronisedClause(@where, "CapitalWork._id");

            var clauses = new List<string>();
            if (CapitalWorkId != null) { clauses.Add($"CapitalWork._id = {CapitalWorkId}"); }
            if (CapitalWorkTaskId != null) { clauses.Add($"CapitalWorkTask._id = {CapitalWorkTaskId}"); }
            if (clauses.Count > 0) {
                @where.Append(" and (" + String.Join(" or ", clauses) + ")");
            }

            AddCapitalWorksAssignedToUserIDClause(@where);
            // The company and contract limit applies twice: first to the supervisor company per
            // contract, then to the companies of task assignees per contract.
            AddCapitalWorkNotCompanyContractClause(@where);
            AddCapitalWorkTasksCompanyContractClause(@where);

            filterService.AddBooleanClause(@where, CapitalWorkAssignedToMyCompanyOnly, "SupervisorCompany._id", App.CompanyID.ToString());
            // No to-field is passed, so each range is matched as a point window around
            // CapitalWork.FromTDI on the matching carriageway.
            AddChainageClause(@where, "CapitalWork.Carriageway", "CapitalWork.FromTDI");

            filterService.AddNotEqualsClause(@where, "CapitalWork._id", NotCapitalWorkId);
            filterService.AddEqualsClause(@where, "Contract.RegionID", RegionId);
            filterService.AddEqualsClause(@where, "CapitalWork.ContractID", ContractId);
            // The created bounds filter ActualStart and the completed bounds filter ActualFinish.
            // Upper bounds go through AddDays(1) before they are passed on, and the ActualFinish
            // upper bound uses a strict less-than.
            filterService.AddGreaterThanOrEqualToClause(@where, "CapitalWork.ActualStart", CreatedDateFrom);
            filterService.AddLessThanOrEqualToClause(@where, "CapitalWork.ActualStart", CreatedDateTo.AddDays(1));
            filterService.AddGreaterThanOrEqualToClause(@where, "CapitalWork.ActualFinish", CompletedDateFrom);
            filterService.AddLessThanClause(@where, "CapitalWork.ActualFinish", CompletedDateTo.AddDays(1));
            filterService.AddLessThanOrEqualToClause(@where, "CapitalWork.PlannedStart", PlannedStartTo);
            filterService.AddGreaterThanOrEqualToClause(@where, "CapitalWork.PlannedStart", PlannedStartFrom);
            filterService.AddLessThanOrEqualToClause(@where, "CapitalWork.PlannedFinish", PlannedCompletionTo.AddDays(1));
            filterService.AddGreaterThanOrEqualToClause(@where, "CapitalWork.PlannedFinish", PlannedCompletionFrom);
            // DueDateFrom and DueDateTo act on PlannedFinish in this clause.
            filterService.AddGreaterThanOrEqualToClause(@where, "CapitalWork.PlannedFinish", DueDateFrom);
            filterService.AddLessThanOrEqualToClause(@where, "CapitalWork.PlannedStart", CurrentPlannedStartTo.AddDays(1), allowNull: PlannedStartOrCompletionNotNull ?? false);
            filterService.AddGreaterThanOrEqualToClause(@where, "CapitalWork.PlannedStart", CurrentPlannedStartFrom, allowNull: PlannedStartOrCompletionNotNull ?? false);
            if (CurrentPlannedStartFromIfCompletionNull != null) {
                @where.Append($" and (CapitalWork.PlannedFinish is not null or CapitalWork.PlannedStart >= {CurrentPlannedStartFromIfCompletionNull})");
            }
            if (LocationBounds != null) {
                // Capital works are tested by their stored Location geometry, so the
                // IncludeAllLinearJobs exception does not apply here.
                @where.Append(" and ST_Intersects(GeomFromText('" + LocationBounds.AsText() + "'), CapitalWork.Location) = 1");
            }
            filterService.AddLessThanOrEqualToClause(@where, "CapitalWork.PlannedFinish", CurrentPlannedCompletionTo.AddDays(1), allowNull: PlannedStartOrCompletionNotNull ?? false);
            filterService.AddGreaterThanOrEqualToClause(@where, "CapitalWork.PlannedFinish", CurrentPlannedCompletionFrom, allowNull: PlannedStartOrCompletionNotNull ?? false);
            filterService.AddLessThanClause(@where, "CapitalWork.PlannedFinish", DueDateTo.AddDays(1));
            filterService.AddEqualsClause(@where, "CapitalWork.CreatedUserID", CreatedUserId);
            filterService.AddEqualsClause(@where, "CreatedUser.CompanyID", CreatedCompanyId);
            filterService.AddNotInClause(@where, "CapitalWork.ContractID", NotContractIds?.ToArray(), allowNull: true);
            filterService.AddNotInClause(@where, "CapitalWork.AssetID", NotAssetIds?.ToArray(), allowNull: true);
            // The return value tells whether an overdue condition was written; only then is
            // ActualStart required to be null, so overdue capital works are ones planned to start
            // before now that have not started.
            if (filterService.AddLessThanClause(@where, "CapitalWork.PlannedStart", Overdue == null ? (long?)null : DateTime.Now.ToLong())) { // overdue is "upcoming" too
                @where.Append(" and CapitalWork.ActualStart is null");
            }
            filterService.AddEqualsClause(@where, "Asset.AssetTypeID", AssetTypeId);
            filterService.AddEqualsClause(@where, "CapitalWork.AssetID", AssetId);

            if (ContainerInspectionID.HasValue || ContainerInspectionUniqueID != null) {
                var containerClauses = new List<string>();
                if (ContainerInspectionID.HasValue) {
                    containerClauses.Add($"CustomModuleLink.InspectionID = {ContainerInspectionID}");
                }
                if (ContainerInspectionUniqueID != null) {
                    containerClauses.Add($"CustomModuleLink.InspectionUniqueID = '{ContainerInspectionUniqueID.Replace("'", "''")}'");
                }

                if (containerClauses.Count > 0) {
                    @where.Append(" and (" + String.Join(" or ", containerClauses) + ")");
                }
            }

            filterService.AddEqualsClause(@where, "WorkflowItem.Code", WorkflowItemCode);
            filterService.AddEqualsClause(@where, "WorkflowItemHistory.WorkflowItemID", WorkflowItemID);

            filterService.AddInClause(@where, "CapitalWork._id", CapitalWorkIDs?.ToArray(), allowNull: true);
            filterService.AddNotInClause(@where, "CapitalWork._id", NotCapitalWorkIDs?.ToArray());
            filterService.AddNotInClause(@where, "CapitalWorkTask._id", NotCapitalWorkTaskIDs?.ToArray());

            // The distance filter is appended last; see AddCapitalWorksDistanceFromMeClause.
            AddCapitalWorksDistanceFromMeClause(@where);

            return @where.ToString();
        }

        /* HELPER FUNCTIONS */

        private string GetCompletionStatusClause(bool? showOpen, bool? showComplete, bool? showNoAction) {
            // Each flag that is true adds one Job.Completed equality, and they are joined with OR;
            // for example open plus no-action gives (Job.Completed = open or Job.Completed =
            // no-action) using the enum numbers. No true flag gives null.
            var clauses = new List<string>();
            if (showOpen ?? false) { clauses.Add($"Job.Completed = {(int)DatabaseValue.JobCompleteStatus.Open}"); }
            if (showComplete ?? false) { clauses.Add($"Job.Completed = {(int)DatabaseValue.JobCompleteStatus.Completed}"); }
            if (showNoAction ?? false) { clauses.Add($"Job.Completed = {(int)DatabaseValue.JobCompleteStatus.NoActionRequired}"); }
            return (clauses.Count > 0 ? ("(" + String.Join(" or ", clauses) + ")") : null);
        }

        /// <summary>
        /// Wraps the activity-type filter and the completion-state OR group as (filter and
        /// (status)); returns null when no flag is true, and BuildJobWhereClause skips null.
        /// </summary>
        private string GetJobTypeClause(bool? showOpen, bool? showComplete, bool? showNoAction, string activityTypeFilter) {
            if ((showOpen ?? false) || (showComplete ?? false) || (showNoAction ?? false)) {
                var clause = new StringBuilder();
                clause.Append("(").Append(activityTypeFilter);

                var completionStatusClause = GetCompletionStatusClause(showOpen, showComplete, showNoAction);
                if (!string.IsNullOrWhiteSpace(completionStatusClause)) {
                    clause.Append(" and " + completionStatusClause);
                }
                clause.Append(")");
                return clause.ToString();
            }
            
            return null;
        }

        /*
         * All on means show everything not not completed (calculate ApprovedDate, FutureWorks and completed = 0)
         * (Approved only) (calculate ApprovedDate != null and Completed==0)
         * (Submitted only) (calculate ApprovedDate == null and FutureWorks==0 and Completed==0)
         * (Future only) (calculate ApprovedDate == null and FutureWorks==1 and Completed==0)
         * none plus completed/no action means only show completed/no action
         * ((Approved + Submitted) only) (calculate ApprovedDate!=null and Completed==0 or (ApprovedDate == null and FutureWorks==0 and Completed==0)) this same clause applies to ((Approved + Future only)) where FutureWorks is updated during flow
         * ((Approved/Future/Submitted) + completed/no action means only show completed/no action)
         */
        private string GetProvisionalClause(bool showApproved, bool showSubmitted, bool showFuture, bool showCompleted, bool showNoAction, string activityTypeFilter)
        {
            // Chooses one approval and completion condition for each combination of the five
            // flags, following the table above. Approval is read from Job.ApprovedDate, submitted
            // versus future from Job.FutureWorks, and unfinished rows need Job.Completed = Open;
            // completed and no-action are ORed in as their own Job.Completed values. Returns null
            // when no flag is set.
            if (showApproved || showSubmitted || showFuture || showCompleted || showNoAction) {
                var clause = new StringBuilder();
                clause.Append("(").Append(activityTypeFilter);

                string calculatedClause;
                string completionStatusClause = GetCompletionStatusClause(false, showCompleted, showNoAction); // false so that only completed and not completed options appear on other statuses
                if (showApproved && !showSubmitted && !showFuture && !showCompleted && !showNoAction) {
                    calculatedClause = $"Job.ApprovedDate is not null and Job.Completed = {(int)DatabaseValue.JobCompleteStatus.Open}";
                }
                else if (!showApproved && showSubmitted && !showFuture && !showCompleted && !showNoAction) {
                    calculatedClause = $"Job.ApprovedDate is null and Job.FutureWorks = 0 and Job.Completed = {(int)DatabaseValue.JobCompleteStatus.Open}";
                }
                else if (!showApproved && !showSubmitted && showFuture && !showCompleted && !showNoAction) {
                    calculatedClause = $"Job.ApprovedDate is null and Job.FutureWorks = 1 and Job.Completed = {(int)DatabaseValue.JobCompleteStatus.Open}";
                }
                else if (!showApproved && !showSubmitted && !showFuture) {
                    // With no approval option ticked, the outer test guarantees completed or
                    // no-action is on, so completionStatusClause is not null here.
                    calculatedClause = completionStatusClause;
                }
                else if (showApproved && showSubmitted && !showFuture && !showCompleted && !showNoAction) {
                    calculatedClause = $"(Job.ApprovedDate is not null or (Job.ApprovedDate is null and Job.FutureWorks = 0)) and Job.Completed={(int)DatabaseValue.JobCompleteStatus.Open}";
                }
                else if (showApproved && !showSubmitted && showFuture && !showCompleted && !showNoAction) {
                    calculatedClause = $"(Job.ApprovedDate is not null or Job.FutureWorks = 1) and Job.Completed={(int)DatabaseValue.JobCompleteStatus.Open}";
                }
                else if (showApproved && !showSubmitted && !showFuture && (showCompleted || showNoAction)) {
                    // For example approved plus completed gives (ApprovedDate is not null and
                    // Completed = Open) or (Completed = Completed), with the enum numbers in place
                    // of the names.
                    calculatedClause = $"(Job.ApprovedDate is not null and Job.Completed={(int)DatabaseValue.JobCompleteStatus.Open}) or {completionStatusClause}";
                }
                else if (!showApproved && showSubmitted && showFuture && !showCompleted && !showNoAction) {
                    calculatedClause = $"Job.ApprovedDate is null and Job.Completed={(int)DatabaseValue.JobCompleteStatus.Open}";
                }
                else if (!showApproved && showSubmitted && !showFuture && (showCompleted || showNoAction)) {
                    calculatedClause = $"(Job.ApprovedDate is null and Job.FutureWorks = 0 and Job.Completed={(int)DatabaseValue.JobCompleteStatus.Open}) or {completionStatusClause}";
                }
                else if (!showApproved && !showSubmitted && showFuture && (showCompleted || showNoAction)) {
                    calculatedClause = $"(Job.ApprovedDate is null and Job.FutureWorks = 1 and Job.Completed={(int)DatabaseValue.JobCompleteStatus.Open}) or {completionStatusClause}";
                }
                else if (showApproved && showSubmitted && showFuture && !showCompleted && !showNoAction) {
                    calculatedClause = $"Job.Completed={(int)DatabaseValue.JobCompleteStatus.Open}";
                }
                else if (showApproved && !showSubmitted && showFuture && (showCompleted || showNoAction)) {
                    calculatedClause = $"((Job.ApprovedDate is not null or (Job.ApprovedDate is null and Job.FutureWorks = 1)) and Job.Completed={(int)DatabaseValue.JobCompleteStatus.Open}) or {completionStatusClause}";
                }
                else if (showApproved && showSubmitted && !showFuture && (showCompleted || showNoAction)) {
                    calculatedClause = $"((Job.ApprovedDate is not null or (Job.ApprovedDate is null and Job.FutureWorks = 0)) and Job.Completed={(int)DatabaseValue.JobCompleteStatus.Open}) or {completionStatusClause}";
                }
                else if (!showApproved && showSubmitted && showFuture && (showCompleted || showNoAction)) {
                    calculatedClause = $"(Job.ApprovedDate is null and Job.Completed={(int)DatabaseValue.JobCompleteStatus.Open}) or {completionStatusClause}";
                }
                else if (showApproved && showSubmitted && showFuture && (showCompleted != showNoAction)) {
                    calculatedClause = GetCompletionStatusClause(true, showCompleted, showNoAction); // all except "none completed statuses" combo
                }
                else {
                    // Reached only when all five flags are true, so no extra condition is added
                    // and the sub-filter keeps every approval and completion state of its job
                    // types.
                    calculatedClause = null;
                }

                // When the calculated condition is null, the clause is just the activity-type
                // filter in parentheses.
                if (!String.IsNullOrWhiteSpace(calculatedClause)) {
                    clause.Append(" and (" + calculatedClause + ")");
                }
                clause.Append(")");

                return clause.ToString();
            }
            
            return null;
        }

        /// <summary>
        /// Appends one parenthesised OR of a forward and a reverse carriageway test, and returns
        /// whether it wrote anything; nothing is written unless ChainageRadius and at least one
        /// range are set. With chainageToField given, records with no to value are tested as points
        /// and records with both ends as lines that must overlap the window. Without it, every
        /// record is tested as a point. prefixAnd controls the leading " and ".
        /// </summary>
        private bool AddChainageClause(StringBuilder @where, string carriagewayField, string chainageFromField, string chainageToField = null, bool prefixAnd = true) {
            if ((ForwardChainageRange != null || ReverseChainageRange != null) && ChainageRadius != null) {
                if (prefixAnd) { @where.Append(" and "); }
                @where.Append("(");

                int minChainage, maxChainage, reverseMinChainage, reverseMaxChainage;

                var clauses = new List<string>();

                if (ForwardChainageRange != null) {
                    // For example, forward range 100–200 with radius 10 gives a window of 90–210.
                    // A missing maximum takes the minimum, and a missing minimum counts as 0.
                    minChainage = ForwardChainageRange.MinChainage.GetValueOrDefault() - ChainageRadius.GetValueOrDefault();
                    maxChainage = (ForwardChainageRange.MaxChainage ?? ForwardChainageRange.MinChainage).GetValueOrDefault() + ChainageRadius.GetValueOrDefault();

                    if (chainageToField != null) {
                        // A line overlaps the window when from < max and min < to, strict on both
                        // sides, so a line that only touches an end is left out; with window
                        // 90–210, a line from 210 to 300 is excluded.
                        if (ForwardChainageRange.MinChainage != null && ForwardChainageRange.MaxChainage != null) {
                            clauses.Add(
                                $"({carriagewayField}={(int)DatabaseValue.Carriageway.Forward} and " +
                                $"(({chainageToField} is null and {chainageFromField}>={minChainage} and {chainageFromField}<={maxChainage}) or " +
                                $"({chainageToField} is not null and {chainageFromField}<{maxChainage} and {minChainage}<{chainageToField})))"
                            );
                        }
                        else if (ForwardChainageRange.MinChainage != null) {
                            // With only a minimum, the window is the minimum plus or minus the
                            // radius, for points and lines alike.
                            clauses.Add(
                                $"({carriagewayField}={(int)DatabaseValue.Carriageway.Forward} and " +
                                $"(({chainageToField} is null and {chainageFromField}>={minChainage} and {chainageFromField}<={maxChainage}) or " +
                                $"({chainageToField} is not null and {chainageFromField}<={ForwardChainageRange.MinChainage + ChainageRadius} and {ForwardChainageRange.MinChainage - ChainageRadius}<={chainageToField})))"
                            );
                        }
                    }
                    else {
                        // Point-only form, used when no to-field is passed, as in the capital-work
                        // clause.
                        clauses.Add(
                                $"({carriagewayField}={(int)DatabaseValue.Carriageway.Forward} and " +
                                $"{chainageFromField}>={minChainage} and {chainageFromField}<={maxChainage})"
                        );
                    }
                }

                if (ReverseChainageRange != null) {
                    // reverseMinChainage holds the larger bound and reverseMaxChainage the smaller
                    // one. For example a reverse range with MinChainage 200, MaxChainage 300 and
                    // radius 10 gives reverseMinChainage 310 and reverseMaxChainage 190, so points
                    // from 190 to 310 match.
                    reverseMinChainage = (ReverseChainageRange.MaxChainage ?? ReverseChainageRange.MinChainage).GetValueOrDefault() + ChainageRadius.GetValueOrDefault();
                    reverseMaxChainage = ReverseChainageRange.MinChainage.GetValueOrDefault() - ChainageRadius.GetValueOrDefault();

                    if (chainageToField != null) {
                        if (ReverseChainageRange.MinChainage != null && ReverseChainageRange.MaxChainage != null) {
                            clauses.Add(
                                $"({carriagewayField}={(int)DatabaseValue.Carriageway.Reverse} and " +
                                $"(({chainageToField} is null and {chainageFromField}>={reverseMaxChainage} and {chainageFromField}<={reverseMinChainage}) or " +
                                $"({chainageToField} is not null and {chainageFromField}<{reverseMinChainage} and {reverseMaxChainage}<{chainageToField})))"
                            );
                        }
                        else if (ReverseChainageRange.MinChainage != null) {
                            clauses.Add(
                                $"({carriagewayField}={(int)DatabaseValue.Carriageway.Reverse} and " +
                                $"(({chainageToField} is null and {chainageFromField}>={reverseMaxChainage} and {chainageFromField}<={reverseMinChainage}) or " +
                                $"({chainageToField} is not null and {chainageFromField}<={ReverseChainageRange.MinChainage + ChainageRadius} and {ReverseChainageRange.MinChainage - ChainageRadius}<={chainageToField})))"
                            );
                        }
                        
                    }
                    else {
                        clauses.Add(
                            $"({carriagewayField}={(int)DatabaseValue.Carriageway.Reverse} and " +
                            $"{chainageFromField}>={reverseMaxChainage} and {chainageFromField}<={reverseMinChainage})"
                        );
                    }
                }

                // Forward and reverse tests are ORed, so a record on either carriageway that falls
                // inside that carriageway's window passes.
                @where.Append(String.Join(" or ", clauses));
                @where.Append(")");

                return true;
            }

            return false;
        }
        /// <summary>
        /// Excludes jobs on roads of the listed councils, using the CouncilRoad join from
        /// BuildJobJoins. Besides the NOT IN test, a job passes when it has no council road, no
        /// carriageway, or a from chainage inside the council road's span for its carriageway. The
        /// reverse span runs from ChainageFromReverse down to ChainageToReverse, so its comparisons
        /// are flipped.
        /// </summary>
        private bool AddJobNotCouncilClause(StringBuilder @where) {
            if (NotCouncilIds != null && NotCouncilIds.Count > 0) {
                var filterService = Mvx.IoCProvider.Resolve<IWhereClauseService>();
                filterService.AddNotInClause(@where, "CouncilRoad.CouncilID", NotCouncilIds?.ToArray(), allowNull: true);
                @where.Append($" and (CouncilRoad.CouncilID is null or Job.Carriageway is null or (Job.Carriageway={(int)DatabaseValue.Carriageway.Forward} and Job.ChainageFrom >= CouncilRoad.ChainageFromForward and Job.ChainageFrom <= CouncilRoad.ChainageToForward)");
                @where.Append($" or (Job.Carriageway={(int)DatabaseValue.Carriageway.Reverse} and Job.ChainageFrom <= CouncilRoad.ChainageFromReverse and Job.ChainageFrom >= CouncilRoad.ChainageToReverse))");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Appends a flat-earth distance test. The metres per degree for the latitude and longitude
        /// differences at the current latitude are squared and used to weight the squared
        /// coordinate differences, and the sum is compared with DistanceFromMe squared, so no
        /// square root is needed in SQL.
        /// </summary>
        private bool AddJobDistanceFromMeClause(StringBuilder @where) {
            if (DistanceFromMe != null && CurrentLatitude != null && CurrentLongitude != null) {
                // https://en.wikipedia.org/wiki/Geographic_coordinate_system#Latitude_and_longitude
                Func<double?, double> getLongDistancePerDegree = (latDegrees) => {
                    // This formula weights the latitude difference: at the equator it gives
                    // 111132.954 - 559.822 + 1.175, about 110574 m per degree.
                    var latRadians = latDegrees.ToRadians().GetValueOrDefault();
                    return 111132.954 - 559.822 * Math.Cos(2.0 * latRadians) + 1.175 * Math.Cos(4.0 * latRadians);
                };
                Func<double?, double> getLatDistancePerDegree = (latDegrees) => {
                    var latRadians = latDegrees.ToRadians().GetValueOrDefault();
                    // This weights the longitude difference by scaling 111132.954 by
                    // cos(latitude): 111132.954 at the equator and about 55566 at 60 degrees.
                    return 111132.954 * Math.Cos(latRadians);
                };
                var definitionMSquared = Math.Pow(getLongDistancePerDegree(CurrentLatitude), 2);
                var definitionPSquared = Math.Pow(getLatDistancePerDegree(CurrentLatitude), 2);
                // DistanceFromMe is squared and cast to int; 500 gives 250000 square metres.
                // FormattableString.Invariant keeps a dot as the decimal separator in the numbers
                // written to SQL.
                var distanceSquared = (int)Math.Pow((int)DistanceFromMe, 2);
                @where.Append(FormattableString.Invariant($" and {definitionMSquared} * (Job.GPSLat - {CurrentLatitude})*(Job.GPSLat - {CurrentLatitude}) + {definitionPSquared} * (Job.GPSLong - {CurrentLongitude}) * (Job.GPSLong - {CurrentLongitude}) < {distanceSquared}"));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Job form: pairs are matched against the assigned company and Job.ContractID.
        /// </summary>
        private bool AddJobCompanyContractClause(StringBuilder @where) {
            return AddCompanyContractClause(@where, JobCompanyIdContractIds, "AssignedCompany._id", "Job.ContractID");
        }

        /// <summary>
        /// Each flag that is not exactly true removes one state: not open removes works that have
        /// not started, not in progress removes started but unfinished ones, and not completed
        /// removes finished ones. With only InProgress true, what remains is ActualStart is not
        /// null and ActualFinish is null. Returns whether any condition was written.
        /// </summary>
        private bool AddCapitalWorksStatusClause(StringBuilder @where) {
            bool added = false;
            if (ShowCapitalWorksOpen != true) {
                @where.Append(" and CapitalWork.ActualStart is not null");
                added = true;
            }
            if (ShowCapitalWorksInProgress != true) {
                @where.Append(" and (CapitalWork.ActualStart is null or CapitalWork.ActualFinish is not null)");
                added = true;
            }
            if (ShowCapitalWorksCompleted != true) {
                @where.Append(" and CapitalWork.ActualFinish is null");
                added = true;
            }
            return added;
        }

        /// <summary>
        /// Same rules as AddCapitalWorksStatusClause, applied to each CapitalWorkTask's own
        /// ActualStart and ActualFinish.
        /// </summary>
        private bool AddCapitalWorkTaskStatusClause(StringBuilder @where) {
            bool added = false;
            if (ShowCapitalWorksOpen != true) {
                @where.Append(" and CapitalWorkTask.ActualStart is not null");
                added = true;
            }
            if (ShowCapitalWorksInProgress != true) {
                @where.Append(" and (CapitalWorkTask.ActualStart is null or CapitalWorkTask.ActualFinish is not null)");
                added = true;
            }
            if (ShowCapitalWorksCompleted != true) {
                @where.Append(" and CapitalWorkTask.ActualFinish is null");
                added = true;
            }
            return added;
        }

        /// <summary>
        /// A user matches as supervisor or through any active task assigned to them; a company
        /// matches only through an active task whose assigned user belongs to it. When both are
        /// set, both must hold.
        /// </summary>
        private bool AddCapitalWorksAssignedToUserIDClause(StringBuilder @where) {
            bool added = false;
            if (CapitalWorkAssignedToUserId != null) {
                @where.Append($" and (CapitalWork.SupervisorUserID={CapitalWorkAssignedToUserId} or exists (select _id from CapitalWorkTask where CapitalWorkID=CapitalWork._id and CapitalWorkTask.AssignedUserID={CapitalWorkAssignedToUserId} and CapitalWorkTask.Status={(int)DatabaseValue.Status.Active}))");
                added = true;
            }
            if (CapitalWorkAssignedToCompanyId != null) {
                @where.Append($" and exists(select CapitalWorkTask._id from CapitalWorkTask inner join SystemUser AssignedUser on CapitalWorkTask.AssignedUserID=AssignedUser._id " +
                    $"where CapitalWorkTask.CapitalWorkID = CapitalWork._id and AssignedUser.CompanyID={CapitalWorkAssignedToCompanyId} and CapitalWorkTask.Status={(int)DatabaseValue.Status.Active})");
                added = true;
            }
            return added;
        }

        /// <summary>
        /// Uses the database spatial Distance between the stored location and a point built from
        /// the current longitude and latitude with DatabaseValue.SRID, keeping works within
        /// DistanceFromMe; invariant formatting keeps dot decimals in the coordinates.
        /// </summary>
        private bool AddCapitalWorksDistanceFromMeClause(StringBuilder @where) {
            if (DistanceFromMe != null && CurrentLatitude != null && CurrentLongitude != null) {
                @where.Append(FormattableString.Invariant($" and Distance(CapitalWork.Location, ST_PointFromText('POINT({CurrentLongitude} {CurrentLatitude})', {DatabaseValue.SRID}), 1) <= {DistanceFromMe}"));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Capital-work form: pairs are matched against the supervisor company and
        /// CapitalWork.ContractID.
        /// </summary>
        private bool AddCapitalWorkNotCompanyContractClause(StringBuilder @where) {
            return AddCompanyContractClause(@where, CapitalWorkCompanyIdContractIds, "SupervisorCompany._id", "CapitalWork.ContractID");
        }

        /// <summary>
        /// Groups the pairs by contract and writes one (contract and company in list) test per
        /// contract, joined with OR; contracts listed in NotContractIds are skipped. For example
        /// pairs (company 1, contract 5), (2, 5) and (3, 7) give (contract = 5 and company in
        /// (1,2)) or (contract = 7 and company in (3)). A record on a contract with no pair does
        /// not match.
        /// </summary>
        private bool AddCompanyContractClause(StringBuilder @where, List<CompanyIdContractId> companyIdContractIds, string companyIdField, string contractIdField) {
            if (!companyIdContractIds.IsNullOrEmpty()) {
                var groupIdsByContractId = companyIdContractIds.GroupBy(ids => ids.ContractId);
                var clauses = new List<string>();
                foreach (var contractGroup in groupIdsByContractId) {
                    if (NotContractIds == null || !NotContractIds.Contains(contractGroup.Key)) {
                        clauses.Add($"({contractIdField} = {contractGroup.Key} and {companyIdField} in ({string.Join(",", contractGroup.Select(group => group.CompanyId))}))");
                    }
                }
                @where.Append(" and (" + String.Join(" or ", clauses) + ")");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps a capital work when the current company supervises it, when it has no active
        /// tasks, or when some active task on it is assigned to a user of a company paired with the
        /// work's contract. Unlike AddCompanyContractClause, this does not consult NotContractIds.
        /// </summary>
        private bool AddCapitalWorkTasksCompanyContractClause(StringBuilder @where) {
            if (!CapitalWorkTasksCompanyIdContractIds.IsNullOrEmpty()) {
                var groupIdsByContractId = CapitalWorkTasksCompanyIdContractIds.GroupBy(cc => cc.ContractId);
                var clauses = new List<string>();
                foreach (var group in groupIdsByContractId) {
                    clauses.Add($"exists (select CapitalWorkTask._id from CapitalWorkTask inner join SystemUser TaskAssignedUser on TaskAssignedUser._id = CapitalWorkTask.AssignedUserID " +
                        $"where CapitalWorkTask.CapitalWorkID=CapitalWork._id and TaskAssignedUser.CompanyID in " +
                        $"({string.Join(",", group.Select(cc => cc.CompanyId))}) and CapitalWork.ContractID={group.Key} and CapitalWorkTask.Status={(int)DatabaseValue.Status.Active})");
                }
                if (clauses.Any()) {
                    @where.Append($" and (SupervisorCompany._id = {App.CompanyID} or not exists (select CapitalWorkTask._id from CapitalWorkTask where CapitalWorkTask.Status={(int)DatabaseValue.Status.Active} and CapitalWorkTask.CapitalWorkID=CapitalWork._id) or ({string.Join(" or ", clauses)}))");
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes " and &lt;field&gt;&gt;0" when Synchronised is true and " and &lt;field&gt;&lt;0"
        /// when false, so an id of zero matches neither.
        /// </summary>
        private bool AddSynchronisedClause(StringBuilder @where, string fieldName) {
            if (Synchronised != null) {
                @where.Append(" and " + fieldName);
                if (Synchronised == true) {
                    @where.Append(">");
                }
                else {
                    @where.Append("<");
                }
                @where.Append("0");
                return true;
            }
            return false;
        }

        /// <summary>
        /// MemberwiseClone copies fields only, so the lists, ranges and polygon stay shared with
        /// the original.
        /// </summary>
        public IDeepClonable ShallowClone() {
            return MemberwiseClone() as JobAndCapitalWorkFilter;
        }

        /// <summary>
        /// Hands the clone service getters and setters for the saved sub-filter and both chainage
        /// ranges, plus list-cloning actions for the job-type filters, the three company-contract
        /// lists and ContractSettings, each with a factory for an empty list.
        /// </summary>
        public IDeepClonable DeepClone() {
            var cloneService = Mvx.IoCProvider.Resolve<ICloneService>();

            var clone = cloneService.DeepClone(this, new List<PropertyGetAndSet> {
                new PropertyGetAndSet(() => SavedJobTypeFilter, (filter) => { SavedJobTypeFilter = filter as JobTypeSubFilter; }),
                new PropertyGetAndSet(() => ForwardChainageRange, (range) => { ForwardChainageRange = range as ChainageRange; }),
                new PropertyGetAndSet(() => ReverseChainageRange, (range) => { ReverseChainageRange = range as ChainageRange; }),
            }, new List<Action> {
                () => cloneService.CloneListItems(new ListPropertyGetAndSet<JobTypeSubFilter>(() => new List<JobTypeSubFilter>(), () => JobTypeFilters, (nodes) => JobTypeFilters = nodes)),
                () => cloneService.CloneListItems(new ListPropertyGetAndSet<CompanyIdContractId>(() => new List<CompanyIdContractId>(), () => JobCompanyIdContractIds, (ids) => JobCompanyIdContractIds = ids)),
                () => cloneService.CloneListItems(new ListPropertyGetAndSet<CompanyIdContractId>(() => new List<CompanyIdContractId>(), () => CapitalWorkCompanyIdContractIds, (ids) => CapitalWorkCompanyIdContractIds = ids)),
                () => cloneService.CloneListItems(new ListPropertyGetAndSet<CompanyIdContractId>(() => new List<CompanyIdContractId>(), () => CapitalWorkTasksCompanyIdContractIds, (ids) => CapitalWorkTasksCompanyIdContractIds = ids)),
                () => cloneService.CloneListItems(new ListPropertyGetAndSet<ContractSetting>(() => new List<ContractSetting>(), () => ContractSettings, (setting) => ContractSettings = setting)),
            });

            return clone;
        }

        /// <summary>
        /// Per-contract settings carried with the filter; DeepClone copies them item by item.
        /// </summary>
        public List<ContractSetting> ContractSettings;
    }
}
