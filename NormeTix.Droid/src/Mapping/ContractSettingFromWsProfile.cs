/*
 * Maps the SynchronisationWS ContractSetting onto Models.ContractSetting, adding no member rules
 * beyond the inherited ones.
 */
using NormeTix.Droid.SynchronisationWS;
namespace NormeTix.Droid.Mapping
{
    public class ContractSettingFromWsProfile : BaseFromWsProfile<ContractSetting, Models.ContractSetting>
    {
        public ContractSettingFromWsProfile()
        {
        }
    }
}
