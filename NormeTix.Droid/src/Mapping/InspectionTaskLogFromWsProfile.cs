/*
 * Maps the SynchronisationWS InspectionTaskLog onto Models.InspectionTaskLog by extending the base
 * map so that TaskID is ignored and never assigned from the web-service object.
 */
using NormeTix.Droid.SynchronisationWS;

namespace NormeTix.Droid.Mapping
{
    public class InspectionTaskLogFromWsProfile : BaseFromWsProfile<InspectionTaskLog, Models.InspectionTaskLog>
    {
        protected override AutoMapper.IMappingExpression<InspectionTaskLog, Models.InspectionTaskLog> Setup()
        {
            return base.Setup().ForMember(destination => destination.TaskID, options => options.Ignore());
        }
    }
}
