/*
 * Maps the service's CompanyTimesheetType onto the local model, adding nothing to the base
 * profile.
 */
namespace NormeTix.Droid.Mapping
{
    public class CompanyTimesheetTypeFromWsProfile : BaseFromWsProfile<SynchronisationWS.CompanyTimesheetType, Models.CompanyTimesheetType>
    {
    }
}
