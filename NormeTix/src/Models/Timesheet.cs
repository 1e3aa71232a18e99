/*
 * Uploadable table row for a timesheet raised against a row in another table, named by
 * SourceTableName with both a numeric SourceTableID and a SourceTableUniqueID. UniqueID and
 * LastSync sit beside its ITableUploadable role, and RelatedTimesheetUniqueID points at another
 * timesheet by its unique ID.
 */
using System;
using SQLite;

namespace NormeTix.Models
{
    public class Timesheet : ITableUploadable
    {
        public const String TableNameConst = "Timesheet";
        public String TableName
        {
            get { return TableNameConst; }
        }

        [PrimaryKey]
        public int _id { get; set; }
        public int CompanyRateID { get; set; }
        public string SourceTableName { get; set; }
        public int SourceTableID { get; set; }
        public int CreatedUserID { get; set; }
        public long CreatedDate { get; set; }
        public string Comments { get; set; }
        public bool? Planned { get; set; }
        public string RelatedTimesheetUniqueID { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public string UniqueID { get; set; }
        public long? LastSync { get; set; }
        public string SourceTableUniqueID { get; set; }
    }
}
