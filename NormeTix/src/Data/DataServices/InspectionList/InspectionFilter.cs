/*
 * Turns optional inspection list criteria into SQL fragments, and fills those criteria from saved
 * settings. BuildJoinsForInspection returns the left outer joins that BuildWhereClause refers to
 * (workflow items, custom module parents, started and completed status rows), so callers must use
 * the two together. BuildWhereClause appends ' and ...' conditions for one of three query
 * destinations. It uses private helpers for per-asset-type and per-surveillance-type status
 * clauses and for company/contract access, and resolves IWhereClauseService for the simpler
 * comparisons. LoadFromSettings and the two Load...Filters methods populate the properties,
 * including date ranges worked out from a saved duration.
 */
using static NormeTix.DatabaseValue;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Services;
using NormeTix.Settings;
using MvvmCross;
using NetTopologySuite.Geometries;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System;
using NormeTix.Data.Repository;

namespace NormeTix.Data.DataServices.InspectionList
{
	/// <summary>
	/// Mutable set of criteria in which each property that is set narrows the query. The build
	/// methods read the properties at call time, so a change made after building has no effect on
	/// strings already produced.
	/// </summary>
	public class InspectionFilter 
	{
		/// <summary>
		/// Matched against InspectionGroup._id, so the surrounding query must expose an
		/// InspectionGroup alias.
		/// </summary>
		public int? InspectionGroupID { get; set; }
		public int? InspectionID { get; set; }
		public string InspectionUniqueID { get; set; }
		/// <summary>
		/// Besides restricting the result, a non-empty list stops BuildWhereClause from returning '
		/// and 1=0' when no asset type or surveillance clause is active.
		/// </summary>
		public List<int> InspectionIDs { get; set; }
		public List<int> NotInspectionIDs { get; set; }
		/// <summary>
		/// When true, InspectionID, InspectionUniqueID, InspectionIDs and InspectionGroupID are
		/// joined with or, so matching any one of them is enough. When false, each one that is set
		/// is and-ed separately.
		/// </summary>
		public bool OrClauseForInspectionAndGroup { get; set; }
		/// <summary>
		/// Free-text search. Numeric text also matches Inspection._id exactly, and any text matches
		/// Inspection.Name as a substring.
		/// </summary>
		public string InspectionIDOrName { get; set; }
		public List<InspectionAssetTypeFilter> AssetTypeFilters { get; set; }
		public List<SurveillanceInspectionTypeFilter> SurveillanceInspectionTypeFilters { get; set; }
		/// <summary>
		/// When true, having no asset type or surveillance clause no longer forces an empty result.
		/// </summary>
		public bool AllAssetTypes { get; set; }
		public bool ExcludeRoutes { get; set; }
		/// <summary>
		/// Null or Asset, together with no type clauses, no InspectionIDs and AllAssetTypes off,
		/// makes BuildWhereClause return ' and 1=0'.
		/// </summary>
		public InspectionTypeCategory? InspectionTypeCategory { get; set; }
		public List<InspectionTypeCategory> NotInspectionTypeCategories { get; set; }
		/// <summary>
		/// Created bounds compare against the StatusDate of the earliest active Started row, or
		/// against InspectionStartedDate on the route outer query. Completed bounds use the newest
		/// active Completed row, or InspectionCompletedDate.
		/// </summary>
		public long? CreatedDateFrom { get; set; }
		public long? CreatedDateTo { get; set; }
		public long? CompletedDateFrom { get; set; }
		public long? CompletedDateTo { get; set; }
		/// <summary>
		/// Planned bounds test overlap with the inspection's PlannedDateFrom/PlannedDateTo window,
		/// with a fallback on Inspection.PlannedDate. They apply only to single and route inner
		/// queries.
		/// </summary>
		public long? PlannedDateFrom { get; set; }
		public long? PlannedDateTo { get; set; }
		public int? InspectionTypeCompanyID { get; set; }
		/// <summary>
		/// Only true adds a clause; false and null both leave this criterion unfiltered.
		/// </summary>
		public bool? AssignedToMyCompany { get; set; }
		/// <summary>
		/// Matches when either the assigned user or the creating user has this ID.
		/// </summary>
		public int? AssignedUserID { get; set; }
		public int? AssignedCompanyId { get; set; }
		/// <summary>
		/// Matches inspections whose creator or last modifier is this user.
		/// </summary>
		public int? CreatedOrModifiedUserId { get; set; }
		public bool? Scheduled { get; set; }
		public bool? Running { get; set; }
		public bool? Paused { get; set; }
		/// <summary>
		/// Null means no completion filter. On the route inner query, true keeps groups in which
		/// every top-level active inspection has a Completed row, and false keeps the rest.
		/// Elsewhere the value is handed to the service against CompletedStatus.StatusDate.
		/// </summary>
		public bool? Completed { get; set; }
		public int? RoadID { get; set; }
		public int? JobID { get; set; }
		public int? CapitalWorkID { get; set; }
		public int? SurveillanceParentInspectionID { get; set; }
		public int? ContractID { get; set; }
		public int? RegionID { get; set; }
		public int? InspectionTypeID { get; set; }
		public List<int> NotContractIds { get; set; }
		public List<int> NotAssetIds { get; set; }
		/// <summary>
		/// Pairs are grouped by contract, and each contract admits inspections tied to its listed
		/// companies. Contracts also listed in NotContractIds are left out of these clauses.
		/// </summary>
		public List<CompanyIdContractId> CompanyIdContractIds { get; set; }
		/// <summary>
		/// Status lists are compared with the inspection's latest active status, ordered by
		/// StatusDate, then Modified, then _id.
		/// </summary>
		public List<int> NotInspectionStatuses { get; set; }
		public List<int> InspectionStatuses { get; set; }
		public int? AssetTypeID { get; set; }
		public int? AssetID { get; set; }
		/// <summary>
		/// Passed negated to the service for Inspection.OtherDirectionInspectionID, and only for
		/// single-inspection queries.
		/// </summary>
		public bool IncludeOtherDirectionInspections { get; set; }
		public bool IncludeQuickInspections { get; set; }
		/// <summary>
		/// Matched through CustomModuleLink. When the ID and the unique ID are both set, either one
		/// may match.
		/// </summary>
		public int? ContainerInspectionID { get; set; }
		public string ContainerInspectionUniqueID { get; set; }
		/// <summary>
		/// Setting either workflow property makes BuildJoinsForInspection add the
		/// WorkflowItemHistory and WorkflowItem joins that the where clause refers to.
		/// </summary>
		public int? WorkflowItemID { get; set; }
		public string WorkflowItemCode { get; set; }
		/// <summary>
		/// Takes effect only with a non-empty name plus an ID or a non-blank unique ID. The join
		/// and the where clause both follow that rule, and when both IDs are set either one may
		/// match.
		/// </summary>
		public string CustomModuleParentSourceTableName { get; set; }
		public int? CustomModuleParentSourceTableID { get; set; }
		public string CustomModuleParentSourceTableUniqueID { get; set; }
		public bool ArchivedAssetData { get; set; }

