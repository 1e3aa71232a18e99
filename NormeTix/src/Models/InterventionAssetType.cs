/*
 * Links an intervention to an asset type, optionally limited to a contract and an asset
 * definition. It also carries typed custom asset values as text, flag, number, date and reference
 * item.
 */
namespace NormeTix.Models
{
    using SQLite;

    public class InterventionAssetType : ITable
    {
        public const string TableNameConst = "InterventionAssetType";
        public string TableName => TableNameConst;

        [PrimaryKey] public int _id { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public int InterventionID { get; set; }
        public int AssetTypeID { get; set; }
        public int? ContractID { get; set; }
        public int? AssetDefinitionID { get; set; }
        /// <summary>
        /// All the custom columns are nullable, so any of them can be absent.
        /// </summary>
        public string AssetCustomText { get; set; }
        public bool? AssetCustomBit { get; set; }
        public decimal? AssetCustomNumber { get; set; }
        public long? AssetCustomDate { get; set; }
        public int? AssetCustomReferenceItemID { get; set; }
    }
}
