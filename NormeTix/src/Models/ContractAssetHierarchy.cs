/*
 * A sqlite-net row linking a contract to an asset hierarchy entry, with the usual status and
 * modification columns.
 */
using SQLite;

namespace NormeTix.Models
{
    public class ContractAssetHierarchy : ITable
    {
        public const string TableNameConst = "ContractAssetHierarchy";
        public string TableName { get { return TableNameConst; } }

        [PrimaryKey]
        public int _id { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public int ContractID { get; set; }
        /// <summary>
        /// Non-nullable, so an unset id stores 0.
        /// </summary>
        public int AssetHierarchyID { get; set; }
    }
}
