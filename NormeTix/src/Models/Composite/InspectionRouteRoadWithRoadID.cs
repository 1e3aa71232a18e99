/*
 * InspectionRouteRoad extended with road ID and asset type fields.
 */
namespace NormeTix.Models.Composite
{
    public class InspectionRouteRoadWithRoadID : InspectionRouteRoad
    {
        public int? RoadID { get; set; }
        public int? AssetTypeID { get; set; }
        public int? AssetTypeSpatialType { get; set; }
    }
}
