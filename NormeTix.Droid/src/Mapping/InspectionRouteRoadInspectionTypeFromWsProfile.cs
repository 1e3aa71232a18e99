/*
 * Maps the SynchronisationWS InspectionRouteRoadInspectionType onto
 * Models.InspectionRouteRoadInspectionType, adding no member rules beyond the inherited ones.
 */
using NormeTix.Droid.SynchronisationWS;

namespace NormeTix.Droid.Mapping
{
    public class InspectionRouteRoadInspectionTypeFromWsProfile : BaseFromWsProfile<InspectionRouteRoadInspectionType, Models.InspectionRouteRoadInspectionType>
    {
        public InspectionRouteRoadInspectionTypeFromWsProfile()
        {
        }
    }
}
