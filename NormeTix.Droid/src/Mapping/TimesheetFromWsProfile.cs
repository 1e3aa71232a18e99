/*
 * Web-service Timesheet to local model, extending the base ID and Modified map.
 */
using System.Linq.Expressions;
using NormeTix.Droid.SynchronisationWS;
using AutoMapper;
using NormeTix.Extensions;
using Timesheet = NormeTix.Models.Timesheet;

namespace NormeTix.Droid.Mapping
{
    public class TimesheetFromWsProfile : BaseFromWsProfile<SynchronisationWS.Timesheet, Timesheet>
    {
        protected override IMappingExpression<SynchronisationWS.Timesheet, Timesheet> Setup()
        {
            // CreatedDate is converted through ToLong, the same conversion the base map applies to
            // Modified.
            return base.Setup()
                .ForMember(destination => destination.CreatedDate, options => options.MapFrom(source => source.CreatedDate.ToLong()));
        }
    }
}