		/// <summary>
		/// Chooses the query shape the where clause targets. It is either a flat inspection list,
		/// the per-inspection inner part of a route query, or the outer route query, which only
		/// receives date bounds on its own computed columns.
		/// </summary>
		public enum FilterDestination
		{
			SingleInspectionQuery,
			InspectionRouteInnerQuery,
			InspectionRouteOuterQuery
		}

		/// <summary>
		/// Doubles single quotes so a value can sit inside a SQL string literal; a null value stays
		/// null. For example, O'Neil becomes O''Neil.
		/// </summary>
		private static string EscapeSqlString(string value)
		{
			return value?.Replace("'", "''");
		}

		/// <summary>
		/// Returns the needed joins separated by newlines, or an empty string when none are needed.
		/// With false, both status joins are always included; with true, each is added only when a
		/// filter refers to it. For example, true with only CompletedDateTo set yields just the
		/// CompletedStatus join.
		/// </summary>
		public string BuildJoinsForInspection(bool onlyReturnCoreFieldsAndReferencedFields)
		{
			var joins = new List<string>();

			if (WorkflowItemCode != null || WorkflowItemID != null)
			{
				// Picks the most recently modified active history row for the inspection, so each
				// inspection joins to at most one workflow item.
				joins.Add($"left outer join WorkflowItemHistory on WorkflowItemHistory._id = (select _id from WorkflowItemHistory where SourceTableName='Inspection' and SourceTableID=Inspection._id and Status={(int)Status.Active} order by Modified desc limit 1)");
				joins.Add("left outer join WorkflowItem on WorkflowItemHistory.WorkflowItemID = WorkflowItem._id");
			}

			if (!CustomModuleParentSourceTableName.IsNullOrEmpty())
			{
				// Joined only when an ID or unique ID is given, matching the where clause below.
				if (CustomModuleParentSourceTableID != null || !string.IsNullOrWhiteSpace(CustomModuleParentSourceTableUniqueID))
					joins.Add($"left outer join CustomModuleParent on CustomModuleParent.InspectionID = Inspection._id");
			}

			if (!onlyReturnCoreFieldsAndReferencedFields || CreatedDateFrom != null || CreatedDateTo != null)
			{
				// The earliest active Started row (Modified ascending) becomes StartedStatus,
				// whose StatusDate serves as the created date in the where clause.
				joins.Add($"left outer join InspectionStatus StartedStatus on StartedStatus._id = (select iss._id from InspectionStatus iss where iss.InspectionID = Inspection._id and iss.Status = {(int)Status.Active} and iss.InspectionStatus = {(int)InspectionStatus.Started} order by iss.Modified asc limit 1)");
			}

			// Completed on its own also needs this join, because the non-route where clause tests
			// CompletedStatus.StatusDate.
			if (!onlyReturnCoreFieldsAndReferencedFields || CompletedDateFrom != null || CompletedDateTo != null || Completed != null)
			{
				// Takes the newest active Completed row (Modified descending), so when there are
				// several Completed rows, the latest one supplies the completion date.
				joins.Add($"left outer join InspectionStatus CompletedStatus on CompletedStatus._id = (select iss._id from InspectionStatus iss where iss.InspectionID = Inspection._id and iss.Status = {(int)Status.Active} and iss.InspectionStatus = {(int)InspectionStatus.Completed} order by iss.Modified desc limit 1)");
			}

			return string.Join("\n", joins);
		}

