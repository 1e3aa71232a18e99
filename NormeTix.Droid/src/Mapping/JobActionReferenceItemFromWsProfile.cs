/*
 * Maps a SynchronisationWS.JobActionReferenceItem onto a Models.JobActionReferenceItem on top of
 * the base Setup map. ActualModified is passed through the ToLong extension, and ActionID is
 * excluded so the mapper never assigns it.
 */
using NormeTix.Extensions;
using AutoMapper;

namespace NormeTix.Droid.Mapping
{
    public class JobActionReferenceItemFromWsProfile : BaseFromWsProfile<SynchronisationWS.JobActionReferenceItem, Models.JobActionReferenceItem>
    {
        protected override IMappingExpression<SynchronisationWS.JobActionReferenceItem, Models.JobActionReferenceItem> Setup()
        {
            return base.Setup()
                .ForMember(destination => destination.ActualModified, options =>
                {
                    options.MapFrom(source => source.ActualModified.ToLong());
                })
                .ForMember(destination => destination.ActionID, options =>
                {
                    options.Ignore();
                });
        }
    }
}
