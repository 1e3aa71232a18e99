/*
 * Maps the SynchronisationWS Intervention onto Models.Intervention with inherited rules only.
 */
using NormeTix.Droid.SynchronisationWS;
namespace NormeTix.Droid.Mapping
{
    public class InterventionFromWsProfile : BaseFromWsProfile<Intervention, Models.Intervention>
    {
        public InterventionFromWsProfile()
        {
        }
    }
}
