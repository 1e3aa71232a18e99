/*
 * Maps the SynchronisationWS CouncilRoad onto Models.CouncilRoad with inherited rules only.
 */
using NormeTix.Droid.SynchronisationWS;

namespace NormeTix.Droid.Mapping
{
    public class CouncilRoadFromWsProfile : BaseFromWsProfile<CouncilRoad, Models.CouncilRoad>
    {
        public CouncilRoadFromWsProfile()
        {
        }
    }
}
