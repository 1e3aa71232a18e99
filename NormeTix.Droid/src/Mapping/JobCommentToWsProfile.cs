/*
 * Maps a local Models.JobComment to the service JobComment. base.Setup() supplies the shared
 * configuration, and ActualModified is then overridden so that it is sent in its AsUnixTime form.
 */
using NormeTix.Droid.SynchronisationWS;
using NormeTix.Extensions;
using AutoMapper;

namespace NormeTix.Droid.Mapping
{
    public class JobCommentToWsProfile: BaseToWsProfile<Models.JobComment, SynchronisationWS.JobComment>
    {
        /// <summary>
        /// The unqualified JobComment here is the service type brought in by the using directive,
        /// which matches the base profile's destination type.
        /// </summary>
        protected override IMappingExpression<Models.JobComment, JobComment> Setup()
        {
            return base.Setup()
                .ForMember(destination => destination.ActualModified,
                    options => options.MapFrom(source => source.ActualModified.AsUnixTime()));
        }
    }
}
