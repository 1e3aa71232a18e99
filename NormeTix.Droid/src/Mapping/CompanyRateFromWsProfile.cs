/*
 * Maps the SynchronisationWS CompanyRate onto Models.CompanyRate with inherited rules only.
 */
using NormeTix.Droid.SynchronisationWS;
namespace NormeTix.Droid.Mapping
{
    public class CompanyRateFromWsProfile : BaseFromWsProfile<CompanyRate, Models.CompanyRate>
    {
        public CompanyRateFromWsProfile()
        {
        }
    }
}
