/*
 * Web-service TimesheetItem to local model, adding conversions for its start and end dates.
 */
using System.Linq.Expressions;
using NormeTix.Droid.SynchronisationWS;
using AutoMapper;
using NormeTix.Extensions;
using TimesheetItem = NormeTix.Models.TimesheetItem;

namespace NormeTix.Droid.Mapping
{
    public class TimesheetItemFromWsProfile : BaseFromWsProfile<SynchronisationWS.TimesheetItem, TimesheetItem>
    {
        protected override IMappingExpression<SynchronisationWS.TimesheetItem, TimesheetItem> Setup()
        {
            // StartDate and EndDate are each converted through ToLong, the same way the base map
            // handles Modified.
            return base.Setup()
                .ForMember(destination => destination.StartDate, options => options.MapFrom(source => source.StartDate.ToLong()))
                .ForMember(destination => destination.EndDate, options => options.MapFrom(source => source.EndDate.ToLong()));
        }
    }
}
