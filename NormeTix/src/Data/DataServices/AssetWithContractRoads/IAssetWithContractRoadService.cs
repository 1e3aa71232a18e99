/*
 * Declares a service that looks up assets joined to their contract roads. It offers a filtered
 * list and count, plus lookups by asset ID, unique ID, barcode, contract road, contract and
 * chainage. Every method takes an allowArchivedContractData flag.
 */
using NormeTix.Models.Composite;
using static NormeTix.DatabaseValue;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NormeTix.Data.DataServices.AssetWithContractRoads
{
    public interface IAssetWithContractRoadService
    {
        Task<List<AssetWithContractRoad>> GetAssetWithContractRoads(IAssetWithContractRoadFilter filter, bool allowArchivedContractData = false, bool includeAssetTypeName = false);
        /// <summary>
        /// Unlike the list method, allowArchivedContractData has no default here, so every caller
        /// must pass it.
        /// </summary>
        Task<int> CountAssetWithContractRoads(IAssetWithContractRoadFilter filter, bool allowArchivedContractData);

        Task<AssetWithContractRoad> WithAssetId(int assetId, int? contractId = null, bool allowArchivedContractData = false);
        Task<AssetWithContractRoad> WithAssetUniqueId(string assetUniqueId, int? contractId = null, bool allowArchivedContractData = false);
        Task<List<AssetWithContractRoad>> WithBarcode(string barcode, int contractID, bool allowArchivedContractData = false);
        Task<AssetWithContractRoad> WithAssetIdAndContractRoadId(int assetId, int? contractRoadId, bool allowArchivedContractData = false);
        Task<List<AssetWithContractRoad>> WithAssetIdAndContractId(int assetId, int contractId, bool allowArchivedContractData = false);
        /// <summary>
        /// The point and range chainage lookups both need a contract ID and a carriageway as well
        /// as the asset ID, and each returns a single record rather than a list.
        /// </summary>
        Task<AssetWithContractRoad> WithAssetIdAndChainage(int assetId, int contractId, Carriageway carriageway, int chainage, bool allowArchivedContractData = false);
        Task<AssetWithContractRoad> WithAssetIdAndChainageRange(int assetId, int contractId, Carriageway carriageway, int chainageFrom, int chainageTo, bool allowArchivedContractData = false);
    }
}