		/// <summary>
		/// Each fragment starts with ' and ', so the result is appended after an existing
		/// condition, and an empty string means no restriction. The outer route query skips
		/// everything except the date bounds. An early ' and 1=0' return drops every other
		/// criterion.
		/// </summary>
		public string BuildWhereClause(FilterDestination filterDestination)
		{
			var where = new StringBuilder();
			var assetTypesConditions = new List<string>();
			var inspectionTypesCondition = new List<string>();
			// Resolved from the MvvmCross container on each call, so it must be registered before
			// any where clause is built.
			var whereClauseService = Mvx.IoCProvider.Resolve<IWhereClauseService>();

			if (filterDestination != FilterDestination.InspectionRouteOuterQuery)
			{
				// Filters that share the same four status flags are merged into one clause with an
				// in list. For example, types 3 and 5 with only Running set give a single clause
				// on Asset.AssetTypeID in (3,5).
				if (AssetTypeFilters != null)
				{
					foreach (var filterGroup in AssetTypeFilters.GroupBy(at => new { at.Scheduled, at.Running, at.Paused, at.Complete}))
					{
						var assetTypeClause = GetAssetTypeClause(filterGroup.Select(g=>g.AssetTypeID).ToList(), filterGroup.Key.Scheduled, filterGroup.Key.Running, filterGroup.Key.Paused, filterGroup.Key.Complete, filterDestination == FilterDestination.InspectionRouteInnerQuery);
						// A group with no flag set to true returns null and is left out.
						if (assetTypeClause != null)
							assetTypesConditions.Add(assetTypeClause);
					}
				}

				if (SurveillanceInspectionTypeFilters != null)
				{
					foreach (var filter in SurveillanceInspectionTypeFilters)
					{
						var inspectionTypeClause = GetSurveillanceInspectionTypeClause(filter.InspectionTypeID, filter.Scheduled, filter.Open, filter.Complete);
						if (inspectionTypeClause != null)
							inspectionTypesCondition.Add(inspectionTypeClause);
					}
				}

				var allClauses = new List<string>();
				allClauses.AddRange(assetTypesConditions);
				allClauses.AddRange(inspectionTypesCondition);
				// With no type clause, no explicit IDs and AllAssetTypes off, asset or
				// uncategorised lists show nothing rather than everything. Other categories carry
				// on with no type restriction.
				if (!AllAssetTypes && allClauses.Count == 0 && InspectionIDs.IsNullOrEmpty())
				{
					if (InspectionTypeCategory == null || InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Asset) //show nothing as no asset type filter option selected
						return " and 1=0";
				}

				// Asset type and surveillance clauses are or-ed, so a row passes by matching any
				// one selected type and status combination.
				if (allClauses.Count > 0)
				{
					where.Append(" and (" + string.Join(" or ", allClauses) + ")");
				}
				
				if (!string.IsNullOrWhiteSpace(InspectionIDOrName))
				{
					var @or = new List<string>();
					// For example, '42' yields Inspection._id = 42 or Name like '%42%', while
					// 'Bridge' yields only the name test.
					if (int.TryParse(InspectionIDOrName, out int inspectionId))
						@or.Add($"Inspection._id = {inspectionId}");
					@or.Add("Inspection.Name like '%" + EscapeSqlString(InspectionIDOrName) + "%'");
					
					if (@or.Count > 0)
					{
						where.Append(" and (" + string.Join(" or ", @or) + ")");
					}
				}
				
				
				if (OrClauseForInspectionAndGroup)
				{
					var inspectionOrClause = new List<string>();
					if (InspectionID != null)
						inspectionOrClause.Add($"Inspection._id = {InspectionID}");
					if (InspectionUniqueID != null)
						inspectionOrClause.Add("Inspection.UniqueID = '" + EscapeSqlString(InspectionUniqueID) + "'");
					if (!InspectionIDs.IsNullOrEmpty())
						inspectionOrClause.Add("Inspection._id in (" + string.Join(",", InspectionIDs) + ")");
					if (InspectionGroupID != null)
						inspectionOrClause.Add($"InspectionGroup._id = {InspectionGroupID}");
					
					if (inspectionOrClause.Count > 0)
					{
						where.Append(" and (" + string.Join(" or ", inspectionOrClause) + ")");
					}
				}
				else
				{
					// In this branch, each identifier criterion is and-ed on its own, so setting
					// both InspectionID and InspectionGroupID requires both to match.
					whereClauseService.AddEqualsClause(where, "Inspection._id", InspectionID, true, false);
					whereClauseService.AddInClause(where, "Inspection._id", InspectionIDs?.ToArray(), false, true);
					whereClauseService.AddEqualsClause(where, "Inspection.UniqueID", InspectionUniqueID, true, false);
					whereClauseService.AddEqualsClause(where, "InspectionGroup._id", InspectionGroupID, true, false);
				}

				if (JobID != null)
					where.Append($" and Inspection.JobID = {JobID}");
				if (CapitalWorkID != null)
					where.Append($" and Inspection.CapitalWorkID = {CapitalWorkID}");
				if (SurveillanceParentInspectionID != null)
					where.Append($" and Inspection.SurveillanceParentInspectionID = {SurveillanceParentInspectionID}");
				
				// Exclusions and equality tests are all and-ed, so the order of these calls does
				// not change which rows match.
				whereClauseService.AddNotInClause(where, "Inspection.ContractID", NotContractIds?.ToArray(), true, false);
				whereClauseService.AddNotInClause(where, "Inspection.AssetID", NotAssetIds?.ToArray(), true, true);
				whereClauseService.AddNotInClause(where, "Inspection._id", NotInspectionIDs?.ToArray(), true, true);
				whereClauseService.AddEqualsClause(where, "Inspection.AssetID", AssetID, true, false);
				// Asset.AssetTypeID and Contract.RegionID require Asset and Contract aliases in
				// the surrounding query.
				whereClauseService.AddEqualsClause(where, "Asset.AssetTypeID", AssetTypeID, true, false);
				whereClauseService.AddEqualsClause(where, "Inspection.ContractID", ContractID, true, false);
				whereClauseService.AddEqualsClause(where, "Contract.RegionID", RegionID, true, false);
				
				if (ContainerInspectionID != null || ContainerInspectionUniqueID != null)
				{
					var containerInspectionClauses = new List<string>();
					if (ContainerInspectionID != null)
						containerInspectionClauses.Add($"CustomModuleLink.InspectionID = {ContainerInspectionID}");
					if (ContainerInspectionUniqueID != null)
						containerInspectionClauses.Add("CustomModuleLink.InspectionUniqueID = '" + EscapeSqlString(ContainerInspectionUniqueID) + "'");
					
					if (containerInspectionClauses.Count > 0)
					{
						where.Append(" and (" + string.Join(" or ", containerInspectionClauses) + ")");
					}
				}

				// The subquery text itself is the column operand for the status lists, so each
				// list is compared with one latest status value per row.
				string inspectionStatus = "";
				if (filterDestination == FilterDestination.InspectionRouteInnerQuery || filterDestination == FilterDestination.SingleInspectionQuery)
					inspectionStatus = $@"(select InspectionStatus from InspectionStatus where InspectionID = Inspection._id and InspectionStatus.Status = {(int)Status.Active} order by StatusDate desc, Modified desc, _id desc limit 1)";
				else
					inspectionStatus = "(select InspectionStatus from InspectionStatus iss inner join Inspection i on iss.InspectionID = i._id " +
						$"where i.InspectionGroupID=InspectionGroup._id and iss.Status = {(int)Status.Active} " +
						$"order by iss.StatusDate desc, iss.Modified desc, iss._id desc limit 1)";
				whereClauseService.AddNotInClause(where, inspectionStatus, NotInspectionStatuses?.ToArray(), true, false);
				whereClauseService.AddInClause(where, inspectionStatus, InspectionStatuses?.ToArray(), false, true);
				
				// Category enums are cast to int to match the stored column values.
				whereClauseService.AddEqualsClause(where, "InspectionType.Category", InspectionTypeCategory == null ? (int?)null : (int)InspectionTypeCategory, true, false);
				whereClauseService.AddNotInClause(where, "InspectionType.Category", NotInspectionTypeCategories?.Select(category => (int)category).ToArray(), true, true);
				whereClauseService.AddEqualsClause(where, "InspectionType.CompanyID", InspectionTypeCompanyID, true, false);
				
				// Route inner queries filter on group completion and group-level company access.
				// The other destination tests each inspection on its own.
				if (filterDestination == FilterDestination.InspectionRouteInnerQuery)
				{
					// Counts the group's top-level active inspections (no parent, other-direction
					// or quick-inspection link) that have any Completed row, and compares that
					// with groupTotalCount over the same set. For example, 3 of 3 completed passes
					// Completed true, and 2 of 3 passes Completed false.
					string isCompleteGroup = "(select count(*) from InspectionGroup as G " +
						$"inner join Inspection I on G._id = I.inspectionGroupId and I.ParentInspectionID is null and I.OtherDirectionInspectionID is null and I.QuickInspectionParentID is null and G.Status={(int)Status.Active} and I.Status={(int)Status.Active} " +
						$"where G._id = InspectionGroup._id and exists (select 1 from InspectionStatus iss where iss.InspectionID = I._id and iss.InspectionStatus = {(int)InspectionStatus.Completed}))";
					string groupTotalCount = "(select count(*) from Inspection " +
						$"where InspectionGroupID = InspectionGroup._id and Inspection.ParentInspectionID is null and Inspection.OtherDirectionInspectionID is null and Inspection.QuickInspectionParentID is null and Status={(int)Status.Active})";
					if (Completed == true)
						where.Append(" and " + isCompleteGroup + " >= " + groupTotalCount);
					else if (Completed == false)
						where.Append(" and " + isCompleteGroup + " < " + groupTotalCount);
					
					AddCompanyContractClauseForInspectionGroup(where);
					if (AssignedToMyCompany == true)
						where.Append($" and {App.CompanyID} in (AssignedUser.CompanyID, CreatedUser.CompanyID)");
					if (AssignedUserID != null)
						where.Append($" and (AssignedUser._id={AssignedUserID} or CreatedUser._id={AssignedUserID})");
					if (AssignedCompanyId != null)
						where.Append($" and (AssignedUser.CompanyID={AssignedCompanyId} or CreatedUser.CompanyID={AssignedCompanyId})");
				}
				else
				{
					// Completed is passed to the service against CompletedStatus.StatusDate, which
					// BuildJoinsForInspection joins whenever Completed is set.
					whereClauseService.AddNotNullClause(where, Completed, "CompletedStatus.StatusDate", true);
					// Unlike the group version, a missing creator company is not accepted here.
					// Access depends on CreatedUser.CompanyID or the assigned user's company.
					AddCompanyContractClauseForInspection(where);
					if (AssignedToMyCompany == true)
						where.Append($" and {App.CompanyID} in (AssignedUser.CompanyID, CreatedUser.CompanyID)");
					if (AssignedUserID != null)
						where.Append($" and (AssignedUser._id={AssignedUserID} or CreatedUser._id={AssignedUserID})");
					if (AssignedCompanyId != null)
						where.Append($" and (AssignedUser.CompanyID={AssignedCompanyId} or CreatedUser.CompanyID={AssignedCompanyId})");
				}
				
				// The WorkflowItem and WorkflowItemHistory aliases exist only when
				// BuildJoinsForInspection added them for these same two properties.
				whereClauseService.AddEqualsClause(where, "Inspection.InspectionTypeID", InspectionTypeID, true, false);
				whereClauseService.AddEqualsClause(where, "WorkflowItem.Code", WorkflowItemCode, true, false);
				whereClauseService.AddEqualsClause(where, "WorkflowItemHistory.WorkflowItemID", WorkflowItemID, true, false);
				if (!CustomModuleParentSourceTableName.IsNullOrEmpty())
				{
					if (CustomModuleParentSourceTableUniqueID != null && CustomModuleParentSourceTableID != null)
						where.Append($" and CustomModuleParent.SourceTableName = '{EscapeSqlString(CustomModuleParentSourceTableName)}' and (CustomModuleParent.SourceTableUniqueID = '{EscapeSqlString(CustomModuleParentSourceTableUniqueID)}' or CustomModuleParent.SourceTableID = {CustomModuleParentSourceTableID})");
					else if (CustomModuleParentSourceTableID != null)
						where.Append($" and CustomModuleParent.SourceTableName = '{EscapeSqlString(CustomModuleParentSourceTableName)}' and CustomModuleParent.SourceTableID = {CustomModuleParentSourceTableID}");
					else if (!string.IsNullOrWhiteSpace(CustomModuleParentSourceTableUniqueID))
						where.Append($" and CustomModuleParent.SourceTableName = '{EscapeSqlString(CustomModuleParentSourceTableName)}' and CustomModuleParent.SourceTableUniqueID = '{EscapeSqlString(CustomModuleParentSourceTableUniqueID)}'");
				}
					
				if (CreatedOrModifiedUserId != null)
				{
					var sqlCreated = new StringBuilder();
					// prefixAnd false gives bare conditions, which are wrapped as '(created or
					// modified)' and and-ed onto the clause.
					whereClauseService.AddEqualsClause(sqlCreated, "Inspection.CreatedUserID", CreatedOrModifiedUserId, prefixAnd: false);
					var sqlModified = new StringBuilder();
					whereClauseService.AddEqualsClause(sqlModified, "Inspection.ModifiedUserID", CreatedOrModifiedUserId, prefixAnd: false);
					where.Append($" and ({sqlCreated} or {sqlModified})");
				}
				
				if (filterDestination == FilterDestination.SingleInspectionQuery)
				{
					// The flags are negated, so by default single-inspection lists exclude
					// other-direction and quick inspections.
					whereClauseService.AddNullTrueClause(where, !IncludeOtherDirectionInspections, "Inspection.OtherDirectionInspectionID");
					whereClauseService.AddNullTrueClause(where, !IncludeQuickInspections, "Inspection.QuickInspectionParentID");
				}
			}

			// Date bounds apply to single and outer route queries, but not to the route inner
			// query. The outer query's select must supply the InspectionStartedDate and
			// InspectionCompletedDate columns used here.
			if (filterDestination == FilterDestination.SingleInspectionQuery)
			{
				whereClauseService.AddGreaterThanOrEqualToClause(where, "StartedStatus.StatusDate", CreatedDateFrom);
				whereClauseService.AddLessThanOrEqualToClause(where, "StartedStatus.StatusDate", CreatedDateTo);
				whereClauseService.AddGreaterThanOrEqualToClause(where, "CompletedStatus.StatusDate", CompletedDateFrom);
				whereClauseService.AddLessThanOrEqualToClause(where, "CompletedStatus.StatusDate", CompletedDateTo);
			}
			else if (filterDestination == FilterDestination.InspectionRouteOuterQuery)
			{
				whereClauseService.AddGreaterThanOrEqualToClause(where, "InspectionStartedDate", CreatedDateFrom);
				whereClauseService.AddLessThanOrEqualToClause(where, "InspectionStartedDate", CreatedDateTo);
				whereClauseService.AddGreaterThanOrEqualToClause(where, "InspectionCompletedDate", CompletedDateFrom);
				whereClauseService.AddLessThanOrEqualToClause(where, "InspectionCompletedDate", CompletedDateTo);
			}
			if (filterDestination == FilterDestination.SingleInspectionQuery
			    || filterDestination == FilterDestination.InspectionRouteInnerQuery)
			{
				// Builds alternatives joined with or: an overlap test against the planned window,
				// plus a fallback alternative based on Inspection.PlannedDate.
				if (PlannedDateFrom != null || PlannedDateTo != null)
				{
					var plannedDateFilter = new List<string>();
					if (PlannedDateFrom != null && PlannedDateTo != null)
					{
						var sql = new StringBuilder();
						// Overlap test: the window start (or its end if the start is null) must be
						// no later than PlannedDateTo, and the window end (or its start) no
						// earlier than PlannedDateFrom. For example, a window of 10..20 with a
						// filter of 15..30 passes, while 25..40 against 5..20 fails.
						whereClauseService.AddLessThanOrEqualToClause(sql, "ifNull(Inspection.PlannedDateFrom, Inspection.PlannedDateTo)", PlannedDateTo, false, false);
						whereClauseService.AddGreaterThanOrEqualToClause(sql, "ifNull(Inspection.PlannedDateTo, Inspection.PlannedDateFrom)", PlannedDateFrom);
						plannedDateFilter.Add($"({sql})");
					}

					if (PlannedDateFrom == null && PlannedDateTo != null)
					{
						var sql = new StringBuilder();
						// Only an upper bound: the window start (or end) must exist and be no
						// later than PlannedDateTo.
						whereClauseService.AddNotNullClause(sql, true, "ifNull(Inspection.PlannedDateFrom, Inspection.PlannedDateTo)", false);
						whereClauseService.AddLessThanOrEqualToClause(sql, "ifNull(Inspection.PlannedDateFrom, Inspection.PlannedDateTo)", PlannedDateTo);
						plannedDateFilter.Add($"({sql})");
					}
						
					if (PlannedDateFrom != null && PlannedDateTo == null)
					{
						var sql = new StringBuilder();
						// Only a lower bound: the window end (or start) must exist and be no
						// earlier than PlannedDateFrom.
						whereClauseService.AddNotNullClause(sql, true, "ifNull(Inspection.PlannedDateTo, Inspection.PlannedDateFrom)", false);
						whereClauseService.AddGreaterThanOrEqualToClause(sql, "ifNull(Inspection.PlannedDateTo, Inspection.PlannedDateFrom)", PlannedDateFrom);
						plannedDateFilter.Add($"({sql})");
					}
						
					var plannedDateCriteria = new StringBuilder();
					// Fallback alternative built from the two window columns, passed with false to
					// AddNotNullClause, and Inspection.PlannedDate bounded by whichever range ends
					// are set.
					whereClauseService.AddNotNullClause(plannedDateCriteria, false, "Inspection.PlannedDateFrom", false);
					whereClauseService.AddNotNullClause(plannedDateCriteria, false, "Inspection.PlannedDateTo", true);
					whereClauseService.AddGreaterThanOrEqualToClause(plannedDateCriteria, "Inspection.PlannedDate", PlannedDateFrom);
					whereClauseService.AddLessThanOrEqualToClause(plannedDateCriteria, "Inspection.PlannedDate", PlannedDateTo);
					plannedDateFilter.Add($"({plannedDateCriteria})");

					where.Append(" and (" + string.Join(" or ", plannedDateFilter) + ")");
				}
			}
			
			return where.ToString();
		}

