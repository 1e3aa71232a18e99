/*
 * Bundles a hierarchy with its levels, items, item-to-asset links and contract IDs, so they can
 * travel together as one argument object.
 */
using System.Collections.Generic;
using NormeTix.Models;

namespace NormeTix.ViewModels
{
    public class AssetHierarchyViewModelArguments
    {
        public AssetHierarchy AssetHierarchy { get; set; }

        public List<AssetHierarchyLevel> AssetHierarchyLevels { get; set; }

        public List<AssetHierarchyItem> AssetHierarchyItems { get; set; }

        public List<AssetHierarchyItemAsset> AssetHierarchyItemAssets { get; set; }

        public List<int> ContractIDs { get; set; }
    }
}
