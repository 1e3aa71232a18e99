/*
 * A sqlite-net row linking a company to a contract, with its status and an optional parent
 * company.
 */
using SQLite;

namespace NormeTix.Models
{
    public class CompanyContract : ITable
    {
        public const string TableNameConst = "CompanyContract";
        public string TableName { get { return TableNameConst; } }

        [PrimaryKey]
        public int _id { get; set; }
        public int CompanyID { get; set; }
        public int ContractID { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        /// <summary>
        /// Nullable, unlike CompanyID and ContractID, so a link can have no parent company.
        /// </summary>
        public int? ParentCompanyID { get; set; }
    }
}
