/*
 * Turns an item filter into SQL text and runs it through two repositories: the writable item
 * repository for row lists and scalar counts or sums, and a read-only one for grouped totals.
 * GetList, GetMostRecent and GetQuantitySum all start from the same base, the active-item
 * condition with the filter's join and where fragments, so a filter change affects all three
 * alike. GetTimesheetItemSums writes its own joins instead of calling filter.Joins(), but still
 * appends filter.Where(). It therefore has to join every table that the filter's conditions name.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Extensions;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Models.Composite;

namespace NormeTix.Data.DataServices.TimesheetItems
{
    /// <summary>
    /// Queries active timesheet items with optional filters, and gives back item lists, the latest
    /// item, quantity totals and totals per type and asset.
    /// </summary>
    public class TimesheetItemService : ITimesheetItemService
    {
        /// <summary>
        /// Set only in the constructor. It serves both the row queries and the ScalarAsync count
        /// and sum calls.
        /// </summary>
        public IWritableRepositoryAsync<TimesheetItem> Repository { get; private set; }
        /// <summary>
        /// Reads the aliased columns of the grouped totals query straight into TimesheetItemSum
        /// objects.
        /// </summary>
        private readonly IReadableRepositoryAsync<TimesheetItemSum> _sumRepository;

        public TimesheetItemService(
        IWritableRepositoryAsync<TimesheetItem> repository,
        IReadableRepositoryAsync<TimesheetItemSum> sumRepository)
        {
            Repository = repository;
            _sumRepository = sumRepository;
        }

        /// <summary>
        /// Returns every matching active item in whatever order the database gives, because
        /// GetQuery adds no order by.
        /// </summary>
        public async Task<List<TimesheetItem>> GetList(ITimesheetItemFilter filter)
        {
            return await Repository.ExecuteQuery(GetQuery(filter));
        }

        public async Task<TimesheetItem> GetMostRecent(ITimesheetItemFilter filter)
        {
            // Sorts by the timesheet's creation date only when the filter has a created date,
            // user or source condition. Otherwise item modification time is used instead.
            var orderByField = filter.JoiningToTimesheet ? $" {TableNames.Timesheets}.{ColumnNames.CreatedDate} desc" : $"{TableNames.TimesheetItems}.{ColumnNames.Modified} desc";
            // The order and limit clauses go after GetQuery's where text, so GetQuery must end
            // with the where fragment. For example, a filter that sets only PlannedResource yields
            // "… order by TimesheetItems.Modified desc limit 1".
            var query = GetQuery(filter) + $" order by {orderByField} limit 1";

            var result = await Repository.ExecuteQuery(query);
            // When no row matches, the method returns null rather than throwing.
            return result.IsNullOrEmpty() ? null : result[0];
        }

        private string GetQuery(ITimesheetItemFilter filter)
        {
            // Each fragment from filter.Where() starts with " and", so it can follow the status
            // condition directly with no separator. An empty fragment leaves only the
            // active-status test.
            return $"select {TableNames.TimesheetItems}.* from {TableNames.TimesheetItems} {filter.Joins()} where {TableNames.TimesheetItems}.{ColumnNames.Status}={(int)DatabaseValue.Status.Active}{filter.Where()}";
        }

        public async Task<decimal> GetQuantitySum(ITimesheetItemFilter filter)
        {
            // A count is taken first so that having no matching items returns 0, which keeps the
            // sum's null result for an empty set away from the decimal read.
            var hasAnyItem = await Repository.ScalarAsync<int>($"select count({TableNames.TimesheetItems}.{ColumnNames.SQLiteID}) from {TableNames.TimesheetItems} {filter.Joins()} where {TableNames.TimesheetItems}.{ColumnNames.Status}={(int)DatabaseValue.Status.Active}{filter.Where()}") != 0;

            if (!hasAnyItem)
                return 0;

            // Null quantities count as 0.
            var query = $"select sum(ifNull({TableNames.TimesheetItems}.{ColumnNames.Quantity}, 0)) from {TableNames.TimesheetItems} {filter.Joins()} where {TableNames.TimesheetItems}.{ColumnNames.Status}={(int)DatabaseValue.Status.Active}{filter.Where()}";
            // The sum uses the same from and where text as the count, so both queries see the same
            // set of rows.
            return await Repository.ScalarAsync<decimal>(query);
        }

        /// <summary>
        /// Rows are grouped per timesheet type and asset code and name, so each type gets one row
        /// for each asset plus one row with null asset columns for items that have no asset. An
        /// item whose asset is deleted also falls into that null row, because the asset join
        /// excludes deleted assets. The inner joins drop items whose type is inactive or has no
        /// matching company. TotalQuantity uses a plain sum with no ifNull, so it is null when
        /// every quantity in the group is null.
        /// </summary>
        public async Task<List<TimesheetItemSum>> GetTimesheetItemSums(ITimesheetItemFilter filter)
        {
            // Total minutes are multiplier × (hours × 60 + minutes), with a missing multiplier
            // taken as 1. For example, 2 × (1h 30m) gives 180.
            return await _sumRepository.ExecuteQuery(
                $"select {TableNames.TimesheetTypes}.{ColumnNames.SQLiteID} as {AliasNames.TimesheetTypeID}, {TableNames.TimesheetTypes}.{ColumnNames.Name} as {AliasNames.TimesheetTypeName}, {TableNames.TimesheetTypes}.{ColumnNames.Type} as {AliasNames.TimesheetTypeType}, {TableNames.Assets}.{ColumnNames.SQLiteID} as {AliasNames.AssetID}, {TableNames.Assets}.{ColumnNames.Code} as {AliasNames.AssetCode}, {TableNames.Assets}.{ColumnNames.Name} as {AliasNames.AssetName}, {TableNames.Units}.{ColumnNames.Name} as {AliasNames.UnitName}, sum(ifNull({TableNames.TimesheetItems}.{ColumnNames.Multiplier}, 1) * ({TableNames.TimesheetItems}.{ColumnNames.Hours} * 60 + {TableNames.TimesheetItems}.{ColumnNames.Minutes})) as {AliasNames.TotalMinutes}, sum({TableNames.TimesheetItems}.{ColumnNames.Quantity}) as {AliasNames.TotalQuantity}, {TableNames.Companies}.{ColumnNames.Abbreviation} as {AliasNames.CompanyAbbreviation} " +

                $"from {TableNames.TimesheetItems} " +
                $"inner join {TableNames.TimesheetTypes} on {TableNames.TimesheetItems}.{ColumnNames.TimesheetTypeID} = {TableNames.TimesheetTypes}.{ColumnNames.SQLiteID} and {TableNames.TimesheetTypes}.{ColumnNames.Status}={(int)DatabaseValue.Status.Active} " +
                $"inner join {TableNames.Companies} on {TableNames.TimesheetTypes}.{ColumnNames.CompanyID} = {TableNames.Companies}.{ColumnNames.SQLiteID} " +
                $"inner join {TableNames.Timesheets} on {TableNames.TimesheetItems}.{ColumnNames.TimesheetID} = {TableNames.Timesheets}.{ColumnNames.SQLiteID} and {TableNames.Timesheets}.{ColumnNames.Status}={(int)DatabaseValue.Status.Active} " +
                $"left outer join {TableNames.Assets} on {TableNames.TimesheetItems}.{ColumnNames.AssetID} = {TableNames.Assets}.{ColumnNames.SQLiteID} and {TableNames.Assets}.{ColumnNames.Status} <> {(int)DatabaseValue.Status.Deleted} " +
                $"left outer join {TableNames.Units} on {TableNames.Assets}.{ColumnNames.UnitID} = {TableNames.Units}.{ColumnNames.SQLiteID} " +
                $"left outer join {TableNames.CapitalWorkTasks} on {TableNames.Timesheets}.{ColumnNames.SourceTableName} = '{TableNames.CapitalWorkTasks}' and {TableNames.Timesheets}.{ColumnNames.SourceTableID} = {TableNames.CapitalWorkTasks}.{ColumnNames.SQLiteID} " +
                $"left outer join {TableNames.CapitalWorks} on {TableNames.CapitalWorkTasks}.{ColumnNames.CapitalWorkID} = {TableNames.CapitalWorks}.{ColumnNames.SQLiteID} " +
                $"left outer join {TableNames.Inspections} on {TableNames.Timesheets}.{ColumnNames.SourceTableName} = '{TableNames.Inspections}' and {TableNames.Timesheets}.{ColumnNames.SourceTableID} = {TableNames.Inspections}.{ColumnNames.SQLiteID} " +
                $"left outer join {TableNames.Jobs} on {TableNames.Timesheets}.{ColumnNames.SourceTableName} = '{TableNames.Jobs}' and {TableNames.Timesheets}.{ColumnNames.SourceTableID} = {TableNames.Jobs}.{ColumnNames.SQLiteID} " +
                $"where {TableNames.TimesheetItems}.{ColumnNames.Status}={(int)DatabaseValue.Status.Active} {filter.Where()} " +
                $"group by {TableNames.TimesheetTypes}.{ColumnNames.SQLiteID}, {TableNames.TimesheetTypes}.{ColumnNames.Name}, {TableNames.Assets}.{ColumnNames.Code}, {TableNames.Assets}.{ColumnNames.Name} " +
                $"order by {TableNames.TimesheetTypes}.{ColumnNames.Name}, {TableNames.Assets}.{ColumnNames.Code}, {TableNames.Assets}.{ColumnNames.Name}");
        }
    }
}
