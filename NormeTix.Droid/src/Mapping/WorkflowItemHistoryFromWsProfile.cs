/*
 * Web-service WorkflowItemHistory to local model, extending the base ID and Modified map with one
 * date conversion.
 */
using System.Linq.Expressions;
using NormeTix.Droid.SynchronisationWS;
using AutoMapper;
using NormeTix.Extensions;
using WorkflowItemHistory = NormeTix.Models.WorkflowItemHistory;

namespace NormeTix.Droid.Mapping
{
    public class WorkflowItemHistoryFromWsProfile : BaseFromWsProfile<SynchronisationWS.WorkflowItemHistory, WorkflowItemHistory>
    {
        protected override IMappingExpression<SynchronisationWS.WorkflowItemHistory, WorkflowItemHistory> Setup()
        {
            // StatusDate is converted through ToLong, the same conversion the base map applies to
            // Modified.
            return base.Setup()
                .ForMember(destination => destination.StatusDate, options => options.MapFrom(source => source.StatusDate.ToLong()));
        }
    }
}
