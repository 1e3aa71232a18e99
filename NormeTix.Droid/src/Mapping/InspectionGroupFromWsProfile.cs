/*
 * Maps the SynchronisationWS InspectionGroup onto Models.InspectionGroup, adding no member rules
 * beyond the inherited ones.
 */
using NormeTix.Droid.SynchronisationWS;

namespace NormeTix.Droid.Mapping
{
    public class InspectionGroupFromWsProfile : BaseFromWsProfile<InspectionGroup, Models.InspectionGroup>
    {
        public InspectionGroupFromWsProfile()
        {
        }
    }
}
