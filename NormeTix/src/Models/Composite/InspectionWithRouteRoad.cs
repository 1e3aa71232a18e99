/*
 * An inspection and its route road, plus an optional numeric or unique ID of an inspection whose
 * task values are to be copied.
 */
namespace NormeTix.Models.Composite
{
    public class InspectionWithRouteRoad
    {
        public Inspection Inspection { get; set; }
        public InspectionRouteRoad InspectionRouteRoad { get; set; }
        public int? CopyTaskValuesFromInspectionId { get; set; }
        public string CopyTaskValuesFromInspectionUniqueId { get; set; }
    }
}
