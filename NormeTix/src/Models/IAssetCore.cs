/*
 * Describes the core asset fields: identity, type, an optional road position with direction and
 * chainage range, cost, a parent asset, grouping, classification, and a quantity with unit.
 */
namespace NormeTix.Models
{
    public interface IAssetCore
    {
        int _id { get; set; }
        string UniqueID { get; set; }
        string Code { get; set; }
        string Name { get; set; }
        int AssetTypeID { get; set; }
        int? Direction { get; set; }
        int? RoadID { get; set; }
        int? ChainageFrom { get; set; }
        int? ChainageTo { get; set; }
        decimal? ConstructionCost { get; set; }
        int? ParentAssetID { get; set; }
        int? ClassificationID { get; set; }
        int? AssetGroupID { get; set; }
        int? UnitID { get; set; }
        decimal? Quantity { get; set; }
        string AlertNotes { get; set; }
    }
}
