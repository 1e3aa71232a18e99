/*
 * Maps the SynchronisationWS CustomMapLayer onto Models.CustomMapLayer. CreatedDate is converted
 * with ToLong, and SourceLastModified keeps the value already on the destination object instead of
 * being overwritten from the web-service object.
 */
using NormeTix.Droid.SynchronisationWS;
using NormeTix.Extensions;

namespace NormeTix.Droid.Mapping
{
    public class CustomMapLayerProfile : BaseFromWsProfile<CustomMapLayer, Models.CustomMapLayer>
    {
        protected override AutoMapper.IMappingExpression<CustomMapLayer, Models.CustomMapLayer> Setup()
        {
            return base.Setup().ForMember(destination => destination.CreatedDate, options => options.MapFrom(source => source.CreatedDate.ToLong()))
                .ForMember(destination => destination.SourceLastModified, options => options.UseDestinationValue());
        }
    }
}
