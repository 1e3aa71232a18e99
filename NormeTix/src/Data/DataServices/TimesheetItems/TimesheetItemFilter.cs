using System;
using System.Collections.Generic;
using NormeTix.Extensions;

namespace NormeTix.Data.DataServices.TimesheetItems
{
    /// <summary>
    /// Builds the join and where fragments for timesheet item queries. The Timesheets table is
    /// always joined; TimesheetTypes only when some condition needs it.
    /// </summary>
    public class TimesheetItemFilter : ITimesheetItemFilter
    {
        public int? TimesheetCreatedUserID { get; set; }
        public DateTime? TimesheetCreatedDateFrom { get; set; }
        public DateTime? TimesheetCreatedDateTo { get; set; }

        public List<int> ContractIds { get; set; }
        public string SourceTableName { get; set; }
        public int? SourceTableID { get; set; }
        public List<int> AssetTypeIds { get; set; }
        public List<int> TimesheetTypeIds { get; set; }

        public DatabaseValue.TimesheetTypeType? TimesheetTypeType { get; set; }
        public bool PlannedResource { get; set; }

        /// <summary>
        /// True when any created date, user or source condition is set. GetMostRecent uses it to
        /// choose its sort column.
        /// </summary>
        public bool JoiningToTimesheet =>
            TimesheetCreatedDateFrom.HasValue ||
            TimesheetCreatedDateTo.HasValue ||
            TimesheetCreatedUserID.HasValue ||
            SourceTableName != null ||
            SourceTableID.HasValue;

        public string Joins()
        {
            var result = "";

            // The planned condition in Where() always refers to Timesheets, so it is always
            // joined. The inner join also drops items whose timesheet is not active.
            result += $" inner join {TableNames.Timesheets} on {TableNames.TimesheetItems}.{ColumnNames.TimesheetID} = {TableNames.Timesheets}.{ColumnNames.SQLiteID} and {TableNames.Timesheets}.{ColumnNames.Status}={(int)DatabaseValue.Status.Active}";

            if (TimesheetTypeType.HasValue || !AssetTypeIds.IsNullOrEmpty())
                result += $" inner join {TableNames.TimesheetTypes} on {TableNames.TimesheetItems}.{ColumnNames.TimesheetTypeID}={TableNames.TimesheetTypes}.{ColumnNames.SQLiteID} ";

            // The contract condition in Where() names the timesheet's source tables.
            if (!ContractIds.IsNullOrEmpty())
                result += $" left outer join {TableNames.CapitalWorkTasks} on {TableNames.Timesheets}.{ColumnNames.SourceTableName} = '{TableNames.CapitalWorkTasks}' and {TableNames.Timesheets}.{ColumnNames.SourceTableID} = {TableNames.CapitalWorkTasks}.{ColumnNames.SQLiteID} left outer join {TableNames.CapitalWorks} on {TableNames.CapitalWorkTasks}.{ColumnNames.CapitalWorkID} = {TableNames.CapitalWorks}.{ColumnNames.SQLiteID} left outer join {TableNames.Inspections} on {TableNames.Timesheets}.{ColumnNames.SourceTableName} = '{TableNames.Inspections}' and {TableNames.Timesheets}.{ColumnNames.SourceTableID} = {TableNames.Inspections}.{ColumnNames.SQLiteID} left outer join {TableNames.Jobs} on {TableNames.Timesheets}.{ColumnNames.SourceTableName} = '{TableNames.Jobs}' and {TableNames.Timesheets}.{ColumnNames.SourceTableID} = {TableNames.Jobs}.{ColumnNames.SQLiteID} ";

            return result;
        }

        public string Where()
        {
            var result = "";

            if (TimesheetCreatedDateFrom.HasValue)
                result += $" and {TableNames.Timesheets}.{ColumnNames.CreatedDate} >= {TimesheetCreatedDateFrom.Value.ToLong()}";
            if (TimesheetCreatedDateTo.HasValue)
                result += $" and {TableNames.Timesheets}.{ColumnNames.CreatedDate} <= {TimesheetCreatedDateTo.Value.ToLong()}";
            if (TimesheetCreatedUserID.HasValue)
                result += $" and {TableNames.Timesheets}.{ColumnNames.CreatedUserID}={TimesheetCreatedUserID.Value}";
            // Only applied when both a name and an ID are given. A name or ID on its own still
            // sets JoiningToTimesheet but filters nothing.
            if (SourceTableName != null && SourceTableID.HasValue)
                result += $" and {TableNames.Timesheets}.{ColumnNames.SourceTableName}='{SourceTableName.Replace("'", "''")}' and {TableNames.Timesheets}.{ColumnNames.SourceTableID}={SourceTableID.Value}";

            if (TimesheetTypeType.HasValue)
                result += $" and {TableNames.TimesheetTypes}.{ColumnNames.Type}={(int)TimesheetTypeType.Value}";
            if (!TimesheetTypeIds.IsNullOrEmpty())
                result += $" and {TableNames.TimesheetItems}.{ColumnNames.TimesheetTypeID} in ({string.Join(",", TimesheetTypeIds)})";
            if (!AssetTypeIds.IsNullOrEmpty())
                result += $" and {TableNames.TimesheetTypes}.{ColumnNames.AssetTypeID} in ({string.Join(",", AssetTypeIds)})";

            // This condition is always added and refers to Timesheets, so Joins() adds that
            // table even when JoiningToTimesheet is false. When PlannedResource is false, only
            // unplanned items match (null or 0).
            result += $" and {(PlannedResource ? $"{TableNames.Timesheets}.{ColumnNames.Planned} <> 0" : $"({TableNames.Timesheets}.{ColumnNames.Planned} is null or {TableNames.Timesheets}.{ColumnNames.Planned} = 0)")}";

            if (!ContractIds.IsNullOrEmpty())
            {
                var contractInQuery = $"{ColumnNames.ContractID} in ({string.Join(",", ContractIds)})";
                // The bare table names here need the CapitalWorks, Inspections and Jobs tables in
                // the query. Joins() adds them; GetTimesheetItemSums joins them itself.
                result += $" and ({TableNames.CapitalWorks}.{contractInQuery} or {TableNames.Inspections}.{contractInQuery} or {TableNames.Jobs}.{contractInQuery})";
            }

            return result;
        }
    }
}
