/*
 * Maps the service ACLItemAction to Models.ACLItemAction and relies entirely on the base profile's
 * setup.
 */
using NormeTix.Droid.SynchronisationWS;
using NormeTix.Extensions;
using AutoMapper;

namespace NormeTix.Droid.Mapping
{
    public class ACLItemActionFromWsProfile : BaseFromWsProfile<SynchronisationWS.ACLItemAction, Models.ACLItemAction>
    {
    }
}
