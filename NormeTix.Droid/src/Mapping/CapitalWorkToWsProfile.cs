/*
 * Maps CapitalWorkWithWkt to the SynchronisationWS CapitalWork. Setup extends the base profile's
 * expression by redirecting Location and converting four date members, so the base configuration
 * is applied first and these overrides are layered after it.
 */
using NormeTix.Extensions;
using NormeTix.Models.Composite;
using NormeTix.Droid.SynchronisationWS;

namespace NormeTix.Droid.Mapping
{
    public class CapitalWorkToWsProfile : BaseToWsProfile<CapitalWorkWithWkt, NormeTix.Droid.SynchronisationWS.CapitalWork>
    {
        protected override AutoMapper.IMappingExpression<CapitalWorkWithWkt, NormeTix.Droid.SynchronisationWS.CapitalWork> Setup()
        {
            return base.Setup()
                .ForMember(destination => destination.Location, options =>
                {
                    // Location is read from LocationWkt rather than from a same-named source
                    // member.
                    options.MapFrom(source => source.LocationWkt);
                })
                .ForMember(destination => destination.PlannedStart, options =>
                {
                    // PlannedStart, PlannedFinish, ActualStart and ActualFinish are each converted
                    // by AsUnixTime here and below instead of being copied directly.
                    options.MapFrom(source => source.PlannedStart.AsUnixTime());
                })
                .ForMember(destination => destination.PlannedFinish, options =>
                {
                    options.MapFrom(source => source.PlannedFinish.AsUnixTime());
                })
                .ForMember(destination => destination.ActualStart, options =>
                {
                    options.MapFrom(source => source.ActualStart.AsUnixTime());
                })
                .ForMember(destination => destination.ActualFinish, options =>
                {
                    options.MapFrom(source => source.ActualFinish.AsUnixTime());
                });
        }
    }
}
