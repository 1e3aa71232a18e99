/*
 * Maps the service's CompanyTerminology onto the local model, adding nothing to the base profile.
 */
namespace NormeTix.Droid.Mapping
{
    public class CompanyTerminologyFromWsProfile : BaseFromWsProfile<SynchronisationWS.CompanyTerminology, Models.CompanyTerminology>
    {
    }
}
