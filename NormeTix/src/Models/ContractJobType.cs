/*
 * A sqlite-net row linking a contract to a job type, with an optional default assignment company
 * and an optional CanBeMadeSafe flag.
 */
using SQLite;

namespace NormeTix.Models
{
    public class ContractJobType : ITable
    {
        public const string TableNameConst = "ContractJobType";
        public string TableName { get { return TableNameConst; } }

        [PrimaryKey]
        public int _id { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public int ContractID { get; set; }
        public int JobTypeID { get; set; }
        public int? DefaultAssignmentCompany { get; set; }
        /// <summary>
        /// Nullable bool: true, false or not set.
        /// </summary>
        public bool? CanBeMadeSafe { get; set; }
    }
}
