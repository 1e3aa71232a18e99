/*
 * Maps ContractRoadWithWkt to the SynchronisationWS ContractRoad by extending the base profile's
 * expression with two member overrides.
 */
using NormeTix.Models.Composite;

namespace NormeTix.Droid.Mapping
{
    public class ContractRoadToWsProfile : BaseToWsProfile<ContractRoadWithWkt, SynchronisationWS.ContractRoad>
    {
        protected override AutoMapper.IMappingExpression<ContractRoadWithWkt, SynchronisationWS.ContractRoad> Setup()
        {
            return base.Setup()
                .ForMember(destination => destination.ReverseLocation, options =>
                {
                    // Both location members are redirected, so ReverseLocation and ForwardLocation
                    // come from their Wkt-suffixed source members rather than from same-named
                    // ones.
                    options.MapFrom(source => source.ReverseLocationWkt);
                })
                .ForMember(destination => destination.ForwardLocation, options =>
                {
                    options.MapFrom(source => source.ForwardLocationWkt);
                });
        }
    }
}
