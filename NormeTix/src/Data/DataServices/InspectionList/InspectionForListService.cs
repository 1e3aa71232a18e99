/*
 * Turns an InspectionFilter into SQL text and runs it through three read-only repositories, one
 * per result shape. From supplies the shared joins and active-status conditions, and
 * SingleInspectionsQuery and RoutesQuery build on it. The public methods run those queries for
 * rows, wrap them in count(*) for totals, or feed their InspectionID column into LocationsWhere as
 * a subquery. The list appends route rows after single rows and sorts the combined list in memory.
 * GetInspectionLocations clears the filter's group id for the duration of one call and restores it
 * in a finally block.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models.Composite;
using static NormeTix.DatabaseValue;

namespace NormeTix.Data.DataServices.InspectionList
{
    /// <summary>
    /// Builds the inspection list, count and location queries as raw SQL over the local database.
    /// A route (a group with an InspectionRouteID) is listed as one row for the whole group; every
    /// other inspection is a row of its own. The filter adds its joins and conditions to the
    /// aliases set up in From.
    /// </summary>
    public class InspectionForListService : IInspectionForListService
    {
        /// <summary>
        /// Fills InspectionListItem rows from both the single and the route queries, and also runs
        /// the scalar count queries.
        /// </summary>
        private readonly IReadableRepositoryAsync<InspectionListItem> _inspectionListItemRepository;
        /// <summary>
        /// Fills the rows that LocationsWhere selects.
        /// </summary>
        private readonly IReadableRepositoryAsync<InspectionLocation> _inspectionLocationRepository;
        /// <summary>
        /// Receives the GroupId and Count pairs of the per-type count.
        /// </summary>
        private readonly IReadableRepositoryAsync<GroupInspectionCount> _groupInspectionCountRepository;

        public InspectionForListService(
            IReadableRepositoryAsync<InspectionListItem> inspectionListItemRepository,
            IReadableRepositoryAsync<InspectionLocation> inspectionLocationRepository,
            IReadableRepositoryAsync<GroupInspectionCount> groupInspectionCountRepository)
        {
            _inspectionListItemRepository = inspectionListItemRepository;
            _inspectionLocationRepository = inspectionLocationRepository;
            _groupInspectionCountRepository = groupInspectionCountRepository;
        }

        /// <summary>
        /// Yields the _id of the newest active status row for the inspection column passed in; the
        /// argument is placed into the SQL text as is. Ties on StatusDate go to the later Modified
        /// and then the higher _id, so one row is picked even when two statuses share a date. With
        /// no active status the subquery gives null, and the left join in From then leaves every
        /// LatestStatus column null.
        /// </summary>
        private static string LatestStatus(string inspectionId) =>
            $"(select _id from InspectionStatus where InspectionID = {inspectionId} and Status = {(int)Status.Active} order by StatusDate desc, Modified desc, _id desc limit 1)";

        /// <summary>
        /// Only Inspection, InspectionGroup and InspectionType are inner joins, so an inspection
        /// lacking a contract, asset, road or user still appears, with those columns null. The
        /// CustomModuleLink inner join is added only when a container id or unique id is set, and
        /// it keeps only inspections that have an active link row. The text ends in an open where
        /// clause, so callers append further "and" conditions directly after it.
        /// </summary>
        private static string From(InspectionFilter filter, bool onlyReturnCoreFields, string extraJoins = "") =>
            $@"from Inspection
            inner join InspectionGroup on Inspection.InspectionGroupID = InspectionGroup._id
            inner join InspectionType on Inspection.InspectionTypeID = InspectionType._id
            left outer join Contract on Inspection.ContractID = Contract._id
            left outer join Asset on Inspection.AssetID = Asset._id
            left outer join AssetType on Asset.AssetTypeID = AssetType._id
            left outer join ContractRoad on Inspection.ContractRoadID = ContractRoad._id
            left outer join SystemUser CreatedUser on Inspection.CreatedUserID = CreatedUser._id
            left outer join Company CreatedCompany on CreatedUser.CompanyID = CreatedCompany._id
            left outer join SystemUser AssignedUser on Inspection.AssignedUserID = AssignedUser._id
            left outer join Company AssignedCompany on AssignedUser.CompanyID = AssignedCompany._id
            left outer join InspectionStatus LatestStatus on LatestStatus._id = {LatestStatus("Inspection._id")}
            {extraJoins}
            {(filter.ContainerInspectionID != null || filter.ContainerInspectionUniqueID != null ? $"inner join CustomModuleLink on CustomModuleLink.SourceTableName = 'Inspection' and CustomModuleLink.SourceTableID = Inspection._id and CustomModuleLink.Status = {(int)Status.Active}" : "")}
            {filter.BuildJoinsForInspection(onlyReturnCoreFields)}
            where Inspection.Status = {(int)Status.Active} and InspectionGroup.Status = {(int)Status.Active}";

        /// <summary>
        /// Selects the link's sort order under the same condition From uses to join
        /// CustomModuleLink. The two conditions must stay in step, or the select would name a table
        /// the query never joined.
        /// </summary>
        private static string ContainerSortOrder(InspectionFilter filter) =>
            filter.ContainerInspectionID != null || filter.ContainerInspectionUniqueID != null ? ", CustomModuleLink.SortOrder as ContainerSortOrder" : "";

        /// <summary>
        /// One row per inspection. With inRoutes false the inspections of routes are left out,
        /// because the route row stands for them.
        /// </summary>
        private static string SingleInspectionsQuery(InspectionFilter filter, bool onlyReturnCoreFields, bool inRoutes) =>
            $@"select Inspection.InspectionGroupID, InspectionGroup.UniqueID as InspectionGroupUniqueID, Inspection._id as InspectionID, Inspection.UniqueID as InspectionUniqueID,
            Inspection.OtherDirectionInspectionID, Inspection.OtherDirectionInspectionUniqueID, Asset.AssetTypeID, Inspection.AssetID, Asset.UniqueID as AssetUniqueID,
            Inspection.ChainageFrom, Inspection.ChainageTo, Inspection.Name, Asset.Code as AssetCode, Asset.Name as AssetName, ContractRoad.SectionName as AssetSectionName,
            1 as InspectionCount, exists (select 1 from InspectionStatus iss where iss.InspectionID = Inspection._id and iss.Status = {(int)Status.Active} and iss.InspectionStatus = {(int)InspectionStatus.Completed}) as CompletedInspections,
            LatestStatus.InspectionStatus as CurrentInspectionStatus, LatestStatus.Modified as StatusModifiedDate, LatestStatus.ModifiedUserID as StatusModifiedUserID,
            LatestStatus.GPSLat as InspectionGpsLat, LatestStatus.GPSLong as InspectionGpsLong,
            InspectionType.Name as InspectionTypeName, Inspection.InspectionTypeID, InspectionType.CompanyID as InspectionTypeCompanyID, InspectionType.Category as InspectionTypeCategory,
            Inspection.RoadID, Inspection.PlannedDate, Inspection.PlannedDateFrom, Inspection.PlannedDateTo, Inspection.CreatedDate,
            CreatedUser.Firstname || ' ' || CreatedUser.Lastname as CreatedUserName, CreatedCompany.Abbreviation as CreatedCompanyAbbreviation,
            AssignedUser.Firstname || ' ' || AssignedUser.Lastname as AssignedUserName, AssignedCompany.Abbreviation as AssignedCompanyAbbreviation,
            Inspection.ContractID, Contract.RegionID, AssetType.BackgroundColour as AssetBackgroundColour, AssetType.ForegroundColour as AssetForegroundColour,
            AssetType.Prefix as AssetTypePrefix, AssetType.SpatialType as AssetTypeSpatialType, Inspection.Carriageway, Inspection.CapitalWorkID as ParentCapitalWorkID,
            Inspection.QuickInspectionParentID, Inspection.Comments{ContainerSortOrder(filter)}
            {(onlyReturnCoreFields ? "" : $@", (select count(*) from Job where Job.InspectionID = Inspection._id and Job.Status = {(int)Status.Active}) as JobCount,
            (select count(*) from CustomModuleLink ContentLink where ContentLink.InspectionID = Inspection._id and ContentLink.Status = {(int)Status.Active}) as ContainerContentCount,
            StatusUser.Firstname || ' ' || StatusUser.Lastname as StatusModifiedUserName, StatusCompany._id as StatusModifiedCompanyID, StatusCompany.Name as StatusModifiedCompanyName, StatusCompany.Abbreviation as StatusModifiedCompanyAbbreviation,
            (select _id || FileExtension from Photo where SourceTableName = 'Inspection' and SourceTableID = Inspection._id and Status = {(int)Status.Active} order by ImageType desc, Modified desc limit 1) as LatestPhotoFileName,
            (select ThumbnailURL from Photo where SourceTableName = 'Inspection' and SourceTableID = Inspection._id and Status = {(int)Status.Active} order by ImageType desc, Modified desc limit 1) as ThumbnailURL,
            ParentJobType.ActivityType as ParentJobTypeActivityType, ParentJobType.Colour as ParentJobTypeColour, ParentJobType.Name as ParentJobTypeName")}
            {From(filter, onlyReturnCoreFields, onlyReturnCoreFields ? "" : @"left outer join SystemUser StatusUser on LatestStatus.ModifiedUserID = StatusUser._id
            left outer join Company StatusCompany on StatusUser.CompanyID = StatusCompany._id
            left outer join Job ParentJob on Inspection.JobID = ParentJob._id
            left outer join Intervention ParentIntervention on ParentJob.InterventionID = ParentIntervention._id
            left outer join JobType ParentJobType on ParentIntervention.JobTypeID = ParentJobType._id")}
            {(inRoutes ? "" : "and InspectionGroup.InspectionRouteID is null")}
            {filter.BuildWhereClause(InspectionFilter.FilterDestination.SingleInspectionQuery)}";

        /// <summary>
        /// One row per route, over the route's top-level inspections; the outer query applies the
        /// date ranges to the group's first start and last completion.
        /// </summary>
        private static string RoutesQuery(InspectionFilter filter) =>
            $@"select Routes.* from (
            select InspectionGroup._id as InspectionGroupID, InspectionGroup.UniqueID as InspectionGroupUniqueID, InspectionRoute.Name as Name,
            count(distinct Inspection._id) as InspectionCount, count(distinct CompletedStatus.InspectionID) as CompletedInspections,
            min(StartedStatus.StatusDate) as InspectionStartedDate, max(CompletedStatus.StatusDate) as InspectionCompletedDate,
            (select iss.InspectionStatus from InspectionStatus iss inner join Inspection i on iss.InspectionID = i._id where i.InspectionGroupID = InspectionGroup._id and iss.Status = {(int)Status.Active} order by iss.StatusDate desc, iss.Modified desc, iss._id desc limit 1) as CurrentInspectionStatus,
            max(LatestStatus.Modified) as StatusModifiedDate, InspectionType.Name as InspectionTypeName, Inspection.InspectionTypeID, InspectionType.CompanyID as InspectionTypeCompanyID,
            InspectionType.Category as InspectionTypeCategory, Inspection.ContractID, Contract.RegionID, Asset.AssetTypeID, count(distinct Asset.AssetTypeID) > 1 as MixedAssetTypes,
            AssetType.BackgroundColour as AssetBackgroundColour, AssetType.ForegroundColour as AssetForegroundColour, AssetType.Prefix as AssetTypePrefix, AssetType.SpatialType as AssetTypeSpatialType,
            min(Inspection.CreatedDate) as CreatedDate, CreatedUser.Firstname || ' ' || CreatedUser.Lastname as CreatedUserName, CreatedCompany.Abbreviation as CreatedCompanyAbbreviation,
            AssignedUser.Firstname || ' ' || AssignedUser.Lastname as AssignedUserName, AssignedCompany.Abbreviation as AssignedCompanyAbbreviation,
            min(Inspection.PlannedDate) as PlannedDate, min(Inspection.PlannedDateFrom) as PlannedDateFrom, max(Inspection.PlannedDateTo) as PlannedDateTo{ContainerSortOrder(filter)}
            {From(filter, false, "inner join InspectionRoute on InspectionGroup.InspectionRouteID = InspectionRoute._id")}
            and Inspection.ParentInspectionID is null and Inspection.OtherDirectionInspectionID is null and Inspection.QuickInspectionParentID is null
            {filter.BuildWhereClause(InspectionFilter.FilterDestination.InspectionRouteInnerQuery)}
            group by InspectionGroup._id) Routes
            inner join InspectionGroup on InspectionGroup._id = Routes.InspectionGroupID
            where 1 = 1 {filter.BuildWhereClause(InspectionFilter.FilterDestination.InspectionRouteOuterQuery)}";

        /// <summary>
        /// LINQ's OrderBy is stable, so items with equal keys keep their query order, single
        /// inspections before routes. A null sort order, or any value not listed, returns the same
        /// list object unchanged.
        /// </summary>
        private static List<InspectionListItem> Sort(List<InspectionListItem> items, InspectionForListSortOrder? sortOrder)
        {
            switch (sortOrder)
            {
                case InspectionForListSortOrder.ChainageForward:
                    // Items are grouped by asset name, with null names first under the default
                    // string comparer, and chainage rises within each name.
                    return items.OrderBy(i => i.AssetName).ThenBy(i => i.ChainageFrom).ToList();
                case InspectionForListSortOrder.ChainageReverse:
                    return items.OrderBy(i => i.AssetName).ThenByDescending(i => i.ChainageFrom).ToList();
                case InspectionForListSortOrder.ModifiedDate:
                    // Newest first; an item with no status change falls back to its creation date.
                    return items.OrderByDescending(i => i.StatusModifiedDate ?? i.CreatedDate).ToList();
                // PlannedDateFrom is preferred over PlannedDate. For example, an item with
                // PlannedDateFrom 100 and PlannedDate 50 sorts at 100.
                case InspectionForListSortOrder.ScheduledDate:
                    // Unscheduled items go last.
                    return items.OrderBy(i => i.PlannedDateFrom ?? i.PlannedDate ?? long.MaxValue).ToList();
                default:
                    return items;
            }
        }

        /// <summary>
        /// Runs two queries one after the other against the same filter: single inspections with
        /// route members left out, then one row per route.
        /// </summary>
        public async Task<List<InspectionListItem>> GetListData(InspectionFilter filter, InspectionForListSortOrder sortOrder)
        {
            var items = await _inspectionListItemRepository.ExecuteQuery(SingleInspectionsQuery(filter, false, false));
            // RoutesQuery selects no AssetName or ChainageFrom columns, so route rows carry none
            // of those values into the chainage sorts.
            items.AddRange(await _inspectionListItemRepository.ExecuteQuery(RoutesQuery(filter)));
            return Sort(items, sortOrder);
        }

        /// <summary>
        /// Unlike GetListData, this keeps inspections that belong to routes and returns no route
        /// rows. By default it asks for the core columns only, leaving out the job, photo and
        /// status-user columns and their joins.
        /// </summary>
        public async Task<List<InspectionListItem>> GetSingleInspections(InspectionFilter filter, bool onlyReturnCoreFields = true, InspectionForListSortOrder? sortOrder = null)
        {
            return Sort(await _inspectionListItemRepository.ExecuteQuery(SingleInspectionsQuery(filter, onlyReturnCoreFields, true)), sortOrder);
        }

        /// <summary>
        /// Without an inspection id the group is looked up as a route first, then as the group of
        /// a single inspection. Returns null when nothing matches.
        /// </summary>
        public async Task<InspectionListItem> GetInspectionItem(int? inspectionGroupId, int? inspectionId, int? inspectionContainerID = null)
        {
            // Sets AllAssetTypes and the include flags so the lookup is not narrowed by those
            // filter options.
            var filter = new InspectionFilter
            {
                InspectionGroupID = inspectionGroupId,
                InspectionID = inspectionId,
                ContainerInspectionID = inspectionContainerID,
                AllAssetTypes = true,
                IncludeOtherDirectionInspections = true,
                IncludeQuickInspections = true
            };

            // Given only a group id, the route query is tried first. A group that is not a route
            // gives no row there, because RoutesQuery inner joins InspectionRoute.
            if (inspectionId == null)
            {
                var route = (await _inspectionListItemRepository.ExecuteQuery(RoutesQuery(filter))).FirstOrDefault();
                if (route != null)
                {
                    return route;
                }
            }

            // Reached with an inspection id, or when the group is not a route. inRoutes is true,
            // so an inspection inside a route is still found. With several matches only the first
            // row SQLite returns is used.
            return (await _inspectionListItemRepository.ExecuteQuery(SingleInspectionsQuery(filter, false, true))).FirstOrDefault();
        }

        /// <summary>
        /// A route counts once, unless countIndividualRouteInspections counts its inspections.
        /// </summary>
        public async Task<int> GetCount(InspectionFilter filter, bool countIndividualRouteInspections = false)
        {
            // Counts the rows of the core-field query, wrapped as a subquery. For example, one
            // single inspection plus a route of three inspections count 2 by default, and 4 with
            // the flag if the filter passes all three. With the flag, route members are counted on
            // their own and no route rows are added.
            var count = await _inspectionListItemRepository.ScalarAsync<int>($"select count(*) from ({SingleInspectionsQuery(filter, true, countIndividualRouteInspections)})");
            if (!countIndividualRouteInspections)
            {
                // Each route that passes both route filters adds exactly one.
                count += await _inspectionListItemRepository.ScalarAsync<int>($"select count(*) from ({RoutesQuery(filter)})");
            }
            return count;
        }

        /// <summary>
        /// Route members are included and grouped by their own InspectionTypeID, so each inspection
        /// in a route counts toward its type rather than the route counting once.
        /// </summary>
        public async Task<List<GroupInspectionCount>> GetCountGroupedByInspectionType(InspectionFilter filter)
        {
            return await _groupInspectionCountRepository.ExecuteQuery(
                $@"select InspectionTypeID as GroupId, count(*) as Count from ({SingleInspectionsQuery(filter, true, true)}) group by InspectionTypeID");
        }

        /// <summary>
        /// Uses the defaults of GetInspectionLocations: no id list, the filter's group kept, and no
        /// route or other-direction additions.
        /// </summary>
        public async Task<List<InspectionLocation>> GetSurveillanceLocations(InspectionFilter filter)
        {
            return await GetInspectionLocations(filter);
        }

        /// <summary>
        /// Locations of the inspections the filter lists. The flags add the other inspections of
        /// their routes and their other-direction inspections; excludeGroupFromQuery drops the
        /// filter's group.
        /// </summary>
        public async Task<List<InspectionLocation>> GetInspectionLocations(InspectionFilter filter, List<int> inspectionIDs = null, bool excludeGroupFromQuery = false, bool includeInspectionsInRoutes = false, bool includeOtherDirections = false)
        {
            // The filter object belongs to the caller and is changed in place, so its group id is
            // saved here and put back in the finally block. This happens even when the query
            // throws.
            var inspectionGroupId = filter.InspectionGroupID;
            if (excludeGroupFromQuery)
            {
                filter.InspectionGroupID = null;
            }

            try
            {
                // Takes ids from the core-field query with route members included, so an
                // inspection inside a route can be located directly.
                var ids = $"select InspectionID from ({SingleInspectionsQuery(filter, true, true)})";
                if (!inspectionIDs.IsNullOrEmpty())
                {
                    // Writes one ? per requested id; for example, ids 4 and 9 give "in (?,?)". The
                    // ids narrow the filter's results; they add no inspections the filter leaves
                    // out.
                    ids += $" where InspectionID in ({string.Join(",", inspectionIDs.Select(_ => "?"))})";
                }

                var where = $"Inspection._id in ({ids})";
                // Counts how often the id subquery text appears in the where clause, since every
                // appearance carries its own placeholders.
                var uses = 1;
                // Adds every inspection of any route group that holds one of the listed
                // inspections.
                if (includeInspectionsInRoutes)
                {
                    where += $" or Inspection.InspectionGroupID in (select InspectionGroup._id from InspectionGroup inner join Inspection i on i.InspectionGroupID = InspectionGroup._id where InspectionGroup.InspectionRouteID is not null and i._id in ({ids}))";
                    uses++;
                }
                // Adds inspections whose OtherDirectionInspectionID points at a listed inspection.
                if (includeOtherDirections)
                {
                    where += $" or Inspection.OtherDirectionInspectionID in ({ids})";
                    uses++;
                }

                // Each use of the id list takes its own copy of the parameters.
                var args = Enumerable.Repeat(inspectionIDs ?? new List<int>(), uses).SelectMany(i => i).Cast<object>();
                // For example, ids [4, 9] with both flags on give uses 3 and args 4, 9, 4, 9, 4,
                // 9, matching the three "in (?,?)" lists in text order. With no id list no
                // placeholders are written and args is empty.
                return await LocationsWhere(where, args.ToArray());
            }
            finally
            {
                filter.InspectionGroupID = inspectionGroupId;
            }
        }

        /// <summary>
        /// Locations of the given inspections, and of every top-level inspection in the given
        /// groups.
        /// </summary>
        public async Task<List<InspectionLocation>> GetInspectionLocations(List<int> inspectionGroupIds, List<int> inspectionIds)
        {
            // Null lists are treated as empty, and when both are empty no query runs.
            var groupIds = inspectionGroupIds ?? new List<int>();
            var ids = inspectionIds ?? new List<int>();
            if (groupIds.Count == 0 && ids.Count == 0)
            {
                return new List<InspectionLocation>();
            }

            // An empty list becomes "in (null)", which matches no row, so only the other condition
            // can select. For example, groupIds [7] with no ids gives "_id in (null) or
            // (InspectionGroupID in (?) and ...)". Arguments follow placeholder order: inspection
            // ids first, then group ids.
            return await LocationsWhere(
                $@"Inspection._id in ({string.Join(",", ids.Select(_ => "?").DefaultIfEmpty("null"))})
                or (Inspection.InspectionGroupID in ({string.Join(",", groupIds.Select(_ => "?").DefaultIfEmpty("null"))})
                    and Inspection.ParentInspectionID is null and Inspection.OtherDirectionInspectionID is null and Inspection.QuickInspectionParentID is null)",
                ids.Concat(groupIds).Cast<object>().ToArray());
        }

        public async Task<List<InspectionLocation>> GetLocationsForInspectionID(int inspectionID)
        {
            // Binds the id as the only ? parameter.
            return await LocationsWhere("Inspection._id = ?", inspectionID);
        }

        /// <summary>
        /// One row per asset location of the inspection's asset (or of its road's asset) on the
        /// inspection's carriageway whose chainage overlaps the inspection's.
        /// </summary>
        private async Task<List<InspectionLocation>> LocationsWhere(string where, params object[] args)
        {
            // Joins each active inspection to the active locations of its own asset, or of its
            // road's asset when it has none. A location matches when either carriageway is null.
            // Otherwise the carriageways must be equal and, when both inspection chainages are
            // set, the ranges must overlap; min and max let a range run high to low. For example,
            // inspection 300–100 and location 250–400 overlap, since 100 < 400 and 250 < 300;
            // ranges that only touch at an end do not. The caller's condition is wrapped in
            // parentheses, so its "or" terms stay inside it.
            return await _inspectionLocationRepository.ExecuteQuery(
                $@"select Inspection.RoadID, AssetLocation.AssetID, AssetLocation._id as AssetLocationID, Inspection._id as InspectionID, Inspection.UniqueID as InspectionUniqueID,
                Inspection.InspectionGroupID, Inspection.Carriageway, Inspection.OtherDirectionInspectionID,
                (select InspectionStatus from InspectionStatus where _id = {LatestStatus("Inspection._id")}) as CurrentInspectionStatus,
                AssetLocation.ChainageFrom, AssetLocation.ChainageTo, Inspection.ChainageFrom as InspectionChainageFrom, Inspection.ChainageTo as InspectionChainageTo,
                AsBinary(AssetLocation.Location) as LocationWkb
                from Inspection
                left outer join Road on Inspection.RoadID = Road._id
                inner join AssetLocation on AssetLocation.AssetID = ifNull(Inspection.AssetID, Road.AssetID) and AssetLocation.Status = {(int)Status.Active}
                where Inspection.Status = {(int)Status.Active}
                and (AssetLocation.Carriageway is null or Inspection.Carriageway is null or (AssetLocation.Carriageway = Inspection.Carriageway
                    and (Inspection.ChainageFrom is null or Inspection.ChainageTo is null
                        or (min(Inspection.ChainageFrom, Inspection.ChainageTo) < max(AssetLocation.ChainageFrom, AssetLocation.ChainageTo)
                            and min(AssetLocation.ChainageFrom, AssetLocation.ChainageTo) < max(Inspection.ChainageFrom, Inspection.ChainageTo)))))
                and ({where})", args);
        }
    }
}
