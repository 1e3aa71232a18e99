/*
 * Maps the SynchronisationWS CapitalWorkType onto Models.CapitalWorkType, adding no member rules
 * beyond the inherited ones.
 */
using NormeTix.Droid.SynchronisationWS;
namespace NormeTix.Droid.Mapping
{
    public class CapitalWorkTypeFromWsProfile : BaseFromWsProfile<CapitalWorkType, Models.CapitalWorkType>
    {
        public CapitalWorkTypeFromWsProfile()
        {
        }
    }
}
