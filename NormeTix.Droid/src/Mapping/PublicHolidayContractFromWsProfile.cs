/*
 * Maps the service's PublicHolidayContract onto the local model, adding nothing to the base
 * profile.
 */
namespace NormeTix.Droid.Mapping
{
    public class PublicHolidayContractFromWsProfile : BaseFromWsProfile<SynchronisationWS.PublicHolidayContract, Models.PublicHolidayContract>
    {
    }
}
