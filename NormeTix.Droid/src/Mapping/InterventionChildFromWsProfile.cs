/*
 * Maps the SynchronisationWS InterventionChild onto Models.InterventionChild, adding no member
 * rules beyond the inherited ones.
 */
using NormeTix.Droid.SynchronisationWS;
namespace NormeTix.Droid.Mapping
{
    public class InterventionChildFromWsProfile : BaseFromWsProfile<InterventionChild, Models.InterventionChild>
    {
        public InterventionChildFromWsProfile()
        {
        }
    }
}
