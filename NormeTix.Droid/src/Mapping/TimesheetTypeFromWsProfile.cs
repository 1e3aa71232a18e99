/*
 * Web-service TimesheetType to local model, relying only on the base ID and Modified rules.
 */
using NormeTix.Droid.SynchronisationWS;
using AutoMapper;
using NormeTix.Extensions;
using TimesheetType = NormeTix.Models.TimesheetType;

namespace NormeTix.Droid.Mapping
{
    public class TimesheetTypeFromWsProfile : BaseFromWsProfile<SynchronisationWS.TimesheetType, TimesheetType>
    {
    }
}
