/*
 * Returns, from a list of ids, the items that no other listed item names as its parent. Only the
 * loaded items are checked, so an item whose children are all outside the list still counts as
 * child-free. For example, ids [1, 2, 3], where 2 and 3 have parent 1, give [2, 3].
 */
using NormeTix.Data.Repository;
using NormeTix.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NormeTix.Data.DataServices.AssetHierarchyItems
{
    public class AssetHierarchyItemService : IAssetHierarchyItemService
    {
        public AssetHierarchyItemService(IReadableRepositoryAsync<AssetHierarchyItem> assetHierarchyItemRepository)
        {
            Repository = assetHierarchyItemRepository;
        }

        public IReadableRepositoryAsync<AssetHierarchyItem> Repository { get; set; }

        public async System.Threading.Tasks.Task<List<int>> GetChildFreeAssetHierarchyItemIDsFromIDList(List<int> assetHierarchyItemIDs)
        {
            // A null list returns an empty result without querying.
            if (assetHierarchyItemIDs is null)
            {
                return new List<int>();
            }

            // Duplicate ids in the input do not duplicate items, since Contains only tests
            // membership. The result follows the order of the returned items, not the input order.
            var assetHierarchyItems = await Repository.WhereAsync(ahi => assetHierarchyItemIDs.Contains(ahi._id));

            List<int> assetsWithNoChildren = new List<int>();
            foreach (var assetHierarchyItem in assetHierarchyItems)
            {
                // Each item is checked against every loaded item, so the cost grows with the
                // square of the list size.
                if (!assetHierarchyItems.Any(ahi => ahi.ParentAssetHierarchyItemID == assetHierarchyItem._id))
                {
                    assetsWithNoChildren.Add(assetHierarchyItem._id);
                }
            }
            return assetsWithNoChildren;
        }
    }
}
