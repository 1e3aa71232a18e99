/*
 * Builds the join and where fragments for a timesheet query that also reports company IDs. Joins()
 * always adds the creator, aliased CreatedUser, and the company rate. Where() appends conditions
 * that each begin with " and ", ready to follow the caller's status check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NormeTix.Extensions;

namespace NormeTix.Data.DataServices.TimesheetTypesWithCompany
{
    public class TimesheetWithCompaniesFilter : ITimesheetWithCompaniesFilter
    {
        public int? CompanyId { get; set; }
        public string SourceTableName { get; set; }
        public int? SourceTableId { get; set; }
        public List<int> SourceTableIds { get; set; }
        public List<bool?> Planned { get; set; }
        public bool GroupByRelatedUniqueID { get; set; }

        public string Joins()
        {
            var result = "";

            // Both are inner joins, so a timesheet without a matching creator or company rate is
            // left out of every result.
            result += $" inner join {TableNames.SystemUsers} CreatedUser on {TableNames.Timesheets}.{ColumnNames.CreatedUserID}=CreatedUser.{ColumnNames.SQLiteID} ";
            result += $" inner join {TableNames.CompanyRates} on {TableNames.Timesheets}.{ColumnNames.CompanyRateID}={TableNames.CompanyRates}.{ColumnNames.SQLiteID} ";

            return result;
        }

        public string Where()
        {
            var result = "";

            if (CompanyId.HasValue)
                result += $" and (CreatedUser.{ColumnNames.CompanyId}={CompanyId.Value} or CompanyRate.{ColumnNames.CompanyId}={CompanyId.Value})";

            if (SourceTableName != null)
                result += $" and {TableNames.Timesheets}.{ColumnNames.SourceTableName}='{SourceTableName.Replace("'", "''")}'";

            // SourceTableId and SourceTableIds can both be set, and their conditions are then
            // ANDed.
            if (SourceTableId.HasValue)
                result += $" and {TableNames.Timesheets}.{ColumnNames.SourceTableID}={SourceTableId.Value}";

            if (!SourceTableIds.IsNullOrEmpty())
                result += $" and {TableNames.Timesheets}.{ColumnNames.SourceTableID} in ({string.Join(",", SourceTableIds)})";

            // Each entry becomes one test, and the tests are ORed together: null means is null,
            // true means non-zero and false means zero. For example, [null, false] yields (Planned
            // is null or Planned = 0).
            if (!Planned.IsNullOrEmpty())
                result += $" and ({string.Join(" or ", Planned.ConvertAll(p => $"{TableNames.Timesheets}.{ColumnNames.Planned} " + (!p.HasValue ? $"is null" : (p.Value ? $" <> 0" : $" = 0"))))})";

            // Keeps only the head of each related group or a timesheet with no related ID, so each
            // group appears once.
            if (GroupByRelatedUniqueID)
                result += $" and ({TableNames.Timesheets}.{ColumnNames.RelatedTimesheetUniqueID} is null or {TableNames.Timesheets}.{ColumnNames.RelatedTimesheetUniqueID} == {TableNames.Timesheets}.{ColumnNames.UniqueID})";

            return result;
        }
    }
}
