/*
 * Web-service Planner to local model, adding date conversions to the base ID and Modified map.
 */
using System.Linq.Expressions;
using NormeTix.Droid.SynchronisationWS;
using AutoMapper;
using NormeTix.Extensions;
using Planner = NormeTix.Models.Planner;

namespace NormeTix.Droid.Mapping
{
    public class PlannerFromWsProfile : BaseFromWsProfile<SynchronisationWS.Planner, Planner>
    {
        protected override IMappingExpression<SynchronisationWS.Planner, Planner> Setup()
        {
            // Both ends of the planned range go through ToLong, matching how the base map stores
            // Modified.
            return base.Setup()
                .ForMember(destination => destination.FromDatetime, options => options.MapFrom(source => source.FromDatetime.ToLong()))
                .ForMember(destination => destination.ToDatetime, options => options.MapFrom(source => source.ToDatetime.ToLong()));
        }
    }
}
