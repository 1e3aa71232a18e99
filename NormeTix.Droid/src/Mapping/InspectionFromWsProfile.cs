/*
 * Maps the SynchronisationWS Inspection onto Models.Inspection by extending the inherited map with
 * explicit rules for five date members.
 */
using NormeTix.Droid.SynchronisationWS;
using NormeTix.Extensions;
using System.Linq.Expressions;

namespace NormeTix.Droid.Mapping
{
    public class InspectionFromWsProfile : BaseFromWsProfile<Inspection, Models.Inspection>
    {
        protected override AutoMapper.IMappingExpression<Inspection, Models.Inspection> Setup()
        {
            // CreatedDate, ActualModified, PlannedDate, PlannedDateFrom and PlannedDateTo are each
            // passed through ToLong, so every one of these destination members receives the
            // converted value; any other member falls back to the base rules.
            return base.Setup().ForMember(destination => destination.CreatedDate, options => options.MapFrom(source => source.CreatedDate.ToLong()))
                .ForMember(destination => destination.ActualModified, options => options.MapFrom(source => source.ActualModified.ToLong()))
                .ForMember(destination => destination.PlannedDate, options => options.MapFrom(source => source.PlannedDate.ToLong()))
                .ForMember(destination => destination.PlannedDateFrom, options => options.MapFrom(source => source.PlannedDateFrom.ToLong()))
                .ForMember(destination => destination.PlannedDateTo, options => options.MapFrom(source => source.PlannedDateTo.ToLong()));
        }
    }
}
