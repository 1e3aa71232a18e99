/*
 * Maps the service's PublicHoliday onto the local model as the base profile does, except that Date
 * takes the long value that ToLong returns for the service date.
 */
using AutoMapper;
using NormeTix.Extensions;

namespace NormeTix.Droid.Mapping
{
    public class PublicHolidayFromWsProfile : BaseFromWsProfile<SynchronisationWS.PublicHoliday, Models.PublicHoliday>
    {
        protected override IMappingExpression<SynchronisationWS.PublicHoliday, Models.PublicHoliday> Setup()
        {
            return base.Setup()
                .ForMember(destination => destination.Date, options => options.MapFrom(source => source.Date.ToLong()));
        }
    }
}