		/// <summary>
		/// Returns null when no flag is true, and the caller then drops the type. Otherwise it
		/// returns the type ID and Surveillance category test, narrowed by the or-ed status
		/// alternatives. For example, with only Complete true you get the type test and an
		/// exists-Completed condition.
		/// </summary>
		private string GetSurveillanceInspectionTypeClause(int? inspectionTypeID, bool? showScheduled, bool? showOpen, bool? showComplete)
		{
			if (showScheduled == true || showOpen == true || showComplete == true)
			{
				StringBuilder builder = new StringBuilder();

				builder.Append("(")
					.Append($"InspectionType._id = {inspectionTypeID} and InspectionType.Category = {(int)DatabaseValue.InspectionTypeCategory.Surveillance}");

				var surveillanceConditions = new List<string>();

				if (showScheduled == true || showOpen == true || (showComplete == true && !(showScheduled == true && showOpen == true && showComplete == true)))
				{
					// Scheduled
					if (showScheduled == true)
					{
						// Scheduled means the inspection has an active Planned status and no
						// active status other than Planned or 8.
						surveillanceConditions.Add($" (not exists (select 1 from InspectionStatus iis\n" +
							$"                                    where iis.InspectionID = Inspection._id \n" +
							$"                                    and iis.InspectionStatus not in ({(int)DatabaseValue.InspectionStatus.Planned}, 8)\n" +
							$"                                    and iis.Status = {(int)Status.Active})\n" +
							$"                        and exists (select 1 from InspectionStatus iis\n" +
							$"                                    where iis.InspectionID = Inspection._id \n" +
							$"                                    and iis.InspectionStatus = {(int)DatabaseValue.InspectionStatus.Planned}\n" +
							$"                                    and iis.Status = {(int)Status.Active}))");
					}

					// Open
					if (showOpen == true)
					{
						// Open means there is no active Completed row and the most recently
						// modified active status is not Planned. An inspection with no active
						// status rows gets null from the subquery, so the <> test does not hold.
						surveillanceConditions.Add($" (not exists (select 1 from InspectionStatus iis\n" +
							$"                                    where iis.InspectionID = Inspection._id \n" +
							$"                                    and iis.InspectionStatus = {(int)DatabaseValue.InspectionStatus.Completed}\n" +
							$"                                    and iis.Status = {(int)Status.Active})\n" +
							$"                        and ((select InspectionStatus\n" +
							$"                                from InspectionStatus iis\n" +
							$"                                where iis.InspectionID = Inspection._id \n" +
							$"                                and iis.Status ={(int)Status.Active}\n" +
							$"                                order by Modified desc\n" +
							$"                                limit 1) <> {(int)DatabaseValue.InspectionStatus.Planned}))");
					}

					// Complete
					if (showComplete == true)
					{
						// Any active Completed row counts, whatever statuses follow it.
						surveillanceConditions.Add($" (exists (select 1 from InspectionStatus iis\n" +
							$"                                where iis.InspectionID = Inspection._id\n" +
							$"                                and iis.InspectionStatus = {(int)DatabaseValue.InspectionStatus.Completed}\n" +
							$"                                and iis.Status = {(int)Status.Active}))");
					}
				}

				if (!surveillanceConditions.IsNullOrEmpty())
				{
					builder.Append(" and (" + string.Join(" or ", surveillanceConditions) + ")");
				}

				builder.Append(")");

				return builder.ToString();
			}

			return null;
		}

