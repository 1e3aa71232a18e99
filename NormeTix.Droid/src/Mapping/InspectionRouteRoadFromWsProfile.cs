/*
 * Maps the SynchronisationWS InspectionRouteRoad onto Models.InspectionRouteRoad, adding no member
 * rules beyond the inherited ones.
 */
using NormeTix.Droid.SynchronisationWS;

namespace NormeTix.Droid.Mapping
{
    public class InspectionRouteRoadFromWsProfile : BaseFromWsProfile<InspectionRouteRoad, Models.InspectionRouteRoad>
    {
        public InspectionRouteRoadFromWsProfile()
        {
        }
    }
}
