/*
 * Maps a local Models.Timesheet to the service Timesheet. Only CreatedDate is overridden: it is
 * sent through AsUnixTime after base.Setup() has applied the shared configuration.
 */
using NormeTix.Droid.SynchronisationWS;
using NormeTix.Extensions;
using AutoMapper;

namespace NormeTix.Droid.Mapping
{
    public class TimesheetToWsProfile: BaseToWsProfile<Models.Timesheet, SynchronisationWS.Timesheet>
    {
        protected override IMappingExpression<Models.Timesheet, Timesheet> Setup()
        {
            return base.Setup()
                .ForMember(destination => destination.CreatedDate,
                    options => options.MapFrom(source => source.CreatedDate.AsUnixTime()));
        }
    }
}