		/// <summary>
		/// Has the same shape as the surveillance helper, but takes a list of asset types and four
		/// flags. isInspectionRoute switches each status test from the current inspection to the
		/// active inspections of its group. Returns null when no flag is true.
		/// </summary>
		private string GetAssetTypeClause(List<int> assetTypeIds, bool? showScheduled, bool? showRunning, bool? showPaused, bool? showComplete, bool isInspectionRoute)
		{
			if (showScheduled == true || showRunning == true || showPaused == true || showComplete == true)
			{
				StringBuilder builder = new StringBuilder();

				builder.Append("(")
					.Append($"Asset.AssetTypeID in ({(string.Join(",", assetTypeIds))})");

				var assetTypeConditions = new List<string>();

				if (showScheduled == true || showRunning == true || showPaused == true || (showComplete == true && !(showScheduled == true && showRunning == true && showPaused == true && showComplete == true)))
				{
					// Scheduled
					if (showScheduled == true)
					{
						if (isInspectionRoute)
						{
							// For routes, scheduled means no active inspection in the group holds
							// an active status other than Planned or 8.
							assetTypeConditions.Add($" (not exists (select 1 from Inspection i\n" +
								$"                                         where i.InspectionGroupID = InspectionGroup._id\n" +
								$"                                         and exists (select 1 from InspectionStatus iis\n" +
								$"                                                    where iis.InspectionID = i._id \n" +
								$"                                                    and iis.InspectionStatus not in ({(int)DatabaseValue.InspectionStatus.Planned}, 8)\n" +
								$"                                                    and iis.Status = {(int)Status.Active})\n" +
								$"                                         and i.Status = {(int)Status.Active}))");
						}
						else
						{
							// For each inspection, an active Planned row must exist and no active
							// row may hold a status other than Planned or 8.
							assetTypeConditions.Add($" (not exists (select 1 from InspectionStatus iis\n" +
								$"                                           where iis.InspectionID = Inspection._id \n" +
								$"                                           and iis.InspectionStatus not in ({(int)DatabaseValue.InspectionStatus.Planned}, 8)\n" +
								$"                                           and iis.Status = {(int)Status.Active})\n" +
								$"                             and exists (select 1 from InspectionStatus iis\n" +
								$"                                         where iis.InspectionID = Inspection._id \n" +
								$"                                         and iis.InspectionStatus = {(int)DatabaseValue.InspectionStatus.Planned}\n" +
								$"                                         and iis.Status = {(int)Status.Active}))");
						}
					}

					// Running
					if (showRunning == true)
					{
						if (isInspectionRoute)
						{
							// For routes, running means at least one active inspection's latest
							// status, other than a location update, is Started or Planned.
							assetTypeConditions.Add($" exists (select 1 from Inspection i\n" +
								$"                        where i.InspectionGroupID = InspectionGroup._id\n" +
								$"                        and (select InspectionStatus from InspectionStatus iis\n" +
								$"                            where iis.InspectionID = i._id \n" +
								$"                            and iis.Status = {(int)Status.Active}\n" +
								$"                            and iis.InspectionStatus <> {(int)DatabaseValue.InspectionStatus.LocationUpdated}\n" +
								$"                            order by iis.StatusDate desc, iis.Modified desc\n" +
								$"                            limit 1) in ({(int)DatabaseValue.InspectionStatus.Started},{(int)DatabaseValue.InspectionStatus.Planned})\n" +
								$"                        and i.Status = {(int)Status.Active})");
						}
						else
						{
							// Latest status is picked by StatusDate, then Modified, ignoring
							// location updates.
							assetTypeConditions.Add($" (select InspectionStatus from InspectionStatus iis\n" +
								$"                                where iis.InspectionID = Inspection._id \n" +
								$"                                and iis.Status ={(int)Status.Active}\n" +
								$"                                and iis.InspectionStatus <> {(int)DatabaseValue.InspectionStatus.LocationUpdated}\n" +
								$"                                order by iis.StatusDate desc, iis.Modified desc\n" +
								$"                                limit 1) in ({(int)DatabaseValue.InspectionStatus.Started},{(int)DatabaseValue.InspectionStatus.Planned})");
						}
					}

					// Paused
					if (showPaused == true)
					{
						// For routes, paused means some active inspection's latest non-location
						// status is Paused or Completed, none is Started or Planned, and at least
						// one has no active Completed row. That last test keeps fully completed
						// groups out.
						if (isInspectionRoute)
						{
							assetTypeConditions.Add($" (exists (select 1 from Inspection i\n" +
								$"                        where i.InspectionGroupID = InspectionGroup._id\n" +
								$"                        and (select InspectionStatus from InspectionStatus iis\n" +
								$"                            where iis.InspectionID = i._id \n" +
								$"                            and iis.Status = {(int)Status.Active}\n" +
								$"                            and iis.InspectionStatus <> {(int)DatabaseValue.InspectionStatus.LocationUpdated}\n" +
								$"                            order by iis.StatusDate desc, iis.Modified desc\n" +
								$"                            limit 1) in ({(int)DatabaseValue.InspectionStatus.Paused},{(int)DatabaseValue.InspectionStatus.Completed})\n" +
								$"                        and i.Status = {(int)Status.Active})\n" +
								$"            and not exists (select 1 from Inspection i\n" +
								$"                            where i.InspectionGroupID = InspectionGroup._id\n" +
								$"                            and (select InspectionStatus from InspectionStatus iis\n" +
								$"                                where iis.InspectionID = i._id \n" +
								$"                                and iis.Status = {(int)Status.Active}\n" +
								$"                                and iis.InspectionStatus <> {(int)DatabaseValue.InspectionStatus.LocationUpdated}\n" +
								$"                                order by iis.StatusDate desc, iis.Modified desc\n" +
								$"                                limit 1) in ({(int)DatabaseValue.InspectionStatus.Started},{(int)DatabaseValue.InspectionStatus.Planned})\n" +
								$"                            and i.Status = {(int)Status.Active}))\n" +
								$"            and exists (select 1 from Inspection i\n" +
								$"                        where i.InspectionGroupID = InspectionGroup._id\n" +
								$"                        and not exists (select 1 from InspectionStatus iis\n" +
								$"                                        where iis.InspectionID = i._id \n" +
								$"                                        and iis.InspectionStatus = {(int)DatabaseValue.InspectionStatus.Completed}\n" +
								$"                                        and iis.Status ={(int)Status.Active})\n" +
								$"                        and i.Status = {(int)Status.Active})");
						}
						else
						{
							// The latest active status, ignoring location updates, must equal
							// Paused; ties on StatusDate are broken by Modified.
							assetTypeConditions.Add($" (select InspectionStatus from InspectionStatus iis\n" +
								$"                                where iis.InspectionID = Inspection._id \n" +
								$"                                and iis.Status = {(int)Status.Active}\n" +
								$"                                and iis.InspectionStatus <> {(int)DatabaseValue.InspectionStatus.LocationUpdated}\n" +
								$"                                order by iis.StatusDate desc, iis.Modified desc\n" +
								$"                                limit 1) = {(int)DatabaseValue.InspectionStatus.Paused}");
						}
					}

					// Complete
					if (showComplete == true)
					{
						if (isInspectionRoute)
						{
							// For routes, complete means no active inspection in the group lacks
							// an active Completed row. By the nature of not exists, a group with
							// no active inspections also passes.
							assetTypeConditions.Add($" (not exists (select 1 from Inspection i\n" +
								$"                             where i.InspectionGroupID = InspectionGroup._id\n" +
								$"                             and not exists (select 1 from InspectionStatus iis\n" +
								$"                                             where iis.InspectionID = i._id \n" +
								$"                                             and iis.InspectionStatus = {(int)DatabaseValue.InspectionStatus.Completed}\n" +
								$"                                             and iis.Status ={(int)Status.Active})\n" +
								$"                             and i.Status = {(int)Status.Active}))");
						}
						else
						{
							assetTypeConditions.Add($" (exists (select 1 from InspectionStatus iis\n" +
								$"                          where iis.InspectionID = Inspection._id\n" +
								$"                          and iis.InspectionStatus = {(int)DatabaseValue.InspectionStatus.Completed}\n" +
								$"                          and iis.Status = {(int)Status.Active}))");
						}
					}
				}

				// Status alternatives are or-ed together and then and-ed with the asset type test.
				builder.Append(" and (" + string.Join(" or ", assetTypeConditions) + ")");

				builder.Append(")");

				return builder.ToString();
			}

			return null;
		}

