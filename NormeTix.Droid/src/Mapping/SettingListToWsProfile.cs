using NormeTix.Droid.SynchronisationWS;
using NormeTix.Extensions;
using AutoMapper;

namespace NormeTix.Droid.Mapping
{
    /// <summary>
    /// Maps the local Models.SettingList to the service SettingList using only the base setup.
    /// </summary>
    public class SettingListToWsProfile: BaseToWsProfile<Models.SettingList, SynchronisationWS.SettingList>
    {
    }
}
