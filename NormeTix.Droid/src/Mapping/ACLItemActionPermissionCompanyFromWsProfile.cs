/*
 * Maps the service's ACLItemActionPermissionCompany onto the local model, adding nothing to the
 * base profile.
 */
namespace NormeTix.Droid.Mapping
{
    public class ACLItemActionPermissionCompanyFromWsProfile : BaseFromWsProfile<SynchronisationWS.ACLItemActionPermissionCompany, Models.ACLItemActionPermissionCompany>
    {
    }
}