		/// <summary>
		/// Each contract keeps only inspections created by, or assigned to users of, companies
		/// allowed for it. Contracts in NotContractIds are skipped. If all are skipped, nothing
		/// matches.
		/// </summary>
		private bool AddCompanyContractClauseForInspectionGroup(StringBuilder where)
		{
			// Returns false and appends nothing when there are no company/contract pairs, so then
			// no access restriction is applied.
			if (!CompanyIdContractIds.IsNullOrEmpty())
			{
				var contractGroup = CompanyIdContractIds.GroupBy(ids => ids.ContractId);
				var contractIdClauses = new List<string>();
				foreach (var contractIdGroup in contractGroup)
				{
					if (NotContractIds?.Contains(contractIdGroup.Key) == true)
						continue;
					
					// A missing creator company passes, as does an assigned user from a listed
					// company. For example, pairs (7,1) and (7,2) give ContractID = 7 with company
					// in (1,2).
					contractIdClauses.Add($"(Inspection.ContractID = {contractIdGroup.Key} " +
						$"and ((CreatedCompany._id is null or CreatedCompany._id in (" + string.Join(",", contractIdGroup.Select(c=>c.CompanyId)) + ")) " +
						$"or (AssignedUser.CompanyID is not null and AssignedUser.CompanyID in (" + string.Join(",", contractIdGroup.Select(c=>c.CompanyId)) + "))))");
				}
				where.Append(contractIdClauses.Count > 0 ? " and (" + string.Join(" or ", contractIdClauses) + ")" : " and 1=0");
				return true;
			}

			return false;
		}

