/*
 * Base AutoMapper profile for the upload direction, copying local uploadable rows into web-service
 * objects; the constructor calls the virtual Setup.
 */
using System.Linq.Expressions;
using NormeTix.Models;
using NormeTix.Droid.SynchronisationWS;
using AutoMapper;
using NormeTix.Extensions;

namespace NormeTix.Droid.Mapping
{
    public abstract class BaseToWsProfile<TSource, TDestination> : Profile where TSource : ITableUploadable where TDestination : BaseDataObject
    {
        protected BaseToWsProfile()
        {
            Setup();
        }

        protected virtual IMappingExpression<TSource, TDestination> Setup()
        {
            // The generic constraint only promises ITableUploadable, so the source is cast to
            // ITable to reach _id and the stored Modified long.
            return CreateMap<TSource, TDestination>()
                .ForMember(destination => destination.ID, options => options.MapFrom(source => ((ITable)source)._id))
                .ForMember(destination => destination.Modified, options => options.MapFrom(source => LongExtensions.AsUnixTime(((ITable)source).Modified)));
        }
    }
}
