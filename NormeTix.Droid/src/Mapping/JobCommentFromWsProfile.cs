/*
 * Maps a SynchronisationWS.JobComment onto a Models.JobComment using the base Setup map. It
 * overrides only ActualModified, which takes the source's ActualModified after conversion by the
 * ToLong extension.
 */
using NormeTix.Extensions;
using AutoMapper;

namespace NormeTix.Droid.Mapping
{
    public class JobCommentFromWsProfile : BaseFromWsProfile<SynchronisationWS.JobComment, Models.JobComment>
    {
        protected override IMappingExpression<SynchronisationWS.JobComment, Models.JobComment> Setup()
        {
            return base.Setup()
                .ForMember(destination => destination.ActualModified, options =>
                {
                    options.MapFrom(source => source.ActualModified.ToLong());
                });
        }
    }
}
