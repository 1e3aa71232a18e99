/*
 * Table row for a company's timesheet type, with a name, a separate name for its multiplier and an
 * optional AssetTypeID. Type and Display are plain ints here, Display unlike the bool on
 * AssetAttribute.
 */
using System;
using SQLite;

namespace NormeTix.Models
{
    public class TimesheetType : ITable
    {
        public const String TableNameConst = "TimesheetType";
        public String TableName
        {
            get { return TableNameConst; }
        }

        [PrimaryKey]
        public int _id { get; set; }
        public int CompanyID { get; set; }
        public string Name { get; set; }
        public string MultiplierName { get; set; }
        public int Type { get; set; }
        public int Display { get; set; }
        public int? AssetTypeID { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
    }
}
