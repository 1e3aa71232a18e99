/*
 * Maps the service's CustomJobFilter onto the local model, adding nothing to the base profile.
 */
namespace NormeTix.Droid.Mapping
{
    public class CustomJobFilterFromWsProfile : BaseFromWsProfile<SynchronisationWS.CustomJobFilter, Models.CustomJobFilter>
    {
    }
}
