/*
 * Maps the SynchronisationWS InterventionAssetType onto Models.InterventionAssetType by extending
 * the base map so that AssetCustomDate is converted with the ToLong extension instead of being
 * copied directly.
 */
using NormeTix.Droid.SynchronisationWS;
using NormeTix.Extensions;
using System.Linq.Expressions;

namespace NormeTix.Droid.Mapping
{
    public class InterventionAssetTypeFromWsProfile : BaseFromWsProfile<InterventionAssetType, Models.InterventionAssetType>
    {
        protected override AutoMapper.IMappingExpression<InterventionAssetType, Models.InterventionAssetType> Setup()
        {
            return base.Setup().ForMember(destination => destination.AssetCustomDate, options => options.MapFrom(source => source.AssetCustomDate.ToLong()));
        }
    }
}
