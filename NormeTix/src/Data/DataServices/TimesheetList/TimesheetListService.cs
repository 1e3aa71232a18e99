/*
 * Loads one page of timesheet list rows, treating timesheets that share a RelatedTimesheetUniqueID
 * as a single entry. GetTimesheets runs three queries in order: the first applies the
 * TimesheetFilter and pages over distinct related IDs, the second loads every active timesheet in
 * those groups, and the third loads the active items of those timesheets with their type and
 * company rate names. The rows are then reduced to one per group, and each survivor gets counts of
 * its group's item types and its group's company rate names. The nested classes are the row shapes
 * these queries are read into.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;

namespace NormeTix.Data.DataServices.TimesheetList
{
    public class TimesheetListService : ITimesheetListService
    {
        private readonly IReadableRepositoryAsync<TimesheetListItem> _timesheetRepository;
        private readonly IReadableRepositoryAsync<TimesheetItemDetails> _timesheetItemDetailsRepository;
        private readonly IReadableRepositoryAsync<TimesheetUniqueId> _timesheetUniqueIdRepository;

        /// <summary>
        /// Each repository runs raw SQL and maps the result columns onto its row type; the service
        /// only reads through them.
        /// </summary>
        public TimesheetListService(
            IReadableRepositoryAsync<TimesheetListItem> timesheetRepository,
            IReadableRepositoryAsync<TimesheetItemDetails> timesheetItemDetailsRepository,
            IReadableRepositoryAsync<TimesheetUniqueId> timesheetUniqueIdRepository)
        {
            _timesheetRepository = timesheetRepository;
            _timesheetItemDetailsRepository = timesheetItemDetailsRepository;
            _timesheetUniqueIdRepository = timesheetUniqueIdRepository;
        }

        public async Task<List<TimesheetListItem>> GetTimesheets(TimesheetFilter filter, int page, int pageSize)
        {
            // Paging is done on related IDs, not on timesheets, so each page holds up to pageSize
            // groups. The page is zero-based: page 2 with pageSize 20 gives limit 40, 20, which
            // skips 40 IDs and takes 20. The CapitalWorks, Inspections and Jobs joins here are
            // what the filter's contract condition refers to, and filter.Joins() adds
            // TimesheetTypes when needed.
            var timesheetUniqueIds = await _timesheetUniqueIdRepository.ExecuteQuery(
                $"select distinct {TableNames.Timesheets}.{ColumnNames.RelatedTimesheetUniqueID} " +
                $"from {TableNames.Timesheets} " +
                $"inner join {TableNames.TimesheetItems} on {TableNames.TimesheetItems}.{ColumnNames.TimesheetID} = {TableNames.Timesheets}.{ColumnNames.SQLiteID} " +
                $"inner join {TableNames.SystemUsers} CreatedUser on {TableNames.Timesheets}.{ColumnNames.CreatedUserID} = CreatedUser.{ColumnNames.SQLiteID} " +
                $"left outer join {TableNames.CapitalWorkTasks} on {TableNames.Timesheets}.{ColumnNames.SourceTableName} = '{TableNames.CapitalWorkTasks}' " +
                $"and {TableNames.Timesheets}.{ColumnNames.SourceTableID} = {TableNames.CapitalWorkTasks}.{ColumnNames.SQLiteID} " +
                $"left outer join {TableNames.CapitalWorks} on {TableNames.CapitalWorkTasks}.{ColumnNames.CapitalWorkID} = {TableNames.CapitalWorks}.{ColumnNames.SQLiteID} " +
                $"left outer join {TableNames.Inspections} on {TableNames.Timesheets}.{ColumnNames.SourceTableName} = '{TableNames.Inspections}' " +
                $"and {TableNames.Timesheets}.{ColumnNames.SourceTableID} = {TableNames.Inspections}.{ColumnNames.SQLiteID} " +
                $"left outer join {TableNames.Jobs} on {TableNames.Timesheets}.{ColumnNames.SourceTableName} = '{TableNames.Jobs}' " +
                $"and {TableNames.Timesheets}.{ColumnNames.SourceTableID} = {TableNames.Jobs}.{ColumnNames.SQLiteID} {filter.Joins()}" +
                $"where {TableNames.Timesheets}.{ColumnNames.Status} = {(int)DatabaseValue.Status.Active} " +
                $"and {TableNames.TimesheetItems}.{ColumnNames.Status} = {(int)DatabaseValue.Status.Active} {filter.Where()} " +
                $"limit {page * pageSize}, {pageSize}");

            // filtered by page
            var query =
                $"select distinct {TableNames.Timesheets}.{ColumnNames.SQLiteID} as {AliasNames.TimesheetID}, {TableNames.Timesheets}.{ColumnNames.UniqueID} as {AliasNames.TimesheetUniqueID}, {TableNames.Timesheets}.{ColumnNames.RelatedTimesheetUniqueID} as {AliasNames.RelatedTimesheetUniqueID}, {TableNames.Timesheets}.{ColumnNames.CreatedDate} as {AliasNames.TimesheetCreatedDate}, {TableNames.Timesheets}.{ColumnNames.SourceTableID}, {TableNames.Timesheets}.{ColumnNames.SourceTableUniqueID}, {TableNames.Timesheets}.{ColumnNames.SourceTableName}, CreatedUser.{ColumnNames.FirstName} || ' ' || CreatedUser.{ColumnNames.Lastname} as {AliasNames.CreatedUserName}, {TableNames.CapitalWorkTasks}.{ColumnNames.CapitalWorkID}, {TableNames.InspectionTypes}.{ColumnNames.Category} as {AliasNames.InspectionTypeCategory}, {TableNames.InspectionTypes}.{ColumnNames.Name} as {AliasNames.InspectionTypeName} " +
                $"from {TableNames.Timesheets} " +
                $"inner join {TableNames.TimesheetItems} on {TableNames.TimesheetItems}.{ColumnNames.TimesheetID} = {TableNames.Timesheets}.{ColumnNames.SQLiteID} " +
                $"inner join {TableNames.SystemUsers} CreatedUser on {TableNames.Timesheets}.{ColumnNames.CreatedUserID} = CreatedUser.{ColumnNames.SQLiteID} " +
                $"left outer join {TableNames.CapitalWorkTasks} on {TableNames.Timesheets}.{ColumnNames.SourceTableName} = '{TableNames.CapitalWorkTasks}' " +
                $"and {TableNames.Timesheets}.{ColumnNames.SourceTableID} = {TableNames.CapitalWorkTasks}.{ColumnNames.SQLiteID} " +
                $"left outer join {TableNames.Inspections} on {TableNames.Timesheets}.{ColumnNames.SourceTableName} = '{TableNames.Inspections}' " +
                $"and {TableNames.Timesheets}.{ColumnNames.SourceTableID} = {TableNames.Inspections}.{ColumnNames.SQLiteID} " +
                $"left outer join {TableNames.InspectionTypes} on {TableNames.Inspections}.{ColumnNames.InspectionTypeID} = {TableNames.InspectionTypes}.{ColumnNames.SQLiteID} " +
                $"where {TableNames.Timesheets}.{ColumnNames.Status} = {(int)DatabaseValue.Status.Active} " +
                $"and {TableNames.TimesheetItems}.{ColumnNames.Status} = {(int)DatabaseValue.Status.Active} " +
                $"and {TableNames.Timesheets}.{ColumnNames.RelatedTimesheetUniqueID} in ({string.Join(",", timesheetUniqueIds.Select(id => $"'{id.RelatedTimesheetUniqueID?.Replace("'", "''")}'"))}) " +
                $"order by {TableNames.Timesheets}.{ColumnNames.CreatedDate} ";

            // The query passed here has no filter conditions of its own, so every active timesheet
            // in a paged group is loaded, including members that would not match the filter. Rows
            // come back ordered by created date.
            var timesheets = await _timesheetRepository.ExecuteQuery(query);

            // With no timesheets the item query is skipped. Items are matched by either the
            // timesheet's ID or its unique ID, and they carry the related ID so they can be
            // assigned to groups below.
            var timesheetItems = timesheets.IsNullOrEmpty()
                ? new List<TimesheetItemDetails>()
                : await _timesheetItemDetailsRepository.ExecuteQuery(
                $"select {TableNames.TimesheetTypes}.{ColumnNames.Name} as {AliasNames.TimesheetTypeName}, {TableNames.Timesheets}.{ColumnNames.RelatedTimesheetUniqueID}, {TableNames.CompanyRates}.{ColumnNames.Name} as {AliasNames.CompanyRateName} " +
                $"from {TableNames.TimesheetItems} " +
                $"inner join {TableNames.Timesheets} on {TableNames.TimesheetItems}.{ColumnNames.TimesheetID} = {TableNames.Timesheets}.{ColumnNames.SQLiteID} " +
                $"inner join {TableNames.TimesheetTypes} on {TableNames.TimesheetItems}.{ColumnNames.TimesheetTypeID} = {TableNames.TimesheetTypes}.{ColumnNames.SQLiteID} " +
                $"inner join {TableNames.CompanyRates} on {TableNames.Timesheets}.{ColumnNames.CompanyRateID} = {TableNames.CompanyRates}.{ColumnNames.SQLiteID} " +
                $"where ({ColumnNames.TimesheetID} in ({string.Join(",", timesheets.Select(t => t.TimesheetID))}) or ({ColumnNames.TimesheetUniqueID} in ({string.Join(",", timesheets.Select(t => $"'{t.TimesheetUniqueID?.Replace("'", "''")}'"))}))) and {TableNames.TimesheetItems}.{ColumnNames.Status}={(int)DatabaseValue.Status.Active}");

            // group by RelatedTimesheetUniqueId
            timesheets = timesheets.GroupBy(t => t.RelatedTimesheetUniqueID).Select(group =>
            {
                // Within each group, the timesheet whose unique ID equals the group's related ID
                // is kept; if none does, the group's first row by created date is used. GroupBy
                // keeps groups in the order of their first row, so the list stays ordered by each
                // group's earliest timesheet.
                var timesheet = group.FirstOrDefault(t => t.RelatedTimesheetUniqueID == t.TimesheetUniqueID);
                if (timesheet == null)
                    timesheet = group.FirstOrDefault();

                return timesheet;
            }).ToList();

            // set timesheet type counts and company rate names
            timesheets.ForEach(ts =>
            {
                // Items are collected by related ID, so the counts and rate names cover the whole
                // group, not just the kept timesheet.
                var tsItems = timesheetItems.Where(t => t.RelatedTimesheetUniqueID == ts.RelatedTimesheetUniqueID);

                // Example: items typed Labour, Labour and Plant give the pairs (Labour, 2) and
                // (Plant, 1).
                ts.TimesheetTypeCounts = tsItems.GroupBy(ti => ti.TimesheetTypeName).Select(group => new KeyValuePair<string, int>(group.Key, group.Count())).ToList();
                // Duplicate rate names appear once, so two items on Standard and one on Overtime
                // give "Standard, Overtime".
                ts.CompanyRateName = string.Join(", ", tsItems.Select(ti => ti.CompanyRateName).Distinct());
            });

            return timesheets;
        }

        /// <summary>
        /// Row shape of the first query, which reads only the related ID column.
        /// </summary>
        public class TimesheetUniqueId
        {
            public string RelatedTimesheetUniqueID { get; set; }
        }

        public class TimesheetDetails : Timesheet
        {
            public string CreatedUserName { get; set; }
            public int? CapitalWorkID { get; set; }
        }

        /// <summary>
        /// Row shape of the item query: one row per active item, naming its type and its
        /// timesheet's company rate.
        /// </summary>
        public class TimesheetItemDetails
        {
            public string TimesheetTypeName { get; set; }
            public string RelatedTimesheetUniqueID { get; set; }
            public string CompanyRateName { get; set; }
        }
    }
}
