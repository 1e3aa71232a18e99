/*
 * A sqlite-net row linking a contract to a custom job filter, with a ModifiedDeviceID string
 * beside the usual columns.
 */
using SQLite;

namespace NormeTix.Models
{
    public class ContractCustomJobFilter : ITable
    {
        public const string TableNameConst = "ContractCustomJobFilter";
        public string TableName { get { return TableNameConst; } }

        [PrimaryKey]
        public int _id { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public string ModifiedDeviceID { get; set; }
        /// <summary>
        /// Both ids are non-nullable, so each link names one filter and one contract.
        /// </summary>
        public int CustomJobFilterID { get; set; }
        public int ContractID { get; set; }
    }
}
