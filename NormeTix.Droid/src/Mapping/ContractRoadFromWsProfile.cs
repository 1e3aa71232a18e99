/*
 * Maps the SynchronisationWS ContractRoad onto Models.ContractRoad; the Setup override extends the
 * base map and tells AutoMapper to ignore ReverseLocation and ForwardLocation, so the map never
 * assigns either member.
 */
using NormeTix.Droid.SynchronisationWS;

namespace NormeTix.Droid.Mapping
{
    public class ContractRoadFromWsProfile : BaseFromWsProfile<ContractRoad, Models.ContractRoad>
    {
        protected override AutoMapper.IMappingExpression<ContractRoad, Models.ContractRoad> Setup()
        {
            return base.Setup()
                .ForMember(destination => destination.ReverseLocation, options => options.Ignore())
                .ForMember(destination => destination.ForwardLocation, options => options.Ignore());
        }
    }
}
