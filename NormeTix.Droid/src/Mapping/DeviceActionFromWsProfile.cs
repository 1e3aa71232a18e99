/*
 * Maps the SynchronisationWS DeviceAction onto Models.DeviceAction with inherited rules only.
 */
using NormeTix.Droid.SynchronisationWS;

namespace NormeTix.Droid.Mapping
{
    public class DeviceActionFromWsProfile : BaseFromWsProfile<DeviceAction, Models.DeviceAction>
    {
        public DeviceActionFromWsProfile()
        {
        }
    }
}
