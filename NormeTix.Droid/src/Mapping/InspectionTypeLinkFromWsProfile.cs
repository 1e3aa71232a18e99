/*
 * Maps the SynchronisationWS InspectionTypeLink onto Models.InspectionTypeLink, adding no member
 * rules beyond the inherited ones.
 */
using NormeTix.Droid.SynchronisationWS;

namespace NormeTix.Droid.Mapping
{
    public class InspectionTypeLinkFromWsProfile : BaseFromWsProfile<InspectionTypeLink, Models.InspectionTypeLink>
    {
        public InspectionTypeLinkFromWsProfile()
        {
        }
    }
}
