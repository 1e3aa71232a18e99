/*
 * Maps AssetLocationWithWkt to the SynchronisationWS AssetLocation by extending the base profile's
 * mapping expression with one member override.
 */
using NormeTix.Models.Composite;
using NormeTix.Droid.SynchronisationWS;

namespace NormeTix.Droid.Mapping
{
    public class AssetLocationToWsProfile : BaseToWsProfile<AssetLocationWithWkt, NormeTix.Droid.SynchronisationWS.AssetLocation>
    {
        protected override AutoMapper.IMappingExpression<AssetLocationWithWkt, NormeTix.Droid.SynchronisationWS.AssetLocation> Setup()
        {
            return base.Setup()
                .ForMember(destination => destination.Location, options =>
                {
                    // Without this, AutoMapper would look for a same-named Location member on the
                    // source rather than LocationWkt.
                    options.MapFrom(source => source.LocationWkt);
                });
        }
    }
}
