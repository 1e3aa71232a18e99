/*
 * Web-service SystemUser to local model using only the base ID and Modified rules.
 */
using NormeTix.Droid.SynchronisationWS;
using AutoMapper;
using NormeTix.Extensions;
using SystemUser = NormeTix.Models.SystemUser;

namespace NormeTix.Droid.Mapping
{
    public class SystemUserFromWsProfile : BaseFromWsProfile<SynchronisationWS.SystemUser, SystemUser>
    {
    }
}
