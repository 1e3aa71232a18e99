/*
 * Maps the service's ContractCustomJobFilter onto the local model, adding nothing to the base
 * profile.
 */
namespace NormeTix.Droid.Mapping
{
    public class ContractCustomJobFilterFromWsProfile : BaseFromWsProfile<SynchronisationWS.ContractCustomJobFilter, Models.ContractCustomJobFilter>
    {
    }
}
