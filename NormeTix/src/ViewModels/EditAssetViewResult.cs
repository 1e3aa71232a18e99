/*
 * Returned from the asset editor: whether anything changed and the updated asset.
 */
using NormeTix.Models.Composite;

namespace NormeTix.ViewModels
{
    public class EditAssetViewResult
    {
        public bool Changed { get; set; }

        public AssetDetails UpdatedAsset { get; set; }
    }
}
