/*
 * Maps the service AclItemActionCompany to Models.ACLItemActionCompany and relies entirely on the
 * base profile's setup.
 */
using NormeTix.Droid.SynchronisationWS;
using NormeTix.Extensions;
using AutoMapper;

namespace NormeTix.Droid.Mapping
{
    public class ACLItemActionCompanyFromWsProfile : BaseFromWsProfile<SynchronisationWS.AclItemActionCompany, Models.ACLItemActionCompany>
    {
    }
}
