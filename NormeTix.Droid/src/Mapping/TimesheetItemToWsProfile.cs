/*
 * Maps a local Models.TimesheetItem to the service TimesheetItem. StartDate and EndDate are both
 * sent through AsUnixTime on top of the base outbound setup.
 */
using NormeTix.Droid.SynchronisationWS;
using NormeTix.Extensions;
using AutoMapper;

namespace NormeTix.Droid.Mapping
{
    public class TimesheetItemToWsProfile: BaseToWsProfile<Models.TimesheetItem, SynchronisationWS.TimesheetItem>
    {
        /// <summary>
        /// TimesheetItem in this signature is the service type from the using directive, matching
        /// the base profile's destination type.
        /// </summary>
        protected override IMappingExpression<Models.TimesheetItem, TimesheetItem> Setup()
        {
            return base.Setup()
                .ForMember(destination => destination.StartDate,
                    options => options.MapFrom(source => source.StartDate.AsUnixTime()))
                .ForMember(destination => destination.EndDate,
                    options => options.MapFrom(source => source.EndDate.AsUnixTime()));
        }
    }
}
