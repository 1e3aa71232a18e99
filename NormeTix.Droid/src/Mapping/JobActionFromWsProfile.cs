/*
 * Maps a SynchronisationWS.JobAction from the web service onto a Models.JobAction, extending the
 * expression returned by the base Setup. Three date members are converted with the ToLong
 * extension. Four members are excluded, so the mapper never writes them.
 */
using AutoMapper;
using NormeTix.Extensions;

namespace NormeTix.Droid.Mapping
{
    public class JobActionFromWsProfile : BaseFromWsProfile<SynchronisationWS.JobAction, Models.JobAction>
    {
        protected override IMappingExpression<SynchronisationWS.JobAction, Models.JobAction> Setup()
        {
            // Each ForMember adds to the same expression and returns it, so the chained result is
            // the base map plus these overrides.
            return base.Setup()
                .ForMember(destination => destination.JobDate, options =>
                {
                    options.MapFrom(source => source.JobDate.ToLong());
                })
                .ForMember(destination => destination.ActualModified, options =>
                {
                    options.MapFrom(source => source.ActualModified.ToLong());
                })
                .ForMember(destination => destination.CustomDate, options =>
                {
                    options.MapFrom(source => source.CustomDate.ToLong());
                })
                .ForMember(destination => destination.TaskID, options =>
                {
                    // An ignored member is neither assigned from the source nor reported as
                    // unmapped when AutoMapper validates its configuration, so a newly created
                    // destination keeps the default value.
                    options.Ignore();
                })
                .ForMember(destination => destination.OwnerID, options =>
                {
                    options.Ignore();
                })
                .ForMember(destination => destination.CreatedDate, options =>
                {
                    options.Ignore();
                })
                .ForMember(destination => destination.ActionJobID, options =>
                {
                    options.Ignore();
                });
        }
    }
}
