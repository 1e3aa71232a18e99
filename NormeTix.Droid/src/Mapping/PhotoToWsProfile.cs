using NormeTix.Droid.SynchronisationWS;
using NormeTix.Extensions;
using AutoMapper;

namespace NormeTix.Droid.Mapping
{
    /// <summary>
    /// Maps the composite PhotoWithWkt to the service Photo. The outbound Photo takes its Location
    /// from the composite's LocationWkt, and its CreatedDate in AsUnixTime form.
    /// </summary>
    public class PhotoToWsProfile: BaseToWsProfile<Models.Composite.PhotoWithWkt, SynchronisationWS.Photo>
    {
        protected override IMappingExpression<Models.Composite.PhotoWithWkt, SynchronisationWS.Photo> Setup()
        {
            // Location needs an explicit MapFrom because the source member is named LocationWkt,
            // so matching by name alone would not fill it.
            return base.Setup()
                .ForMember(destination => destination.CreatedDate,
                    options => options.MapFrom(source => source.CreatedDate.AsUnixTime()))
                .ForMember(destination => destination.Location,
                    options => options.MapFrom(source => source.LocationWkt));
        }
    }
}
