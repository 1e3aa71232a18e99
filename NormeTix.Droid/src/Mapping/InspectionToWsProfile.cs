/*
 * Builds the Inspection-to-web-service map on top of BaseToWsProfile and replaces five date
 * members with their AsUnixTime values, so those leave in that form.
 */
using AutoMapper;
using NormeTix.Models;
using NormeTix.Extensions;
using NormeTix.Droid.SynchronisationWS;

namespace NormeTix.Droid.Mapping
{
    public class InspectionToWsProfile : BaseToWsProfile<Models.Inspection, SynchronisationWS.Inspection>
    {
        protected override IMappingExpression<Models.Inspection, SynchronisationWS.Inspection> Setup()
        {
            // Each ForMember replaces any rule for that destination member set earlier in the
            // chain, including by base.Setup(). These five therefore carry the AsUnixTime result
            // rather than a direct copy of the source value.
            return base.Setup()
            .ForMember(destination => destination.ActualModified, options => 
                options.MapFrom(source => source.ActualModified.AsUnixTime()))
            .ForMember(destination => destination.CreatedDate, options => 
                options.MapFrom(source => source.CreatedDate.AsUnixTime()))
            .ForMember(destination => destination.PlannedDate, options => 
                options.MapFrom(source => source.PlannedDate.AsUnixTime()))
            .ForMember(destination => destination.PlannedDateFrom, options => 
                options.MapFrom(source => source.PlannedDateFrom.AsUnixTime()))
            .ForMember(destination => destination.PlannedDateTo, options => 
                options.MapFrom(source => source.PlannedDateTo.AsUnixTime()));
        }
    }
}
