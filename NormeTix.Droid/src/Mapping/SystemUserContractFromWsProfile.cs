/*
 * Web-service SystemUserContract to local model; only the base ID and Modified rules are added to
 * the default map.
 */
using NormeTix.Droid.SynchronisationWS;
using AutoMapper;
using NormeTix.Extensions;
using SystemUserContract = NormeTix.Models.SystemUserContract;

namespace NormeTix.Droid.Mapping
{
    public class SystemUserContractFromWsProfile : BaseFromWsProfile<SynchronisationWS.SystemUserContract, SystemUserContract>
    {
    }
}
