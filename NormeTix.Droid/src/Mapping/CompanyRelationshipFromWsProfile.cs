/*
 * Maps the SynchronisationWS CompanyRelationship onto Models.CompanyRelationship, adding no member
 * rules beyond the inherited ones.
 */
using NormeTix.Droid.SynchronisationWS;

namespace NormeTix.Droid.Mapping
{
    public class CompanyRelationshipFromWsProfile : BaseFromWsProfile<CompanyRelationship, Models.CompanyRelationship>
    {
        public CompanyRelationshipFromWsProfile() 
        {
        }
    }
}
