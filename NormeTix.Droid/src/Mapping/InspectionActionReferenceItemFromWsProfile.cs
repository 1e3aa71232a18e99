/*
 * Maps the SynchronisationWS InspectionActionReferenceItem onto
 * Models.InspectionActionReferenceItem by extending the base map so that ActualModified is
 * converted with the ToLong extension before assignment.
 */
using NormeTix.Droid.SynchronisationWS;
using NormeTix.Extensions;
using System.Linq.Expressions;

namespace NormeTix.Droid.Mapping
{
    public class InspectionActionReferenceItemFromWsProfile : BaseFromWsProfile<InspectionActionReferenceItem, Models.InspectionActionReferenceItem>
    {
        protected override AutoMapper.IMappingExpression<InspectionActionReferenceItem, Models.InspectionActionReferenceItem> Setup()
        {
            return base.Setup().ForMember(destination => destination.ActualModified, options => options.MapFrom(source => source.ActualModified.ToLong()));
        }
    }
}
