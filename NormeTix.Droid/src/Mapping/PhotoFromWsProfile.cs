/*
 * Web-service Photo to local model on top of the base ID and Modified rules.
 */
using System.Linq.Expressions;
using NormeTix.Droid.SynchronisationWS;
using AutoMapper;
using NormeTix.Extensions;
using Photo = NormeTix.Models.Photo;

namespace NormeTix.Droid.Mapping
{
    public class PhotoFromWsProfile : BaseFromWsProfile<SynchronisationWS.Photo, Photo>
    {
        protected override IMappingExpression<SynchronisationWS.Photo, Photo> Setup()
        {
            // CreatedDate is converted through ToLong; Location is ignored, so it keeps its
            // destination value.
            return base.Setup()
                .ForMember(destination => destination.CreatedDate, options => options.MapFrom(source => source.CreatedDate.ToLong()))
                .ForMember(destination => destination.Location, options => options.Ignore());
        }
    }
}
