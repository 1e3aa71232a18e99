/*
 * A sqlite-net row placing an asset on a contract, with an optional quick inspection type, cost,
 * classification and alert notes.
 */
using SQLite;

namespace NormeTix.Models
{
    public class ContractAsset : ITableUploadable
    {
        public const string TableNameConst = "ContractAsset";
        public string TableName { get { return TableNameConst; } }

        [PrimaryKey]
        public int _id { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public string UniqueID { get; set; }
        public int ContractID { get; set; }
        public int AssetID { get; set; }
        public int? QuickInspectionTypeID { get; set; }
        /// <summary>
        /// Plain bool, so it is always stored as true or false.
        /// </summary>
        public bool UserAdded { get; set; }
        /// <summary>
        /// Null means no cost is stored, which differs from a cost of 0.
        /// </summary>
        public decimal? Cost { get; set; }
        public int? ClassificationID { get; set; }      // Resurfancing, reconstruct etc.
        public string AlertNotes { get; set; }
        public long? LastSync { get; set; }
    }
}
