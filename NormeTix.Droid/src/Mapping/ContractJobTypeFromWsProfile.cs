/*
 * Web-service ContractJobType to local model, using only the base ID and Modified rules.
 */
using NormeTix.Droid.SynchronisationWS;
using NormeTix.Extensions;
using AutoMapper;
using ContractJobType = NormeTix.Models.ContractJobType;

namespace NormeTix.Droid.Mapping
{
    public class ContractJobTypeFromWsProfile : BaseFromWsProfile<SynchronisationWS.ContractJobType, ContractJobType>
    {
    }
}
