/*
 * Maps the SynchronisationWS InspectionAction onto Models.InspectionAction by extending the
 * inherited map with rules for three date members.
 */
using NormeTix.Droid.SynchronisationWS;
using NormeTix.Extensions;
using System.Linq.Expressions;

namespace NormeTix.Droid.Mapping
{
    public class InspectionActionFromWsProfile : BaseFromWsProfile<InspectionAction, Models.InspectionAction>
    {
        protected override AutoMapper.IMappingExpression<InspectionAction, Models.InspectionAction> Setup()
        {
            // InspectionDate, ActualModified and CustomDate each go through ToLong before
            // assignment, so the Models side receives the converted value rather than the source
            // member itself.
            return base.Setup().ForMember(destination => destination.InspectionDate, options => options.MapFrom(source => source.InspectionDate.ToLong()))
                .ForMember(destination => destination.ActualModified, options => options.MapFrom(source => source.ActualModified.ToLong()))
                .ForMember(destination => destination.CustomDate, options => options.MapFrom(source => source.CustomDate.ToLong()));
        }
    }
}
