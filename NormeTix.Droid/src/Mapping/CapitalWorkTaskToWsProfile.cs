/*
 * Maps CapitalWorkTaskWithWkt to the SynchronisationWS CapitalWorkTask. Setup extends the base
 * profile's expression by converting four date members and redirecting Location. Overrides chained
 * after base.Setup take effect on top of whatever the base configures.
 */
using NormeTix.Extensions;
using NormeTix.Models.Composite;
using NormeTix.Droid.SynchronisationWS;

namespace NormeTix.Droid.Mapping
{
    public class CapitalWorkTaskToWsProfile : BaseToWsProfile<CapitalWorkTaskWithWkt, NormeTix.Droid.SynchronisationWS.CapitalWorkTask>
    {
        protected override AutoMapper.IMappingExpression<CapitalWorkTaskWithWkt, NormeTix.Droid.SynchronisationWS.CapitalWorkTask> Setup()
        {
            return base.Setup()
                .ForMember(destination => destination.PlannedStart, options =>
                {
                    // PlannedStart, PlannedFinish, ActualStart and ActualFinish all pass through
                    // AsUnixTime rather than being copied as-is.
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
                })
                .ForMember(destination => destination.Location, options =>
                {
                    // Location is taken from LocationWkt, because by convention AutoMapper would
                    // otherwise look for a same-named Location member on the source.
                    options.MapFrom(source => source.LocationWkt);
                });
        }
    }
}
