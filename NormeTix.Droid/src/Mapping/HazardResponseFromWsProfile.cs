/*
 * Maps the SynchronisationWS HazardResponse onto Models.HazardResponse with inherited rules only.
 */
using NormeTix.Droid.SynchronisationWS;

namespace NormeTix.Droid.Mapping
{
    public class HazardResponseFromWsProfile : BaseFromWsProfile<HazardResponse, Models.HazardResponse>
    {
        public HazardResponseFromWsProfile() { }
    }
}
