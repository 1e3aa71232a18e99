/*
 * A sqlite-net row recording that a company shares a contract with another company, identified by
 * SharedWithCompanyID.
 */
using SQLite;

namespace NormeTix.Models
{
    public class CompanyRelationship : ITable
    {
        public const string TableNameConst = "CompanyRelationship";
        public string TableName { get { return TableNameConst; } }

        [PrimaryKey]
        public int _id { get; set; }
        public int CompanyID { get; set; }
        public int ContractID { get; set; }
        /// <summary>
        /// Non-nullable, so every row names both companies and the contract.
        /// </summary>
        public int SharedWithCompanyID { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
    }
}
