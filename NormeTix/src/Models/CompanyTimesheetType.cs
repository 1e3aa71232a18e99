/*
 * A sqlite-net row linking a company to a timesheet type and to a CompanyRate row.
 */
using SQLite;

namespace NormeTix.Models
{
    public class CompanyTimesheetType : ITable
    {
        public const string TableNameConst = "CompanyTimesheetType";
        public string TableName { get { return TableNameConst; } }

        [PrimaryKey]
        public int _id { get; set; }
        public int CompanyID { get; set; }
        public int TimesheetTypeID { get; set; }
        /// <summary>
        /// Non-nullable, so an unset value is stored as 0 rather than null.
        /// </summary>
        public int CompanyRateID { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
    }
}
