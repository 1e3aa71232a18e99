/*
 * Table row for a unit, with a nullable CompanyID, so a unit need not belong to a company.
 */
using System;
using SQLite;

namespace NormeTix.Models
{
    public class Unit : ITable
    {
        public const String TableNameConst = "Unit";
        public String TableName
        {
            get { return TableNameConst; }
        }
        
        [PrimaryKey]
        public int _id { get; set; }
        public string Name { get; set; }
        public int Type { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        /// <summary>
        /// Unlike the other table models shown, it also records ModifiedDeviceID.
        /// </summary>
        public string ModifiedDeviceID { get; set; }
        public int? CompanyID { get; set; }

        /// <summary>
        /// Returns Name alone, so the unit is shown by its name wherever it is formatted.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
