/*
 * Base AutoMapper profile for copying web-service data objects into local table models: ID goes to
 * _id and Modified is converted through ToLong.
 */
using System.Linq.Expressions;
using NormeTix.Models;
using NormeTix.Droid.SynchronisationWS;
using AutoMapper;
using NormeTix.Extensions;

namespace NormeTix.Droid.Mapping
{
    public abstract class BaseFromWsProfile<TSource,TDestination> : Profile where TSource : BaseDataObject where TDestination : ITable
    {
        protected BaseFromWsProfile()
        {
            // Setup is virtual, so a subclass override runs here, before that subclass's own
            // constructor body, and extends the map base.Setup returns.
            Setup();
        }

        protected virtual IMappingExpression<TSource, TDestination> Setup()
        {
            return CreateMap<TSource, TDestination>()
                .ForMember(destination => destination._id, options => options.MapFrom(source => source.ID))
                .ForMember(destination => destination.Modified, options => options.MapFrom(source => source.Modified.ToLong()));
        }
    }
}
