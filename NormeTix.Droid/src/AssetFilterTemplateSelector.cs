/*
 * Maps filter list items to RecyclerView layouts: GetItemViewType tags asset class view models as
 * 1 and asset type view models as 2, and GetItemLayoutId turns those tags back into the matching
 * layout resource.
 */
using NormeTix.ViewModels;
using MvvmCross.DroidX.RecyclerView.ItemTemplates;

namespace NormeTix.Droid
{
    public class AssetFilterTemplateSelector : IMvxTemplateSelector
    {
        private const int ClassViewType = 1;
        private const int AssetTypeViewType = 2;

        public int ItemTemplateId { get; set; } = Resource.Layout.assetfilter_assettype;

        public int GetItemLayoutId(int fromViewType)
        {
            switch (fromViewType)
            {
                case ClassViewType:
                    return Resource.Layout.assetfilter_assetclass;
                case AssetTypeViewType:
                    return Resource.Layout.assetfilter_assettype;
                default:
                    return ItemTemplateId;
            }
        }

        public int GetItemViewType(object forItemObject)
        {
            if (forItemObject is AssetFilterAssetClassViewModel)
                return ClassViewType;

            if (forItemObject is AssetFilterAssetTypeViewModel)
                return AssetTypeViewType;
            
            // Unrecognised items get -1, which GetItemLayoutId sends through its default branch to
            // ItemTemplateId.
            return -1;
        }
    }
}
