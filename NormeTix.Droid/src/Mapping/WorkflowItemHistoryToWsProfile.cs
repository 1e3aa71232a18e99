/*
 * Maps a local Models.WorkflowItemHistory to the service WorkflowItemHistory. StatusDate is the
 * one member overridden and is converted with AsUnixTime, while everything else comes from
 * base.Setup().
 */
using NormeTix.Droid.SynchronisationWS;
using NormeTix.Extensions;
using AutoMapper;

namespace NormeTix.Droid.Mapping
{
    public class WorkflowItemHistoryToWsProfile: BaseToWsProfile<Models.WorkflowItemHistory, SynchronisationWS.WorkflowItemHistory>
    {
        protected override IMappingExpression<Models.WorkflowItemHistory, WorkflowItemHistory> Setup()
        {
            return base.Setup()
                .ForMember(destination => destination.StatusDate,
                    options => options.MapFrom(source => source.StatusDate.AsUnixTime()));
        }
    }
}
