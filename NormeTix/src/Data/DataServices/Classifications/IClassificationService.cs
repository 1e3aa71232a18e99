/*
 * Declares a service that finds one classification from an asset, a contract and an asset type,
 * with optional road, point, carriageway and chainage range. One overload takes IDs, and the other
 * takes loaded IAssetCore, AssetType and Point objects.
 */
using NormeTix.Data.Repository;
using NormeTix.Models;
using static NormeTix.DatabaseValue;
using System.Threading.Tasks;

namespace NormeTix.Data.DataServices.Classifications
{
    public interface IClassificationService
    {
        IWritableRepositoryAsync<Classification> Repository { get; }
        Task<Classification> GetClassification(int assetId, int contractId, int assetTypeId, int? roadId, int? pointId, Carriageway? carriageway, int? chainageFrom, int? chainageTo);
        Task<Classification> GetClassification(IAssetCore asset, int contractId, AssetType assetType, int? roadId, Point point, Carriageway? carriageway, int? chainageFrom, int? chainageTo);
    }
}
