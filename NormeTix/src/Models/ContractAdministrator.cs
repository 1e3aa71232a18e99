/*
 * A sqlite-net row assigning a system user to a contract for one activity type, optionally
 * narrowed to a job type, with a hazard administrator flag.
 */
using SQLite;

namespace NormeTix.Models
{
    public class ContractAdministrator : ITable
    {
        public const string TableNameConst = "ContractAdministrator";
        public string TableName { get { return TableNameConst; } }

        [PrimaryKey]
        public int _id { get; set; }
        public int ContractID { get; set; }
        public int SystemUserID { get; set; }
        public int ActivityType { get; set; }       // 1001 = Inspection, 1002 = Maintenance, 1003 = Asset
        public bool IsHazardAdministrator { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        /// <summary>
        /// Null leaves the assignment without a job type.
        /// </summary>
        public int? JobTypeID { get; set; }

    }
}
