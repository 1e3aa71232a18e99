/*
 * Maps the SynchronisationWS ContractAsset onto Models.ContractAsset with inherited rules only.
 */
using NormeTix.Droid.SynchronisationWS;
namespace NormeTix.Droid.Mapping
{
    public class ContractAssetFromWsProfile : BaseFromWsProfile<ContractAsset, Models.ContractAsset>
    {
        public ContractAssetFromWsProfile()
        {
        }
    }
}
