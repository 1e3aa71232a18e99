/*
 * A sqlite-net row linking a contract to an asset type, with the usual status and modification
 * columns.
 */
using SQLite;

namespace NormeTix.Models
{
    public class ContractAssetType : ITable
    {
        public const string TableNameConst = "ContractAssetType";
        public string TableName { get { return TableNameConst; } }

        [PrimaryKey]
        public int _id { get; set; }
        public int Status { get; set; }
        public int ModifiedUserID { get; set; }
        public long? Modified { get; set; }
        public int ContractID { get; set; }
        /// <summary>
        /// Non-nullable, so an unset id stores 0.
        /// </summary>
        public int AssetTypeID { get; set; }
    }
}
