/*
 * Declares a service that turns an asset filter into lists of asset-location records, with one
 * variant that goes through contract roads and a count for that variant.
 */
using NormeTix.Data.DataServices.Assets;
using NormeTix.Models.Composite;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NormeTix.Data.DataServices.AssetLocationAssets
{
    public interface IAssetLocationAssetService
    {
        Task<List<AssetLocationAsset>> GetAssetLocations(IAssetFilter filter); 
        Task<List<AssetLocationAsset>> GetAssetLocationsFromContractRoads(IAssetFilter filter);
        Task<int> GetAssetLocationsFromContractRoadsCount(IAssetFilter filter);
    }
}