		/// <summary>
		/// Uses the same grouping, skipping and ' and 1=0' fallback as the group version. Here,
		/// though, an inspection whose creator's company is not listed passes only through its
		/// assigned user.
		/// </summary>
		private bool AddCompanyContractClauseForInspection(StringBuilder where)
		{
			if (!CompanyIdContractIds.IsNullOrEmpty())
			{
				var contractGroup = CompanyIdContractIds.GroupBy(ids => ids.ContractId);
				var contractIdClauses = new List<string>();
				foreach (var contractIdGroup in contractGroup)
				{
					if (NotContractIds?.Contains(contractIdGroup.Key) == true)
						continue;
					
					contractIdClauses.Add($"(Inspection.ContractID = {contractIdGroup.Key} " +
						$"and (CreatedUser.CompanyID in (" + string.Join(",", contractIdGroup.Select(c=>c.CompanyId)) + ") or " +
						$"(AssignedUser.CompanyID is not null and AssignedUser.CompanyID in (" + string.Join(",", contractIdGroup.Select(c=>c.CompanyId)) + "))))");
				}
				where.Append(contractIdClauses.Count > 0 ? " and (" + string.Join(" or ", contractIdClauses) + ")" : " and 1=0");
				return true;
			}

			return false;
		}

		/// <summary>
		/// Overwrites only what it reads: the assigned user and company, the type filters, the
		/// workflow code and, when both settings are saved, one pair of date bounds. All other
		/// criteria keep their current values.
		/// </summary>
		public async Task LoadFromSettings(ISettingsService settingService, List<AssetType> assetTypes, List<InspectionType> inspectionTypes)
		{
			AssignedUserID = settingService.InspectionAssignedUserId;
			AssignedCompanyId = settingService.InspectionAssignedCompanyId;
			
			if (assetTypes != null)
			{
				await LoadAssetTypeFilters(assetTypes, settingService);
			}
			else  if (AssetTypeFilters != null)
			{
				// With no asset type list, the existing filters are reset to show running and
				// paused but not complete, and Scheduled keeps its value.
				foreach (var filter in AssetTypeFilters)
				{
					filter.Running = true;
					filter.Paused = true;
					filter.Complete = false;
				}
			}
			
			if (inspectionTypes != null)
			{
				// Because settingService is passed, the stored per-type values are used and the
				// false arguments are ignored.
				await LoadSurveillanceInspectionTypeFilters(inspectionTypes, settingService, scheduled: false, open: false, complete: false);
			}
			else if (SurveillanceInspectionTypeFilters != null)
			{
				// With no inspection type list, the existing filters are set to open and not
				// complete, and Scheduled keeps its value.
				foreach (var filter in SurveillanceInspectionTypeFilters)
				{
					filter.Open = true;
					filter.Complete = false;
				}
			}

			WorkflowItemCode = settingService.InspectionWorkflowItemCode;

			LoadDateFilteringFromSettings(settingService);
		}

