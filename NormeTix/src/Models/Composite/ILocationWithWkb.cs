/*
 * Describes a located asset record carrying road, carriageway, chainage range and its location
 * geometry as WKB bytes.
 */
namespace NormeTix.Models.Composite
{
    public interface ILocationWithWkb
    {
        int _id { get; set; }
        int AssetID { get; set; }
        int? Carriageway { get; set; }
        string UniqueID { get; set; }
        int? ChainageFrom { get; set; }
        int? ChainageTo { get; set; }
        int? RoadID { get; set; }
        byte[] LocationWkb { get; set; }
    }
}
