/*
 * Web-service SystemUserCouncil to local model, relying only on the base ID and Modified rules.
 */
using NormeTix.Droid.SynchronisationWS;
using AutoMapper;
using NormeTix.Extensions;
using SystemUserCouncil = NormeTix.Models.SystemUserCouncil;

namespace NormeTix.Droid.Mapping
{
    public class SystemUserCouncilFromWsProfile : BaseFromWsProfile<SynchronisationWS.SystemUserCouncil, SystemUserCouncil>
    {
    }
}
