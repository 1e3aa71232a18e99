/*
 * Turns the set properties of a timesheet list filter into SQL text that a caller splices into its
 * own query: Joins() adds only the TimesheetTypes join, and Where() returns conditions that each
 * begin with " and ". The caller must already select from Timesheets and TimesheetItems and must
 * place Where() after a where clause that has at least one condition. When ContractIds is set, the
 * caller must also join CapitalWorks, Inspections and Jobs itself. Unset properties add nothing,
 * except the planned condition, which is always present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NormeTix.Extensions;

namespace NormeTix.Data.DataServices.TimesheetList
{
    public class TimesheetFilter
    {
        public int? CreatedUserID { get; set; }
        public DateTime? CreatedDateFrom { get; set; }
        public DateTime? CreatedDateTo { get; set; }

        public List<int> ContractIds { get; set; }
        public string SourceTableName { get; set; }
        public List<int> SourceTableIds { get; set; }
        public List<string> SourceTableUniqueIds { get; set; }
        public List<int> ContainsAssetTypeIds { get; set; }
        public List<int> ContainsAssetIds { get; set; }
        public bool PlannedResource { get; set; }

        public DatabaseValue.TimesheetTypeType? ContainsTimesheetType { get; set; }
        public int? ContainsTimesheetTypeId { get; set; }

        public string Joins()
        {
            var result = "";

            // TimesheetTypes is joined only when a condition in Where() reads its Type or
            // AssetTypeID columns; ContainsTimesheetTypeId and ContainsAssetIds read the item's
            // own columns and need no join.
            if (ContainsTimesheetType.HasValue || !ContainsAssetTypeIds.IsNullOrEmpty())
                result += $" inner join {TableNames.TimesheetTypes} on {TableNames.TimesheetItems}.{ColumnNames.TimesheetTypeID}={TableNames.TimesheetTypes}.{ColumnNames.SQLiteID} ";

            return result;
        }

        public string Where()
        {
            var result = "";

            if (CreatedDateFrom.HasValue)
                result += $" and {TableNames.Timesheets}.{ColumnNames.CreatedDate} >= {CreatedDateFrom.Value.ToLong()}";
            if (CreatedDateTo.HasValue)
                result += $" and {TableNames.Timesheets}.{ColumnNames.CreatedDate} <= {CreatedDateTo.Value.ToLong()}";
            if (CreatedUserID.HasValue)
                result += $" and {TableNames.Timesheets}.{ColumnNames.CreatedUserID}={CreatedUserID.Value}";
            // The source condition applies only when a name and at least one ID list are given,
            // and the two lists are ORed. For IDs 4 and 7 and the unique ID a'b it yields a name
            // check and (SourceTableID in (4,7) or SourceTableUniqueID in ('a''b')).
            if (SourceTableName != null)
                if (!SourceTableIds.IsNullOrEmpty() || !SourceTableUniqueIds.IsNullOrEmpty())
                {
                    var sourceTableConditionList = new List<string>();
                    if (!SourceTableIds.IsNullOrEmpty())
                        sourceTableConditionList.Add($"{TableNames.Timesheets}.{ColumnNames.SourceTableID} in ({string.Join(",", SourceTableIds)})");

                    if (!SourceTableUniqueIds.IsNullOrEmpty())
                        sourceTableConditionList.Add($"{TableNames.Timesheets}.{ColumnNames.SourceTableUniqueID} in ({string.Join(",", SourceTableUniqueIds.Where(id => id != null).Select(id => $"'{id.Replace("'", "''")}'"))})");

                    result += $" and {TableNames.Timesheets}.{ColumnNames.SourceTableName}='{SourceTableName.Replace("'", "''")}' and ({string.Join(" or ", sourceTableConditionList)})";
                }

            if (ContainsTimesheetType.HasValue)
                result += $" and {TableNames.TimesheetTypes}.{ColumnNames.Type}={(int)ContainsTimesheetType.Value}";
            if (ContainsTimesheetTypeId.HasValue)
                result += $" and {TableNames.TimesheetItems}.{ColumnNames.TimesheetTypeID}={ContainsTimesheetTypeId.Value}";

            if (!ContainsAssetTypeIds.IsNullOrEmpty())
                result += $" and {TableNames.TimesheetTypes}.{ColumnNames.AssetTypeID} in ({string.Join(",", ContainsAssetTypeIds)})";
            if (!ContainsAssetIds.IsNullOrEmpty())
                result += $" and {TableNames.TimesheetItems}.{ColumnNames.AssetID} in ({string.Join(",", ContainsAssetIds)})";

            // Always added: with PlannedResource false, only timesheets whose Planned is null or 0
            // match; with true, only non-zero ones match.
            result += $" and {(PlannedResource ? $"{TableNames.Timesheets}.{ColumnNames.Planned} <> 0" : $"({TableNames.Timesheets}.{ColumnNames.Planned} is null or {TableNames.Timesheets}.{ColumnNames.Planned} = 0)")}";

            if (!ContractIds.IsNullOrEmpty())
            {
                // A timesheet matches when its capital work, inspection or job carries one of the
                // contract IDs. The ID list is written out as comma-separated integers.
                var contractInQuery = $"{ColumnNames.ContractID} in ({string.Join(",", ContractIds)})";
                result += $" and ({TableNames.CapitalWorks}.{contractInQuery} or {TableNames.Inspections}.{contractInQuery} or {TableNames.Jobs}.{contractInQuery})";
            }

            return result;
        }
    }
}
