/*
 * Maps the SynchronisationWS CompanyContract onto Models.CompanyContract, adding no member rules
 * beyond the inherited ones.
 */
using NormeTix.Droid.SynchronisationWS;
namespace NormeTix.Droid.Mapping
{
    public class CompanyContractFromWsProfile : BaseFromWsProfile<CompanyContract, Models.CompanyContract>
    {
        public CompanyContractFromWsProfile()
        {
        }
    }
}
