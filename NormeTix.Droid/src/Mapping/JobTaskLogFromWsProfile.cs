/*
 * Maps a SynchronisationWS.JobTaskLog onto a Models.JobTaskLog using the base Setup map. TaskID on
 * the destination is excluded, so the mapper never assigns it.
 */
using AutoMapper;

namespace NormeTix.Droid.Mapping
{
    public class JobTaskLogFromWsProfile : BaseFromWsProfile<SynchronisationWS.JobTaskLog, Models.JobTaskLog>
    {
        protected override IMappingExpression<SynchronisationWS.JobTaskLog, Models.JobTaskLog> Setup()
        {
            return base.Setup()
                .ForMember(source => source.TaskID, options =>
                {
                    options.Ignore();
                });
        }
    }
}
