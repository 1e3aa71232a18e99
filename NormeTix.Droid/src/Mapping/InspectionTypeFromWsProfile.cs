/*
 * Maps the SynchronisationWS InspectionType onto Models.InspectionType, adding no member rules
 * beyond the inherited ones.
 */
using NormeTix.Droid.SynchronisationWS;
namespace NormeTix.Droid.Mapping
{
    public class InspectionTypeFromWsProfile : BaseFromWsProfile<InspectionType, Models.InspectionType>
    {
        public InspectionTypeFromWsProfile()
        {
        }
    }
}
