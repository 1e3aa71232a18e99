/*
 * Declares the asset service: a writable asset repository, filtered loads of Asset or AssetCore
 * records, details for one asset across given contracts, inherited children of a parent, AssetCore
 * lookup by ID or expression, and merging of two filters.
 */
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Models.Composite;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace NormeTix.Data.DataServices.Assets
{
    public interface IAssetService
    {
        IWritableRepositoryAsync<Asset> Repository { get; }
        Task<List<Asset>> GetAssets(IAssetFilter filter, bool allowArchivedContractData);
        Task<List<AssetCore>> GetAssetCores(IAssetFilter filter, bool allowArchivedContractData = false);
        Task<AssetDetails> GetAssetDetails(int assetID, int assetTypeID, List<int> contractIDs);
        
        Task<List<Asset>> GetInheritedChildren(int parentAssetID);
        
        Task<AssetCore> FindAssetCore(int id);
        Task<AssetCore> FindAssetCore(Expression<System.Func<AssetCore, bool>> expression);

        /// <summary>
        /// Produces one filter from two, and the flag is named for whether filter B wins when the
        /// two conflict.
        /// </summary>
        IAssetFilter MergeAssetFilters(IAssetFilter filterA, IAssetFilter filterB, bool filterBWinsConflict);
    }
}
