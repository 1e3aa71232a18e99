/*
 * Maps the SynchronisationWS InspectionRoute onto Models.InspectionRoute by extending the base map
 * so that CreatedDate is converted with the ToLong extension.
 */
using NormeTix.Droid.SynchronisationWS;
using NormeTix.Extensions;
using System.Linq.Expressions;

namespace NormeTix.Droid.Mapping
{
    public class InspectionRouteFromWsProfile : BaseFromWsProfile<InspectionRoute, Models.InspectionRoute>
    {
        protected override AutoMapper.IMappingExpression<InspectionRoute, Models.InspectionRoute> Setup()
        {
            return base.Setup().ForMember(destination => destination.CreatedDate, options => options.MapFrom(source => source.CreatedDate.ToLong()));
        }
    }
}
