/*
 * Maps the SynchronisationWS InspectionStatus onto Models.InspectionStatus_. StatusDate is
 * converted with ToLong. The destination's InspectionStatus is filled from the source member
 * InspectionStatus1, because the names differ and AutoMapper's name matching would not pair them.
 */
using NormeTix.Droid.SynchronisationWS;
using NormeTix.Extensions;
using System.Linq.Expressions;

namespace NormeTix.Droid.Mapping
{
    public class InspectionStatusFromWsProfile : BaseFromWsProfile<InspectionStatus, Models.InspectionStatus_>
    {
        protected override AutoMapper.IMappingExpression<InspectionStatus, Models.InspectionStatus_> Setup()
        {
            return base.Setup().ForMember(destination => destination.StatusDate, options => options.MapFrom(source => source.StatusDate.ToLong()))
                .ForMember(destination => destination.InspectionStatus, options => options.MapFrom(source => source.InspectionStatus1));
        }
    }
}
