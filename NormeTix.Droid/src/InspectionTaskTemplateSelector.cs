/*
 * Gives every row the same layout while exposing each task's field type as its view type, so
 * RecyclerView recycles rows only among tasks sharing a field type.
 */
using NormeTix.ViewModels;
using MvvmCross.DroidX.RecyclerView.ItemTemplates;

namespace NormeTix.Droid
{
    public class InspectionTaskTemplateSelector : IMvxTemplateSelector
    {
        private const int ClassViewType = 1;
        private const int AssetTypeViewType = 2;

        public int ItemTemplateId { get; set; } = Resource.Layout.assetfilter_assettype;

        public int GetItemLayoutId(int fromViewType)
        {
            return ItemTemplateId;
        }

        public int GetItemViewType(object forItemObject)
        {
            var inspectionTask = forItemObject as InspectionTaskViewModel;
            // Null, or any item that is not an InspectionTaskViewModel, maps to view type 0.
            return (int?)inspectionTask?.FieldType ?? 0;
        }
    }
}
