/*
 * Links an intervention, its activity and activity category to a contract, an asset type and an
 * optional asset definition field. Each custom value type has its own nullable column.
 */
namespace NormeTix.Models.Composite
{
    public class InterventionAssetTypeWithActivity
    {
        public int ActivityCategoryID { get; set; }
        public int ActivityID { get; set; }
        public int InterventionID { get; set; }
        public int ContractID { get; set; }
        public int AssetTypeID { get; set; }
        public int? AssetDefinitionID { get; set; }
        public string AssetDefinitionFieldName { get; set; }
        public int? AssetDefinitionFieldType { get; set; }
        public string AssetCustomText { get; set; }
        public bool? AssetCustomBit { get; set; }
        public decimal? AssetCustomNumber { get; set; }
        /// <summary>
        /// The custom date is a long, like the other dates in these models.
        /// </summary>
        public long? AssetCustomDate { get; set; }
        public int? AssetCustomReferenceItemID { get; set; }
    }
}
