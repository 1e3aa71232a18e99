/*
 * Maps the SynchronisationWS InspectionTask onto Models.InspectionTask by extending the base map
 * so that TaskID is ignored and never assigned from the web-service object.
 */
using NormeTix.Droid.SynchronisationWS;

namespace NormeTix.Droid.Mapping
{
    public class InspectionTaskFromWsProfile : BaseFromWsProfile<InspectionTask, Models.InspectionTask>
    {
        protected override AutoMapper.IMappingExpression<InspectionTask, Models.InspectionTask> Setup()
        {
            return base.Setup().ForMember(destination => destination.TaskID, options => options.Ignore());
        }
    }
}
