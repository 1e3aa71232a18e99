/*
 * Maps the SynchronisationWS Company onto Models.Company with inherited rules only.
 */
using NormeTix.Droid.SynchronisationWS;
namespace NormeTix.Droid.Mapping
{
    public class CompanyFromWsProfile : BaseFromWsProfile<Company, Models.Company>
    {
        public CompanyFromWsProfile()
        {
        }
    }
}
