/*
 * Maps InspectionStatus_ models to the SynchronisationWS InspectionStatus type and sends
 * StatusDate through AsUnixTime.
 */
using AutoMapper;
using NormeTix.Models;
using NormeTix.Extensions;
using NormeTix.Droid.SynchronisationWS;

namespace NormeTix.Droid.Mapping
{
    public class InspectionStatus_ToWsProfile : BaseToWsProfile<Models.InspectionStatus_, SynchronisationWS.InspectionStatus>
    {
        protected override IMappingExpression<Models.InspectionStatus_, SynchronisationWS.InspectionStatus> Setup()
        {
            // InspectionStatus and InspectionStatus1 have different names, so AutoMapper's name
            // matching would not pair them without this explicit MapFrom.
            return base.Setup()
            .ForMember(destination => destination.StatusDate, options => 
                options.MapFrom(source => source.StatusDate.AsUnixTime()))
            .ForMember(destination => destination.InspectionStatus1, options => 
                options.MapFrom(source => source.InspectionStatus));
        }
    }
}
