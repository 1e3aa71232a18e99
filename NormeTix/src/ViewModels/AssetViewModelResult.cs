/*
 * Reports whether assets changed and which asset IDs were selected.
 */
using System.Collections.Generic;

namespace NormeTix.ViewModels
{
    public class AssetViewModelResult
    {
        public bool AssetsChanged { get; set; }
        public List<int> SelectedAssetIDs { get; set; }
    }
}
