/*
 * Maps the SynchronisationWS ContractAssetType onto Models.ContractAssetType, adding no member
 * rules beyond the inherited ones.
 */
using NormeTix.Droid.SynchronisationWS;
namespace NormeTix.Droid.Mapping
{
    public class ContractAssetTypeFromWsProfile : BaseFromWsProfile<ContractAssetType, Models.ContractAssetType>
    {
        public ContractAssetTypeFromWsProfile()
        {
        }
    }
}
