/*
 * Maps the SynchronisationWS InspectionTracking onto Models.InspectionTracking by extending the
 * base map so that ActualModified is converted with the ToLong extension before assignment.
 */
using NormeTix.Droid.SynchronisationWS;
using NormeTix.Extensions;
using System.Linq.Expressions;

namespace NormeTix.Droid.Mapping
{
    public class InspectionTrackingFromWsProfile : BaseFromWsProfile<InspectionTracking, Models.InspectionTracking>
    {
        protected override AutoMapper.IMappingExpression<InspectionTracking, Models.InspectionTracking> Setup()
        {
            return base.Setup().ForMember(destination => destination.ActualModified, options => options.MapFrom(source => source.ActualModified.ToLong()));
        }
    }
}
