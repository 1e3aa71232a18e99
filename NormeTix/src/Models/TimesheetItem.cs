/*
 * Uploadable line of a timesheet, tied to its Timesheet by both TimesheetID and TimesheetUniqueID.
 * A line can hold time as separate Hours and Minutes, a Quantity with a Multiplier, start and end
 * dates, a cost, and optional asset and employee links, all nullable.
 */
using System;
using SQLite;

namespace NormeTix.Models
{
    public class TimesheetItem : ITableUploadable
    {
        public const String TableNameConst = "TimesheetItem";
        public String TableName
        {
            get { return TableNameConst; }
        }

        [PrimaryKey]
        public int _id { get; set; }
        public int TimesheetID { get; set; }
        public string TimesheetUniqueID { get; set; }
        public int? TimesheetTypeID { get; set; }
        public int? Hours { get; set; }
        public int? Minutes { get; set; }
        public decimal? Quantity { get; set; }
        public int? Multiplier { get; set; }
        public long? StartDate { get; set; }
        public long? EndDate { get; set; }
        public int? AssetID { get; set; }
        public int? EmployeeID { get; set; }
        public decimal? Cost { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public string UniqueID { get; set; }
        public long? LastSync { get; set; }
    }
}