		/// <summary>
		/// Replaces AssetTypeFilters with one filter per asset type. Flags come from settingService
		/// per type when it is given, otherwise from the arguments, defaulting to true. Company
		/// names come from the active companies fetched once, and a type whose company is not among
		/// them gets a null name.
		/// </summary>
		public async Task LoadAssetTypeFilters(List<AssetType> assetTypes, ISettingsService settingService = null, bool? scheduled = null, bool? running = null, bool? paused = null, bool? complete = null)
		{
			var companies = await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Company>>().WhereAsync(company => company.Status == (int)Status.Active);
			AssetTypeFilters = new List<InspectionAssetTypeFilter>();
			foreach (var assetType in assetTypes)
			{
				var filter = new InspectionAssetTypeFilter
				{
					AssetTypeID = assetType._id,
					AssetTypeName = assetType.Name,
					Scheduled = settingService != null ?
						settingService.GetScheduledInspectionAssetTypeFilter(assetType._id) : scheduled ?? true,
					Running = settingService != null ?
						settingService.GetRunningInspectionAssetTypeFilter(assetType._id) : running ?? true,
					Paused = settingService != null ?
						settingService.GetPausedInspectionAssetTypeFilter(assetType._id) : paused ?? true,
					Complete = settingService != null ?
						settingService.GetCompletedInspectionAssetTypeFilter(assetType._id) : complete ?? true,
					Prefix = assetType.Prefix
					, BackgroundColour = assetType.BackgroundColour
					, ForegroundColour = assetType.ForegroundColour
				};
				filter.CompanyName = companies.FirstOrDefault(company => company._id == assetType.CompanyID)?.Name;
				
				AssetTypeFilters.Add(filter);
			}
		}

		public async Task LoadSurveillanceInspectionTypeFilters(List<InspectionType> inspectionTypes, ISettingsService settingService = null, bool? scheduled = null, bool? open = null, bool? complete = null)
		{
			// As with asset types, this replaces the whole list, and each type's company name is
			// looked up among the active companies only.
			var companies = await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Company>>().WhereAsync(company => company.Status == (int)Status.Active);
			SurveillanceInspectionTypeFilters = new List<SurveillanceInspectionTypeFilter>();
			foreach (var inspectionType in inspectionTypes)
			{
				var filter = new SurveillanceInspectionTypeFilter
				{
					InspectionTypeID = inspectionType._id,
					InspectionTypeName = inspectionType.Name,
					Scheduled = settingService != null ?
						settingService.GetScheduledInspectionTypeFilter(inspectionType._id) : scheduled ?? true,
					Open = settingService != null ?
						settingService.GetOpenInspectionTypeFilter(inspectionType._id) : open ?? true,
					Complete = settingService != null ?
						settingService.GetCompletedInspectionTypeFilter(inspectionType._id) : complete ?? true
				};
				filter.CompanyName = companies.FirstOrDefault(company => company._id == inspectionType.CompanyID)?.Name;
				
				SurveillanceInspectionTypeFilters.Add(filter);
			}
		}

		/// <summary>
		/// Sets either the created pair or the completed pair of bounds from the saved duration.
		/// Any other field or duration leaves the bounds as they were.
		/// </summary>
		private void LoadDateFilteringFromSettings(ISettingsService settingsService)
		{
			void SetInspectionDateDuration(DateDuration duration, Action<long> from, Action<long> to)
			{
				switch (duration)
				{
					case DateDuration.Today:
						// Shifting local midnight by the UTC offset gives the UTC start of today,
						// and 'to' is one day later. For example, at UTC+10 the start is 14:00 UTC
						// of the previous day.
						var minutesOffsetToday = TimeZoneInfo.Local.GetUtcOffset(DateTime.Today).TotalMinutes;
						from(DateTime.Today.AddMinutes(-minutesOffsetToday).ToLong());
						to(DateTime.Today.AddMinutes(-minutesOffsetToday).AddDays(1).ToLong());
						break;
					case DateDuration.ThisWeek:
						// Weeks start on Monday: Sunday goes back 6 days and other days go back
						// DayOfWeek minus 1. For example, Wednesday (3) goes back 2 days.
						var dayOfWeek = DateTime.Today.DayOfWeek == 0 ? 6 : (int)DateTime.Today.DayOfWeek - 1;
						var startOfWeek = DateTime.Today.AddDays(-dayOfWeek);
						var minutesOffsetWeek = TimeZoneInfo.Local.GetUtcOffset(startOfWeek).TotalMinutes;
						from(startOfWeek.AddMinutes(-minutesOffsetWeek).ToLong());
						// The offset is recomputed at the week's end, so a daylight-saving change
						// within the week still gives the correct UTC end.
						minutesOffsetWeek = TimeZoneInfo.Local.GetUtcOffset(startOfWeek.AddDays(7)).TotalMinutes;
						to(startOfWeek.AddMinutes(-minutesOffsetWeek).AddDays(7).ToLong());
						break;
					case DateDuration.ThisMonth:
						// For example, on day 17 of a 31-day month, going back 16 days gives day
						// 1, and adding 31 gives the first day of the next month, which is used as
						// the end.
						var startOfMonth = DateTime.Today.AddDays(-DateTime.Today.Day + 1);
						var endOfMonth = startOfMonth.AddDays(DateTime.DaysInMonth(startOfMonth.Year, startOfMonth.Month));
						var minutesOffsetMonth = TimeZoneInfo.Local.GetUtcOffset(startOfMonth).TotalMinutes;
						from(startOfMonth.AddMinutes(-minutesOffsetMonth).ToLong());
						minutesOffsetMonth = TimeZoneInfo.Local.GetUtcOffset(endOfMonth).TotalMinutes;
						to(endOfMonth.AddMinutes(-minutesOffsetMonth).ToLong());
						break;
				}
			}
			
			// Both settings must be present; a missing one leaves every date bound untouched.
			if (settingsService.InspectionDateField != null && settingsService.InspectionDateDuration != null)
			{
				switch (settingsService.InspectionDateField)
				{
					case InspectionDateField.Open:
						// The setter lambdas let the shared local function write either the
						// created pair or the completed pair.
						SetInspectionDateDuration(settingsService.InspectionDateDuration.Value, value => CreatedDateFrom = value, value => CreatedDateTo = value);
						break;
					case InspectionDateField.Completed:
						SetInspectionDateDuration(settingsService.InspectionDateDuration.Value, value => CompletedDateFrom = value, value => CompletedDateTo = value);
						break;
				}
			}
		}
	}
}
