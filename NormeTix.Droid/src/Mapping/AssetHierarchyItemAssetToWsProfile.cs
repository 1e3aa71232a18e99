/*
 * Maps AssetHierarchyItemAsset to its SynchronisationWS counterpart with the base profile's setup
 * unchanged.
 */
using NormeTix.Models;

namespace NormeTix.Droid.Mapping
{
    public class AssetHierarchyItemAssetToWsProfile : BaseToWsProfile<AssetHierarchyItemAsset, NormeTix.Droid.SynchronisationWS.AssetHierarchyItemAsset>
    {
    }
}
