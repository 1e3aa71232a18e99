/*
 * Declares a settable read-only repository for hierarchy items and the lookup of listed ids that
 * have no children among the listed items.
 */
using NormeTix.Data.Repository;
using NormeTix.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NormeTix.Data.DataServices.AssetHierarchyItems
{
    public interface IAssetHierarchyItemService
    {
        IReadableRepositoryAsync<AssetHierarchyItem> Repository { get; set; }
        Task<List<int>> GetChildFreeAssetHierarchyItemIDsFromIDList(List<int> assetHierarchyItemIDs);
    }
}
