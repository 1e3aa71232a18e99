/*
 * Maps InspectionTracking to the SynchronisationWS type and adds one rule over the base:
 * ActualModified is sent as its AsUnixTime value.
 */
using AutoMapper;
using NormeTix.Models;
using NormeTix.Extensions;
using NormeTix.Droid.SynchronisationWS;

namespace NormeTix.Droid.Mapping
{
    public class InspectionTrackingToWsProfile : BaseToWsProfile<Models.InspectionTracking, SynchronisationWS.InspectionTracking>
    {
        protected override IMappingExpression<Models.InspectionTracking, SynchronisationWS.InspectionTracking> Setup()
        {
            // Every other member follows base.Setup() unchanged.
            return base.Setup()
            .ForMember(destination => destination.ActualModified, options =>
                options.MapFrom(source => source.ActualModified.AsUnixTime()));
        }
    }
}
